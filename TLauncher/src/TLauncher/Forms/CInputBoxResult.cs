namespace TLauncher.forms
{
    public partial class frmInputBox
    {
        /// <summary>
        /// Pairs the dialog's outcome with the entered text, which defaults to empty rather than null.
        /// </summary>
        internal class CInputBoxResult
        {
            public DialogResult dialogResult { get; set; }
            public String input { get; set; } = String.Empty;

            /// <summary>True when the user did not confirm (Annulla, Esc or the window closed).</summary>
            public bool NoScelta => dialogResult != DialogResult.OK;
        }
    }
}
