/*
 * Wraps RestSharp to send JSON, parameter, upload and download calls to one base URL and turn each
 * reply into a CRisultatoApi or CResult. Each public call builds a new RestClient and reuses any
 * request not yet sent, so values added earlier through AddParameter, AddHeader or
 * AddFileParameter travel with it. It then sets the resource path, API key, timeout and optional
 * bearer token and runs ChiamataAPI. ChiamataAPI executes the request, logs a redacted request and
 * response dump, and may refresh the token once and retry. CreaCRisultatoApi then sorts the
 * response into network error, missing content, accepted status, or error passed to the injected
 * delegate. Request, response, timing and flags live in instance fields shared by every call on
 * the same instance.
 */
using RestSharp;
using Serilog;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using TLauncher.API;
using TLauncher.API.responses;
using TLauncher.GestioneUtenti;
using TLauncher.Varie.Logging;
using DalriNixCommon;

namespace TLauncher.varie
{
  public class CApiClientRS : IApiClient, IDisposable
  {
    /// <summary>
    /// Bodies longer than this many characters (5 * 1024 * 1024 = 5,242,880) are replaced by a
    /// placeholder in the log; the check uses string Length, which counts UTF-16 chars, not bytes.
    /// </summary>
    private const int MAX_LOG_CONTENT_SIZE = 5 * 1024 * 1024;

    #region Private Fields
    private bool _disposed = false;
    private RestClient? _restClient;
    private RestRequest? _restRequest;
    private RestResponse? _restResponse;
    private DelegatoInterpretaErroriRispostaAPI? _InterpretaErroriRispostaAPI_Delegate;
    private string _endPoint;
    private Method _httpMethod;
    private long _durationMs;
    /// <summary>
    /// Set true as soon as a request is executed; the next AddParameter, AddHeader,
    /// AddFileParameter or CreateRequest then starts a new RestRequest instead of appending to the
    /// one already sent.
    /// </summary>
    private bool _requestInviata = false;
    #endregion

    #region Protected Properties
    protected string _baseUrl { get; set; } = "";
    protected string _apiVersion { get; set; } = "";
    protected string _apiKey { get; set; } = "";
    protected string _apiKeyHeaderName { get; set; } = "";
    /// <summary>
    /// When true, CreaCRisultatoApi reports an empty body as an error even when the status code is
    /// one of StatusCodesOK.
    /// </summary>
    protected bool _needContent { get; set; } = true;
    /// <summary>
    /// Per-request timeout read by CreateRequest; null there means 100 seconds.
    /// </summary>
    protected double? _timeoutInSeconds { get; set; }
    private bool _alwaysMultiPartFormData { get; set; } = false;
    private bool _needBearerToken { get; set; } = false; // true per le chiamate che richiedono l'utente loggato
    #endregion

    #region Properties
    public CApiServer ApiServer { get; set; }
    #endregion

    /// <summary>
    /// Turns a response whose status code is not in StatusCodesOK into the CEsitoOperazione stored
    /// on the result; CreaCRisultatoApi calls it only after the network, missing-delegate and
    /// empty-content checks pass.
    /// </summary>
    public delegate CEsitoOperazione DelegatoInterpretaErroriRispostaAPI(RestResponse response);

    #region Public Properties
    /// <summary>
    /// Status codes treated as accepted by CreaCRisultatoApi: 200, 202, 201 and 204. If null is set
    /// through StatusCodesOK, the Contains check there throws and its catch returns an
    /// unexpected-error result.
    /// </summary>
    private List<HttpStatusCode>? _statusCodesOK = [HttpStatusCode.OK, HttpStatusCode.Accepted, HttpStatusCode.Created, HttpStatusCode.NoContent];
    public List<HttpStatusCode>? StatusCodesOK { get => _statusCodesOK; set => _statusCodesOK = value; }
    protected CLoggerHelper _logger { get; init; }
    public string ApiVersion { get => _apiVersion; set => _apiVersion = value; }
    public string BaseUrl { get => _baseUrl; set => _baseUrl = value; }
    public string ApiKey { get => _apiKey; set => _apiKey = value; }
    public string ApiKeyHeaderName { get => _apiKeyHeaderName; set => _apiKeyHeaderName = value; }
    public bool NeedContent { get => _needContent; set => _needContent = value; }
    public double? TimeoutInSeconds { get => _timeoutInSeconds; set => _timeoutInSeconds = value; }
    #endregion

