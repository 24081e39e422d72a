/*
 * Kinds of service URL, numbered implicitly from Crm at zero up to Fiscali at seven.
 */
using DalriVex.richieste;

namespace TLauncher.Configurazione
{
    public enum TipoUrlEnum
    {
        Crm,
        Download,
        Fatturazione,
        Durc,
        Aggiornamenti,
        PagoPA,
        OAuth,
        Fiscali
    }
}
