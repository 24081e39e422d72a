/*
 * Declares the contract for a configurable REST client: callers set the base URL, endpoint, HTTP
 * method, accepted status codes, multipart flag and an error-interpretation delegate, then run one
 * of the Esegui methods. The upload variant returns a plain CResult<string>. The other Esegui
 * methods return CRisultatoApi wrappers, typed by TResponse or fixed to CResponseApiBase for the
 * download and raw JSON requests. The new() constraint on TResponse lets implementations create
 * the response object themselves.
 */
using System.Net;
using RestSharp;
using TLauncher.API.responses;
using static TLauncher.varie.CRestApiRestSharp;

namespace TLauncher.API {
    public interface IRestApi {
        
        List<HttpStatusCode> StatusCodesOK { get; set; }
        
        string BaseUrl { get; set; }

        bool AlwaysMultiPartFormData { get; set; }

        string EndPoint { get; set; }

        Method MetodoHttp { get; set; }

        double MaxLogContentSizeInMB { get; }

        DelegatoInterpretaErroriRispostaAPI InterpretaErroriRispostaAPI_Delegate { get; set; }

        void AddParameter(string nome, object valore, ParameterType tipo = ParameterType.GetOrPost);

        void Inizializza();

        Task<CResult<string>> EseguiApiUploadFile(string pEndPoint, Method pHttpMethod, string pPercorsoFile, CancellationToken pCancellationToken);

        Task<CRisultatoApi<CResponseApiBase>> EseguiApiDownloadFile<TRequest>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, string pPercorsoFileDestinazione, CancellationToken pCancellationToken, IProgress<int> progress = null) where TRequest : class;
        /// <summary>
        /// This method has no request-object argument, so any data it sends must come from instance
        /// state set beforehand, such as through AddParameter.
        /// </summary>
        Task<CRisultatoApi<TResponse>> EseguiApiConParametri<TResponse>(string pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken) where TResponse : CResponseApiBase, new();
        Task<CRisultatoApi<CResponseApiBase>> EseguiApiRichiestaJson<TRequest>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken) where TRequest : class;
        Task<CRisultatoApi<TResponse>> EseguiApi<TRequest, TResponse>(string pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken) where TRequest : class where TResponse : CResponseApiBase, new();
    }
}
