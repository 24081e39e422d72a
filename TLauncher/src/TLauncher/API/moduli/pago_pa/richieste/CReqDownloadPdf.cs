/*
 * Request body that DownloadPdfDisposizioni posts to posizioni-debitorie/pdf; the reply is saved
 * as a file at the given zip path.
 */
using System;
using System.Collections.Generic;
using TLauncher.API.moduli.pago_pa;

namespace TLauncher.API.moduli.pago_pa.richieste
{
    public class CReqDownloadPdf
    {
        public string? chiave { get; set; }
        public List<string>? iuv { get; set; }
        public List<string>? codiciPosizioniDebitorie { get; set; }
        public CReqDownloadPdf_Flusso flusso { get; set; }
    }

    public class CReqDownloadPdf_Flusso
    {
        public string? codiceFlusso { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<String> identificativiPd { get; set; } = [];
    }
}
