/*
 * Authentication response with an access token and a refresh token on the shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResAuth : CResponseApiBase
{
    public string access_token { get; set; }

    public string refresh_token { get; set; }
}
