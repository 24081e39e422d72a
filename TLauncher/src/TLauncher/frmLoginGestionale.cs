/*
 * Shows a modal login dialog for the management software and binds the caller's credentials object
 * to the username, password and remember controls. MostraForm first clears values that must not be
 * pre-filled, then binds the controls and shows the form. Confirming validates both fields, asks
 * the configuration to check the database, and tries a login only when the database is reported up
 * to date. A failed login can still be accepted after a warning. Accepting saves the application
 * configuration and makes MostraForm return true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TLauncher.Configurazione;
using TLauncher.Forms;
using TLauncher.forms;
using TLauncher.Forms.ValidationUtils;
using TLauncher.varie;

namespace TLauncher
{
    /// <summary>
    /// Login per autenticazione su Gestionale.
    /// </summary>
    public partial class frmLoginGestionale : frmBase
    {
        #region Properties
        /// <summary>
        /// This is the same instance the caller passed in, and two-way binding writes every edit
        /// into it, even when the dialog is cancelled.
        /// </summary>
        CLoginSoftware _credenziali { get; set; }
        CConfigurazioneGestionale _gestionale { get; set; }
        #endregion

        #region Methods public

        #endregion
        #region Constructors


        #endregion
        #region Delegates functions

        public static bool MostraForm(
            CConfigurazioneGestionale pGestionale,
            CLoginSoftware pCredenziali)
        {
            using (var frm = new frmLoginGestionale()) {

                // The passepartout password is never shown pre-filled. Turning remember off here
                // also makes the next check blank the login, so both fields start empty.
                if (pCredenziali?.password == CContestoApplicazione.PasswordPassePartout) {
                    pCredenziali.ricorda = false;
                    pCredenziali.password = "";
                }

                // When remember is off, the dialog starts empty. Null credentials skip this block
                // and the one above.
                if (pCredenziali is not null && !pCredenziali.ricorda){
                    pCredenziali.login = "";
                    pCredenziali.password= "";
                }

                frm._credenziali = pCredenziali;
                frm._gestionale = pGestionale;
                
                // Binding has to come after the two fields are assigned, because it reads
                // _credenziali.
                frm.EffettuaDataBinding();
                
                return frm.ShowDialog() == DialogResult.OK;
            }
        }
        #endregion

        #region Event handlers
        public frmLoginGestionale() {
            InitializeComponent();

            BackColor = Color.White;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            WindowState = FormWindowState.Normal;
            this.Shown += frmLoginGestionale_Shown;
            txtPassword.UseSystemPasswordChar = true;
            // This CenterParent value is the one in effect, since it is assigned after the Manual
            // setting above.
            this.StartPosition = FormStartPosition.CenterParent;
            KeyPress += FrmLoginGestionale_KeyPress;
            // KeyPreview lets the form's KeyPress see keys before the focused control does, so
            // Enter from any field confirms.
            KeyPreview = true;
            
            this.Text = "Inserisci login per il gestionale";

            ApplicaOcchioPassword(txtPassword);
        }

        private void FrmLoginGestionale_KeyPress(object sender, KeyPressEventArgs e) {

            // '\r' is the character Enter produces in KeyPress.
            if (e.KeyChar == '\r') {
                cmdConferma.PerformClick();
            }
        }

        /// <summary>
        /// Funzione che viene sovrascritta dalle classi figlie per configurare il validatore
        /// </summary>
        protected override void ConfiguraValidatore()
        {
            // Both fields are only checked for being non-empty; their content is not checked.
            ValidatoreForm.AggiungiControllo(txtNomeUtente
                , "Nome utente"
                , CValidationUtils.ValidaCampoObbligatorio);
            
            ValidatoreForm.AggiungiControllo(txtPassword
                , "Password"
                , CValidationUtils.ValidaCampoObbligatorio);
        }

        protected override void ApplicaStile() {
            base.ApplicaStile();
        }

        private void frmLoginGestionale_Shown(object sender, EventArgs e)
        {
            txtNomeUtente.Focus();
            tlpPrincipale.PerformLayout();
        }

       


        #endregion

        #region Methods private

        void EffettuaDataBinding() {
            // OnPropertyChanged pushes each keystroke into the credentials, so no read-back from
            // the controls is needed before confirming.
            txtNomeUtente.DataBindings.Add("Text", _credenziali, "login", false, DataSourceUpdateMode.OnPropertyChanged);
            txtPassword.DataBindings.Add("Text", _credenziali, "password", false, DataSourceUpdateMode.OnPropertyChanged);
            chkRicorda.DataBindings.Add("Checked", _credenziali, "ricorda", false, DataSourceUpdateMode.OnPropertyChanged);
        }

        private void cmdConferma_Click(object sender, EventArgs e) {
            this.FireAndForgetSafeAsync(async () => {
                // Valida l'input
                CResult<bool> val = Validazione();
                if (val.Failure) {
                    SegnalaErroreValidazione(val.GetMessage());
                    return;
                }
                
                // A typed passepartout password is accepted but never saved as remembered.
                if (_credenziali?.password == CContestoApplicazione.PasswordPassePartout) {
                    _credenziali.ricorda = false;
                }
                // A login is tried only when the check succeeds and reports aggiornato. A failed
                // check, or any other state, skips the login and goes straight on to saving and
                // closing with OK.
                CResult<CRisultatoVerificaDB> verificaDb = await _gestionale.VerificaDB();
                if (verificaDb.Success) {
                    // Verifica se non è da aggiornare
                    if (verificaDb.Data.statoVerifica == StatoVerificaDBEnum.aggiornato) {
                        CResult<bool> eseguitoLogin = await _gestionale.Software.Login(_gestionale, _credenziali);
                        if (eseguitoLogin.Failure) {

                            DialogResult dr = MessageBox.Show(
                                "Le credenziali non sono corrette.\n\nVuoi comunque proseguire ?",
                                "Credenziali non corrette",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning);
                            // Answering No, or closing the box, keeps the dialog open for another
                            // attempt.
                            if (dr != DialogResult.Yes) {
                                return;
                            }
                        }
                    }
                }
                // Saving happens only on the paths that close with OK.
                Salva();
                DialogResult = DialogResult.OK;
                Close();
            }, App.LogService);
        }

        static void Salva() {
            App.Configurazione.Save();
        }
        #endregion

    }
}
