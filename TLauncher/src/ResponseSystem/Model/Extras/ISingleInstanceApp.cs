/*
 * Contract for handing a list of command-line arguments to an application, which answers with a
 * bool.
 */
namespace ResponseSystem.Model.Extras
{
    using System.Collections.Generic;
    using System.Windows;

    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
