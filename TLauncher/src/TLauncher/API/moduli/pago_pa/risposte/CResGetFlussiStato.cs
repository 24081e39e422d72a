/*
 * Result of FlussiStato, posted to flussi/stato: the flow's numeric id and code, its state text
 * and an optional error entry.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CResGetFlussiStato : CResPagoPaBase
    {
        public int id { get; set; }
        public string codiceFlusso { get; set; }
        public string stato { get; set; }
        public CErrorDettaglioPagoPA errore { get; set; }
        public CResGetFlussiStato() { }
    }
}
