/*
 * Defines the V-Box wizard and its state type. The constructor clears the welcome label and packs
 * the given user and gestionale into a CWizardVboxState. It stores that state in the engine's
 * Stato, where steps such as the VPN check read it back by casting.
 */
using TLauncher.Configurazione;

namespace TLauncher.Applicazione.Forms.Wizard.WizardVbox
{
    class CWizardVboxState : CWizardState
    {
        /// <summary>
        /// Public fields because steps read them directly after casting Stato.
        /// </summary>
        public TLauncher.GestioneUtenti.CUtente _utente;
        public CConfigurazioneGestionale _gestionale;
    }


    /// <summary>
    /// Wizard built on the engine; the user and gestionale passed in are its state, read by the steps.
    /// </summary>
    class CWizardVbox : TLauncher.Applicazione.Forms.wizard.CWizardEngine
    {

        public CWizardVbox(Telerik.WinControls.UI.RadWizard pWizard, Telerik.WinControls.UI.WizardWelcomePage pPaginaBenvenuto, Telerik.WinControls.UI.WizardCompletionPage pPaginaFinale, 
                            Telerik.WinControls.UI.RadLabel pLabelWelComePage, Telerik.WinControls.UI.RadLabel pLabelCompletionPage,
                           TLauncher.GestioneUtenti.CUtente pUtente, CConfigurazioneGestionale pGestionale)
                            : base(pWizard, pPaginaBenvenuto, pPaginaFinale,  pLabelWelComePage, pLabelCompletionPage)
        {
            TestoWelComePage = "";
            // Must be set before any step is entered, since steps read Stato during Elaborazione.
            Stato = new CWizardVboxState { _utente = pUtente, _gestionale = pGestionale };
        }

        private string GetNomeArchivio()
        {
            return "";
        }

        private string GetNomeArchivioRinominato()
        {
            return "";
        }

    }
}
