/*
 * Calls the update server for the DalrinixLab line: a typed version request, a file download
 * written to a given path, and a JSON request whose reply is parsed into a list of files to
 * delete. Each method gets a helper from CreaIstanzaApi, makes one POST with it and maps the
 * CRisultatoApi outcome to a CSuccessResult or a CErrorResult carrying the error description. The
 * constructor passes the server URL, the API version, the key and an empty final argument to
 * CRestApiHelperBase once.
 */
using RestSharp;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.API.moduli.crm;
using TLauncher.API.responses;
using TLauncher.varie;

namespace TLauncher.API.moduli.aggiornamenti {
    /// <summary>
    /// Update client for the DalrinixLab product line; same flow as the Gartevia client but against
    /// "dalrinix/versione/..." endpoints.
    /// </summary>
    public class CApiAggiornamentiDalrinixLab : CRestApiHelperBase, IApiAggiornamenti {
        private const string chiaveApi = "YOUR_API_KEY";

        /// <summary>
        /// The server URL is read from the CContestoApplicazione singleton when the object is
        /// built, so that configuration must be available before any instance is created.
        /// </summary>
        public CApiAggiornamentiDalrinixLab() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiAggiornamenti, "v1", chiaveApi, "") {
        }

        public async Task<CResult<CVersioneSoftwareClienteResp>> GetVersioneSoftwareCliente(CVersioneSoftwareClienteReq pDatiRichiesta, CancellationToken pCancellationToken) {
            CRisultatoApi<CVersioneSoftwareClienteResp> esitoApi = await CreaIstanzaApi().EseguiApi<CVersioneSoftwareClienteReq, CVersioneSoftwareClienteResp>("dalrinix/versione/versione-cliente", Method.Post , pDatiRichiesta, pCancellationToken);
            if (esitoApi.Esito.IsErrore) {
                return new CErrorResult<CVersioneSoftwareClienteResp>(esitoApi.Esito.descrizione);
            }
            else {
                return new CSuccessResult<CVersioneSoftwareClienteResp>(esitoApi.GetRispostaAPISingola());
            }
        }
        
        public async Task<CResult<bool>> DownloadFiles(CDownloadFilesReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken) {
            CRestApiRestSharp helper = CreaIstanzaApi();
            // At 3600 seconds a download may run up to one hour. The timeout is set on the helper
            // just obtained, before the call starts.
            helper.TimeoutInSeconds = 3600;
            CRisultatoApi<CResponseApiBase> esitoApi = await helper.EseguiApiDownloadFile("dalrinix/versione/download", Method.Post, pDatiRichiesta, pFilePath, pCancellationToken);
            if (esitoApi.Esito.IsErrore) {
                return new CErrorResult<bool>(esitoApi.Esito.descrizione);
            }
            else {
                // A successful result always carries true, so callers learn of failure only
                // through the error result.
                return new CSuccessResult<bool>(true);
            }
        }
        
        public async Task<CResult<List<CFileToDelete>>> GetFilesToDelete(CDownloadFilesReq pDatiRichiesta, CancellationToken pCancellationToken) {
            CRisultatoApi<CResponseApiBase> esitoApi = await CreaIstanzaApi().EseguiApiRichiestaJson("dalrinix/versione/files-to-delete", Method.Post, pDatiRichiesta, pCancellationToken);
            // Checks IsErrore, while the Gartevia client checks !IsOk; the two differ if a result
            // can be neither.
            if (esitoApi.Esito.IsErrore) {
                return new CErrorResult<List<CFileToDelete>>(esitoApi.Esito.descrizione);
            }
            
            // The list is parsed from the raw response Content. A parse failure comes back as an
            // error result with its message, not as an empty list.
            CResult<List<CFileToDelete>> elenco = CRestApiRestSharp.Deserializza<List<CFileToDelete>>(esitoApi.Content);
            if (elenco.Failure) {
                return new CErrorResult<List<CFileToDelete>>(elenco.GetMessage());
            }

            return new CSuccessResult<List<CFileToDelete>>(elenco.Data);
        }
    }
}
