namespace TLauncher.forms
{
    /// <summary>
    /// Pairs the dialog's outcome with the entered text, which defaults to empty rather than null.
    /// </summary>
    internal class CInputBoxResult
    {
        public DialogResult dialogResult { get; set; }
        public String input { get; set; } = String.Empty;
    }
}
