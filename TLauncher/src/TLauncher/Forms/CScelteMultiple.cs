/*
 * Pairs an integer code with a description string, both set by the constructor and changeable
 * afterwards.
 */
namespace TLauncher.forms {
    public class CScelteMultiple {
        public int Codice { get; set; }
        public string Descrizione { get; set; } = string.Empty;

        public CScelteMultiple(int pCodice, string pDescrizione) {
            Codice = pCodice;
            Descrizione = pDescrizione;
        }
    }
}
