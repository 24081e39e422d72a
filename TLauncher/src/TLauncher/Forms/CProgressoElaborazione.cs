/*
 * Carries one progress report for a long operation: which item of how many was processed, the
 * derived whole percentage, the item itself, and two optional message texts.
 * FrmProgress.NotificaProgressoElaborazione chooses between those texts.
 */
namespace TLauncher.forms
{
    public class CProgressoElaborazione
    {
        public int NumeroElemento { get; set; }
        public int TotaleElementi { get; set; }
        public int PercentualeAvanzamento { get; set; }

        public object OggettoElaborato { get; set; }
        public string MessaggioDaFormattare { get; set; } = "Elaborati {0} di {1}";
        public string MessaggioPersonalizzato { get; set; } = "";

        public CProgressoElaborazione() { }

        public CProgressoElaborazione(int pNumeroElemento, int pTotaleElementi, string pMessaggioDaFormattare = "", string pMessaggioPersonalizzato = "", object pOggettoElaborato = null)
        {
            NumeroElemento = pNumeroElemento;
            TotaleElementi = pTotaleElementi;
            // Divides as doubles, then truncates: item 1 of 3 gives 33.33 and stores 33, and item
            // 3 of 4 gives 75.
            PercentualeAvanzamento = (int)((double)pNumeroElemento / pTotaleElementi * 100);
            // The constructor's default empty format replaces the property default, and
            // FrmProgress then falls back to the same fixed wording.
            MessaggioDaFormattare = pMessaggioDaFormattare;
            MessaggioPersonalizzato = pMessaggioPersonalizzato;
            OggettoElaborato = pOggettoElaborato;
        }
    }
}
