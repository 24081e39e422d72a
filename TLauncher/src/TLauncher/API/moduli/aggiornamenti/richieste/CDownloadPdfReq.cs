/*
 * Request body for the PDF endpoint, naming the wanted version by licence and software id.
 */
namespace TLauncher.API.moduli.aggiornamenti.richieste
{
    public class CDownloadPdfReq
    {
        public string licenza { get; set; }
        public int software_id { get; set; }
        public string versione_richiesta { get; set; }
    }
}
