using System.Threading.Tasks;
using Telerik.WinControls.UI;
using DalriNixCommon;
using TLauncher.Applicazione.Forms.wizard;

namespace TLauncher.Applicazione.Forms.Wizard.WizardVbox
{
    /// <summary>
    /// Step that writes a progress line in orange, then returns the base result of nessunRisultato.
    /// </summary>
    class CWizStepVerificaVPN : CStepWizard
    {
        public CWizStepVerificaVPN(WizardPage pPaginaStepWizard, RadLabel pEtichettaTesto) : base(pPaginaStepWizard, pEtichettaTesto)
        {
        }
        public override async Task<CEsitoOperazione> Elaborazione()
        {
            // The line is appended to the label, so re-entering the step adds it again.
            AggiornaLabelConEsito("Ottieni dati servizio VBOX...", ColoriMessaggiEnum.orange);
            return  await base.Elaborazione();
        }
    }
}
