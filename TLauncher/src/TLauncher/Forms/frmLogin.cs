/*
 * Shows a modal login dialog that reads a login and a password, validates them, and signs in
 * through the CRM API helper, falling back to the accounts in
 * App.Configurazione.ListaAccountLicenza when the API call fails with a network error. MostraForm
 * clears the fields, adapts rows and texts to the configured brand and to check-only mode, then
 * blocks in ShowDialog. The Shown handler applies the style, sets focus and prefills a preset
 * account. The login button runs doLoginAsync inside FrmProgress, stores the resulting CUtente in
 * _account and sets DialogResult to OK, which closes the dialog.
 */
using CommandLine;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.API;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie;
using DalriNixCommon;
using TLauncher.Applicazione.API;
using TLauncher.Forms.ValidationUtils;
using TipiSoftware = TLauncher.varie.tipiSoftware;
using Label = Telerik.WinControls.UI.RadLabel;
using MessageBox = System.Windows.Forms.MessageBox;
using LinkLabel = Telerik.WinControls.UI.RadLabel;

namespace TLauncher.forms
{
    public partial class frmLogin : frmBase
    {
        /// <summary>
        /// User built by the last successful login, read by the caller through AccountSelezionato;
        /// if it is set before the form is shown, FrmLogin_Shown prefills the login box and shows
        /// the account name.
        /// </summary>
        private CUtente _account = null;
        /// <summary>
        /// Replaced by a new RadToolTip on every ImpostaErrore call.
        /// </summary>
        private RadToolTip _tooltip = null;
        /// <summary>
        /// Set by MostraForm; switches texts, hidden rows, initial focus and the progress caption
        /// between check-only and normal login.
        /// </summary>
        private bool _soloControllo = false;
        /// <summary>
        /// Element returned by ApplicaOcchioPassword for the password box.
        /// </summary>
        private RadButtonElement cmdMostraPassword;

        public CUtente AccountSelezionato
        {
            get { return _account; }
            set { _account = value; }
        }

        public frmLogin() : base()
        {
            InitializeComponent();
            // Cleared here and filled by FrmLogin_Shown only when _account is already set;
            // otherwise its row is hidden.
            lblDettagliAccount.Text = "";
#pragma warning disable CA1416
            // Each handler is detached before it is attached, so every event keeps at most one
            // subscription to it.
            this.Paint -= FrmLogin_Paint;
            this.Paint += FrmLogin_Paint;
            this.Resize -= FrmLogin_Resize;
            this.Resize += FrmLogin_Resize;
            this.Shown -= FrmLogin_Shown;
            this.Shown += FrmLogin_Shown;
            this.cmdLogin.Click -= CmdLogin_Click;
            this.cmdLogin.Click += CmdLogin_Click;
            this.cmdRegistrati.Click -= CmdRegistrati_Click;
            this.cmdRegistrati.Click += CmdRegistrati_Click;
            this.lblHaiDimenticatoPwd.Click -= LblHaiDimenticatoPwd_Click;
            this.lblHaiDimenticatoPwd.Click += LblHaiDimenticatoPwd_Click;
            // Enter in any field triggers CmdLogin_Click.
            this.AcceptButton = this.cmdLogin;
#pragma warning restore CA1416
            // Clicking Registrati does not run validation on the focused field, so a user can
            // register with empty or invalid credentials.
            cmdRegistrati.CausesValidation = false;
            lblBenvenuto.Click += LblBenvenuto_Click;
            cmdMostraPassword = ApplicaOcchioPassword(txtPassword);
        }

