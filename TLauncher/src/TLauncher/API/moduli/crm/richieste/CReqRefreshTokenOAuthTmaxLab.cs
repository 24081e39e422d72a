/*
 * Refresh request whose grant type defaults to the literal refresh_token, as an OAuth 2.0 refresh
 * grant expects.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqRefreshTokenOAuthDalrinixLab
{
    public string refresh_token { get; set; }

    public string grant_type { get; set; } = "refresh_token";
}