    #region Constructor and Initialization
    /// <summary>
    /// Creates the first RestRequest at the end, so AddParameter and the other builder methods can
    /// be called before the first API call.
    /// </summary>
    public CApiClientRS(string pBaseUrl, DelegatoInterpretaErroriRispostaAPI pDelegatoGestisciErrori, string pApiVersion = "", string pApiKey = "", string pApiKeyHeaderName = "")
    {
      _baseUrl = pBaseUrl;
      _apiVersion = pApiVersion;
      _apiKey = pApiKey;
      _apiKeyHeaderName = pApiKeyHeaderName;

      // An empty or null header name falls back to X-API-KEY-CLIENT, which CreateRequest uses for
      // the key and GetLogRequestMessage masks in the log.
      if (string.IsNullOrEmpty(_apiKeyHeaderName)) _apiKeyHeaderName = "X-API-KEY-CLIENT";

      // Tagged with the runtime type name, so a derived client logs under its own class name.
      _logger = new CLoggerHelper(App, this.GetType().Name);
      _InterpretaErroriRispostaAPI_Delegate = pDelegatoGestisciErrori;
      Inizializza();
    }
    /// <summary>
    /// Turns on bearer authentication for every later call on this instance; nothing in this class
    /// sets the flag back to false. The tokens themselves are held by ApiServer, which
    /// AggiungiBearerTokenSeNecessario reads when each request is built.
    /// </summary>
    public void SetBearerTokenERefreshToken(string pBearerToken, string pRefreshToken)
    {
      _needBearerToken = true;
      ApiServer.SetBearerTokenERefresh(pBearerToken, pRefreshToken);
    }
    public void SetBearerTokenERefreshToken(CAuthTokens pTokens)
    {
      this.SetBearerTokenERefreshToken(pTokens.AccessToken, pTokens.RefreshToken);
    }
    /// <summary>
    /// If the last request was already sent a new one is started first, so parameters from a
    /// finished call never carry over into the next.
    /// </summary>
    public void AddParameter(string nome, object valore, ParameterType tipo = ParameterType.GetOrPost)
    {
      if (_restRequest == null || _requestInviata) Inizializza();
      _restRequest!.AddParameter(nome, valore, tipo, encode: true);
    }

    /// <summary>
    /// Checks the path up front so a missing file fails here with FileNotFoundException rather than
    /// while the request is sent.
    /// </summary>
    public void AddFileParameter(string pPercorsoFile, string pNomeParametro = "allegato[]", ParameterType tipo = ParameterType.GetOrPost)
    {
      if (_restRequest == null || _requestInviata) Inizializza();
      if (!File.Exists(pPercorsoFile))
      {
        throw new FileNotFoundException("File allegato non trovato", pPercorsoFile);
      }
      _restRequest!.AddFile(pNomeParametro, pPercorsoFile, contentType: ContentType.Binary);
    }

    public void AddHeader(string nome, string valore)
    {
      if (_restRequest == null || _requestInviata) Inizializza();
      _restRequest!.AddHeader(nome, valore);
    }

    public bool AlwaysMultiPartFormData { get => _alwaysMultiPartFormData; set => _alwaysMultiPartFormData = value; }
    public string EndPoint { get => _endPoint; set => _endPoint = value; }
    public Method MetodoHttp { get => _httpMethod; set => _httpMethod = value; }

    /// <summary>
    /// Drops every pending parameter, header and file and marks the new request as not sent.
    /// </summary>
    public void Inizializza()
    {
      _restRequest = new RestRequest();
      _requestInviata = false;
    }

    protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();
    /// <summary>
    /// 5 * 1024 * 1024 / (1024 * 1024) = 5; used only in the log placeholder text.
    /// </summary>
    public double MaxLogContentSizeInMB => (double)MAX_LOG_CONTENT_SIZE / (1024 * 1024);

    #endregion

    #region Chiamate
    /// <summary>
    /// Combines client base URL, request resource and query parameters; both client and request
    /// must exist, so this is valid only after CreaClientERequest.
    /// </summary>
    private string GetFullApiUrl()
    {
      return _restClient!.BuildUri(_restRequest!).ToString();
    }

    /// <summary>
    /// Requires both request and response to be set, so it can only be called after ChiamaApiInner;
    /// request and response are each serialized as indented JSON.
    /// </summary>
    private string GetLogRequestMessage()
    {
      var request = new
      {
        Resource = _restRequest!.Resource,
        Parameters = _restRequest!.Parameters.Select(parameter => new
        {
          Name = parameter.Name,
          Value = parameter.Type == ParameterType.HttpHeader && (string.Equals(parameter.Name, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(parameter.Name, _apiKeyHeaderName, StringComparison.OrdinalIgnoreCase)) ? "***" : parameter.Value,
          Type = parameter.Type.ToString()
        }),
        Method = _restRequest.Method.ToString(),
        FullUrl = _restClient!.BuildUri(_restRequest!),
      };

      string content = _restResponse!.Content ?? "";
      // A 6,000,000-character body exceeds 5,242,880 and is logged as the placeholder naming 5 Mb.
      if (content.Length > MAX_LOG_CONTENT_SIZE)
      {
        content = $"CONTENUTO TROPPO LUNGO ({MaxLogContentSizeInMB} Mb.), NON VISUALIZZABILE NEL LOG!!";
      }

      var response = new
      {
        _restResponse!.StatusCode,
        Content = content,
        _restResponse.Headers,
        _restResponse.ResponseUri,
        _restResponse.ErrorMessage,
      };

      return $"Request completed in {_durationMs} ms\n\n" + $"Request: {Newtonsoft.Json.JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.Indented)}\n\n" + $"Response: {Newtonsoft.Json.JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented)}";
    }

    /// <summary>
    /// Endpoint and method go into fields first because CreateRequest reads them to set the
    /// resource path and HTTP method.
    /// </summary>
    private void CreaClientERequest(string pEndPoint, Method pHttpMethod)
    {
      _endPoint = pEndPoint;
      _httpMethod = pHttpMethod;
      this.CreateClient();
      this.CreateRequest();
    }

    private void AggiungiContentTypeJson()
    {
      _restRequest!.AddHeader(KnownHeaders.ContentType, "application/json");
    }

    /// <summary>
    /// Reads the token from ApiServer each time, so after a refresh a second call here puts in the
    /// new token; an empty token adds no header.
    /// </summary>
    private void AggiungiBearerTokenSeNecessario()
    {
      if (_needBearerToken)
      {
        string bearerToken = ApiServer.GetBearerToken();
        if (!string.IsNullOrEmpty(bearerToken))
        {
          // Any existing Authorization header, including one added through AddHeader, is removed
          // first so the request never carries two of them.
          var authorizationParameter = _restRequest!.Parameters.FirstOrDefault(p => p.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase) && p.Type == ParameterType.HttpHeader);
          if (authorizationParameter != null) _restRequest.RemoveParameter(authorizationParameter);
          _restRequest.AddHeader("Authorization", $"Bearer {bearerToken}");
        }
      }
    }

    /// <summary>
    /// Marks the request sent before executing so later builder calls start fresh; the timing
    /// covers only ExecuteAsync. It always returns true, and callers read the outcome from
    /// _restResponse.
    /// </summary>
    private async Task<bool> ChiamaApiInner(CancellationToken pCancellationToken)
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      _requestInviata = true;
      _restResponse = await this._restClient!.ExecuteAsync(this._restRequest!, pCancellationToken);
      stopwatch.Stop();
      _durationMs = stopwatch.ElapsedMilliseconds;
      _logger.LogMessage(GetFullApiUrl() + " " + this.GetLogRequestMessage());
      return true;
    }

