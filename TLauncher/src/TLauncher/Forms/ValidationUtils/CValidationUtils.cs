/*
 * Field checks that each return a CResult<bool>: success with true, or an error carrying the
 * Italian message to show. Each is a pure function of the text, with no shared state, so any of
 * them can be attached to any field.
 */
using System.Text.RegularExpressions;
using TLauncher.varie;

namespace TLauncher.Forms.ValidationUtils
{
    /// <summary>Checks of a field's text, for CValidatoreForm.AggiungiControllo.</summary>
    public static class CValidationUtils
    {
        private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static CResult<bool> ValidaCampoObbligatorio(string pTesto) =>
            string.IsNullOrWhiteSpace(pTesto) ? new CErrorResult<bool>("Campo obbligatorio") : new CSuccessResult<bool>(true);

        /// <summary>
        /// The text is trimmed before matching, so spaces around an address are accepted.
        /// </summary>
        public static CResult<bool> ValidaCampoEmail(string pTesto) =>
            string.IsNullOrWhiteSpace(pTesto) ? new CErrorResult<bool>("Campo obbligatorio")
            : _email.IsMatch(pTesto.Trim()) ? new CSuccessResult<bool>(true) : new CErrorResult<bool>("Indirizzo email non valido");

        /// <summary>A password must be given and may not begin or end with spaces.</summary>
        public static CResult<bool> ValidaCampoPassword(string pTesto) =>
            string.IsNullOrEmpty(pTesto) ? new CErrorResult<bool>("Campo obbligatorio")
            : pTesto.Trim() != pTesto ? new CErrorResult<bool>("La password non può iniziare o finire con spazi") : new CSuccessResult<bool>(true);

        /// <summary>
        /// Empty, blank and null text fail here too, because int.TryParse rejects them.
        /// </summary>
        public static CResult<bool> ValidaCampoIntero(string pTesto) =>
            int.TryParse(pTesto, out _) ? new CSuccessResult<bool>(true) : new CErrorResult<bool>("Inserire un numero intero");
    }
}
