/*
 * Refresh response with the same shape as CResLoginDalriNix: access and refresh strings on the
 * shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.richieste;

public class CResRefreshTokenOAuthDalrinixLab : CResponseApiBase
{
    public string access { get; set; }

    public string refresh { get; set; }
}