    /// <summary>
    /// Runs the request and, when RestSharp reports it unsuccessful, tries one token refresh only
    /// if bearer auth is on and ApiServer.NeedRefreshToken accepts the response. Any other failure,
    /// a failed refresh or a failed retry returns an error with the log dump; any exception becomes
    /// an error through CUtility.
    /// </summary>
    private async Task<CResult<bool>> ChiamataAPI(CancellationToken pCancellationToken)
    {
      try
      {
        await ChiamaApiInner(pCancellationToken);
        if (!_restResponse!.IsSuccessful)
        {
          if (_needBearerToken)
          {
            if (ApiServer.NeedRefreshToken(_restResponse))
            {
              string bearerToken = ApiServer.GetBearerToken();
              string refreshToken = ApiServer.GetRefreshToken();   
              // The active account is passed with the current tokens to ApiServer.DoRefreshToken.
              CUtente? account = App.Configurazione.GestioneUtenti.AccountAttivo;
              CRisultatoApi<CAuthTokens> esitoRefresh = await ApiServer.DoRefreshToken(account, bearerToken, refreshToken);
              if (esitoRefresh.IsSuccess)
              {
                this.SetBearerTokenERefreshToken(esitoRefresh.GetRispostaAPISingola());
                // Must come after SetBearerTokenERefreshToken so the new token is read; the same
                // request object is then sent again with its Authorization header swapped.
                AggiungiBearerTokenSeNecessario();
                await ChiamaApiInner(pCancellationToken);
                if (!_restResponse!.IsSuccessful)
                {
                  string m = "Errore API " + this.GetLogRequestMessage();
                  _logger.LogError(this.GetLogRequestMessage());
                  return new CErrorResult<bool>(m);
                }
              }
              else
              {
                return new CErrorResult<bool>("La chiamata necessita di refresh token, ma il refresh del token è fallito: " + esitoRefresh.GetMessage());
              }
            }
            else
            {
              string m = "Errore API " + this.GetLogRequestMessage();
              _logger.LogError(this.GetLogRequestMessage());
              return new CErrorResult<bool>(m);
            }
          }
          else
          {
            string m = "Errore API " + this.GetLogRequestMessage();
            _logger.LogError(this.GetLogRequestMessage());
            return new CErrorResult<bool>(m);
          }
        }
        // Success here only reflects RestSharp's IsSuccessful; sorting by status code and reading
        // the body happens later in CreaCRisultatoApi.
        return new CSuccessResult<bool>(true);
      }
      catch (Exception ex)
      {
        return CUtility.CreaErroreDaEccezione<bool>(ex);
      }
    }

