/*
 * Base wizard step tied to one WizardPage and one RadLabel. When the step is entered, it runs
 * Elaborazione and stores the result. CanProceed then returns that result, and it decides whether
 * the user may go forward. Subclasses override Elaborazione. CWizardEngine fills _engine when the
 * step is added, which gives the step access to the shared wizard state.
 */
using System.Threading.Tasks;
using System.Windows;
using Telerik.WinControls.UI;
using DalriNixCommon;

namespace TLauncher.Applicazione.Forms.wizard
{
    class CStepWizard
    {
        /// <summary>
        /// Null until CWizardEngine.AddStep assigns it, so subclasses read it with null checks.
        /// </summary>
        public CWizardEngine? _engine;
        protected readonly RadLabel _etichettaTesto;
        protected readonly WizardPage _pagina;
        /// <summary>The wizard page this step runs on.</summary>
        public WizardPage Pagina => _pagina;

        /// <summary>
        /// Stays nessunRisultato until OnEnterStep replaces it with the outcome of Elaborazione.
        /// </summary>
        public DalriNixCommon.CEsitoOperazione EsitoElaborazione { get; set; } = new CEsitoOperazione(EsitoOperazioneEnum.nessunRisultato, "");

        public CStepWizard(WizardPage pPaginaStepWizard, RadLabel pEtichettaTesto)
        {
            this._pagina = pPaginaStepWizard;
            this._etichettaTesto = pEtichettaTesto;
        }

        protected void AggiornaLabelConEsito(string messaggio, ColoriMessaggiEnum colore)
        {
            string messaggioConColoreFormattato = $"<b><span style='color:{colore};'>{messaggio}</span></b><br/>";
            // Appends rather than replaces, so messages from earlier calls stay visible above the
            // new one.
            _etichettaTesto.Text = _etichettaTesto.Text + messaggioConColoreFormattato;
            _etichettaTesto.Text = "<html>" + _etichettaTesto.Text + "</html>";
        }




        public virtual CEsitoOperazione CanProceed()
        {
            return EsitoElaborazione;
        }

        public virtual CEsitoOperazione CanGoBack()
        {
            return new CEsitoOperazione(EsitoOperazioneEnum.nessunRisultato, "");
        }

        public virtual async Task<CEsitoOperazione> Elaborazione()
        {
            await Task.CompletedTask;
            return new CEsitoOperazione(EsitoOperazioneEnum.nessunRisultato, "");
        }

        public virtual async Task OnEnterStep()
        {
            // Storing the outcome here is what CanProceed later returns to the engine's Next
            // handler.
            EsitoElaborazione = await Elaborazione();
        }

        public virtual async Task OnLeaveStep()
        {
            await Task.CompletedTask;
        }
    }
}
