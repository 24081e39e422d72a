/*
 * Adds nothing to CResPagoPaBase; all its members come from the base chain.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CDownloadPdf : CResPagoPaBase
    {
        public CDownloadPdf() { }
    }

}
