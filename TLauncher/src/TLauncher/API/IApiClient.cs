/*
 * Contract for an API client built on RestSharp. Base URL, endpoint, HTTP method and accepted
 * status codes are settable state. Five call methods send JSON, upload a file or download a file.
 * Each of the five takes its own endpoint, HTTP method and cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using TLauncher.API.responses;
using TLauncher.varie;
using System.Net.Http;
using System.Net;

namespace TLauncher.API
{
    public interface IApiClient
    {
        public List<System.Net.HttpStatusCode> StatusCodesOK { get; set; }
        public String BaseUrl { get; set; }

        public bool AlwaysMultiPartFormData { get; set; }
        public double MaxLogContentSizeInMB { get;  }
        public String EndPoint { get; set; }

        public Method MetodoHttp { get; set; }

        public void AddParameter(string nome, object valore, ParameterType tipo = ParameterType.GetOrPost);


        public void Inizializza();

        /// <summary>
        /// Returns CResult&lt;string&gt; rather than the CRisultatoApi wrapper that the other call
        /// methods return.
        /// </summary>
        public Task<CResult<string>> EseguiApiUploadFile(String pEndPoint, Method pHttpMethod, String pPercorsoFile, CancellationToken pCancellationToken);
        /// <summary>
        /// The progress argument is optional and defaults to null, so a caller does not have to
        /// report download progress.
        /// </summary>
        public Task<CRisultatoApi<CResponseApiBase>> EseguiApiDownloadFile<TRequest>(String pEndPoint, Method pHttpMethod, TRequest pDatiRequest, String pPercorsoFileDestinazione, CancellationToken pCancellationToken, IProgress<int> progress = null) where TRequest: class;

        /// <summary>
        /// Takes no request object. TResponse must derive from CResponseApiBase and have a
        /// parameterless constructor.
        /// </summary>
        public Task<CRisultatoApi<TResponse>> EseguiApiConParametri<TResponse>(String pEndPoint, Method pHttpMethod, CancellationToken pCancellationToken) where TResponse : CResponseApiBase, new();

        public Task<CRisultatoApi<CResponseApiBase>> EseguiApiRichiestaJson<TRequest>(String pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken) where TRequest : class;

        public Task<CRisultatoApi<TResponse>> EseguiApi<TRequest, TResponse>(String pEndPoint, Method pHttpMethod, TRequest pDatiRequest, CancellationToken pCancellationToken) where TRequest : class where TResponse : CResponseApiBase, new();
    }
}
