/*
 * Run environments. Produzione is zero, so it is the default value.
 */
namespace TLauncher.Configurazione
{
    public enum AmbienteEnum
    {
        Produzione = 0,
        Staging = 1,
        Debug = 2,
    }
}
