/*
 * Request bodies posted by the update clients: CDownloadFilesReq for version-range downloads and
 * the files-to-delete query, and CDownloadLastVersionReq for latest-version downloads by licence
 * and software id only.
 */
namespace TLauncher.API.moduli.aggiornamenti.richieste
{
    public class CDownloadFilesReq
    {
        public string username { get; set; }
        public string password { get; set; }
        public string licenza { get; set; }
        public int software_id { get; set; }
        public string versione_attuale { get; set; }
        public string versione_richiesta { get; set; }    
    }

    public class CDownloadLastVersionReq
  {
    public string licenza { get; set; }
    public int software_id { get; set; }
  }
}
