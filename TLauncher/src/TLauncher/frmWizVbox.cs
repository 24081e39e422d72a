/*
 * Shows a modal migration wizard on the designer's RadWizard, with the page flow driven by a
 * CWizardVbox engine. MostraForm sets the user and configuration, then builds the engine with the
 * welcome and completion pages plus the VPN check step. It starts the engine and shows the dialog.
 * The engine's finish and cancel events set DialogResult and close the form, and MostraForm
 * returns that result.
 */
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.Varie.GestioneBackup;
using DalriNixCommon;
using TLauncher.Applicazione.Forms.Wizard.WizardVbox;

namespace TLauncher
{
    public partial class frmWizVbox : forms.frmBase
    {
        private CWizardVbox _wizardEngine;
        private CancellationToken cancellationToken;
        private CUtente _utente;
        private TLauncher.Configurazione.CConfigurazioneGestionale? _gestionale;

        public static DialogResult MostraForm(CUtente pUtente, TLauncher.Configurazione.CConfigurazioneGestionale pGestionale, string pTitolo = "")
        {
            using (var form = new frmWizVbox())
            {
                // User and configuration must be set before Inizializzazione, which passes them to
                // the CWizardVbox constructor; Start needs the engine that call creates.
                form._utente = pUtente;
                form._gestionale = pGestionale;
                if (!string.IsNullOrEmpty(pTitolo)) form.Text = pTitolo;
                form.Inizializzazione();
                form._wizardEngine.Start();
                return form.ShowDialog();
            }
        }

        private void Inizializzazione()
        {
            ImpostaStileFontTesti();
            _wizardEngine = new CWizardVbox(wizMigrazione, pagIniziale, pagFinale, lblTestoIniziale, lblPassoFinale, _utente, _gestionale);
            _wizardEngine.AddStep(new CWizStepVerificaVPN(pagVerificaVpn, lblVerificaVpn));
            _wizardEngine.WizardFinish += _wizardEngine_WizardFinish;
            _wizardEngine.WizardCancel += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
        }
        /// <summary>
        /// Builds one 9-point font with the family and style of the initial label and gives it to
        /// all six labels, replacing the 12-point font set in the designer.
        /// </summary>
        private void ImpostaStileFontTesti()
        {
            Font nFont = new Font(
                lblTestoIniziale.Font.FontFamily,
                9,
                lblTestoIniziale.Font.Style);
            lblTestoIniziale.Font = nFont;
            lblVerificaVpn.Font = nFont;
            lblTestoStep2.Font = nFont;
            lblTestoStep3.Font = nFont;
            lblTestoStep4.Font = nFont;
            lblPassoFinale.Font = nFont;
        }

        private void _wizardEngine_WizardFinish(object sender, EventArgs e)
        {
            MessageBox.Show("Wizard completato");
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// These settings come after InitializeComponent so they override the designer's values;
        /// ApplicaStile from the base form runs last.
        /// </summary>
        public frmWizVbox()
        {
            InitializeComponent();

            this.BackColor = Color.White;
            this.MinimizeBox = false;
            this.MaximizeBox = false;

            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Normal;

            ApplicaStile();
        }


    }
}
