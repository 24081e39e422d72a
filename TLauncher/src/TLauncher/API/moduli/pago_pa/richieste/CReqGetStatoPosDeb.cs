using System;
using System.Collections.Generic;
using TLauncher.API.moduli.pago_pa;

namespace TLauncher.API.moduli.pago_pa.richieste
{
    public class CReqGetStatoPosDeb
    {
        /// <summary>
        /// Chaive previste:
        /// 
        /// formato GUID rilasciata da sistema AZURE
        /// </summary>
        public string? chiave { get; set; }

        /// <summary>
        /// Identificativo IUV.
        /// 
        /// Richiesto per la richiesta [GET].
        /// </summary>
        public List<string>? iuv { get; set; }

        /// <summary>
        /// Identificativo PD.
        /// 
        /// Richiesto per la richiesta [POST].
        /// </summary>
        public List<string>? codiciPosizioniDebitorie { get; set; }
        
        /// <summary>
        /// Usati per restituire lo stato dell'insieme di disposizioni
        /// anziché una singola disposizione.
        /// </summary>
        public CReqGetStatoPosDeb_Flusso flusso { get; set; }
    }

    /// <summary>
    /// An empty identifier list means the whole batch is targeted, as the query and delete routes
    /// branch on its count.
    /// </summary>
    public class CReqGetStatoPosDeb_Flusso
    {
        public string codiceFlusso { get; set; }
        public List<String> identificativiPd { get; set; } = [];
    }
}
