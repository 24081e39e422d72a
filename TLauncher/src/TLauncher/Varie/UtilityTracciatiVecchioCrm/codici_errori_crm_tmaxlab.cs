/*
 * Processing result codes. Non_Elaborato is -1, so the zero default means Nessun_errore, not
 * unprocessed.
 */
namespace TLauncher.Varie.UtilityTracciatiVecchioCrm
{
    public enum codici_errori_crm_tmaxlab
    {
        Non_Elaborato           = -1,
        Nessun_errore           = 0,
        Ok_Parziale             = 5,
        Operazione_in_corso     = 10,
        Errore_elaborazione     = 20
    }
}
