/*
 * Shared base for REST API helpers. It holds the endpoint settings (base URL, version, API key and
 * that key's header name) and the current access and refresh tokens. It builds new client objects
 * that carry those settings and point back to the helper and its error interpreter, and it turns
 * responses into an operation outcome. Derived helpers can override the refresh hooks. The static
 * factories choose a concrete helper per module from the configured distributor brand in the
 * application context singleton, and throw NotImplementedException for brands they do not handle.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using RestSharp;
using TLauncher.API;
using TLauncher.GestioneUtenti;
using TLauncher.Varie.Logging;

namespace TLauncher.varie
{
    public class CRestApiHelperBase
    {
        /// <summary>
        /// These initial values, including the "v1" version, are replaced by the constructor, which
        /// is the only way to create an instance.
        /// </summary>
        private String _baseUrl = "";
        private String _apiVersion = "v1";
        private String _apiKey = "";
        private String _apiKeyHeaderName = "";
        private String _bearerToken = "";
        protected readonly CLoggerHelper _logger;

        /// <summary>
        /// Paired with _bearerToken and written only through SetBearerTokenERefresh, so the two
        /// always change together.
        /// </summary>
        private String _refreshToken = "";

        public String GetBearerToken()
        {
            return _bearerToken;
        }
        public String GetRefreshToken()
        {
            return _refreshToken;
        }

        /// <summary>
        /// Both values are stored as given, with no check for null or empty, and replace the
        /// previous pair.
        /// </summary>
        public void SetBearerTokenERefresh(String pAccessToken, String pRefreshToken )
            
        {
            _bearerToken = pAccessToken;
            _refreshToken = pRefreshToken;

        }
        /// <summary>
        /// Protected, so only derived classes can be built; the arguments are stored unchecked and
        /// can later be changed through the public properties.
        /// </summary>
        protected CRestApiHelperBase(String pBaseUrl, String pApiVersion, String pApiKey, String pApiKeyHeaderName)
        {
            _baseUrl = pBaseUrl;
            _apiVersion = pApiVersion;
            _apiKey = pApiKey;
            _apiKeyHeaderName = pApiKeyHeaderName;
            
            // GetType() returns the runtime type, so log entries carry the derived class name
            // rather than this base class name.
            _logger = new CLoggerHelper(App, GetType().Name);
        }

        /// <summary>
        /// A new client is built on every call from the current field values, so property changes
        /// made after construction apply to clients created afterwards. The error delegate is bound
        /// to the virtual InterpretaRispostaErrori, so a derived override is the one the client
        /// calls.
        /// </summary>
        protected CRestApiRestSharp CreaIstanzaApi()
        {
            return  new CRestApiRestSharp(_baseUrl, _apiVersion, _apiKey, _apiKeyHeaderName)
            {
                ApiHelper = this,
                InterpretaErroriRispostaAPI_Delegate = InterpretaRispostaErrori
            };
        }
        /// <summary>
        /// The singleton is looked up again on each access rather than cached in a field.
        /// </summary>
        protected CContestoApplicazione App { get { return CContestoApplicazione.GetInstance(); } }

        public String BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }
        public String ApiVersion
        {
            get { return _apiVersion; }
            set { _apiVersion = value; }
        }
        public String ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }
        public String ApiKeyHeaderName
        {
            get { return _apiKeyHeaderName; }
            set { _apiKeyHeaderName = value; }
        }


       /// <summary>
       /// Only HTTP 401 counts as needing a refresh; derived classes can override this to treat
       /// more statuses that way.
       /// </summary>
       public virtual bool NeedRefreshToken(RestResponse response) {
            if (response.StatusCode == HttpStatusCode.Unauthorized) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// The base version makes no request and returns a CErrorResult, so a helper that supports
        /// token refresh has to override it.
        /// </summary>
        public virtual async Task<CResult<CAuthTokens>> DoRefreshToken(CUtente pUtente, string pTokenScaduto, String pRefreshToken) {

            return new CErrorResult<CAuthTokens>("Non implementato");
        }
        protected virtual DalriNixCommon.CEsitoOperazione InterpretaRispostaErrori(RestResponse response)
        {
            // In RestSharp, IsSuccessful is false for transport failures as well as non-2xx
            // statuses. Both cases return "fallito" with the request resource and status in the
            // description.
            if (!response.IsSuccessful)
            {
                return new DalriNixCommon.CEsitoOperazione()
                {
                    esito = DalriNixCommon.EsitoOperazioneEnum.fallito,
                    codiceErrore = DalriNixCommon.TipoErroreEnum.Errore,
                    descrizione = $"Chiamata api {response.Request.Resource} fallita con status {response.StatusCode}"
                };
            }

            if (!response.IsSuccessStatusCode)
            {
                 NeedRefreshToken(response);


                return new DalriNixCommon.CEsitoOperazione()
                {
                    esito = DalriNixCommon.EsitoOperazioneEnum.fallito,
                    codiceErrore = DalriNixCommon.TipoErroreEnum.Errore,
                    descrizione = $"Chiamata api {response.Request.Resource} fallita con status {response.StatusCode}"
                };
            }

            return new DalriNixCommon.CEsitoOperazione()
            {
                esito = DalriNixCommon.EsitoOperazioneEnum.successo,
                codiceErrore = DalriNixCommon.TipoErroreEnum.Errore,
                descrizione = $"Chiamata api {response.Request.Resource} eseguita con successo con status {response.StatusCode}"
            };
        }





        /// <summary>
        /// Chooses the CRM client from the distribution brand; any brand other than Gartevia or
        /// BelteDex throws NotImplementedException, so a new brand needs a branch here and in each
        /// sibling factory.
        /// </summary>
        public static TLauncher.API.moduli.crm.IApiCrm getCrmApiHelper()
        {
            // Each factory reads the brand from the singleton's configuration on every call and
            // returns a new helper instance; nothing is cached.
            CContestoApplicazione context = CContestoApplicazione.GetInstance();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.crm.CRestApiHelperCrmGartevia();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.crm.CRestApiHelperCrmBelteDex();

            throw new NotImplementedException($"In '{CUtility.GetFunzioneChiamante()}' " +
                        $"per il brand '{context.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api crm appropriato.");
        }
        /// <summary>
        /// Same brand dispatch as getCrmApiHelper, returning the invoicing helper, and it throws
        /// NotImplementedException for the same unmatched brands.
        /// </summary>
        public static TLauncher.API.moduli.fatturazione.IApiFatturazione getFatturazioneApiHelper()
        {
            CContestoApplicazione context = CContestoApplicazione.GetInstance();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.fatturazione.CRestApiHelperFatturazioneGartevia();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.fatturazione.CRestApiHelperFatturazioneBelteDex();

            throw new NotImplementedException($"In '{CUtility.GetFunzioneChiamante()}' " +
                        $"per il brand '{context.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api fatturazione appropriato.");
        }


        /// <summary>
        /// Same brand dispatch for the DURC helper; an unmatched brand throws with a message naming
        /// this module.
        /// </summary>
        public static TLauncher.API.moduli.durc.IApiDurc getDurcApiHelper() {
            CContestoApplicazione context = CContestoApplicazione.GetInstance();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.durc.CRestApiHelperDurcGartevia();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.durc.CRestApiHelperDurcBelteDex();

            throw new NotImplementedException($"In '{CUtility.GetFunzioneChiamante()}' " +
                        $"per il brand '{context.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api durc appropriato.");
        }


        /// <summary>
        /// The return type is IApiAggiornamenti from the crm namespace, while the concrete classes
        /// come from the aggiornamenti namespace.
        /// </summary>
        public static TLauncher.API.moduli.crm.IApiAggiornamenti GetApiAggiornamenti()
        {
            CContestoApplicazione context = CContestoApplicazione.GetInstance();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.aggiornamenti.CApiAggiornamentiGartevia();

            if (context.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.aggiornamenti.CApiAggiornamentiDalrinixLab();


            throw new NotImplementedException($"In '{CUtility.GetFunzioneChiamante()}' " +
                        $"per il brand '{context.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api aggiornamenti appropriato.");
        }

        /// <summary>
        /// There is no brand dispatch here. With pAmbienteStaging true a fixed staging address is
        /// used; otherwise the configured UrlServerApiPagoPA is used. The flag is also passed to
        /// the helper's constructor.
        /// </summary>
        public static TLauncher.API.moduli.pago_pa.IApiPagoPA getPagoPAApiHelper(bool pAmbienteStaging = false)
        {
            return new TLauncher.API.moduli.pago_pa.CRestApiHelperPagoPa(pAmbienteStaging ? "https://apipagopa.example/" : CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiPagoPA, pAmbienteStaging);
        }
    }
}
