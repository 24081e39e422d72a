using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>
    /// Common base so all replies of this module share the base response fields.
    /// </summary>
    public class CResPagoPaBase : CResponseApiBase
    {
        // Sembrerebbe che alcuni record di risposta
        // non contengano un 'status' bensì un messaggio.
    }   
}
