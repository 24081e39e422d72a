/*
 * Result of InvioFlusso: the code and numeric id given to the submitted flow.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CResInvioFlusso : CResPagoPaBase
    {
        public string codiceFlusso { get; set; }
        public int id { get; set; }

        public CResInvioFlusso() { }
    }
}
