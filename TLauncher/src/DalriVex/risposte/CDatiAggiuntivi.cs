/*
 * Extra per-service data that writes itself as a pipe-separated 04 line; the base writes nothing
 * and each subclass writes its own fields.
 */
namespace DalriVex.risposte
{
    public class CDatiAggiuntiviBase
    {
        public virtual string ConvertiFormatoGestionale()
        {
            return "";
        }
    }

    public class CDatiAggiuntiviFiscali : CDatiAggiuntiviBase
    {
        public bool generazione_file { get; set; }

        public bool invio_file { get; set; }

        public int anno_fiscale { get; set; }

        public override string ConvertiFormatoGestionale()
        {
            // Booleans become 1 or 0, so true, false and anno_fiscale 7 give 04|1|0|7.
            return $"04|{(generazione_file ? 1 : 0)}|{(invio_file ? 1 : 0)}|{anno_fiscale}";
        }
    }

    public class CDatiAggiuntiviGecoOnline : CDatiAggiuntiviBase
    {
        public int numero_utenti { get; set; }

        public override string ConvertiFormatoGestionale()
        {
            // Only two fields, which is how DaFormatoGestionale tells this line apart from the
            // fiscal one.
            return $"04|{numero_utenti}";
        }
    }
}
