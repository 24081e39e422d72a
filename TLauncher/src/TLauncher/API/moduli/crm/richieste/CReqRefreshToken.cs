/*
 * Request body that carries a single refresh token for token renewal.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqRefreshToken
{
    public string refresh_token { get; set; }
}
