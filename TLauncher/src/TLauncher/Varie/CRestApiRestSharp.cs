/*
 * Wraps RestSharp to call a versioned REST API and turn each reply into a CResult or
 * CRisultatoApi. Every public Esegui* method stores the endpoint and HTTP method, builds a fresh
 * client and request, adds the API key header, an optional JSON body or file and a Bearer token,
 * then sends it through ChiamataAPI. ChiamataAPI sends the request again once after a token
 * refresh through ApiHelper when the helper says the response needs one. The last client, request
 * and response live in fields that the logging and interpretation methods read afterwards, so
 * calls on one instance must not overlap. Each interpret step reads the response of the call just
 * made.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using RestSharp.Serializers;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Channels;
using Telerik.WinControls.UI;
using TLauncher.API;
using TLauncher.API.responses;
using TLauncher.GestioneUtenti;
using TLauncher.Varie.Logging;
using DalriNixCommon;

namespace TLauncher.varie
{
    /// <summary>
    /// Implements IRestApi. ApiHelper must be assigned before bearer tokens are set or a refresh is
    /// attempted, because SetBearerTokenERefreshToken and ChiamataAPI dereference it directly.
    /// </summary>
    public class CRestApiRestSharp: IRestApi
    {
        // Dimensione massima contenuto risposta per logging, 5 mb, versione in string
        private const int MAX_LOG_CONTENT_SIZE = 5242880;

        // Get/Set Helper esterno per gestione richieste
        public CRestApiHelperBase ApiHelper { get; set; }

        public void SetBearerTokenERefreshToken(string pBearerToken, string pRefreshToken)
        {
            // The flag is set here and nothing shown clears it. After the first call, every later
            // request on this instance asks ApiHelper for a token and may go through the refresh
            // path in ChiamataAPI.
            _needBearerToken = true;
            ApiHelper.SetBearerTokenERefresh(pBearerToken, pRefreshToken);
        }

        public void SetBearerTokenERefreshToken(CAuthTokens pTokens)
        {
            // ChiamataAPI also uses this overload after a successful refresh, so the refreshed
            // pair replaces the old one in ApiHelper.
            SetBearerTokenERefreshToken(pTokens.AccessToken, pTokens.RefreshToken);
        }

        // Codici Http che indicano che la chiamata è andata a buon fine, nonostante hasa un failed
        public List<HttpStatusCode> StatusCodesOK
        {
            // Only the interpret methods check this list. ChiamataAPI judges the same response by
            // RestSharp's IsSuccessful, so a code added here can yield an OK Esito while IsSuccess
            // is false.
            get { return _statusCodesOK; }
            set { _statusCodesOK = value; }
        }

        protected string _baseUrl = "";
        protected string _apiVersion = "";
        protected string _apiKey = "";
        protected string _apiKeyHeaderName = "";
        /// <summary>
        /// With this left true, VerificaDelegatoEdErrore treats an empty body as an error whatever
        /// the status. For example, a DELETE answered 204 with no body gives ER_GENERICO unless
        /// NeedContent is set to false first.
        /// </summary>
        protected bool _needContent = true;
        /// <summary>
        /// When null, CreateRequest sets no timeout on the request and RestSharp's own default
        /// applies.
        /// </summary>
        protected double? _timeoutInSeconds;

        /// <summary>
        /// CreaClientERequest replaces the client on every Esegui* call. GetLogRequestMessage reads
        /// it to build the full URL, and the download path uses it to fetch the bytes.
        /// </summary>
        private RestClient _restClient;
        private RestRequest _restRequest;
        /// <summary>
        /// This is null until the first call has run. Logging, interpretation and
        /// CreaErroreImprevisto all read it, so they are only meaningful after ChiamaApiInner.
        /// </summary>
        private RestResponse _restResponse;
        /// <summary>
        /// ChiamaApiInner sets this before sending. CreateRequest and AddParameter read it to
        /// decide between reusing the current request and starting a new one.
        /// </summary>
        private bool _requestInviata = false;
        private bool _alwaysMultiPartFormData;
        private bool _needBearerToken = false;

        /// <summary>
        /// The defaults are 200, 202, 201 and 204. Replacing the list through StatusCodesOK changes
        /// which responses the interpret methods treat as OK.
        /// </summary>
        private List<HttpStatusCode> _statusCodesOK = new List<HttpStatusCode> { HttpStatusCode.OK, HttpStatusCode.Accepted, HttpStatusCode.Created, HttpStatusCode.NoContent };


        // Logger
        protected readonly CLoggerHelper _logger;

        // Costruttore
        public CRestApiRestSharp(string pBaseUrl, string pApiVersion = "", string pApiKey = "", string pApiKeyHeaderName = "")
        {
            _baseUrl = pBaseUrl;
            _apiVersion = pApiVersion;
            _apiKey = pApiKey;
            _apiKeyHeaderName = pApiKeyHeaderName;

            // The fallback header name applies only here. A later assignment through
            // ApiKeyHeaderName is stored as given, even if it is empty.
            if (string.IsNullOrEmpty(_apiKeyHeaderName))
                _apiKeyHeaderName = "X-API-KEY-CLIENT";

            // Each call reads the context singleton through App. Using GetType().Name makes a
            // subclass log under its own class name.
            _logger = new CLoggerHelper(App, GetType().Name);

            // Creates the first request and installs the default error delegate. No client exists
            // until an Esegui* call runs CreateClient.
            Inizializza();
        }

        // Get/Set ApiVersion
        public string ApiVersion
        {
            // The version becomes the first path segment when CreateRequest next builds the
            // resource, so a change applies from the next call.
            get { return _apiVersion; }
            set { _apiVersion = value; }
        }

        // Get/Set BaseUrl
        public string BaseUrl
        {
            // Read only inside CreateClient, which runs at the start of each Esegui* call, so a
            // new value applies from the next call.
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        // Get/Set ApiKey
        public string ApiKey
        {
            // An empty key means CreateRequest adds no API key header at all.
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        // Get/Set ApiKeyHeader
        public string ApiKeyHeaderName
        {
            get { return _apiKeyHeaderName; }
            set { _apiKeyHeaderName = value; }
        }

        // Get/Set NeedContent
        public bool NeedContent
        {
            // Read by VerificaDelegatoEdErrore to decide whether an empty response body counts as
            // an error.
            get { return _needContent; }
            set { _needContent = value; }
        }

        // Get/Set TimeoutInSeconds
        public double? TimeoutInSeconds
        {
            // Converted to a TimeSpan and set on each request built by CreateRequest.
            get { return _timeoutInSeconds; }
            set { _timeoutInSeconds = value; }
        }

        /// <summary>
        /// Aggiunge un parametro alla richiesta
        /// </summary>
        /// <param name="nome"></param>
        /// <param name="valore"></param>
        /// <param name="tipo"></param>
        public void AddParameter(string nome, object valore, ParameterType tipo = ParameterType.GetOrPost)
        {
            // When a request must be created here, CreateRequest also stamps it with the current
            // endpoint, method and API key. The Esegui* call that follows runs CreateRequest again
            // on the same unsent request, so its own endpoint and method replace those values and
            // the parameters stay.
            if (_restRequest == null || _requestInviata)
                CreateRequest();

            // The parameter is added to the current _restRequest. CreateRequest keeps a request not
            // yet sent, so the parameter is sent with the next call only.
            _restRequest.AddParameter(nome, valore, tipo);
        }

        // Get/Set AlwaysMultipartFormData
        public bool AlwaysMultiPartFormData
        {
            get { return _alwaysMultiPartFormData; }
            set { _alwaysMultiPartFormData = value; }
        }

        // Get/Set EndPoint
        public string EndPoint
        {
            // Each Esegui* call overwrites this through CreaClientERequest.
            // VerificaDelegatoEdErrore also uses it in its error text.
            get { return _endPoint; }
            set { _endPoint = value; }
        }
        private string _endPoint;

        // Get/set MetodoHttp
        public Method MetodoHttp
        {
            // Each Esegui* call overwrites this with the method passed to it, before the request
            // is built.
            get { return _httpMethod; }
            set { _httpMethod = value; }
        }

        private Method _httpMethod;


        /// <summary>
        /// Inizializza la richiesta e imposta il delegato di default, InterpretaErroriRispostaAPI_Delegate
        /// </summary>
        public void Inizializza()
        {
            // Discards the current request and any parameters added to it. Any delegate assigned
            // earlier is replaced by the default one on the next line.
            _restRequest = new RestRequest();
            // The interpret methods call this delegate for every response whose status is not in
            // StatusCodesOK.
            InterpretaErroriRispostaAPI_Delegate = DefaultInterpretaErroriRispostaAPI;
        }

        /// <summary>
        /// il motodo di default
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private CEsitoOperazione DefaultInterpretaErroriRispostaAPI(RestResponse response)
        {
            // The default outcome is always ER_GENERICO with TipoErroreEnum.Nessuno. Its message
            // is the request path followed by the raw response body, so the caller can see what
            // the server returned.
            return new CEsitoOperazione(EsitoOperazioneEnum.ER_GENERICO, TipoErroreEnum.Nessuno,
                response.Request.Resource + " " + response.Content);
        }

        /// <summary>
        /// Ottiene il messaggio di richiesta
        /// </summary>
        /// <returns></returns>
        private string GetLogRequestMessage()
        {
            // Builds a JSON log of the last request and response. BuildUri combines the base URL,
            // the resource path and any query parameters. Both _restClient and _restResponse must
            // already be set, so this is only called after ChiamaApiInner.
            var request = new
            {
                uri = this._restRequest.Resource,
                Parameters = _restRequest.Parameters.Select(
                    parameter => new
                    {
                        name = parameter.Name,
                        value = IsHeaderSensibile(parameter) ? "***" : parameter.Value,
                        type = parameter.Type.ToString()
                    }),
                method = _restRequest.Method.ToString(),
                url = this._restClient.BuildUri(this._restRequest)
            };

            // A null body is treated as empty, so the length check and serialization do not fail.
            var sResponseContent = _restResponse.Content ?? "";
            // For example, a 6,000,000-character body exceeds 5,242,880 and is replaced by a
            // notice quoting MaxLogContentSizeInMB. A shorter body is logged in full.
            if (sResponseContent.Length > MAX_LOG_CONTENT_SIZE)
            {
                sResponseContent = $"CONTENUTO TROPPO LUNGO ({MaxLogContentSizeInMB} Mb.), NON VISUALIZZABILE NEL LOG!!";
            }
            // Response headers, the final URI and RestSharp's ErrorMessage are included, so
            // transport failures with no status code still leave a trace.
            var response = new
            {
                statusCode = this._restResponse.StatusCode,
                content = sResponseContent,
                headers = this._restResponse.Headers,
                responseUri = this._restResponse.ResponseUri,
                errorMessage = this._restResponse.ErrorMessage
            };

            // The duration is the one recorded by the most recent ChiamaApiInner. After a refresh
            // retry, it is that of the second send.
            return $"Request completed in {this._durationMs} ms\n\n" +
            $"Request: {JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.Indented)}\n\n" +
            $"Response: {JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented)}";
        }

        /// <summary>
        /// Indica se il parametro è un header con credenziali da non scrivere nel log
        /// </summary>
        private bool IsHeaderSensibile(Parameter pParametro)
        {
            // Matches only parameters of type HttpHeader named Authorization or the current API
            // key header name, ignoring case. Their values are logged as "***", while query and
            // body parameters are logged as they are.
            return pParametro.Type == ParameterType.HttpHeader &&
                   (string.Equals(pParametro.Name, "Authorization", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(pParametro.Name, _apiKeyHeaderName, StringComparison.OrdinalIgnoreCase));
        }

        protected CContestoApplicazione App
        {
            // Fetches the singleton on every access rather than keeping a reference.
            get { return CContestoApplicazione.GetInstance(); }
        }

        // Dichiarazione del delegato
        public delegate CEsitoOperazione DelegatoInterpretaErroriRispostaAPI(RestResponse response);

        /// <summary>
        /// Fixed at 5 and used only in the log notice. Changing MAX_LOG_CONTENT_SIZE does not
        /// change this text.
        /// </summary>
        public double MaxLogContentSizeInMB { get => 5; }

        // Get/Set DelegatoInterpretaErroriRispostaAPI
        public DelegatoInterpretaErroriRispostaAPI InterpretaErroriRispostaAPI_Delegate { get; set; }

        /// <summary>
        /// The endpoint and method must be stored before CreateRequest runs, because CreateRequest
        /// reads these fields to set the path and method.
        /// </summary>
        private void CreaClientERequest(string pEndPoint, Method pHttpMethod)
        {
            this._endPoint = pEndPoint;
            this._httpMethod = pHttpMethod;

            // A new client is built for every call, so BaseUrl changes made between calls take
            // effect.
            CreateClient();
            CreateRequest();
        }

        private void AggiungiContentTypeJson()
        {
            // Only the JSON-body paths call this. Upload, download and URL-parameter calls send no
            // explicit Content-Type.
            _restRequest.AddHeader("Content-Type", "application/json");
        }

        private void AggiungiBearerTokenSeNecessario()
        {
            // The token is read from ApiHelper at the moment of the call, so after a refresh the
            // new access token is used.
            if (_needBearerToken)
            {
                string sBearerToken = ApiHelper.GetBearerToken();
                // An empty token adds no header, and the request goes out without authorization.
                if (!string.IsNullOrEmpty(sBearerToken))
                {
                    // Prima rimuovo il parametro se esiste, altrimenti l'header viene inviato due volte
                    var authParam = _restRequest.Parameters
                        .FirstOrDefault(p => p.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase) &&
                                             p.Type == ParameterType.HttpHeader);
                    if (authParam != null)
                    {
                        _restRequest.RemoveParameter(authParam);
                    }

                    // For an access token "abc" the header value is "Bearer abc".
                    _restRequest.AddHeader("Authorization", "Bearer " + sBearerToken);
                }
            }
        }

        private async Task<bool> ChiamaApiInner(CancellationToken pCancellationToken)
        {
            // Times and logs one send and stores the response in _restResponse for the caller to
            // inspect.
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();
            // Marked as sent before the await, so the next AddParameter or CreateRequest starts a
            // new request even if this send does not complete.
            _requestInviata = true;
            _restResponse = await _restClient.ExecuteAsync(_restRequest, pCancellationToken);
            stopwatch.Stop();

            // Stored in a field because GetLogRequestMessage reads it instead of receiving it as
            // an argument.
            _durationMs = stopwatch.ElapsedMilliseconds;

            // Every send is logged at message level, successful or not, with credential headers
            // masked.
            _logger.LogMessage(_restRequest.Resource + " " + GetLogRequestMessage());

            // Always returns true. Callers judge success from _restResponse, not from this value.
            return true;
        }

        /// <summary>
        /// Chiamata all'API
        /// </summary>
        /// <param name="pCancellationToken"></param>
        /// <returns>
        /// true se la chiamata ha avuto successo, false altrimenti
        /// </returns>
        private async Task<CResult<bool>> ChiamataAPI(CancellationToken pCancellationToken)
        {
            // Any exception in the sequence below becomes an error result through CUtility instead
            // of propagating to the Esegui* caller.
            try
            {
                // Prima chiamata...
                await ChiamaApiInner(pCancellationToken);

                // A failed first response leads to the refresh path only when tokens were set and
                // ApiHelper.NeedRefreshToken accepts the response. Any other failure returns an
                // error. For example, a 401 with tokens set triggers a refresh and one resend. A
                // failure of that resend is not refreshed again.
                if (!_restResponse.IsSuccessful)
                {

                    // Controlliamo se è un 401 e se abbiamo un refresh token
                    if (_needBearerToken && ApiHelper.NeedRefreshToken(_restResponse))
                    {
                        //Prendo token che devo condividere con i metodi di api
                        var mioBearerToken = ApiHelper.GetBearerToken();
                        // The current token pair and the active account from the configuration are
                        // passed to DoRefreshToken.
                        var mioRefreshToken = ApiHelper.GetRefreshToken();

                        //Email
                        CUtente mioAccount = App.Configurazione.GestioneUtenti.AccountAttivo;

                        //Richiamo il refreshtoken
                        var lNewTokenR = await ApiHelper.DoRefreshToken(mioAccount, mioBearerToken, mioRefreshToken);
                        // The new tokens are stored in ApiHelper before resending, so
                        // AggiungiBearerTokenSeNecessario picks up the refreshed access token.
                        if (lNewTokenR.Success)
                        {
                            // Salviamo i nuovi token
                            SetBearerTokenERefreshToken(lNewTokenR.Data);

                            // Rifacciamo la chiamata
                            AggiungiBearerTokenSeNecessario();
                            // Resends the same request object, keeping its body and parameters,
                            // with only the Authorization header replaced. _restResponse and the
                            // duration are overwritten and the call is logged again.
                            await ChiamaApiInner(pCancellationToken);

                            // Se anche questa non va bene, usciamo
                            if (!_restResponse.IsSuccessful)
                            {
                                // The error text carries the full log of the request and response,
                                // with masked headers, so callers can report it.
                                string sErrore = "Errore API " + GetLogRequestMessage();
                                _logger.LogError(GetLogRequestMessage());
                                return new CErrorResult<bool>(sErrore);
                            }

                            // Se siamo qua è ok la seconda chiamata...
                        }
                        else
                        {
                            // Here _restResponse still holds the first failed response. The
                            // message includes the refresh helper's own error text.
                            return new CErrorResult<bool>("La chiamata necessita di refresh token, " +
                                                          $"ma il refresh del token è fallito: {lNewTokenR.GetMessage()}");
                        }
                    }
                    else
                    {
                        string sErrore = "Errore API " + GetLogRequestMessage();
                        _logger.LogError(GetLogRequestMessage());
                        return new CErrorResult<bool>(sErrore);
                    }
                }

                // Reached when the first send succeeded or when the resend after a refresh
                // succeeded.
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Covers failures in the helper, the refresh or the logging steps.
                return CUtility.CreaErroreDaEccezione<bool>(ex);
            }
        }

        /// <summary>
        /// Funzione centralizzata per chiamate Api in JSON con body
        /// </summary>
        /// <typeparam name="TRequest">Tipo oggetto da serializzare nel body</typeparam>
        /// <typeparam name="TResponse">Risposta di una chiamata, che ha un risultato all'interno</typeparam>
        /// <returns></returns>
        private async Task<CRisultatoApi<TResponse>> EseguiApiInner<TRequest, TResponse>(string pEndPoint,
             Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken, string pBearerToken = "")
                        where TRequest : class
                        where TResponse : CResponseApiBase, new()
        {
            // Configuro connessione..
            CreaClientERequest(pEndPoint, pHttpMethod);

            // Content-Type
            AggiungiContentTypeJson();

            // Aggiungiamo il token se necessario
            AggiungiBearerTokenSeNecessario();

            // Body
            if (pDatiRequest != null)
                _restRequest.AddJsonBody(pDatiRequest);

            // Chiamo l'api
            CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

            // Elaboro risultato...
            return InterpretaRisultatoApiInner<TResponse>(lEsitoChiamata);
        }

        /// <summary>
        /// Function per eseguire un upload di un file ad un endpoint API
        /// </summary>
        /// <param name="pEndPoint"></param>
        /// <param name="pHttpMethod"></param>
        /// <param name="pPercorsoFile"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        private async Task<CResult<string>> EseguiApiUploadFileInner(string pEndPoint,
             Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken)
        {
            // Exceptions raised before or after the call, such as from building the request,
            // become an error result naming this class.
            try
            {
                // Configuro connessione..
                CreaClientERequest(pEndPoint, pHttpMethod);

                // Aggiungiamo il token se necessario
                AggiungiBearerTokenSeNecessario();

                // Attaches the file under the form field "file". RestSharp then sends the request
                // as multipart form data and reads the file from this path when the request is
                // executed.
                _restRequest.AddFile("file", pPercorsoFile);

                // Chiamo l'api
                CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

                // Elaboro risultato...
                if (lEsitoChiamata.Failure)
                {
                    // The message from ChiamataAPI already holds the logged request and response
                    // text.
                    return new CErrorResult<string>(lEsitoChiamata.GetMessage());
                }

                // Returns the raw body with no deserialization and no StatusCodesOK or NeedContent
                // check. Success is decided only by ChiamataAPI.
                return new CSuccessResult<string>(_restResponse.Content);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex, "", nameof(CRestApiRestSharp));
            }
        }

        /// <summary>
        /// Function centralizzata per chiamate Api con firs parametri nell'url
        /// </summary>
        /// <typeparam name="TResponse"></typeparam>
        /// <param name="pEndPoint"></param>
        /// <param name="pHttpMethod"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pBearerToken"></param>
        /// <returns></returns>
        private async Task<CRisultatoApi<TResponse>> EseguiApiWithParametersInner<TResponse>(string pEndPoint,
             Method pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
                        where TResponse : CResponseApiBase, new()
        {
            // Configuro connessione..
            CreaClientERequest(pEndPoint, pHttpMethod);

            // Aggiungiamo il token se necessario
            AggiungiBearerTokenSeNecessario();

            // Chiamo l'api
            CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

            // Elaboro risultato...
            return InterpretaRisultatoApiInner<TResponse>(lEsitoChiamata);
        }


        /// <summary>
        /// Function centralizzata per chiamate Api con firs parametri nell'url
        /// </summary>
        /// <param name="pEndPoint"></param>
        /// <param name="pHttpMethod"></param>
        /// <param name="pCancellationToken"></param>
        /// <param name="pBearerToken"></param>
        /// <returns></returns>
        private async Task<CResult<string>> EseguiApiWithParametersInner(string pEndPoint,
             Method pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
        {
            // Sends no body and no Content-Type. Any query or form values must be added through
            // AddParameter before this call, and they travel with the reused unsent request.
            try
            {
                // Configuro connessione..
                CreaClientERequest(pEndPoint, pHttpMethod);

                // Aggiungiamo il token se necessario
                AggiungiBearerTokenSeNecessario();

                // Chiamo l'api
                CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

                // Elaboro risultato...
                if (lEsitoChiamata.Failure)
                {
                    return new CErrorResult<string>(lEsitoChiamata.GetMessage());
                }

                // As with upload, the body comes back as a plain string, and only ChiamataAPI's
                // result decides success.
                return new CSuccessResult<string>(_restResponse.Content);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex, "", nameof(CRestApiRestSharp));
            }
        }

        public async Task<CResult<string>> EseguiApiUploadFile(string pEndPoint,
             Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken)
        {
            // Public entry point for uploads, and adds nothing to the inner method.
            return await EseguiApiUploadFileInner(pEndPoint, pHttpMethod, pPercorsoFile, pCancellationToken);
        }

        /// <summary>
        /// Function public per eseguire il download di un file da un endpoint app
        /// </summary>
        /// <typeparam name="TRequest"></typeparam>
        /// <param name="pEndPoint"></param>
        /// <param name="pHttpMethod"></param>
        /// <param name="pDatiRequest"></param>
        /// <param name="pPercorsoFileDestinazione"></param>
        /// <param name="progress">Progress IProgress</param>
        /// <returns></returns>
        public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiDownloadFile<TRequest>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, string pPercorsoFileDestinazione, CancellationToken pCancellationToken, IProgress<int> progress = null) where TRequest : class
        {
            // Configuro connessione..
            CreaClientERequest(pEndPoint, pHttpMethod);

            // Aggiungiamo il token se necessario
            AggiungiBearerTokenSeNecessario();

            // Body
            if (pDatiRequest != null)
                _restRequest.AddJsonBody(pDatiRequest);

            // Chiamo l'api
            CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

            // Elaboro risultato...
            return await InterpretaRisultatoApiInnerDownloadFile<CResponseApiBase>(lEsitoChiamata,
                pPercorsoFileDestinazione, _restClient, pCancellationToken);
        }

        /// <summary>
        /// Esegue chiamata API con parametri nell'URL
        /// </summary>
        public async Task<CRisultatoApi<TResponse>> EseguiApiConParametri<TResponse>(string pEndPoint,
             Method pHttpMethod, CancellationToken pCancellationToken) where TResponse : CResponseApiBase, new()
        {
            // Passes an empty bearer token string. Authorization comes from ApiHelper through
            // AggiungiBearerTokenSeNecessario instead.
            return await EseguiApiWithParametersInner<TResponse>(pEndPoint, pHttpMethod, pCancellationToken, "");
        }

        /// <summary>
        /// Esegue chiamata API con parametri nell'URL
        /// QUesta deve essere utilizzata nel caso di chiamate api che non forniscono una risposta in json.
        /// Successo dell'api: 200.
        /// </summary>
        public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiConParametri(string pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken)
        {
            // Configuro connessione..
            CreaClientERequest(pEndPoint, pHttpMethod);

            // Aggiungiamo il token se necessario
            AggiungiBearerTokenSeNecessario();

            // Chiamo l'api
            CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

            // Elaboro risultato ../..
            return InterpretaRisultatoApiInnerNoDeserialize<CResponseApiBase>(lEsitoChiamata);
        }

        /// <summary>
        /// Esegue chiamata API inviando la request in formato json
        /// QUesta deve essere utilizzata nel caso di chiamate api che non forniscono una risposta strutturata serializzabile.
        /// Successo dell'api: 200.
        /// </summary>
        public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiRichiestaJson<TRequest>(string pEndPoint,
            Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken) where TRequest : class
        {
            // Configuro connessione..
            CreaClientERequest(pEndPoint, pHttpMethod);

            // Content-Type
            AggiungiContentTypeJson();

            // Aggiungiamo il token se necessario
            AggiungiBearerTokenSeNecessario();

            // Body
            if (pDatiRequest != null)
                _restRequest.AddJsonBody(pDatiRequest);

            // Chiamo l'api
            CResult<bool> lEsitoChiamata = await ChiamataAPI(pCancellationToken);

            // Elaboro risultato ../..
            return InterpretaRisultatoApiInnerNoDeserialize<CResponseApiBase>(lEsitoChiamata);
        }

        /// <summary>
        /// Esegue chiamata API con body in formato JSON
        /// </summary>
        /// <typeparam name="TRequest">Tipo oggetto da serializzare nel body</typeparam>
        /// <typeparam name="TResponse">Risposta di una chiamata</typeparam>
        public async Task<CRisultatoApi<TResponse>> EseguiApi<TRequest, TResponse>(string pEndPoint, Method pHttpMethod,
            TRequest pDatiRequest, CancellationToken pCancellationToken)
            where TRequest : class
            where TResponse : CResponseApiBase, new()
        {
            // Public entry point for JSON body calls whose response is deserialized into TResponse
            // items.
            return await EseguiApiInner<TRequest, TResponse>(pEndPoint, pHttpMethod, pDatiRequest, pCancellationToken, "");
        }

        /// <summary>
        /// Crea e configura il client
        /// </summary>
        protected void CreateClient()
        {
            // Client Options per la rest API REST Sharp, v112
            var clientOptions = new RestClientOptions(_baseUrl);

            // Configurazione JSON
            var jsonOptions = new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Include,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.None,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            };

            // Creazione della connessione con il client Json .NET
            this._restClient = new RestClient(clientOptions, configureSerialization: s => s.UseNewtonsoftJson(jsonOptions), useClientFactory: false);

        }

        /// <summary>
        /// Crea e configura la richiesta
        /// </summary>
        protected void CreateRequest()
        {
            // A request not yet sent is reused, so parameters added through AddParameter go with
            // the next call. After a call a new request is started.
            if (_restRequest == null || _requestInviata)
            {
                // A new request is started because none exists or the last one was already sent.
                // Parameters from AddParameter are kept only on an unsent request.
                _restRequest = new RestRequest();
                // Cleared so that later AddParameter calls attach to this request instead of
                // creating another.
                _requestInviata = false;
            }

            // Crezione Path nella rest api
            if (!string.IsNullOrEmpty(_apiVersion))
                _restRequest.Resource = "/" + _apiVersion + "/" + _endPoint;
            else
                _restRequest.Resource = "/" + _endPoint;

            // With ApiVersion "v1" and endpoint "users/5", the path built above is "/v1/users/5".
            // With no version it is "/users/5".
            _restRequest.Method = _httpMethod;

            // AddOrUpdateHeader replaces the key header rather than adding a second one when an
            // unsent request is reused.
            if (!string.IsNullOrEmpty(_apiKey))
                _restRequest.AddOrUpdateHeader(_apiKeyHeaderName, _apiKey);

            // For example, TimeoutInSeconds 30 gives a 30-second timeout on this request only.
            if (_timeoutInSeconds != null)
                _restRequest.Timeout = TimeSpan.FromSeconds(_timeoutInSeconds.Value);
        }

        // --------------------------------------------------------------------------------------------
        /// <summary>
        /// Deserializza
        /// </summary>
        public static CResult<T> Deserializza<T>(string pRisposta)
        {
            // Uses JsonConvert's default settings, not the serializer settings configured on the
            // client in CreateClient.
            try
            {
                //Deserializzo
                T lRispostaDeserializzata = JsonConvert.DeserializeObject<T>(pRisposta);
                // A JSON literal "null" deserializes without error to the default of T and is
                // reported as success.
                return new CSuccessResult<T>(lRispostaDeserializzata);
            }
            catch (Exception e)
            {
                // The message embeds the whole input text and the exception, so large inputs make
                // large messages.
                return new CErrorResult<T>($"Errore imprevisto durante deserializzazione di '{pRisposta}' in '{typeof(T)}': {e}");
            }
        }

        /// <summary>
        /// Written by ChiamaApiInner and read by GetLogRequestMessage.
        /// </summary>
        long _durationMs;
        /// <summary>
        /// Interpreta la risposta
        /// </summary>
        private async Task<CRisultatoApi<TResponse>> InterpretaRisultatoApiInnerDownloadFile<TResponse>(CResult<bool> esitoChiamata, string pPercorsoFileDestinazione, RestClient pRestClient, CancellationToken pCancellationToken) where TResponse : CResponseApiBase, new()
        {
            // Exceptions from the download or the file write are turned into a CRisultatoApi by
            // CreaErroreImprevisto.
            try
            {
                // Verifico delegato e errore
                CRisultatoApi<TResponse> risultato = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                // A non-null result means a missing delegate or an empty body was found, and it is
                // returned as is.
                if (risultato != null)
                    return risultato;

                //Verifico risposta
                if (_statusCodesOK.Contains(this._restResponse.StatusCode))
                {

                    // DownloadDataAsync sends the same request again, so the endpoint is called
                    // twice: once through ChiamataAPI to check the status, then once more to fetch
                    // the bytes written to the destination file.
                    var downloadedBytes = await pRestClient.DownloadDataAsync(_restRequest, pCancellationToken);

                    // Logs the first response again, because the download does not update
                    // _restResponse.
                    _logger.LogMessage(GetLogRequestMessage());

                    //scrittura su file dei dati ricevuti
                    File.WriteAllBytes(pPercorsoFileDestinazione, downloadedBytes);

                    // Printed after the bytes are written, so it appears only when the file was
                    // saved.
                    _logger.LogMessage("File scaricato e salvato in: " + pPercorsoFileDestinazione);


                    // RispostaAPI is an empty list, and Content and RawBytes come from the first
                    // response, not from the bytes saved to disk.
                    CRisultatoApi<TResponse> lRisultato = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, TipoErroreEnum.Nessuno),
                        RispostaAPI = new List<TResponse>(),
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultato;
                }
                else
                {
                    
                    // The Esito for a status outside StatusCodesOK comes from the current
                    // delegate, and no file is written.
                    CRisultatoApi<TResponse> lRisultato = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = this.InterpretaErroriRispostaAPI_Delegate(this._restResponse),
                        RispostaAPI = null,
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultato;
                }
            }
            catch (Exception ex)
            {
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }

        /// <summary>
        /// Interpreta il risultato non deserializzandolo
        /// Molto usata per delete e post che non restituiscono oggetti
        /// </summary>
        private CRisultatoApi<TResponse> InterpretaRisultatoApiInnerNoDeserialize<TResponse>(CResult<bool> esitoChiamata)
            where TResponse : CResponseApiBase, new()
        {
            // Used by the Esegui* variants whose response body is not mapped to objects.
            try
            {
                // Verifico delegato e errore
                CRisultatoApi<TResponse> risultato = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                // A missing delegate or an empty body with NeedContent true ends the
                // interpretation here.
                if (risultato != null)
                    return risultato;

                //Verifico risposta
                if (_statusCodesOK.Contains(this._restResponse.StatusCode))
                {
                    // RispostaAPI stays null, so callers read Content or RawBytes for whatever the
                    // server returned.
                    CRisultatoApi<TResponse> lRisultato = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, TipoErroreEnum.Nessuno),
                        RispostaAPI = null,
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultato;
                }
                else
                {
                    // The current InterpretaErroriRispostaAPI_Delegate builds the error outcome
                    // from the response.
                    CRisultatoApi<TResponse> lRisultato = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = this.InterpretaErroriRispostaAPI_Delegate(this._restResponse),
                        RispostaAPI = null,
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultato;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a custom delegate, becomes an ER_GENERICO
                // result with IsSuccess false.
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }

        /// <summary>
        /// Interpreta risultato...
        /// </summary>
        private CRisultatoApi<TResponse> InterpretaRisultatoApiInner<TResponse>(CResult<bool> esitoChiamata)
                                                                where TResponse : CResponseApiBase, new()
        {
            // IsSuccess in every result copies ChiamataAPI's verdict, while Esito is rebuilt from
            // _restResponse, so the two can differ.
            try
            {
                // Verifico delegato e errore
                CRisultatoApi<TResponse> risultato = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                // For example, a 404 with a body makes ChiamataAPI fail, but the body is not
                // empty, so this returns null. Since 404 is not in StatusCodesOK, the delegate
                // then builds the Esito and IsSuccess is false.
                if (risultato != null)
                    return risultato;

                //Verifico risposta
                if (_statusCodesOK.Contains(this._restResponse.StatusCode))
                {

                    // Deserializzo il risultato. Cerco di capire se è una lista o no
                    List<TResponse> lRisultato;
                    // Produces a list in every case: a JSON array becomes several items, and a
                    // single object becomes one item.
                    bool success = this.DeserializzaRisposta<TResponse>(out lRisultato);

                    // Se non riesco a deserializzare allora estituisco un errore
                    if (!success)
                    {
                        // The logged message carries the full request and response log, so a
                        // mismatch between the JSON and TResponse can be seen.
                        string sErroreInternoClient = $"Errore Deserializzazione api {this._restResponse.Request.Resource}: {GetLogRequestMessage()}";
                        _logger.LogError(sErroreInternoClient);
                        var lRisultatoErr = new CRisultatoApi<TResponse>()
                        {
                            IsSuccess = esitoChiamata.Success,
                            Esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_GENERICO, TipoErroreEnum.Nessuno, sErroreInternoClient),
                            RispostaAPI = null,
                            HttpStatusCode = this._restResponse.StatusCode,
                            Content = this._restResponse.Content,
                            ContentType = this._restResponse.ContentType,
                            RawBytes = this._restResponse.RawBytes
                        };
                        // Esito is ER_GENERICO here, even though IsSuccess may still be true from
                        // ChiamataAPI.
                        return lRisultatoErr;
                    }


                    // The deserialized items go in RispostaAPI, and the raw body stays available
                    // in Content.
                    CRisultatoApi<TResponse> lRisultatoOk = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, TipoErroreEnum.Nessuno),
                        RispostaAPI = lRisultato,
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultatoOk;
                }
                else
                {
                    // A status outside StatusCodesOK is not deserialized. The delegate decides the
                    // outcome.
                    CRisultatoApi<TResponse> lRisultato = new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = this.InterpretaErroriRispostaAPI_Delegate(this._restResponse),
                        RispostaAPI = null,
                        HttpStatusCode = this._restResponse.StatusCode,
                        Content = this._restResponse.Content,
                        ContentType = this._restResponse.ContentType,
                        RawBytes = this._restResponse.RawBytes
                    };
                    return lRisultato;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a custom delegate, becomes an ER_GENERICO
                // result with IsSuccess false.
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }

        /// <summary>
        /// Verifica errori di configurazione e/o chiamata ed eventualmente restituisce l'oggetto completo di risultato
        /// </summary>
        private CRisultatoApi<TResponse> VerificaDelegatoEdErrore<TResponse>(CResult<bool> esitoChiamata)
                                                    where TResponse : CResponseApiBase, new()
        {
            // The delegate is null only if a caller assigned null, because Inizializza installs
            // the default one.
            if (InterpretaErroriRispostaAPI_Delegate == null)
            {
                // The error text names the endpoint so the caller can tell which call had no
                // delegate.
                string errore = "Errore in chiamata API " + this.EndPoint + " - Non è stato definito un delegato per interpretare l'oggetto risposta.";
                _logger.LogError(errore);
                CRisultatoApi<TResponse> risultatoApi = new CRisultatoApi<TResponse>
                {
                    IsSuccess = esitoChiamata.Success,
                    Esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_GENERICO, TipoErroreEnum.Nessuno, errore),
                    RispostaAPI = null,
                    HttpStatusCode = this._restResponse.StatusCode,
                    Content = this._restResponse.Content,
                    ContentType = this._restResponse.ContentType,
                    RawBytes = this._restResponse.RawBytes
                };
                return risultatoApi;
            }

            // This check runs before the status code is examined. With NeedContent true, a 204 or
            // an error status with an empty body both get this generic message built from status
            // and ErrorMessage, and the delegate is not called.
            if (_needContent && string.IsNullOrEmpty(this._restResponse.Content))
            {
                // ErrorMessage carries RestSharp's transport error text when no body was received.
                string errore = $"Errore Api '{this._restResponse.Request.Resource}': status: {this._restResponse.StatusCode} dettagli: {this._restResponse.ErrorMessage}";
                _logger.LogError(errore);
                CRisultatoApi<TResponse> risultatoApi = new CRisultatoApi<TResponse>
                {
                    IsSuccess = esitoChiamata.Success,
                    Esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_GENERICO, TipoErroreEnum.Nessuno, errore),
                    RispostaAPI = null,
                    HttpStatusCode = this._restResponse.StatusCode,
                    Content = this._restResponse.Content,
                    ContentType = this._restResponse.ContentType,
                    RawBytes = this._restResponse.RawBytes
                };
                return risultatoApi;
            }

            // Null tells the caller to go on and examine the status code.
            return null;
        }

        /// <summary>
        /// Chooses between list and single object by the first character of the body. For example,
        /// "[{...},{...}]" yields two items and "{...}" yields one. A body starting with whitespace
        /// before "[" goes to the single-object branch, since StartsWith does not trim.
        /// </summary>
        private bool DeserializzaRisposta<TResponse>(out List<TResponse> pListaRisultati)
                                                                    where TResponse : CResponseApiBase, new()
        {
            bool success = false;
            pListaRisultati = new List<TResponse>();

            // Content is not null here, because VerificaDelegatoEdErrore stops on empty content
            // unless NeedContent is false.
            if (this._restResponse.Content.StartsWith("["))
            {
                // Deserializzo il resultato
                var resDeserializzato = Deserializza<List<TResponse>>(this._restResponse.Content);
                // Only a successful list result is copied into the output list.
                success = resDeserializzato.Success;
                string message = resDeserializzato.GetMessage();
                if (success)
                    pListaRisultati.AddRange(resDeserializzato.Data);
            }
            else
            {
                // Deserializzo il resultato
                var resDeserializzato = Deserializza<TResponse>(this._restResponse.Content);
                success = resDeserializzato.Success;
                string message = resDeserializzato.GetMessage();
                pListaRisultati.Add(resDeserializzato.Data);
            }
            // The return value is what InterpretaRisultatoApiInner uses to choose between a
            // deserialization error and an OK result.
            if (!success)
                return false;


            return true;
        }

        /// <summary>
        /// Crea errore
        /// </summary>
        private CRisultatoApi<TResponse> CreaErroreImprevisto<TResponse>(Exception ex)
                                            where TResponse : CResponseApiBase, new()
        {
            // IsSuccess is always false here. The message names InterpretaRisultatoApiInner even
            // when another interpret method caught the exception.
            CRisultatoApi<TResponse> o = new CRisultatoApi<TResponse>()
            {
                IsSuccess = false,
                Esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_GENERICO, TipoErroreEnum.Nessuno, $"Errore imprevisto in {"InterpretaRisultatoApiInner"} - {ex.ToString()}"),
                RispostaAPI = null,
                HttpStatusCode = this._restResponse.StatusCode,
                Content = this._restResponse.Content,
                ContentType = this._restResponse.ContentType,
                RawBytes = this._restResponse.RawBytes
            };
            return o;
        }

        // ------------------------------------------------------------------------------------------

        /// <summary>
        /// Carica un file json con i dati di test,
        /// per saltare la chiamata all'API e simulare un risultato di cui possiamo controllare
        /// tutti i parametri (verso vero, errore ecc)
        /// </summary>
        public async Task<CResult<T>> CaricaFileJsonDatiTest<T>(string pNomeFileJson)
        {
            // Missing files and read errors are caught below and returned as an error result
            // instead of thrown.
            try
            {
                // Awaits a completed task so the method stays async, while the file is read
                // synchronously.
                await Task.CompletedTask;
                // The file name is resolved against App.GetPathDati(), not the working directory.
                string sJson = File.ReadAllText(Path.Combine(App.GetPathDati(), pNomeFileJson));
                CResult<T> deserializza = Deserializza<T>(sJson);
                if (deserializza.Failure)
                {
                    // Passes on the deserialization message, which contains the whole file text.
                    return new CErrorResult<T>(deserializza.GetMessage());
                }
                return new CSuccessResult<T>(deserializza.Data);
            }
            catch (Exception ex)
            {
                // The message carries the calling function's name from CUtility and the full
                // exception text.
                return new CErrorResult<T>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }
        }

    }
}
