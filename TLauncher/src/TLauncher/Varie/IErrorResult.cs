/*
 * Internal contract that exposes an error message and a read-only collection of errors.
 */
using System.Collections.Generic;

namespace TLauncher.varie
{
    internal interface IErrorResult
    {
        string Message { get; }
        IReadOnlyCollection<CError> Errors { get; }
    }
}