        private void LblBenvenuto_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// il comando HaiDimenticatoPwd permette il recupero della password
        /// le api danno il comando e ti arriva una email
        /// con un link tu l'apri e puoi effettuare il reset della password ( inserirne una scelta da te )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LblHaiDimenticatoPwd_Click(object sender, EventArgs e)
        {
            // The click handler returns at once; the lambda runs without being awaited, and
            // App.LogService is passed to the helper.
            _ = this.FireAndForgetSafeAsync(async () =>
            {
                // Only an empty box is rejected here; no email format check happens before the
                // request is sent.
                if (string.IsNullOrEmpty(txtLogin.Text))
                {
                    MessageBox.Show("E' obbligatorio inserire l'indirizzo email.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Any answer other than Yes stops before any API call.
                var scelta = MessageBox.Show("Procedendo ti sarà inviata una mail con le istruzioni per il recupero della password.\n\nSei sicuro di voler procedere con il recupero della password ?", "Recupero password", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (scelta != DialogResult.Yes) return;


                var richiesta = new CReqRecuperoPassword()
                {
                    mail = this.txtLogin.Text,

                };
                // CancellationToken.None means the request cannot be cancelled from this form.
                var risposta = await CApiServerFactory.getCrmApiHelper().RecuperoPassword(richiesta, CancellationToken.None); ;
                if (risposta.Success)
                {
                    MessageBox.Show("Ti è stata inviata una mail con le istruzioni per il recupero della password", "Recupero password", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Errore durante il recupero della password:\n\n" + risposta.GetMessage(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }, App.LogService);
        }

        /// <summary>
        /// Returns the raw text currently in the password box, so the caller can read it after the
        /// dialog closes.
        /// </summary>
        public string GetPassword()
        {
            return txtPassword.Text;
        }



        /// <summary>
        /// Returns the ShowDialog result, which is OK only after CmdLogin_Click finishes a
        /// successful login. Fields are cleared on every call, so a reused instance does not show
        /// earlier credentials.
        /// </summary>
        public DialogResult MostraForm(bool pSoloControllo)
        {
            _soloControllo = pSoloControllo;//di solito in launcher parte normale

            txtLogin.Text = "";
            txtPassword.Text = "";
            // Reset first so that only the brand switch below can turn keep-access on by default.
            chkMantieniAccesso.Checked = false;
            switch (App.Configurazione.TemaDistributore.Brand)
            {
                case TipiSoftware.EnumBrandSoftware.DalriNixLab:
                    chkMantieniAccesso.Checked = true;
                    break;
                case TipiSoftware.EnumBrandSoftware.Gartevia:
                    // This brand hides the row with the registration button; CmdRegistrati_Click
                    // also refuses for the same brand.
                    CEstensioniTelerik.NascondiRigaControllo(tlpContenitore, this.cmdRegistrati);
                    break;

                default:
                    break;
            }

            // Check-only mode removes keep-access and account details because no new session is
            // stored.
            if (_soloControllo)
            {
                CEstensioniTelerik.NascondiRigaControllo(tlpContenitore, lblMantieniAccesso);
                CEstensioniTelerik.NascondiRigaControllo(tlpContenitore, this.chkMantieniAccesso);
                CEstensioniTelerik.NascondiRigaControllo(tlpContenitore, this.lblDettagliAccount);
                lblBenvenuto.Text = "Controllo credenziali";
                lblRichiestaCredenziali.Text = "Verifica credenziali";
                this.Text = "Verifica credenziali";

            }


            var v = CUtility.GetVersioneLauncher();
            this.Text = this.Text + $" {App.NomeProdotto} (vers. {v.Major}.{v.Minor}.{v.Build}.{v.Revision})";

            return base.ShowDialog();
        }

        /// <summary>
        /// The brand that validates an email format keeps the Email label; every other brand only
        /// requires non-empty fields with per-brand minimum lengths and relabels the login box as a
        /// user name.
        /// </summary>
        protected override void ConfiguraValidatore()
        {
            if (App.Configurazione.TemaDistributore.Brand == TipiSoftware.EnumBrandSoftware.Gartevia)
            {
                ValidatoreForm.AggiungiControllo(this.txtLogin, "Login", CValidationUtils.ValidaCampoEmail);
                ValidatoreForm.AggiungiControllo(this.txtPassword, "Password", CValidationUtils.ValidaCampoPassword, pLunghezzaMinima: App.GetLunghezzaMinimaPasswordPerBrand());
            }
            else
            {
                ValidatoreForm.AggiungiControllo(this.txtLogin, "Login", CValidationUtils.ValidaCampoObbligatorio, pLunghezzaMinima: App.GetLunghezzaMinimaLoginPerBrand());
                ValidatoreForm.AggiungiControllo(this.txtPassword, "Password", CValidationUtils.ValidaCampoObbligatorio, pLunghezzaMinima: App.GetLunghezzaMinimaPasswordPerBrand());

                this.lblEmail.Text = "Nome utente";
                this.txtLogin.NullText = "Inserisci il nome utente";
            }
        }

        /// <summary>
        /// Only the brand with its own registration form registers here; after a successful
        /// registration the new email is copied into the login box and the password is cleared, so
        /// the user still has to log in.
        /// </summary>
        private void CmdRegistrati_Click(object sender, EventArgs e)
        {
            if (App.Configurazione.TemaDistributore.Brand == TipiSoftware.EnumBrandSoftware.Gartevia)
            {
                MessageBox.Show("La registrazione di un nuovo utente deve essere fatta dal reseller gartevia.",
            "Attenzione",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
                return;
            }

            if (App.Configurazione.TemaDistributore.Brand == TipiSoftware.EnumBrandSoftware.DalriNixLab)
            {
                var form = new frmRegistrazioneUtenteTMaxLab();

                var result = form.MostraForm(null);
                if (!result) return;
                txtLogin.Text = form.GetUtente().Email;
                txtPassword.Text = "";
                return;
            }
            MessageBox.Show("Registrazione non disponibile per questo brand.",
            "Attenzione",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
        }

        /// <summary>
        /// Runs from FrmLogin_Shown. Several labels get ColorePrincipale and then ColoreElementi,
        /// so the later ColoreElementi value is the one they keep.
        /// </summary>
        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            this.BackColor = Color.White;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.Manual;

            this.WindowState = FormWindowState.Normal;


            lblLogo.LabelElement.LabelFill.BackColor = Color.Transparent;

            lblHaiDimenticatoPwd.ForeColor = TemaDistributore.ColorePrincipale;
            lblBenvenuto.ForeColor = TemaDistributore.ColorePrincipale;
            ((Telerik.WinControls.Primitives.FillPrimitive)this.cmdLogin.GetChildAt(0).GetChildAt(0)).BackColor = TemaDistributore.ColorePrincipale;
            ((Telerik.WinControls.Primitives.FillPrimitive)this.cmdRegistrati.GetChildAt(0).GetChildAt(0)).BackColor = TemaDistributore.ColorePrincipale;

            this.lblEmail.ForeColor = TemaDistributore.ColorePrincipale;
            this.lblPassword.ForeColor = TemaDistributore.ColorePrincipale;
            // The logo is scaled to 100x100; if loading fails, the label keeps no image and
            // nothing else changes.
            var resultLogo = CImageManager.CaricaERidimensionaImmagine(ChiaveImmagineEnum.Logo, 100, 100);
            if (resultLogo.Success)
                lblLogo.LabelElement.Image = resultLogo.Data;
            cmdLogin.ButtonElement.ButtonFillElement.BackColor = TemaDistributore.ColoreElementi;
            cmdRegistrati.ButtonElement.ButtonFillElement.BackColor = TemaDistributore.ColoreElementi;
            lblBenvenuto.ForeColor = TemaDistributore.ColoreElementi;
            lblEmail.ForeColor = TemaDistributore.ColoreElementi;
            lblPassword.ForeColor = TemaDistributore.ColoreElementi;
            lblDettagliAccount.ForeColor = TemaDistributore.ColoreElementi;
            lblHaiDimenticatoPwd.ForeColor = TemaDistributore.ColoreElementi;
            lblDettagliAccount.ForeColor = TemaDistributore.ColoreElementi;
            lblRichiestaCredenziali.ForeColor = TemaDistributore.ColoreElementi;
            lblMantieniAccesso.ForeColor = TemaDistributore.ColoreElementi;
            // Masks the typed password.
            txtPassword.UseSystemPasswordChar = true;
        }

        /// <summary>
        /// Zero delays with ShowAlways make the tip appear at once; the display time is given to
        /// Show instead.
        /// </summary>
        private void ConfiguraToolTip()
        {
            this._tooltip = new RadToolTip();
            this._tooltip.AutoPopDelay = 0;
            this._tooltip.InitialDelay = 0;
            this._tooltip.ReshowDelay = 0;
            this._tooltip.ShowAlways = true;
        }

        /// <summary>
        /// Anchors the tip at the top-right corner of txtLogin. The container sits at (0,0), so a
        /// box at (3,126) that is 310 wide gives the point (313,126). The tip stays for 3000 ms.
        /// </summary>
        private void ImpostaErrore(string pMessaggio)
        {
            ConfiguraToolTip();

            // Calcolo posizione
            var p = new Point(this.txtLogin.Location.X + this.txtLogin.Width, this.txtLogin.Location.Y);
            _tooltip.ForeColor = TemaDistributore.ColoreErrori;
            _tooltip.ToolTipIcon = ToolTipIcon.Error;
            _tooltip.Show(pMessaggio, this, p, 3000);
        }

        /// <summary>
        /// A base failure is passed through unchanged; any success becomes a plain true.
        /// </summary>
        protected override CResult<bool> Validazione()
        {
            var r = base.Validazione();
            if (r.Failure)
                return r;

            return new CSuccessResult<bool>(true);
        }

        /// <summary>
        /// When Offline is true, AccountTrovato holds the matched license account and ApiResult
        /// stays null; an online success fills ApiResult instead.
        /// </summary>
        private class CLoginResult
        {
            public bool OkLogin { get; set; }
            public CUtente AccountTrovato { get; set; }
            public CResLogin ApiResult { get; set; }

            public bool Offline { get; set; }
        }

        /// <summary>
        /// Returns the first license account whose login matches ignoring case and whose password
        /// is exactly equal; an empty list or no match gives OkLogin false.
        /// </summary>
        private static CLoginResult VerificaLoginOffline(CReqLogin pLoginRequest)
        {

            foreach (var item in App.Configurazione.ListaAccountLicenza)
            {
                if (item.Login.Equals(pLoginRequest.mail, StringComparison.OrdinalIgnoreCase) && item.Password == pLoginRequest.password)
                {
                    return new CLoginResult()
                    {
                        AccountTrovato = item,
                        OkLogin = true,
                        Offline = true
                    };
                }
            }

            return new CLoginResult()
            {
                OkLogin = false,
                Offline = true
            };

        }

        /// <summary>
        /// Builds the work without starting it; FrmProgress.MostraForm runs the returned delegate.
        /// A network failure falls back to offline accounts, any other failure carries the API
        /// message, and a success wraps the API response.
        /// </summary>
        private static Func<Task<CEsitoOperazione<CLoginResult>>> doLoginAsync(API.moduli.crm.IApiCrm apiHelper, CReqLogin pLoginRequest)
        {
            return async () =>
            {
                var esito = await apiHelper.Login(pLoginRequest, CancellationToken.None);
                if (esito.Failure)
                {
                    if (esito.ErroreDiRete)
                    {
                        // account offline

                        var loginOffline = VerificaLoginOffline(pLoginRequest);
                        if (loginOffline.OkLogin)
                        {
                            return CEsitoOperazione<CLoginResult>.CreaEsitoOK(loginOffline);
                        }
                        else
                        {
                            // The offline failure text leaves out the original network error
                            // message.
                            return CEsitoOperazione<CLoginResult>.CreaEsitoErrore("Accesso offline non riuscito\n", TipoErroreEnum.Errore);
                        }
                    }
                    else
                    {
                        return CEsitoOperazione<CLoginResult>.CreaEsitoErrore("Accesso non riuscito\n" + esito.GetMessage(), TipoErroreEnum.Errore);
                    }
                }

                return CEsitoOperazione<CLoginResult>.CreaEsitoOK(new CLoginResult()
                {
                    OkLogin = true,
                    ApiResult = esito.GetRispostaAPISingola(),
                    Offline = false,
                });
            };
        }

        private void CmdLogin_Click(object sender, EventArgs e)
        {
            _ = this.FireAndForgetSafeAsync(async () =>
            {
                var v = Validazione();

                if (v.Failure)
                {
                    ImpostaErrore(v.GetMessage());
                    return;
                }


                
                var apiHelper = CApiServerFactory.getCrmApiHelper();

                // Sent as an empty list of client ids.
                var lstIdClienti = new List<int>() { };
              
                var loginRequest = new CReqLogin()
                {
                    mail = txtLogin.Text,
                    password = txtPassword.Text,
                    chiave_segreta = App.ChiaveSegreta,
                    postazione = CUtilityOsHwInfo.GetChiaveUnivocaMacchina(),
                    clienti_ids = lstIdClienti,
                };

                // The progress caption follows the mode chosen in MostraForm.
                string testoProgress = this._soloControllo ? "Verifica credenziali" : "Login...";


                // Runs doLoginAsync in a non-modal progress form and awaits its outcome.
                var result = await FrmProgress.MostraForm("", testoProgress, this, doLoginAsync(apiHelper, loginRequest), pModale: false);
             

                if (result.IsErrore)
                {
                    // Users always see the short message; when debugging, a second tooltip with
                    // the detailed description follows.
                    ImpostaErrore($"Accesso non riuscito");

                    if (CContestoApplicazione.isDebugging)
                        ImpostaErrore(result.descrizione);
                    return;
                }

                var loginResult = result.GetdatoAggiuntivoTipizzato();

                // Offline logins use the stored license account as it is, and the keep-access box
                // is not consulted.
                if (loginResult.Offline)
                {
                    _account = loginResult.AccountTrovato;
                }
                else
                {
                    // Online logins combine the API response with the typed credentials and the
                    // keep-access choice into a CUtente.
                    var requestUtente = CGestioneUtenti.OttieniOggettoUtenteDaLogin(
                                    txtLogin.Text,
                                    txtPassword.Text,
                                    chkMantieniAccesso.Checked,
                                    loginResult.ApiResult);
                    if (requestUtente.Failure)
                    {
                        ImpostaErrore(requestUtente.GetMessage());
                        return;
                    }
                    _account = requestUtente.Data;
                }


                // Setting DialogResult on a modal form closes it, and MostraForm returns OK.
                this.DialogResult = DialogResult.OK;
            }, App.LogService);

        }

        /// <summary>
        /// Style is applied here rather than in the constructor. Check-only mode focuses the
        /// password because the login is normally prefilled from the preset account.
        /// </summary>
        private void FrmLogin_Shown(object sender, EventArgs e)
        {
            this.ApplicaStile();
            if (_soloControllo)
            {
                txtPassword.Focus();

            }
            else
            {
                txtLogin.Focus();
            }
            if (_account != null)
            {
                lblDettagliAccount.Text = "Account: " + _account.NomePerLogin;
                txtLogin.Text = _account.Login;
            }
            else
            {
                // With no preset account, the empty details row is hidden.
                CEstensioniTelerik.NascondiRigaControllo(tlpContenitore, lblDettagliAccount);
            }

        }

        private void FrmLogin_Resize(object sender, EventArgs e)
        {

        }

        private void FrmLogin_Paint(object sender, PaintEventArgs e)
        {

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            // Closes the dialog, and ShowDialog returns Cancel with _account left unchanged.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
