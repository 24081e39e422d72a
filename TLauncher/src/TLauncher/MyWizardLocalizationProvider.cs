/*
 * Supplies Italian captions for the Back, Next, Cancel, Finish and Help buttons of a Telerik
 * RadWizard by overriding the localization provider's string lookup.
 */
using Telerik.WinControls;
using Telerik.WinControls.Localization;
using Telerik.WinControls.UI;

namespace TLauncher
{
    class MyWizardLocalizationProvider : RadWizardLocalizationProvider
    {
        public override string GetLocalizedString(string id)
        {
            switch (id)
            {
                case RadWizardStringId.BackButtonText:
                    return "<   Indietro";
                case RadWizardStringId.NextButtonText:
                    return "Avanti   >";
                case RadWizardStringId.CancelButtonText:
                    return "Annulla";
                case RadWizardStringId.FinishButtonText:
                    return "Fine";
                case RadWizardStringId.HelpButtonText:
                    // The Help caption uses Telerik's HTML-like markup so the text shows
                    // underlined.
                    return "<html><u>Aiuto</u></html>";
                default:
                    // Any other id yields an empty string instead of the base provider's text, so
                    // unlisted wizard strings show blank.
                    return string.Empty;
            }
        }
    }
}
