/*
 * Result type of EliminaPosizioniDebitorie, used for both DELETE posizioni-debitorie by position
 * ids and DELETE flusso by flow code.
 */
using System;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CResEliminaFlusso : CResPagoPaBase
    {
        public String codiceFlusso { get; set; }
        public String identificativoPd { get; set; }
        public String codicePosizioneDebitoria { get; set; }
        public String iuv { get; set; }
        public CErrorDettaglioPagoPA errore { get; set; }

        public CResEliminaFlusso() { }
    }
}
