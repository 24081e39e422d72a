using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher;
using DalriNixCommon;

namespace TLauncher.Applicazione.Forms.wizard
{
    // Engine per gestire il wizard
    class CWizardEngine
    {
        protected TLauncher.CContestoApplicazione App => TLauncher.CContestoApplicazione.GetInstance();
        public  event EventHandler WizardFinish;
        public  event EventHandler WizardCancel;

        public      CEsitoOperazione Esito { get; set; } = new CEsitoOperazione(EsitoOperazioneEnum.nessunRisultato , "");

        RadWizard? _wizard;
        WizardCompletionPage _completionPage;
        WizardWelcomePage _welcomePage;
        RadLabel _labelWelcomePage;
        RadLabel _labelCompletionPage;
        /// <summary>
        /// Starts at 0, so CurrentStep throws ArgumentOutOfRangeException if no step has been
        /// added.
        /// </summary>
        private int _currentIndex;

        private readonly List<CStepWizard> _steps = new  List<CStepWizard>();

        public CWizardEngine(  RadWizard pWizard, WizardWelcomePage pPaginaBenvenuto, WizardCompletionPage pPaginaFinale,   RadLabel pLabelWelComePage, RadLabel pLabelCompletionPage)
        {
            _wizard = pWizard;
            _welcomePage    = pPaginaBenvenuto;
            _completionPage = pPaginaFinale;
            _labelWelcomePage = pLabelWelComePage;
            _labelCompletionPage = pLabelCompletionPage;
            // Handlers are attached once here and never detached, so the wizard keeps this engine
            // alive as long as it lives.
            _wizard.Next +=  WizMigrazione_Next;
            _wizard.Previous +=  WizMigrazione_Previous;
            _wizard.Finish +=  WizMigrazione_Finish;
            _wizard.Cancel +=  WizMigrazione_Cancel;
            _wizard.Help +=  WizMigrazione_Help;
            _wizard.SelectedPageChanged +=  WizMigrazione_SelectedPageChanged;


        }

        public string TestoWelComePage { get => _labelWelcomePage.Text; set => _labelWelcomePage.Text = value; }
        public string TestoCompletionPage { get => _labelCompletionPage.Text; set => _labelCompletionPage.Text = value; }

        internal Wizard.CWizardState Stato { get; set; }  // Stato del wizard


        // Aggiunge uno step al wizard
        public void AddStep(CStepWizard step)
        {
            // Links the step back to the engine; adding the same step twice puts it in the list
            // twice.
            step._engine = this;
            _steps.Add(step);
        }

        // Restituisce lo step corrente
        public CStepWizard CurrentStep => _steps[_currentIndex];

        // Controlla se può passare al prossimo step
        public bool CanGoNext => _currentIndex < _steps.Count - 1 && CurrentStep.CanProceed().IsOk;

        // Controlla se può tornare indietro
        public bool CanGoBack => _currentIndex > 0 && CurrentStep.CanGoBack().IsOk;

        // Passa al prossimo step
        public async Task Next()
        {
            // Checked again because the index may have changed while an earlier await was running.
            if (!CanGoNext) return;

            await CurrentStep.OnLeaveStep();  // Chiamata di uscita dallo step corrente
            // The index moves between the two awaits, so a step's enter logic runs only after the
            // previous step's leave has finished.
            _currentIndex++;                  // Passa allo step successivo
            await CurrentStep.OnEnterStep();  // Chiamata di ingresso nel nuovo step
        }

        // Torna allo step precedente
        public async Task Previous()
        {
            if (!CanGoBack)
                return;

            await CurrentStep.OnLeaveStep();  // Chiamata di uscita dallo step corrente
            _currentIndex--;                  // Torna allo step precedente
            await CurrentStep.OnEnterStep();  // Chiamata di ingresso nel nuovo step
        }

        // Metodo per iniziare il wizard, impostando il primo step
        public void Start()
        {
            // Mostra la prima pagina
            _wizard.SelectedPage = _welcomePage;
        }

        private WizardPage GetPaginaCorrente()
        {
            return _wizard.SelectedPage;
        }

        private void AbilitaDisabilitaNext(bool pAbilita)
        {
            _wizard.NextButton.Enabled = pAbilita;
        }

        private void AbilitaDisabilitaPrevious(bool pAbilita)
        {
            _wizard.BackButton.Enabled = pAbilita;
        }


        #region "Gestione Eventi"
        private async void WizMigrazione_Next(object sender, WizardCancelEventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_Next: Pagina attuale " + GetPaginaCorrente().Name);

            // Pages without a step (welcome, completion ...) are left freely.
            if (!_steps.Any(s => s.Pagina == GetPaginaCorrente())) return;

            // Esegui la validazione sul retro dello step corrente prima di passare al prossimo
            var Esito = CurrentStep.CanProceed();
            // This is the only place where the engine can still stop navigation: e.Cancel is read
            // by the control when this handler returns.
            if (!Esito.IsOk)
            {
                // Se la validazione non è passata, mostra un messaggio d'errore
                MessageBox.Show("Impossibile procedere: " + Esito.descrizione);
                e.Cancel = true; // Annulla il passaggio al prossimo step
                return;
            }

            // Se la validazione è passata esce dallo step: il wizard passa alla pagina successiva,
            // il cui step viene eseguito da SelectedPageChanged.
            await CurrentStep.OnLeaveStep();
        }

        private async void WizMigrazione_Previous(object sender, WizardCancelEventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_Previous: Pagina attuale " + GetPaginaCorrente().Name);
            // Esegui la validazione sullo step corrente prima di tornare indietro
            if (!_steps.Any(s => s.Pagina == GetPaginaCorrente())) return;

            var Esito = CurrentStep.CanGoBack();
            if (!Esito.IsOk)
            {
                // Se la validazione non è passata, mostra un messaggio d'errore
                MessageBox.Show("Impossibile procedere: " + Esito.descrizione);
                e.Cancel = true; // Annulla il ritorno allo step precedente
                return;
            }

            // Se la validazione è passata esce dallo step; la pagina precedente la sceglie il wizard.
            await CurrentStep.OnLeaveStep();
        }

        private void WizMigrazione_Finish(object? sender, EventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_Finish: Pagina attuale " + GetPaginaCorrente().Name);

            // Subscriber exceptions are logged and swallowed so that a failing handler cannot
            // break the control's finish flow.
            try
            {
                WizardFinish?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore in 'WizMigrazione_Finish' Dettaglio:{ex}");
            }
        }


        private void WizMigrazione_Cancel(object sender, EventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_Cancel: Pagina attuale " + GetPaginaCorrente().Name);

            try
            {
                WizardCancel?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore in 'WizMigrazione_Cancel' Dettaglio:{ex}");
            }
        }


        private void WizMigrazione_Help(object sender, EventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_Help: Pagina attuale " + GetPaginaCorrente().Name);
        }

        private async void WizMigrazione_SelectedPageChanged(object sender, SelectedPageChangedEventArgs e)
        {
            App.LogService.LogTesting("WizMigrazione_SelectedPageChanged: Pagina attuale " + GetPaginaCorrente().Name);
            // The step of the page entered becomes the current one and runs its processing.
            int indice = _steps.FindIndex(s => s.Pagina == GetPaginaCorrente());
            if (indice < 0) return;
            _currentIndex = indice;
            await CurrentStep.OnEnterStep();
        }
        #endregion
    }
}
