/*
 * Calls to the update service: get a client's software version, download files, the latest version
 * or a PDF to a local path, and list the files to delete. Every call is asynchronous and
 * cancellable, and wraps its result in CResult.
 */
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.varie;
using TLauncher.API.moduli.aggiornamenti.richieste;

namespace TLauncher.API.moduli.crm
{
    public interface IApiAggiornamenti
    {


		#region Aggiornamenti

		public Task<CResult<CVersioneSoftwareClienteResp>> GetVersioneSoftwareCliente(CVersioneSoftwareClienteReq pDatiRichiesta, CancellationToken pCancellationToken);

		public Task<CResult<bool>> DownloadFiles(CDownloadFilesReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken);

		/// <summary>
		/// Takes the same request type as DownloadFiles.
		/// </summary>
		public Task<CResult<List<CFileToDelete>>> GetFilesToDelete(CDownloadFilesReq pDatiRichiesta, CancellationToken pCancellationToken);
		
		public Task<CResult<bool>> DownloadFilesLastVersion(CDownloadLastVersionReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken);

		public Task<CResult<bool>> DownloadPdf(CDownloadPdfReq pDatiRichiesta, string pFilePath, CancellationToken pCancellationToken);

		#endregion

	}
}
