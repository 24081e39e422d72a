/*
 * Typed result of ConfermaInvioFlusso, sent as PATCH to flusso/conferma, with an optional error
 * entry.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CResConfermaFlusso : CResPagoPaBase
    {
        public CErrorDettaglioPagoPA errore { get; set; }

        public CResConfermaFlusso() { }
    }
}
