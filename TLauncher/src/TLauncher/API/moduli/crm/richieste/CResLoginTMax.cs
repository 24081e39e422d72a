/*
 * Login response that adds access and refresh strings to the shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.richieste;

public class CResLoginDalriNix : CResponseApiBase
{
    public string access { get; set; }

    public string refresh { get; set; }
}
