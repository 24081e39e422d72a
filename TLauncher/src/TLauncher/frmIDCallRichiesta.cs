/*
 * Shows a modal login dialog for a management software and writes the entered user name, password
 * and remember flag straight into the caller's credentials object through data binding. MostraForm
 * prepares that object, binds it and opens the dialog. Confirming validates both fields, checks
 * the database and, when that check reports Ok, tries the login. The form then saves the
 * application configuration and closes with OK.
 */
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.Forms.ValidationUtils;
using TLauncher.varie;
using System;
using System.Windows.Forms;

namespace TLauncher;

public partial class frmIDCallRichiesta : frmBase
{
    private CLoginSoftware _credenziali { get; set; }
    private CConfigurazioneGestionale _gestionale { get; set; }

    /// <summary>
    /// Returns true only when the dialog closes with OK. Cancelling leaves the credentials object
    /// holding whatever was typed, because binding updates it on every change.
    /// </summary>
    public static bool MostraForm(CConfigurazioneGestionale pGestionale, CLoginSoftware pCredenziali)
    {
        using var frm = new frmIDCallRichiesta();
        
        // A stored master password is never shown: it is blanked and remembering is turned off, so
        // the next check also clears the login.
        if (pCredenziali?.password == CContestoApplicazione.PasswordPassePartout)
        {
            pCredenziali.ricorda = false;
            pCredenziali.password = "";
        }

        // When ricorda is false the fields start empty. A null pCredenziali skips both checks.
        if (pCredenziali is { ricorda: false })
        {
            pCredenziali.login = "";
            pCredenziali.password = "";
        }
        
        frm._credenziali = pCredenziali;
        frm._gestionale = pGestionale;
        frm.EffettuaDataBinding();
        return frm.ShowDialog() == DialogResult.OK;
    }

    public frmIDCallRichiesta()
    {
        this.InitializeComponent();
        this.BackColor = System.Drawing.Color.White;
        this.MinimizeBox = false;
        this.MaximizeBox = false;
        this.StartPosition = FormStartPosition.Manual;
        this.WindowState = FormWindowState.Normal;
        this.Shown += frmIDCallRichiesta_Shown;
        txtPassword.UseSystemPasswordChar = true;
        // This later assignment overrides the Manual position set above, so the dialog opens
        // centered on its parent.
        this.StartPosition = FormStartPosition.CenterParent;
        this.KeyPress += frmIDCallRichiesta_KeyPress;
        // KeyPreview lets the form see Enter pressed in any child control.
        this.KeyPreview = true;
        Text = "Inserisci login per il gestionale";
        ApplicaOcchioPassword(txtPassword);
    }

    private void frmIDCallRichiesta_KeyPress(object sender, KeyPressEventArgs e)
    {
        if (e.KeyChar == '\r')
        {
            cmdConferma.PerformClick();
        }
    }

    protected override void ConfiguraValidatore()
    {
        ValidatoreForm.AggiungiControllo(txtNomeUtente, "Nome utente", CValidationUtils.ValidaCampoObbligatorio);
        ValidatoreForm.AggiungiControllo(txtPassword, "Password", CValidationUtils.ValidaCampoObbligatorio);
    }

    protected override void ApplicaStile()
    {
        base.ApplicaStile();
    }

    private void frmIDCallRichiesta_Shown(object sender, EventArgs e)
    {
        txtNomeUtente.Focus();
        tlpPrincipale.PerformLayout();
    }

    private void EffettuaDataBinding()
    {
        // OnPropertyChanged copies each edit into _credenziali immediately, so the click handler
        // reads current values without any explicit copy.
        txtNomeUtente.DataBindings.Add("Text", _credenziali, nameof(CLoginSoftware.login), false, DataSourceUpdateMode.OnPropertyChanged);
        txtPassword.DataBindings.Add("Text", _credenziali, nameof(CLoginSoftware.password), false, DataSourceUpdateMode.OnPropertyChanged);
        chkRicorda.DataBindings.Add("Checked", _credenziali, nameof(CLoginSoftware.ricorda), false, DataSourceUpdateMode.OnPropertyChanged);
    }

    private void cmdConferma_Click(object sender, EventArgs e)
    {
        this.FireAndForgetSafeAsync(async () =>
        {
            var r = Validazione();
            if (r.Failure)
            {
                SegnalaErroreValidazione(r.GetMessage());
                return;
            }

            if (_credenziali?.password == CContestoApplicazione.PasswordPassePartout)
            {
                _credenziali.ricorda = false;
            }

            // Login is attempted only when the database check succeeds with state Ok. Otherwise
            // the form falls through and saves without checking the credentials.
            var risultatoVerificaDb = await _gestionale.VerificaDB();

            if (risultatoVerificaDb.Success)
            {
                if (risultatoVerificaDb.Data.statoVerifica == StatoVerificaDBEnum.Ok)
                {
                    
                    var risultatoLogin = await _gestionale.Software.Login(_gestionale, _credenziali);
                    if (risultatoLogin.Failure)
                    {
                        // Answering No keeps the dialog open for another attempt; Yes continues to
                        // the save as if the login had worked.
                        if (MessageBox.Show("Le credenziali non sono corrette.\n\nVuoi comunque proseguire ?", "Credenziali non corrette", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        {
                            // L'utente non vuole proseguire, quindi lo facciamo rimanere sulla maschera di login
                            return;
                        }
                        
                    }
                }
            }
        
        

            Salva();
            this.DialogResult = DialogResult.OK;
            Close();

        }, App.LogService);
    }

    private static void Salva()
    {
        App.Configurazione.Save();
    }
}
