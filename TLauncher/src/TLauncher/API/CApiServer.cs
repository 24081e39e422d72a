using System.Net;
using RestSharp;
using DalriNixCommon;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie.Logging;

namespace TLauncher.API
{
    /// <summary>
    /// Base of the REST clients: server address, API key and the user's token pair, and the hooks that the clients
    /// override to read errors and renew tokens. Every call goes through a new CApiClientRS made by CreaIstanzaApi.
    /// </summary>
    public class CApiServer
    {
        private string _bearerToken = "";
        private string _refreshToken = "";
        protected readonly CLoggerHelper _logger;

        public static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        public string BaseUrl { get; set; }
        public string ApiVersion { get; set; }
        public string ApiKey { get; set; }
        public string ApiKeyHeaderName { get; set; }

        public CApiServer(string UrlServerApi, string pApiVersion = "", string pApiKey = "", string pApiKeyHeaderName = "")
        {
            BaseUrl = UrlServerApi;
            ApiVersion = pApiVersion;
            ApiKey = pApiKey;
            ApiKeyHeaderName = pApiKeyHeaderName;
            _logger = new CLoggerHelper(App, GetType().Name);
        }

        public string GetBearerToken() => _bearerToken;
        public string GetRefreshToken() => _refreshToken;

        public void SetBearerTokenERefresh(string pAccessToken, string pRefreshToken)
        {
            _bearerToken = pAccessToken;
            _refreshToken = pRefreshToken;
        }

        protected CApiClientRS CreaIstanzaApi() =>
            new CApiClientRS(BaseUrl, InterpretaRispostaErrori, ApiVersion, ApiKey, ApiKeyHeaderName) { ApiServer = this };

        /// <summary>Only a 401 means that the token has expired.</summary>
        public virtual bool NeedRefreshToken(RestResponse response) => response.StatusCode == HttpStatusCode.Unauthorized;

        /// <summary>Clients that can renew tokens override this; the base one cannot.</summary>
        public virtual Task<CRisultatoApi<CAuthTokens>> DoRefreshToken(CUtente pUtente, string pTokenScaduto, string pRefreshToken) =>
            Task.FromResult(new CRisultatoApi<CAuthTokens>().ImpostaErrore("Rinnovo del token non disponibile per questo servizio"));

        protected virtual CEsitoOperazione InterpretaRispostaErrori(RestResponse response)
        {
            if (!response.IsSuccessful)
                return new CEsitoOperazione(EsitoOperazioneEnum.fallito, TipoErroreEnum.Errore,
                    $"Chiamata api {response.Request?.Resource} fallita con status {response.StatusCode}");
            return new CEsitoOperazione(EsitoOperazioneEnum.successo, TipoErroreEnum.Nessuno,
                $"Chiamata api {response.Request?.Resource} eseguita con successo con status {response.StatusCode}");
        }
    }
}