    /// <summary>
    /// JSON call: sets the JSON content type, bearer header and optional body, then deserializes
    /// the reply into TResponse items through CreaRisultatoApiGenerico.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> EseguiApiInner<TRequest, TResponse>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken, string pBearerToken = "")
    where TRequest : class
    where TResponse : CResponseApiBase, new()
    {
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiContentTypeJson();
      this.AggiungiBearerTokenSeNecessario();

      // Se la chiamata ha parametri della request, li popolo qui
      if (pDatiRequest != null)
      {
        _restRequest!.AddJsonBody(pDatiRequest);
      }

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiGenerico<TResponse>(chiamataAPI).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one file under the form name file and returns the raw body text; a failed call passes
    /// back only its message, and the status code is not compared with StatusCodesOK.
    /// </summary>
    private async Task<CResult<string>> EseguiApiUploadFileInner(string pEndPoint, Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken)
    {
      try
      {
        this.CreaClientERequest(pEndPoint, pHttpMethod);
        this.AggiungiBearerTokenSeNecessario();

        _restRequest!.AddFile("file", pPercorsoFile);

        var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
        if (chiamataAPI.Failure) return new CErrorResult<string>(chiamataAPI.GetMessage());

        return new CSuccessResult<string>(_restResponse!.Content!);
      }
      catch (Exception ex)
      {
        return CUtility.CreaErroreDaEccezione<string>(ex, "", nameof(CApiClientRS));
      }
    }

    /// <summary>
    /// No body and no JSON content type are added; values added earlier through AddParameter are
    /// sent because CreateRequest keeps the unsent request.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> EseguiApiWithParametersInner<TResponse>(string pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken, string pBearerToken = "")
    where TResponse : CResponseApiBase, new()
    {
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiBearerTokenSeNecessario();

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiGenerico<TResponse>(chiamataAPI).ConfigureAwait(false);
    }
    #endregion

    #region Public methods

    public async Task<CResult<string>> EseguiApiUploadFile(string pEndPoint, Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken)
    {
      return await this.EseguiApiUploadFileInner(pEndPoint, pHttpMethod, pPercorsoFile, pCancellationToken);
    }
    /// <summary>
    /// Same upload as the string variant, but the response is sorted by CreaCRisultatoApi and the
    /// body deserialized into TResponse.
    /// </summary>
    public async Task<CRisultatoApi<TResponse>> EseguiApiUploadFile<TResponse>(string pEndPoint, Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken)
    where TResponse : CResponseApiBase, new()
    {
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiBearerTokenSeNecessario();

      _restRequest!.AddFile("file", pPercorsoFile);

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiGenerico<TResponse>(chiamataAPI).ConfigureAwait(false);
    }

    /// <summary>
    /// Ricevo un file informazioni che devo salvare a disco
    /// </summary> 
    public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiDownloadFile<TRequest>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, string pPercorsoFileDestinazione, CancellationToken pCancellationToken, IProgress<int>? progress = null) where TRequest : class
    {
      // The request is executed once through ChiamataAPI; on an accepted status the callback in
      // CreaRisultatoApiDownloadFile sends the same RestRequest again to fetch the bytes.
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiBearerTokenSeNecessario();

      // Se la chiamata ha parametri della request, li popolo qui
      if (pDatiRequest != null)
      {
        _restRequest!.AddJsonBody(pDatiRequest);
      }

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiDownloadFile<CResponseApiBase>(chiamataAPI, pPercorsoFileDestinazione, _restClient!, pCancellationToken);
    }

    public async Task<CRisultatoApi<TResponse>> EseguiApiConParametri<TResponse>(string pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken)
    where TResponse : CResponseApiBase, new()
    {
      return await this.EseguiApiWithParametersInner<TResponse>(pEndPoint, pHttpMethod, pCancellationToken);
    }

