/*
 * Wraps the update-server calls for the Gartevia line: a typed version lookup, a file download
 * saved to a given path and a JSON request whose body is parsed into a list of files to delete.
 * Each method takes a helper from CreaIstanzaApi, makes a single POST and maps the CRisultatoApi
 * outcome to a CSuccessResult or a CErrorResult carrying the error description. The class has no
 * access modifier, so it is internal to its assembly, unlike the public DalrinixLab client.
 */
using RestSharp;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.API.moduli.crm;
using TLauncher.API.responses;
using TLauncher.varie;

namespace TLauncher.API.moduli.aggiornamenti {

    /// <summary>
    /// Update client for the Gartevia product line; every call posts to an "gartevia/versione/..."
    /// endpoint on the configured update server, API version "v1".
    /// </summary>
    class CApiAggiornamentiGartevia : CRestApiHelperBase, IApiAggiornamenti {
        private const string chiaveApi = "YOUR_API_KEY";

        public CApiAggiornamentiGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiAggiornamenti, "v1", chiaveApi, "") {
        }

        public async Task<CResult<CVersioneSoftwareClienteResp>> GetVersioneSoftwareCliente(CVersioneSoftwareClienteReq pDatiRichiesta, CancellationToken pCancellationToken) {
            // On success the typed reply is taken with GetRispostaAPISingola; the error branch
            // never calls it.
            CRisultatoApi<CVersioneSoftwareClienteResp> esitoApi = await CreaIstanzaApi().EseguiApi<CVersioneSoftwareClienteReq, CVersioneSoftwareClienteResp>("gartevia/versione/versione-cliente", Method.Post, pDatiRichiesta , pCancellationToken);
            if (esitoApi.Esito.IsErrore) {
                return new CErrorResult<CVersioneSoftwareClienteResp>(esitoApi.Esito.descrizione);
            }
            else {
                return new CSuccessResult<CVersioneSoftwareClienteResp>(esitoApi.GetRispostaAPISingola());
            }
        }

        public async Task<CResult<bool>> DownloadFiles(CDownloadFilesReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken) {
            CRestApiRestSharp helper = CreaIstanzaApi();
            // The download gets a one-hour timeout (3600 s), set on the helper used for this call.
            helper.TimeoutInSeconds = 3600;
            CRisultatoApi<CResponseApiBase> esitoApi = await helper.EseguiApiDownloadFile("gartevia/versione/download", Method.Post, pDatiRichiesta, pFilePath, pCancellationToken);
            if (esitoApi.Esito.IsErrore) {
                return new CErrorResult<bool>(esitoApi.Esito.descrizione);
            }
            else {
                return new CSuccessResult<bool>(true);
            }
        }       
        
        public async Task<CResult<List<CFileToDelete>>> GetFilesToDelete(CDownloadFilesReq pDatiRichiesta, CancellationToken pCancellationToken) {
            CRisultatoApi<CResponseApiBase> esitoApi = await CreaIstanzaApi().EseguiApiRichiestaJson("gartevia/versione/files-to-delete", Method.Post, pDatiRichiesta, pCancellationToken);
            // Any outcome without IsOk ends here, not only those flagged IsErrore.
            if (!esitoApi.Esito.IsOk) {
                return new CErrorResult<List<CFileToDelete>>(esitoApi.Esito.descrizione);
            }

            // Content holds the raw body, and a parse failure returns its message as an error.
            CResult<List<CFileToDelete>> elenco = CRestApiRestSharp.Deserializza<List<CFileToDelete>>(esitoApi.Content);
            if (elenco.Failure) {
                return new CErrorResult<List<CFileToDelete>>(elenco.GetMessage());
            }

            return new CSuccessResult<List<CFileToDelete>>(elenco.Data);
        }

    }
}
