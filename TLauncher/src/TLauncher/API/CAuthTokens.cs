/*
 * Holds an access token and a refresh token as plain settable strings on an API response type.
 */
using TLauncher.API.responses;
using TLauncher.varie;

namespace TLauncher.API
{
    public class CAuthTokens : CResponseApiBase
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