    /// <summary>
    /// Esegue chiamate senza parametri, ma che restituiscono dati che non devono essere interpretati con il BaseResponse 
    /// </summary>
    public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiConParametri(string pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken)
    {
      // The result carries status, Content and RawBytes, but RispostaAPI stays null on success
      // because nothing is deserialized.
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiBearerTokenSeNecessario();

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiNoDeserialize<CResponseApiBase>(chiamataAPI).ConfigureAwait(false);
    }
    /// <summary>
    /// Like EseguiApi with a JSON body, except the reply is not deserialized; callers read Content
    /// or RawBytes from the result.
    /// </summary>
    public async Task<CRisultatoApi<CResponseApiBase>> EseguiApiRichiestaJson<TRequest>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken)
    where TRequest : class
    {
      this.CreaClientERequest(pEndPoint, pHttpMethod);
      this.AggiungiContentTypeJson();
      this.AggiungiBearerTokenSeNecessario();

      // Se la chiamata ha parametri della request, li popolo qui
      if (pDatiRequest != null)
      {
        _restRequest!.AddJsonBody(pDatiRequest);
      }

      var chiamataAPI = await this.ChiamataAPI(pCancellationToken);
      return await this.CreaRisultatoApiNoDeserialize<CResponseApiBase>(chiamataAPI).ConfigureAwait(false);
    }

    public async Task<CRisultatoApi<TResponse>> EseguiApi<TRequest, TResponse>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken)
    where TRequest : class
    where TResponse : CResponseApiBase, new()
    {
      return await this.EseguiApiInner<TRequest, TResponse>(pEndPoint, pHttpMethod, pDatiRequest, pCancellationToken);
    }

    /// <summary>
    /// Builds a new client for every call; the previous one is disposed first. The client timeout
    /// is 30 minutes, while CreateRequest sets each request's own timeout.
    /// </summary>
    protected void CreateClient()
    {
      _restClient?.Dispose();
      // .NET Framework has no SocketsHttpHandler (connect timeout, pooled connection lifetime): the
      // plain handler is used.
      var socketsHandler = new System.Net.Http.HttpClientHandler();
      var restClientOptions = new RestClientOptions(_baseUrl)
      {
        Timeout = TimeSpan.FromMinutes(30),
        ConfigureMessageHandler = _ => socketsHandler
      };
      // aggiungo uno userAgent
      restClientOptions.UserAgent = App.NomeProdotto + "_" + CUtility.GetVersioneLauncherString();

      // Settings for request bodies and RestSharp deserialization: null properties are left out,
      // default values are sent and type names are never written.
      var jsonOptions = new Newtonsoft.Json.JsonSerializerSettings
      {
        ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver(),
        DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include,
        TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None,
        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
        Formatting = Newtonsoft.Json.Formatting.None,
        ConstructorHandling = Newtonsoft.Json.ConstructorHandling.AllowNonPublicDefaultConstructor
      };
      _restClient = new RestClient(
        restClientOptions,
        null,
        configureSerialization: s => s.UseNewtonsoftJson(jsonOptions),
        useClientFactory: false
      );
    }

    protected void CreateRequest()
    {
      // A request not yet sent is reused, so parameters, headers and files added earlier through
      // AddParameter, AddHeader or AddFileParameter are sent with the next call. After a call a
      // new request is started.
      if (_restRequest == null || _requestInviata) Inizializza();
      // With version v1 and endpoint users the resource becomes /v1/users; with no version it is
      // /users.
      if (!string.IsNullOrEmpty(_apiVersion))
      {
        _restRequest.Resource = "/" + _apiVersion + "/" + _endPoint;
      }
      else
      {
        _restRequest.Resource = "/" + _endPoint;
      }
      _restRequest.Method = _httpMethod;
      // The API key header is added on each build only when a key is set.
      if (!string.IsNullOrEmpty(_apiKey))
      {
        _restRequest.AddHeader(_apiKeyHeaderName, _apiKey);
      }
      // A value of 2.5 gives a 2.5-second request timeout; null gives 100 seconds.
      if (_timeoutInSeconds != null)
      {
        _restRequest.Timeout = TimeSpan.FromSeconds((double)_timeoutInSeconds);
      }
      else
      {
        _restRequest.Timeout = TimeSpan.FromSeconds(100);
      }
    }

    /// <summary>
    /// Parse errors come back as an error result instead of an exception; the JSON text null yields
    /// success with a null value.
    /// </summary>
    public static CResult<T> Deserializza<T>(string pRisposta)
    {
      try
      {
        var result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(pRisposta);
        return new CSuccessResult<T>(result);
      }
      catch (Exception ex)
      {
        return CUtility.CreaErroreDaEccezione<T>(ex);
      }
    }

    /// <summary>
    /// Checks run in a fixed order: missing response, network error, missing delegate, empty body
    /// when content is needed, then accepted status or delegate. The first match returns;
    /// exceptions from any step, including the success callbacks, end in the catch below.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> CreaCRisultatoApi<TResponse>(
    CResult<bool> esitoChiamata,
    Func<Task<List<TResponse>?>>? onSuccessAsync = null,
    Func<List<TResponse>?>? onSuccess = null)
    where TResponse : CResponseApiBase, new()
    {
      var risultato = new CRisultatoApi<TResponse>();
      try
      {
        if (_restResponse == null)
        {
          if (Debugger.IsAttached) Debugger.Break();
          risultato.IsSuccess = false;
          risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Errore in chiamata API {this.EndPoint} - La response è nulla");
          risultato.RispostaAPI = null;
          return risultato;
        }


        // imposto i dati di base che devono essere sempre NORMALMENTE restituiti            
        risultato.ErroreDiRete = (int)_restResponse.StatusCode == 0 || (_restResponse.ResponseStatus == ResponseStatus.Error && string.IsNullOrEmpty(_restResponse.Content));
        risultato.HttpStatusCode = _restResponse.StatusCode;
        risultato.Content = _restResponse.Content;
        risultato.ContentType = _restResponse.ContentType;
        risultato.RawBytes = _restResponse.RawBytes;

        // Network errors return before the delegate is consulted, so the delegate only ever sees
        // real HTTP replies.
        if (risultato.ErroreDiRete)
        {
          risultato.IsSuccess = false;
          risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Errore di networking durante la chiamata a '{GetFullApiUrl()}' con dettagli: '{_restResponse.ErrorMessage}'");
          return risultato;
        }

        if (_InterpretaErroriRispostaAPI_Delegate == null)
        {
          if (Debugger.IsAttached) Debugger.Break();
          string m = "Errore in chiamata API " + this.EndPoint + " - Non è stato definito un delegato per interpretare l'oggetto risposta.";
          _logger.LogError(m);
          // IsSuccess follows the transport outcome from ChiamataAPI even though Esito is set to
          // Errore.
          risultato.IsSuccess = esitoChiamata.Success;
          risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: m);
          risultato.RispostaAPI = null;
          return risultato;
        }

        // A 204 NoContent reply while _needContent is true ends here as an error, although 204 is
        // in StatusCodesOK.
        if (_needContent && string.IsNullOrEmpty(_restResponse.Content))
        {
          string m = $"Errore Api '{GetFullApiUrl()}': status: {_restResponse.StatusCode} dettagli: {_restResponse.ErrorMessage}";
          _logger.LogError(m);
          risultato.IsSuccess = esitoChiamata.Success;
          risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: m);
          risultato.RispostaAPI = null;
          return risultato;
        }

        // For an accepted status the async callback wins over the sync one; with neither,
        // RispostaAPI is null.
        if (_statusCodesOK.Contains(_restResponse.StatusCode))
        {
          List<TResponse>? lista = null;
          if (onSuccessAsync != null)
          {
            lista = await onSuccessAsync();
          }
          else if (onSuccess != null)
          {
            lista = onSuccess();
          }

          risultato.IsSuccess = esitoChiamata.Success;
          risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, descrizione: "");
          risultato.RispostaAPI = lista;
        }
        else
        {
          risultato.IsSuccess = esitoChiamata.Success;
          // The delegate decides the outcome only for status codes outside StatusCodesOK.
          risultato.Esito = _InterpretaErroriRispostaAPI_Delegate(_restResponse);
          risultato.RispostaAPI = null;
        }
      }
      catch (Exception ex)
      {
        // Any exception, for example a failed deserialization thrown by the callback, forces
        // IsSuccess to false and logs the message.
        risultato.IsSuccess = false;
        risultato.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Errore imprevisto in '{CUtility.GetFunzioneChiamante(nameof(CreaCRisultatoApi))}' - {ex}");
        _logger.LogError(risultato.Esito.descrizione);
        risultato.RispostaAPI = null;
      }

      return risultato;
    }

    /// <summary>
    /// A failed deserialization throws with the URL and log dump; the catch in CreaCRisultatoApi
    /// turns it into an Errore result with IsSuccess false.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> CreaRisultatoApiGenerico<TResponse>(CResult<bool> esitoChiamata) where TResponse : CResponseApiBase, new()
    {
      var risultato = await this.CreaCRisultatoApi<TResponse>(
          esitoChiamata,
          onSuccessAsync: null,
          onSuccess: () =>
          {
            var lista = this.DeserializzaRisposta<TResponse>();
            if (lista == null)
            {
              string m = "Errore Deserializzazione api " + GetFullApiUrl() + ": " + this.GetLogRequestMessage();
              _logger.LogError(m);
              throw new Exception(m);
            }
            return lista;
          }).ConfigureAwait(false);
      return risultato;
    }

    /// <summary>
    /// The callback returns null so RispostaAPI stays null while status, Content and RawBytes are
    /// still filled in.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> CreaRisultatoApiNoDeserialize<TResponse>(CResult<bool> esitoChiamata) where TResponse : CResponseApiBase, new()
    {
      var risultato = await this.CreaCRisultatoApi<TResponse>(
          esitoChiamata,
          onSuccessAsync: null,
          onSuccess: () =>
          {
            return null;
          }).ConfigureAwait(false);
      return risultato;
    }

    /// <summary>
    /// Runs the download only for accepted status codes: DownloadDataAsync sends the same
    /// RestRequest again, so the endpoint is called twice. The bytes overwrite any existing file at
    /// the destination, and an empty list is returned.
    /// </summary>
    private async Task<CRisultatoApi<TResponse>> CreaRisultatoApiDownloadFile<TResponse>(
    CResult<bool> esitoChiamata,
    string pPercorsoFileDestinazione,
    RestClient pRestClient,
    CancellationToken pCancellationToken)
    where TResponse : CResponseApiBase, new()
    {
      var risultato = await this.CreaCRisultatoApi<TResponse>(
          esitoChiamata,
          onSuccessAsync: async () =>
          {
            var fileBytes = await pRestClient.DownloadDataAsync(_restRequest!, pCancellationToken);
            _logger.LogMessage(this.GetLogRequestMessage());
            await File.WriteAllBytesAsync(pPercorsoFileDestinazione, fileBytes!, pCancellationToken);
            _logger.LogMessage("File scaricato e salvato in: " + pPercorsoFileDestinazione);
            return new List<TResponse>();
          });

      return risultato;
    }

    /// <summary>
    /// Picks array or single-object parsing by the first character of the body: [{...},{...}] gives
    /// two items, {...} gives one. Returns null when parsing fails.
    /// </summary>
    private List<TResponse>? DeserializzaRisposta<TResponse>() where TResponse : CResponseApiBase, new()
    {

      bool esito = false;
      var lista = new List<TResponse>();
      if (_restResponse!.Content!.StartsWith('['))
      {
        var resultArray = Deserializza<List<TResponse>>(_restResponse.Content);
        esito = resultArray.Success;
        string errore = resultArray.GetMessage();
        if (resultArray.Data != null) lista.AddRange(resultArray.Data);
      }
      else
      {
        var result = Deserializza<TResponse>(_restResponse.Content!);
        esito = result.Success;
        string errore = result.GetMessage();
        lista.Add(result.Data!);
      }

      if (!esito) return null;
      return lista;
    }

    /// <summary>
    /// Carica i dettati di test come risposta senza contattare la API
    /// * IL NOME DEL FILE DEVE ESSERE PRESENTE NELLA CARTELLA 'dati' 
    /// </summary>
    /// <param name="pNomeFileJson">Nome del file JSON nella cartella 'dati'</param>
    public static async Task<CResult<T>> CaricaFileJsonDatiTest<T>(string pNomeFileJson)
    {
      try
      {
        await Task.CompletedTask;
        // The file name is combined with the path from CContestoApplicazione.GetPathDati; a
        // missing or unreadable file is caught below and returned as an error.
        string contenutoJSON = await File.ReadAllTextAsync(Path.Combine(CContestoApplicazione.GetPathDati(), pNomeFileJson), default).ConfigureAwait(false); ;

        var ris = Deserializza<T>(contenutoJSON);
        if (ris.Failure)
        {
          return new CErrorResult<T>(ris.GetMessage());
        }
        return new CSuccessResult<T>(ris.Data!);
      }
      catch (Exception ex)
      {
        return CUtility.CreaErroreDaEccezione<T>(ex);
      }
    }
    #endregion

    #region IDisposable Implementation
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the RestClient is owned and disposed here; a second call does nothing because of the
    /// _disposed flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed)
        return;

      if (disposing)
      {
        _restClient?.Dispose();
        _restClient = null;
      }

      _disposed = true;
    }
    #endregion
  }
}
