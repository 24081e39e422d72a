/*
 * Login response with access and refresh tokens on the shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResLoginTMaxLab : CResponseApiBase
{
    public string access_token { get; set; }

    public string refresh_token { get; set; }
}
