/*
 * How an application's version compares. Sconosciuta is zero, the default.
 */
namespace TLauncher.varie.GestioneAggiornamenti
{
    public enum EnumStatoVersioneApplicazione
    {
        Sconosciuta = 0,

        Uguale = 10,

        Obsoleta = 20,

        Avanzata = 30
    }
}
