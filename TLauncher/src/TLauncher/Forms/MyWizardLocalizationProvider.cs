/*
 * Supplies the Italian captions for the RadWizard's back, next, cancel, finish and help buttons,
 * with the help caption wrapped in HTML markup so it shows underlined; any other string id gets an
 * empty string.
 */
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class MyWizardLocalizationProvider : RadWizardLocalizationProvider
    {
        public override string GetLocalizedString(string id)
        {
            switch (id)
            {
                case "BackButtonText":
                    return "<   Indietro";
                case "NextButtonText":
                    return "Avanti   >";
                case "CancelButtonText":
                    return "Annulla";
                case "FinishButtonText":
                    return "Completa";
                case "HelpButtonText":
                    return "<html><u>Aiuto</u></html>";
                default:
                    return string.Empty;
            }
        }
    }
}
