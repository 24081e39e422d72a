/*
 * Mirrors the other update client but routes every call under the "gartevia/versione/" path
 * prefix. It uses the same configured URL, "v1" and constant key. It builds a new client for each
 * call and posts the request object. It maps errors to the server's description and successes to
 * parsed data or true. Downloads raise the client timeout to 3600 seconds before writing to
 * pFilePath, the PDF download included. GetFilesToDelete reads the raw JSON body and parses it
 * into a file list in a separate step.
 */
using RestSharp;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.API.moduli.crm;
using TLauncher.API.responses;
using TLauncher.varie;

namespace TLauncher.API.moduli.aggiornamenti
{
    internal class CApiServerAggiornamentiGartevia : CApiServer, IApiAggiornamenti
    {
        private const string chiaveApi = "YOUR_API_KEY";

        /// <summary>
        /// The update server URL comes from the application context at construction time, so the
        /// configuration must already be loaded.
        /// </summary>
        public CApiServerAggiornamentiGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiAggiornamenti, "v1", chiaveApi, "")
        {
        }

        public async Task<CResult<CVersioneSoftwareClienteResp>> GetVersioneSoftwareCliente(CVersioneSoftwareClienteReq pDatiRichiesta, CancellationToken pCancellationToken)
        {
            // The response is parsed into CVersioneSoftwareClienteResp, and the single object
            // extracted by GetRispostaAPISingola becomes the success payload.
            CRisultatoApi<CVersioneSoftwareClienteResp> risultatoApi = await this.CreaIstanzaApi().EseguiApi<CVersioneSoftwareClienteReq, CVersioneSoftwareClienteResp>("gartevia/versione/versione-cliente", Method.Post, pDatiRichiesta, pCancellationToken);

            if (risultatoApi.Esito.IsErrore)
            {
                return new CErrorResult<CVersioneSoftwareClienteResp>(risultatoApi.Esito.descrizione);
            }

            return new CSuccessResult<CVersioneSoftwareClienteResp>(risultatoApi.GetRispostaAPISingola());
        }

        public async Task<CResult<bool>> DownloadFiles(CDownloadFilesReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken)
        {
        CApiClientRS wApiClientRS = this.CreaIstanzaApi();
        // This timeout applies to this call's freshly created client only.
        wApiClientRS.TimeoutInSeconds = 3600;
        CRisultatoApi<CResponseApiBase> wRisultatoApi = await wApiClientRS.EseguiApiDownloadFile<CDownloadFilesReq>("gartevia/versione/download", Method.Post, pDatiRichiesta, pFilePath, pCancellationToken);

            if (wRisultatoApi.Esito.IsErrore)
            {
                return new CErrorResult<bool>(wRisultatoApi.Esito.descrizione);
            }

            return new CSuccessResult<bool>(true);
        }

      public async Task<CResult<bool>> DownloadFilesLastVersion(CDownloadLastVersionReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken)
      {
        CApiClientRS wApiClientRS = this.CreaIstanzaApi();
        wApiClientRS.TimeoutInSeconds = 3600;
        // On success the package has been written to pFilePath, and the method reports only true
        // because the call yields no data object.
        CRisultatoApi<CResponseApiBase> wRisultatoApi = await wApiClientRS.EseguiApiDownloadFile<CDownloadLastVersionReq>("gartevia/versione/download-last", Method.Post, pDatiRichiesta, pFilePath, pCancellationToken);

        if (wRisultatoApi.Esito.IsErrore)
        {
          return new CErrorResult<bool>(wRisultatoApi.Esito.descrizione);
        }

        return new CSuccessResult<bool>(true);
      }

     public async Task<CResult<List<CFileToDelete>>> GetFilesToDelete(CDownloadFilesReq pDatiRichiesta, CancellationToken pCancellationToken)
     {
       CRisultatoApi<CResponseApiBase> wRisultatoApi = await this.CreaIstanzaApi().EseguiApiRichiestaJson<CDownloadFilesReq>("gartevia/versione/files-to-delete", Method.Post, pDatiRichiesta, pCancellationToken);

        // Failure here is detected by negating IsOk, not by checking IsErrore as the other methods
        // do.
        if (!wRisultatoApi.Esito.IsOk)
        {
          return new CErrorResult<List<CFileToDelete>>(wRisultatoApi.Esito.descrizione);
        }

      // The body is a JSON array, so it is parsed separately here, and a parse failure becomes an
      // error result with the parser's message.
      CResult<List<CFileToDelete>> wRispDeserd = CApiClientRS.Deserializza<List<CFileToDelete>>(wRisultatoApi.Content);

      if (wRispDeserd.Failure)
      {
        return new CErrorResult<List<CFileToDelete>>(wRispDeserd.GetMessage());
      }

      return new CSuccessResult<List<CFileToDelete>>(wRispDeserd.Data);
    }

      public async Task<CResult<bool>> DownloadPdf(CDownloadPdfReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken)
        {
        CApiClientRS wApiClientRS = this.CreaIstanzaApi();
        // The PDF download gets the same 3600-second limit as the package downloads.
        wApiClientRS.TimeoutInSeconds = 3600;
        CRisultatoApi<CResponseApiBase> wRisultatoApi = await wApiClientRS.EseguiApiDownloadFile<CDownloadPdfReq>("gartevia/versione/pdf", Method.Post, pDatiRichiesta, pFilePath, pCancellationToken);

            if (wRisultatoApi.Esito.IsErrore)
            {
                return new CErrorResult<bool>(wRisultatoApi.Esito.descrizione);
            }

            return new CSuccessResult<bool>(true);
        }
  }
}
