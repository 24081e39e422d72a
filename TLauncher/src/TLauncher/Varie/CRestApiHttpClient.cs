/*
 * Sends JSON, query-string, file-upload and file-download requests to a REST back end and turns
 * each HTTP response into a result for the caller. Every public Esegui method takes the same path:
 * CreateRequest rebuilds the shared request message from base URL, version and endpoint, then
 * Accept, bearer token and body are attached as needed, and ChiamataAPI sends it through a client
 * from the factory and logs the exchange. The response left in _httpResponseMessage is then either
 * converted into a CRisultatoApi by one of the InterpretaRisultato methods or returned as a raw
 * string. Query values set with AddParameter carry into the next call only while the message
 * holding them has not been sent, which _requestInviata tracks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using TLauncher.API;
using TLauncher.API.responses;
using TLauncher.Varie.Logging;
using DalriNixCommon;
using static TLauncher.varie.CRestApiHttpClient;

namespace TLauncher.varie
{

    /// <summary>
    /// Client for the back-office web services. One instance holds a single request message and the
    /// last response, so calls on the same instance must not overlap. Each call builds a new request
    /// message, which keeps the headers of the previous one except the key and Accept headers.
    /// </summary>
    public class CRestApiHttpClient
    {
        //PROPIETA DA IMPOSTARE ALL'ESTERNO IN AMBIENTI DI UTILIZZO DIVERSI
        protected string _baseUrl = "";
        /// <summary>
        /// Version segment put in front of the endpoint path; when empty the endpoint sits directly
        /// under the root.
        /// </summary>
        protected string _apiVersion = "";

        /// <summary>
        /// Sent as the value of the _apiKeyHeaderName header on every request built by
        /// CreateRequest, unless empty.
        /// </summary>
        protected string _apiKey = "";

        /// <summary>
        /// Name of the header carrying the key; the constructor falls back to X-API-KEY-CLIENT when
        /// none is given. Also used to mask the key in logs and to drop it when headers are copied
        /// into a new message.
        /// </summary>
        private string _apiKeyHeaderName = "";

        /// <summary>
        /// A new HttpClient is taken from this factory for each send in ChiamataAPI rather than
        /// being held by the instance.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// The message being prepared for, or last sent by, this instance; CreateRequest replaces
        /// it and copies its headers forward.
        /// </summary>
        private HttpRequestMessage _httpRequestMessage;
        /// <summary>
        /// Set to null before each send, so after a send that threw it stays null and
        /// VerificaDelegatoEdErrore reports the call's error message instead.
        /// </summary>
        private HttpResponseMessage _httpResponseMessage;
        /// <summary>
        /// True from the moment a send starts; it makes AddParameter start a new message and stops
        /// CreateRequest from keeping the old query.
        /// </summary>
        private bool _requestInviata = false;

        /// <summary>
        /// Statuses the interpreters treat as a good answer; other statuses, even 2xx ones such as
        /// 204, are handed to InterpretaErroriRispostaAPI_Delegate.
        /// </summary>
        private List<HttpStatusCode> _statusCodesOK = new List<HttpStatusCode>() { HttpStatusCode.OK, HttpStatusCode.Accepted, HttpStatusCode.Created };

        public HttpRequestMessage HttpRequestMessage
        {
            get { return _httpRequestMessage; }
        }

        public HttpResponseMessage HttpResponseMessage
        {
            get { return _httpResponseMessage; }
        }


        /// <summary>
        /// Replacing the list changes which statuses every later interpretation counts as OK.
        /// </summary>
        public List<HttpStatusCode> StatusCodesOK
        {
            get { return _statusCodesOK; }
            set { _statusCodesOK = value; }
        }

        /// <summary>
        /// Stores the connection settings, creates the logger and, through Inizializza, an empty
        /// request message and the default error interpreter.
        /// </summary>
        public CRestApiHttpClient(IHttpClientFactory httpClientFactory, string pBaseUrl, string pApiVersion = "", string pApiKey = "", string pApiKeyHeaderName = "")
        {
            _httpClientFactory = httpClientFactory;
            _baseUrl = pBaseUrl;
            _apiVersion = pApiVersion;
            _apiKey = pApiKey;
            _apiKeyHeaderName = pApiKeyHeaderName;
            
            if (String.IsNullOrEmpty(_apiKeyHeaderName)) 
            {
                _apiKeyHeaderName = "X-API-KEY-CLIENT";
            }

            // The logger is tagged with the runtime type name, so a derived client logs under its
            // own name.
            _logger = new CLoggerHelper(App, this.GetType().Name);

            Inizializza();
        }

        /// <summary>
        /// A new value takes effect only when CreateRequest next builds a message.
        /// </summary>
        public String BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        /// <summary>
        /// Adds or replaces one query-string value for the next call. A repeated name
        /// overwrites the earlier value. valore must not be null because ToString is called on it.
        /// </summary>
        public void AddParameter(String nome, Object valore)
        {

            // A message that was already sent is not reused, so parameters from the previous call
            // are not sent again.
            if (_httpRequestMessage == null || _requestInviata)
            {
                CreateRequest();
            }

            // The query is parsed into a name/value collection, so setting the same name twice
            // keeps only the last value: AddParameter("page", 2) then AddParameter("page", 3)
            // leaves page=3.
            UriBuilder uriBuilder = new UriBuilder(_httpRequestMessage.RequestUri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            query[nome] = valore.ToString();
            // Rewriting the query through the collection URL-encodes the values.
            uriBuilder.Query = query.ToString();

            // CreateRequest copies this query into the next message as long as it is not sent
            // first, so parameters must be added before the Esegui call that should carry them.
            _httpRequestMessage.RequestUri = uriBuilder.Uri;
        }
        private bool _alwaysMultiPartFormData = false;
        public bool AlwaysMultiPartFormData
        {
            get { return _alwaysMultiPartFormData; }
            set { _alwaysMultiPartFormData = value; }
        }

        private string _endPoint;
        public string EndPoint
        {
            get { return _endPoint; }
            set { _endPoint = value; }
        }
        private HttpMethod _httpMethod;
        public HttpMethod MetodoHttp
        {
            get { return _httpMethod; }
            set { _httpMethod = value; }
        }

        /// <summary>
        /// Also restores the default error interpreter, replacing any delegate a caller had set.
        /// </summary>
        public void Inizializza()
        {
            _httpRequestMessage = new HttpRequestMessage();
            InterpretaErroriRispostaAPI_Delegate = new DelegatoInterpretaErroriRispostaAPI(DefaultInterpretaErroriRispostaAPI);
        }

        /// <summary>
        /// Each access asks CContestoApplicazione.GetInstance for the context, which the
        /// constructor hands to the logger.
        /// </summary>
        protected CContestoApplicazione App
        {
            get
            {
                return CContestoApplicazione.GetInstance();
            }
        }

        #region LOGGING

        /// <summary>
        /// Compared with the string length of the response body, so the limit counts characters: 5
        /// × 1024 × 1024 = 5,242,880.
        /// </summary>
        private const int MAX_LOG_CONTENT_SIZE = 1024*1024*5; // 5 MB

        protected readonly CLoggerHelper _logger;

        public double MaxLogContentSizeInMB
        {
            get
            {
                // 5,242,880 / 1024 / 1024 gives 5, the figure shown in the log text that replaces
                // an oversized body.
                return (double)MAX_LOG_CONTENT_SIZE / 1024 / 1024;
            }
        }


        #endregion

        

        #region GESTIONE DELEGATI DI DESERIALIZZAZIONE E INTERPRETAZIONE RISPOSTA

        /// <summary>
        /// Turns a response whose status is not in StatusCodesOK into the Esito of the result.
        /// </summary>
        public delegate CEsitoOperazione DelegatoInterpretaErroriRispostaAPI(HttpResponseMessage response);

        public DelegatoInterpretaErroriRispostaAPI InterpretaErroriRispostaAPI_Delegate { get; set; }

        /// <summary>
        /// Puts the request URI and the response body text into one KO message, with no attempt to
        /// read error fields from the body.
        /// </summary>
        private CEsitoOperazione DefaultInterpretaErroriRispostaAPI(HttpResponseMessage response)
        {

            // Reads the body synchronously with .Result, blocking until the content is available.
            return new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, $"{response.RequestMessage.RequestUri} {response.Content.ReadAsStringAsync().Result}");
        }

        #endregion

        /// <summary>
        /// Case-insensitive match on the key header and Authorization; used only to mask those
        /// values in the log.
        /// </summary>
        private bool IsHeaderRiservato(string pNomeHeader)
        {
            return String.Equals(pNomeHeader, _apiKeyHeaderName, StringComparison.OrdinalIgnoreCase)
                || String.Equals(pNomeHeader, "Authorization", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the text for one exchange: request and response are serialized to indented JSON
        /// with the measured duration in front.
        /// </summary>
        private string GetLogRequestMessage()
        {
            // Header values are joined with commas, and the key and Authorization values are
            // replaced by three asterisks.
            var requestLog = new
            {
                _httpRequestMessage.RequestUri,
                Method = _httpRequestMessage.Method.ToString(),
                Headers = _httpRequestMessage.Headers.ToDictionary(h => h.Key, h => IsHeaderRiservato(h.Key) ? "***" : string.Join(", ", h.Value)),
                Content = _httpRequestMessage.Content?.ReadAsStringAsync().Result
            };

            // A response without content logs as an empty string instead of failing.
            string responseContent = _httpResponseMessage.Content?.ReadAsStringAsync().Result ?? "";
            if(responseContent.Length > MAX_LOG_CONTENT_SIZE)
            {
                responseContent = $"CONTENUTO TROPPO LUNGO ({MaxLogContentSizeInMB} Mb.), NON VISUALIZZABILE NEL LOG!!";
            }

            // Response headers are written out in full; masking applies only to request headers.
            var responseLog = new
            {
                _httpResponseMessage.StatusCode,
                Content = responseContent,
                Headers = _httpResponseMessage.Headers.ToDictionary(h => h.Key, h => string.Join(", ", h.Value)),
                _httpResponseMessage.RequestMessage.RequestUri,           
                _httpResponseMessage.ReasonPhrase
            };


            // Uses the _durationMs of the last ChiamataAPI, so it is meaningful only after a send.
            return $"Request completed in {_durationMs} ms\n\n" +
                $"Request: {Newtonsoft.Json.JsonConvert.SerializeObject(requestLog, Newtonsoft.Json.Formatting.Indented)}\n\n" +
                $"Response: {Newtonsoft.Json.JsonConvert.SerializeObject(responseLog, Newtonsoft.Json.Formatting.Indented)}";
        }

        /// <summary>
        /// Stores endpoint and method in the fields CreateRequest reads and rebuilds the message;
        /// the HttpClient itself is made later, in ChiamataAPI.
        /// </summary>
        private void CreaClientERequest(string pEndPoint, HttpMethod pHttpMethod)
        {
            _endPoint = pEndPoint;
            _httpMethod = pHttpMethod;
            CreateRequest();
        }

        /// <summary>
        /// Adds an Accept header for JSON; CreateRequest drops Accept when copying headers, so
        /// repeated calls do not pile up values.
        /// </summary>
        private void AggiungiContentTypeJson()
        {
            _httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// An empty token leaves in place whatever Authorization header CreateRequest copied from
        /// the previous message.
        /// </summary>
        private void AggiungiBearerTokenSeNecessario(string pBearerToken)
        {
            if (!String.IsNullOrEmpty(pBearerToken))
            {
                _httpRequestMessage.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", pBearerToken);
            }
        }

        /// <summary>
        /// A new message is created on each call, keeping the earlier headers except the key and
        /// Accept headers, and the query of a message not yet sent. Only the URI, the method and
        /// the key header are set here.
        /// </summary>
        protected void CreateRequest()
        {
            // The old message is kept to copy its headers and, if not yet sent, its query.
            HttpRequestMessage richiestaPrecedente = _httpRequestMessage;
            _httpRequestMessage = new HttpRequestMessage();
            if (richiestaPrecedente != null)
            {
                foreach (var header in richiestaPrecedente.Headers)
                {
                    // Key and Accept are skipped because they are added again below and by
                    // AggiungiContentTypeJson; other headers, Authorization included, carry over.
                    if (!String.Equals(header.Key, _apiKeyHeaderName, StringComparison.OrdinalIgnoreCase)
                        && !String.Equals(header.Key, "Accept", StringComparison.OrdinalIgnoreCase))
                    {
                        // TryAddWithoutValidation takes the header values as they are, without
                        // parsing them again.
                        _httpRequestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }

            // The base URL supplies scheme, host and port; its path is replaced further down.
            UriBuilder uriBuilder = new UriBuilder(_baseUrl);
            // A query built by AddParameter on an unsent message is kept; after a send the new
            // message starts with none.
            if (richiestaPrecedente != null && !_requestInviata)
                uriBuilder.Query = richiestaPrecedente.RequestUri.Query.TrimStart('?');
            // The fresh message counts as unsent until ChiamataAPI sends it.
            _requestInviata = false;

            if (!String.IsNullOrEmpty(_apiVersion))
            {
                // Setting Path replaces any path in the base URL: with version "v3" and endpoint
                // "messages", a base URL ending in /api still yields the path /v3/messages.
                uriBuilder.Path = "/" + _apiVersion + "/" + _endPoint; // /v3/messages
            }
            else
            {
                uriBuilder.Path = "/" + _endPoint;
            }

            // Method can be null here if it was never set, since _httpMethod has no default in
            // this class.
            _httpRequestMessage.RequestUri = uriBuilder.Uri;
            _httpRequestMessage.Method = _httpMethod;

            // With an empty key no key header is sent.
            if (!String.IsNullOrEmpty(_apiKey))
            {
                _httpRequestMessage.Headers.Add(_apiKeyHeaderName, _apiKey);
            }
        }

        /// <summary>
        /// Durata chiamata in MS
        /// </summary>
        private long _durationMs = 0;

        /// <summary>
        /// Sends the current message once, records timing and response, and reports failure for a
        /// thrown exception or a status outside 200–299.
        /// </summary>
        private async Task<CResult<bool>> ChiamataAPI(CancellationToken pCancellationToken)
        {
            try
            {
                // Clearing the old response first means a failed send never leaves the previous
                // call's response to be interpreted.
                _httpResponseMessage = null;
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Set before sending so that even a send that throws counts as sent for
                // AddParameter and CreateRequest.
                _requestInviata = true;
                _httpResponseMessage = await _httpClientFactory.CreateClient().SendAsync(_httpRequestMessage, pCancellationToken);

                sw.Stop();
                // Elapsed time covers only SendAsync, not the logging or the interpretation that
                // follow.
                _durationMs = sw.ElapsedMilliseconds;

                // Every exchange is logged in full, successful or not, with reserved request
                // headers masked.
                _logger.LogMessage($"{_httpRequestMessage.RequestUri} {GetLogRequestMessage()}", "ChiamataAPI");


                // IsSuccessStatusCode accepts 200–299; the response stays in the field, so the
                // interpreters can still turn a failed status into an Esito through the delegate.
                if (!_httpResponseMessage.IsSuccessStatusCode)
                {
                    string msgErrore = $"Errore API " + GetLogRequestMessage();
                    _logger.LogError(GetLogRequestMessage());
                    return new CErrorResult<bool>(msgErrore);
                }

                return new CSuccessResult<bool>(true);
            }

            catch (Exception ex)
            {
                // Exceptions from the send, including cancellation, become an error result;
                // _httpResponseMessage stays null.
                return CUtility.CreaErroreDaEccezione<bool>(ex);
            }
        }


        /// <summary>
        /// JSON request, JSON response: builds the message with Accept JSON and optional bearer
        /// token, serializes the body if there is one, sends it and deserializes the answer into a
        /// list of TResponse.
        /// </summary>
        private async Task<CRisultatoApi<TResponse>> EseguiApiInner<TRequest, TResponse>(String pEndPoint, HttpMethod pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken, string pBearerToken = "")
            where TRequest : class
            where TResponse : CResponseApiBase, new()
        {

            CreaClientERequest(pEndPoint, pHttpMethod);
            AggiungiContentTypeJson();
            AggiungiBearerTokenSeNecessario(pBearerToken);

            // A null payload sends no body, which suits GET calls.
            if (pDatiRequest != null)
            {
                //Creates a new StringContent with the given serialized body and a MIME type of application/json.
                _httpRequestMessage.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(pDatiRequest), Encoding.UTF8, "application/json");//CONTENT-TYPE header
            }

            CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

            // Interpretation reads _httpResponseMessage, so nothing may run another call on this
            // instance between the send and here.
            return InterpretaRisultatoApiInner<TResponse>(esitoChiamata);
        }
        /// <summary>
        /// Posts one file as multipart/form-data and returns the raw response body as a string.
        /// </summary>
        private async Task<CResult<string>> EseguiApiUploadFileInner(String pEndPoint, HttpMethod pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken, string pBearerToken = "")
        {
            try
            {

                CreaClientERequest(pEndPoint, pHttpMethod);

                AggiungiBearerTokenSeNecessario(pBearerToken);

                
                // No Accept header is added here, unlike the JSON calls.
                MultipartFormDataContent formData = new MultipartFormDataContent();

                // Aggiunta del file
                var fileStream = File.OpenRead(pPercorsoFile);
                var fileContent = new StreamContent(fileStream);
                
                // The part is named "file" and carries only the file name of the path, not its
                // folders.
                formData.Add(fileContent, "file", Path.GetFileName(pPercorsoFile));

                _httpRequestMessage.Content = formData;


                CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

                // The error message from ChiamataAPI is passed on and the body is not read.
                if(esitoChiamata.Failure)
                {
                    return new CErrorResult<string>(esitoChiamata.GetMessage());
                }

                var content = await _httpResponseMessage.Content.ReadAsStringAsync();

                return new CSuccessResult<string>(content);

            }
            catch (Exception ex)
            {
                // A missing or unreadable file throws from File.OpenRead and ends up here as an
                // error result.
                return CUtility.CreaErroreDaEccezione<string>(ex, "", nameof(CRestApiHttpClient));
            }          
        }

        /// <summary>
        /// For calls driven only by query parameters set with AddParameter: no body and no Accept
        /// header, but the response is still deserialized as JSON into TResponse.
        /// </summary>
        private async Task<CRisultatoApi<TResponse>> EseguiApiWithParametersInner<TResponse>(String pEndPoint, HttpMethod pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
            where TResponse : CResponseApiBase, new()
        {

            CreaClientERequest(pEndPoint, pHttpMethod);

            AggiungiBearerTokenSeNecessario(pBearerToken);


            CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

            return InterpretaRisultatoApiInner<TResponse>(esitoChiamata);
        }


        /// <summary>
        /// Same request as the generic overload, but the body of a successful send is returned as
        /// raw text with no deserialization.
        /// </summary>
        private async Task<CResult<string>> EseguiApiWithParametersInner(String pEndPoint, HttpMethod pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
        {
            try
            {
                CreaClientERequest(pEndPoint, pHttpMethod);

                AggiungiBearerTokenSeNecessario(pBearerToken); 

                CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

                // A send that threw or got a status outside 200–299 returns only the message from
                // ChiamataAPI.
                if(esitoChiamata.Failure)
                {
                    return new CErrorResult<string>(esitoChiamata.GetMessage());
                }

                var content = await _httpResponseMessage.Content.ReadAsStringAsync();

                return new CSuccessResult<string>(content);
            }         
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex, "", nameof(CRestApiHttpClient));
            }                                        
        }

        /// <summary>
        /// Passes straight through to EseguiApiUploadFileInner.
        /// </summary>
        public async Task<CResult<string>> EseguiApiUploadFile(String pEndPoint, HttpMethod pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken, string pBearerToken = "")
        {
            return await EseguiApiUploadFileInner(pEndPoint, pHttpMethod, pPercorsoFile, pCancellationToken, pBearerToken);
        }

        /// <summary>
        /// Sends an optional JSON body and writes the response bytes to pPercorsoFileDestinazione;
        /// the result carries status and content type but no deserialized items.
        /// </summary>
        public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiDownloadFile<TRequest>(String pEndPoint, HttpMethod pHttpMethod, TRequest pDatiRequest, string pPercorsoFileDestinazione, CancellationToken pCancellationToken, string pBearerToken = "") where TRequest : class
        {
            CreaClientERequest(pEndPoint, pHttpMethod);

            AggiungiBearerTokenSeNecessario(pBearerToken); 

            if (pDatiRequest != null)
            {
                //Creates a new StringContent with the given serialized body and a MIME type of application/json.

                _httpRequestMessage.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(pDatiRequest), Encoding.UTF8, "application/json");//CONTENT-TYPE header
            }

            CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

            // The write to disk happens inside the interpreter, only for a status listed in
            // StatusCodesOK.
            return await InterpretaRisultatoApiInnerDownloadFile<CResponseApiBase>(esitoChiamata, pPercorsoFileDestinazione, pCancellationToken);
        }


        /// <summary>
        /// Add the query values with AddParameter before calling this, while the message is unsent.
        /// </summary>
        public async Task<CRisultatoApi<TResponse>> EseguiApiConParametri<TResponse>(String pEndPoint, HttpMethod pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
            where TResponse : CResponseApiBase, new()
        {           
            return await EseguiApiWithParametersInner<TResponse>(pEndPoint, pHttpMethod, pCancellationToken, pBearerToken);
        }

        /// <summary>
        /// Like EseguiApi, but the response is not deserialized: RispostaAPI stays null and the
        /// caller reads the body from Content.
        /// </summary>
        public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiRichiestaJsonRispostaString<TRequest>(String pEndPoint, HttpMethod pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken, string pBearerToken = "") where TRequest : class
        {

            CreaClientERequest(pEndPoint, pHttpMethod);
            AggiungiContentTypeJson();
            AggiungiBearerTokenSeNecessario(pBearerToken);

            if (pDatiRequest != null)
            {
                //Creates a new StringContent with the given serialized body and a MIME type of application/json.
                _httpRequestMessage.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(pDatiRequest), Encoding.UTF8, "application/json");//CONTENT-TYPE header
            }

            CResult<bool> esitoChiamata = await ChiamataAPI(pCancellationToken);

            return InterpretaRisultatoApiInnerNoDeserialize<CResponseApiBase>(esitoChiamata);
        }

        /// <summary>
        /// Entry point for JSON calls; TResponse must derive from CResponseApiBase and have a
        /// parameterless constructor.
        /// </summary>
        public async Task<CRisultatoApi<TResponse>> EseguiApi<TRequest, TResponse>(String pEndPoint, HttpMethod pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken, string pBearerToken = "")
                where TRequest : class
                where TResponse : CResponseApiBase, new()
        {            
            return await EseguiApiInner<TRequest, TResponse>(pEndPoint, pHttpMethod, pDatiRequest, pCancellationToken, pBearerToken);
        }



        /// <summary>
        /// Checks the response, then saves the body to the destination path when its status is
        /// listed in StatusCodesOK, else builds the Esito with the error delegate.
        /// </summary>
        private async Task<CRisultatoApi<TResponse>> InterpretaRisultatoApiInnerDownloadFile<TResponse>(CResult<bool> esitoChiamata, string pPercorsoFileDestinazione, CancellationToken pCancellationToken)
           where TResponse : CResponseApiBase, new()
        {
            try
            {
                // An empty body counts as an error in this check, so a zero-length download
                // returns KO and no file is written.
                var delegatoError = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                if(delegatoError != null)
                {
                    return delegatoError;
                }

                if (_statusCodesOK.Contains(_httpResponseMessage.StatusCode))
                {                                 
                    // The whole body is held in memory before being written, so its size is
                    // limited by available memory.
                    byte[] fileBytes = await _httpResponseMessage.Content.ReadAsByteArrayAsync();

                    // File.WriteAllBytes on the next line overwrites any existing file at the
                    // destination.
                    _logger.LogMessage(GetLogRequestMessage());

                    // Salvataggio del file
                    File.WriteAllBytes(pPercorsoFileDestinazione, fileBytes);

                    _logger.LogMessage("File scaricato e salvato in: " + pPercorsoFileDestinazione);


                    // On success RispostaAPI is an empty list, not null.
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_OK, TipoErroreEnum.NON_DEFINITO, ""),
                        RispostaAPI = new List<TResponse> { },
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null
                    };
                }
                else
                {
                    // IsSuccess mirrors ChiamataAPI, so a 2xx status missing from StatusCodesOK
                    // gives IsSuccess true with an Esito from the delegate.
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = InterpretaErroriRispostaAPI_Delegate(_httpResponseMessage),
                        RispostaAPI = null,
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null
                    };
                }



            }
            catch (Exception ex)
            {
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }

        /// <summary>
        /// Sorts the response into OK or error like InterpretaRisultatoApiInner, but never parses
        /// the body.
        /// </summary>
        private CRisultatoApi<TResponse> InterpretaRisultatoApiInnerNoDeserialize<TResponse>(CResult<bool> esitoChiamata)
          where TResponse : CResponseApiBase, new()
        {
            try
            {
                var delegatoError = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                if (delegatoError != null)
                {
                    return delegatoError;
                }

                if (_statusCodesOK.Contains(_httpResponseMessage.StatusCode))
                {                   
                    // RispostaAPI is null even on success, so callers must use Content.
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_OK, TipoErroreEnum.NON_DEFINITO, ""),
                        RispostaAPI = null,
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null
                    };
                }
                else
                {
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = InterpretaErroriRispostaAPI_Delegate(_httpResponseMessage),
                        RispostaAPI = null,
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null
                    };
                }



            }
            catch (Exception ex)
            {
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }

        /// <summary>
        /// Shared interpreter for JSON answers: first the common checks, then deserialization for a
        /// listed status, or the error delegate for any other.
        /// </summary>
        private CRisultatoApi<TResponse> InterpretaRisultatoApiInner<TResponse>(CResult<bool> esitoChiamata)
            where TResponse : CResponseApiBase, new()
        {
            try
            {
                var delegatoError = VerificaDelegatoEdErrore<TResponse>(esitoChiamata);
                if(delegatoError != null)
                {
                    return delegatoError;
                }

                if (_statusCodesOK.Contains(_httpResponseMessage.StatusCode))
                {

                    // Returns null when the body cannot be parsed as TResponse.
                    List<TResponse> rispostaDeserializzata = DeserializzaRisposta<TResponse>();

                    // Parse failure on a listed status gives a KO Esito while IsSuccess can still
                    // be true, because IsSuccess reflects only the transport result.
                    if (rispostaDeserializzata == null)
                    {
                        string msgErrore = $"Errore Deserializzazione api {_httpResponseMessage.RequestMessage.RequestUri}: {GetLogRequestMessage()}"; 
                        _logger.LogError(msgErrore);
                        return new CRisultatoApi<TResponse>()
                        {
                            IsSuccess = esitoChiamata.Success,
                            Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, msgErrore),
                            RispostaAPI = null,
                            HttpStatusCode = _httpResponseMessage.StatusCode,
                            Content = _httpResponseMessage.Content.ContentToString(),
                            ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                            RawBytes = null

                        };
                    }
                    // The OK path: the parsed items plus raw content, status and content type.
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_OK, TipoErroreEnum.NON_DEFINITO, ""),
                        RispostaAPI = rispostaDeserializzata,
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null


                    };
                }
                else
                {

                    // Example: a 404 with a body reaches here with IsSuccess false and an Esito
                    // built by the delegate from that body.
                    return new CRisultatoApi<TResponse>()
                    {
                        IsSuccess = esitoChiamata.Success,
                        Esito = InterpretaErroriRispostaAPI_Delegate(_httpResponseMessage),
                        RispostaAPI = null,
                        HttpStatusCode = _httpResponseMessage.StatusCode,
                        Content = _httpResponseMessage.Content.ContentToString(),
                        ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                        RawBytes = null


                    };


                }



            }
            catch (Exception ex)
            {
                // Any exception during interpretation, for example from the error delegate,
                // becomes a KO result rather than reaching the caller.
                return CreaErroreImprevisto<TResponse>(ex);
            }
        }


        /// <summary>
        /// Returns null when processing may continue. Otherwise it returns a KO result for a
        /// missing response, a missing delegate or an empty response body.
        /// </summary>
        private CRisultatoApi<TResponse> VerificaDelegatoEdErrore<TResponse>(CResult<bool> esitoChiamata)
            where TResponse : CResponseApiBase, new()
        {
            // No response at all means the send itself threw; the message of that error is
            // reported.
            if (_httpResponseMessage == null)
            {
                return new CRisultatoApi<TResponse>()
                {
                    IsSuccess = false,
                    Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, esitoChiamata.GetMessage()),
                    RispostaAPI = null,
                    HttpStatusCode = default,
                    Content = null,
                    ContentType = null,
                    RawBytes = null
                };
            }

            // A null delegate can only come from a caller setting
            // InterpretaErroriRispostaAPI_Delegate to null, since Inizializza sets the default.
            if (InterpretaErroriRispostaAPI_Delegate == null)
            {
                string msgErrore = $"Errore in chiamata API " + EndPoint + " - Non è stato definito un delegato per interpretare l'oggetto risposta.";
                _logger.LogError(msgErrore);
                return new CRisultatoApi<TResponse>()
                {
                    IsSuccess = esitoChiamata.Success,
                    Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, msgErrore),
                    RispostaAPI = null,
                    HttpStatusCode = _httpResponseMessage.StatusCode,
                    Content = _httpResponseMessage.Content.ContentToString(),
                    ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                    RawBytes = null


                };
            }

            // Checked before the status list, so an empty body is KO for any status: a 204 No
            // Content ends here.
            if (String.IsNullOrEmpty(_httpResponseMessage.Content.ReadAsStringAsync().Result))
            {
                string msgErrore = $"Errore Api '{_httpResponseMessage.RequestMessage.RequestUri}': status: {_httpResponseMessage.StatusCode} dettagli: {_httpResponseMessage.ReasonPhrase}";
                _logger.LogError(msgErrore);
                return new CRisultatoApi<TResponse>()
                {
                    IsSuccess = esitoChiamata.Success,
                    Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, msgErrore),
                    RispostaAPI = null,
                    HttpStatusCode = _httpResponseMessage.StatusCode,
                    Content = _httpResponseMessage.Content.ContentToString(),
                    ContentType = _httpResponseMessage.Content.Headers.ContentType?.ToString(),
                    RawBytes = null


                };
            }

            // Null tells the caller that response, delegate and body are all present.
            return null;
        }



        /// <summary>
        /// Wraps the answer in a list either way: "[{…},{…}]" gives two items and "{…}" gives one.
        /// </summary>
        private List<TResponse> DeserializzaRisposta<TResponse>()
            where TResponse : CResponseApiBase, new()
        {
           
            bool esitoDeserializzazione = false;

            List<TResponse> listaRisposte = new List<TResponse>();

            // Only a body whose first character is "[" is read as an array; leading whitespace
            // sends it down the single-object path.
            if (_httpResponseMessage.Content.ReadAsStringAsync().Result.StartsWith("["))
            {
                CResult<List<TResponse>> listaRisposteArray = Deserializza<List<TResponse>>(_httpResponseMessage.Content.ReadAsStringAsync().Result);

                esitoDeserializzazione = listaRisposteArray.Success;

                string msgErrore = listaRisposteArray.GetMessage();

                listaRisposte.AddRange(listaRisposteArray.Data);
            }
            else
            {

                CResult<TResponse> risposta = Deserializza<TResponse>(_httpResponseMessage.Content.ReadAsStringAsync().Result);

                esitoDeserializzazione = risposta.Success;

                string msgErrore = risposta.GetMessage();

                listaRisposte.Add(risposta.Data);
            }


            // Only the success flag of the parse decides; its message is read but not returned.
            if (!esitoDeserializzazione)
            {
                return null;
            }

            return listaRisposte;
        }         

        /// <summary>
        /// The message always names InterpretaRisultatoApiInner, whichever interpreter caught the
        /// exception.
        /// </summary>
        private CRisultatoApi<TResponse> CreaErroreImprevisto<TResponse>(Exception ex)
            where TResponse : CResponseApiBase, new()
        {
            // ex.ToString includes the stack trace, so the Esito text can be long.
            string strErrore = nameof(InterpretaRisultatoApiInner) + " - " + ex.ToString();

            return new CRisultatoApi<TResponse>()
            {
                IsSuccess = false,
                Esito = new CEsitoOperazione(EsitoOperazioneEnum.ESITO_KO, TipoErroreEnum.NON_DEFINITO, $"Errore imprevisto in {strErrore}")
                ,
                RispostaAPI = null,
                HttpStatusCode = _httpResponseMessage?.StatusCode ?? default,
                Content = _httpResponseMessage?.Content.ContentToString(),
                ContentType = _httpResponseMessage?.Content.Headers.ContentType?.ToString(),
                RawBytes = null

            }; ;
        }


        /// <summary>
        /// Public and static, so it can parse any JSON text with Newtonsoft.Json without an
        /// instance.
        /// </summary>
        public static CResult<T> Deserializza<T>(String pRisposta)
        {

            try
            {
                T risposta = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(pRisposta);
                return new CSuccessResult<T>(risposta);
            }
            catch (Exception ex)
            {
                // The error text contains the whole input and the target type, so a large body
                // makes a large message.
                return new CErrorResult<T>($"Errore imprevisto durante deserializzazione di '{pRisposta}' in '{typeof(T)}': {ex}"); 
            }

        }


    }
}
