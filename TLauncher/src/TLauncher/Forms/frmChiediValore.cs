using TLauncher.varie;

namespace TLauncher.forms
{
    /// <summary>
    /// Asks a value as text (with frmInputBox) and hands it to the caller's check, which turns it into the value
    /// wanted (an int, a trimmed key ...): (true, valore, _) closes the window and returns valore; (false, _, errore)
    /// keeps it open with errore shown. Annulla, Esc or closing the window return null.
    /// </summary>
    public static class frmChiediValore
    {
        /// <summary>The value the check made from the text, or null when the user gave up.</summary>
        public static object MostraForm(string pTitolo, string pMessaggio, string pValoreIniziale,
            Func<string, (bool ok, object valore, string errore)> validazione, IWin32Window pPadre)
        {
            object valore = null;
            var risultato = frmInputBox.MostraForm(pTitolo, pMessaggio, pValoreIniziale, pPadre as Form, false, testo =>
            {
                // With no check the text itself is the value.
                var esito = validazione == null ? (true, testo, null) : validazione(testo);
                valore = esito.valore;
                return esito.ok ? new CSuccessResult<bool>(true)
                    : new CErrorResult<bool>(string.IsNullOrWhiteSpace(esito.errore) ? "Valore non valido" : esito.errore);
            });
            return risultato.NoScelta ? null : valore;
        }
    }
}
