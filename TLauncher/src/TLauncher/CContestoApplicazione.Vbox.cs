using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher
{
    /// <summary>The application context's part of the V-Box: what it asks the user.</summary>
    public partial class CContestoApplicazione
    {
        /// <summary>
        /// Asks the password of the account (the one of its V-Box access) over the window in front. Annulla, or an
        /// empty password, gives an error.
        /// </summary>
        public CResult<string> ChiediPasswordUtente(CUtente pUtente)
        {
            var risposta = frmInputBox.MostraForm("Password V-Box", $"Inserisci la password dell'utente '{pUtente?.Login}' per l'accesso al V-Box",
                "", Form.ActiveForm ?? FormPrincipale, true,
                testo => string.IsNullOrEmpty(testo) ? new CErrorResult<bool>("La password non può essere vuota.") : new CSuccessResult<bool>(true));
            if (risposta.NoScelta)
            {
                return new CErrorResult<string>($"Password dell'utente '{pUtente?.Login}' non inserita");
            }
            return new CSuccessResult<string>(risposta.input);
        }
    }
}
