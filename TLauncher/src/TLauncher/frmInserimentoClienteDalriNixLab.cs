/*
 * A modal WinForms dialog that collects a licence code and password for a new customer, checks the
 * licence through the CRM API, registers it for OAuth and appends the customer to the current
 * user's customer list. MostraForm builds the form, binds both text boxes to a fresh CCliente,
 * shows it modally and packages the outcome. The save handler trims the input, then checks the
 * role and the required fields, then awaits VerificaLicenzaCliente and then SalvaInOAuth. It stops
 * at the first error, so the duplicate check and the list update run only after both calls
 * succeed. The _bloccaSeClienteEsiste flag is shared by SalvaInOAuth and the duplicate check, and
 * decides whether an existing licence is an error in each.
 */
using System;
using System.ComponentModel;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.risposte;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.API;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.forms;
using TLauncher.varie;
using DalriNixCommon;
using System.Threading.Tasks;
using TLauncher.Forms.ValidationUtils;
using static TLauncher.forms.frmBase;
using TLauncher.Forms.Varie;

namespace TLauncher
{
    public class frmInserimentoClienteDalriNixLab : frmBase
    {
        /// <summary>
        /// The object both text boxes are bound to; typed values flow into it, and it is handed
        /// back to the caller whether or not it was added.
        /// </summary>
        private CCliente _cliente { get; set; }
        private CUtente _utente { get; set; }
        private EnumRuoloUtente _ruoloUtenteAttuale { get; set; }
        /// <summary>
        /// Becomes true only when the customer is actually appended to the user's list, so callers
        /// can tell a real insert from an OK close on a duplicate.
        /// </summary>
        private bool _clienteAggiunto = false;

        /// <summary>
        /// Creates, configures and shows the dialog, then returns the dialog result, the insert
        /// flag and the bound customer. _cliente must be assigned before EffettuaDataBinding,
        /// because the bindings attach to that exact instance.
        /// </summary>
        public static CInserimentoClienteResult MostraForm(CUtente pUtente,
            string pCodiceLicenzaDaImpostare = "",
            bool pBloccaSeClienteEsiste = true,
            string pTitolo = "") 
        {
            using (frmInserimentoClienteDalriNixLab frm = new frmInserimentoClienteDalriNixLab())
            {
                frm.StatoForm = EnumStatoForm.Inserimento;
                frm._utente = pUtente;
                frm._cliente = new CCliente()
                {
                    brand = "T-Max LAB",
                };
                frm._bloccaSeClienteEsiste = pBloccaSeClienteEsiste;
                
                // A preset code is written into the customer before binding, so the text box shows
                // it, and the box is disabled so it cannot be changed.
                if (!string.IsNullOrEmpty(pCodiceLicenzaDaImpostare))
                {
                    frm._cliente.codiceLicenzaGeco = pCodiceLicenzaDaImpostare;
                    frm.txtCodiceLicenza.Enabled = false;
                }

                // MostraForm always sets Admin, so the permission check in cmdSalva_Click passes
                // for forms opened this way.
                frm._ruoloUtenteAttuale = EnumRuoloUtente.Admin;

                frm.EffettuaDataBinding();

                frm.Text = "Inserimento cliente";
                if (!string.IsNullOrEmpty(pTitolo))
                {
                    frm.Text = pTitolo;
                }
                DialogResult esitoDialogo = frm.ShowDialog();

                // ClienteAggiunto holds the customer even on cancel or duplicate;
                // HaInseritoCliente is the field that says whether the list changed.
                return new CInserimentoClienteResult { DialogResult = esitoDialogo, HaInseritoCliente = frm._clienteAggiunto, ClienteAggiunto = frm._cliente };
            }
        }

        /// <summary>
        /// Return value of MostraForm, bundling how the dialog closed with whether a customer was
        /// inserted.
        /// </summary>
        public class CInserimentoClienteResult
        {
            public bool HaInseritoCliente { get; set; }
            public DialogResult DialogResult { get; set; }
            public CCliente ClienteAggiunto { get; set; }
        }

        /// <summary>
        /// When true, both an HTTP 409 Conflict from the OAuth save and a matching entry already in
        /// the user's list are errors. When false, both are accepted and the dialog closes with OK
        /// without adding a second entry.
        /// </summary>
        bool _bloccaSeClienteEsiste = true;
        public frmInserimentoClienteDalriNixLab()
        {
            this.InitializeComponent();

            BackColor = System.Drawing.Color.White;

            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            // Imposta lo stato della finestra
            WindowState = FormWindowState.Normal;

            this.Shown += frmCliente_Shown;

            this.txtPasswordLicenza.UseSystemPasswordChar = true;

            // This later assignment overrides the Manual value above and the CenterScreen value
            // set in InitializeComponent, so the dialog opens centred on its parent.
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        }

        protected override void ConfiguraValidatore()
        {
            // Registers both licence fields with the form validator as mandatory.
            ValidatoreForm.AggiungiControllo(this.txtCodiceLicenza, "Codice licenza", CValidationUtils.ValidaCampoObbligatorio);
            ValidatoreForm.AggiungiControllo(this.txtPasswordLicenza, "Password licenza", CValidationUtils.ValidaCampoObbligatorio);

        }

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
        }

        private void frmCliente_Shown(object sender, EventArgs e)
        {
            this.txtCodiceLicenza.Focus();
        }

        private void EffettuaDataBinding()
        {
            // OnPropertyChanged pushes every edit into _cliente immediately, so the customer
            // already holds the typed values when Save runs.
            this.txtCodiceLicenza.DataBindings.Add("Text", this._cliente, "codiceLicenzaGeco", false, DataSourceUpdateMode.OnPropertyChanged);
            this.txtPasswordLicenza.DataBindings.Add("Text", this._cliente, "passwordLicenzaGeco", false, DataSourceUpdateMode.OnPropertyChanged);
        }

        private void cmdSalva_Click(object sender, EventArgs e)
        {
            // The save logic runs as an async lambda passed to FireAndForgetSafeAsync together
            // with the log service, so the click handler itself returns without awaiting it.
            this.FireAndForgetSafeAsync(async () =>
            {

                // Trimming comes first, so validation, the API calls and the duplicate comparison
                // all see, for example, " ABC " as "ABC". A null value stays null because of the
                // ?. operator.
                _cliente.codiceLicenzaGeco = _cliente.codiceLicenzaGeco?.Trim();
                _cliente.passwordLicenzaGeco = _cliente.passwordLicenzaGeco?.Trim();
                
                if (this._ruoloUtenteAttuale != EnumRuoloUtente.Admin)
                {
                    MessageBox.Show("Non hai i permessi per effettuare questa operazione", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                CResult<bool> esitoValidazione = this.Validazione();
                if (esitoValidazione.Failure)
                {
                    SegnalaErroreValidazione(esitoValidazione.GetMessage());
                    return;
                }

                // Verification must succeed before anything is written to the OAuth service; on
                // error the dialog stays open with the message.
                CEsitoOperazione esitoVerificaLicenza = await VerificaLicenzaCliente();

                if (esitoVerificaLicenza.IsErrore)
                {
                    frmBase.SegnalaErroreValidazione(esitoVerificaLicenza.descrizione);
                    return;
                }

                CEsitoOperazione esitoSalvataggioLicenzaOAuth = await SalvaInOAuth();

                if (esitoSalvataggioLicenzaOAuth.IsErrore)
                {
                    frmBase.SegnalaErroreValidazione(esitoSalvataggioLicenzaOAuth.descrizione);
                    return;
                }


                if (StatoForm == EnumStatoForm.Inserimento)
                {

                    // The licence code doubles as the customer id.
                    _cliente.id = this._cliente.codiceLicenzaGeco;

                    if (_utente.listaClienti == null)
                    {
                        _utente.listaClienti = new System.Collections.Generic.List<CCliente>();
                    }
                    
                    // A duplicate needs both code and password to match, so the same code with a
                    // different password counts as a new customer.
                    var clienteEsistente = _utente.listaClienti.FirstOrDefault(x => x.codiceLicenzaGeco == _cliente.codiceLicenzaGeco &&
                                                x.passwordLicenzaGeco == _cliente.passwordLicenzaGeco);

                    // Match and blocking: error, dialog stays open. Match without blocking:
                    // nothing is added, _clienteAggiunto stays false, and the dialog still closes
                    // with OK. No match: the customer is appended.
                    if (clienteEsistente != null && _bloccaSeClienteEsiste)
                    {
                        frmBase.SegnalaErroreValidazione($"Per l'utente '{_utente.NomeUtente}' esiste già questo cliente.");
                        return;
                    }
                    else
                    {
                        if (clienteEsistente == null)
                        {
                            _utente.listaClienti.Add(_cliente);
                            _clienteAggiunto = true;
                        }
                    }                    

                }
                else
                {
                    if (Debugger.IsAttached) Debugger.Break();
                }

                // The result is set before Close, so ShowDialog in MostraForm returns OK.
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;

            }, frmBase.App.LogService);
        }

        /// <summary>
        /// First tries to fetch the company name and store it as the customer's name, keeping
        /// "N.D." if the lookup fails or throws; an exception here is only logged and does not stop
        /// the save. It then sends the code and password to the OAuth licence endpoint.
        /// </summary>
        async Task<CEsitoOperazione> SalvaInOAuth()
        {
            CApiServerCrmDalriNixLab apiCrm = new CApiServerCrmDalriNixLab();

            string ragioneSociale = "N.D.";
            
            try
            {                
                CResult<string> resRagioneSociale = await apiCrm.GetRagioneSocialeClienteDaCrm(this._cliente.codiceLicenzaGeco,
                    this._cliente.passwordLicenzaGeco, CancellationToken.None);
                // A failed result keeps the default, so a failing lookup leaves nome as "N.D.",
                // while a successful one stores the returned Data.
                ragioneSociale = resRagioneSociale.Failure ? ragioneSociale : resRagioneSociale.Data;
                _cliente.nome = ragioneSociale;
            }
            catch(Exception ex)
            {
                frmBase.App.LogService.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }           

            var esitoSalvataggioLicenza = await apiCrm.SalvaLicenzaOAuthDalriNixLab(_utente,
                                    new CReqClienteDalriNixLab
                                    {
                                        codice_cliente = _cliente.codiceLicenzaGeco,
                                        codice_password = _cliente.passwordLicenzaGeco
                                    }, CancellationToken.None);


            if (esitoSalvataggioLicenza.Esito.IsOk == false)
            {
                // A 409 Conflict is turned into success only when duplicates are allowed; any
                // other failure, or a Conflict while blocking, becomes an error carrying the
                // server's description.
                if (esitoSalvataggioLicenza.HttpStatusCode == HttpStatusCode.Conflict && _bloccaSeClienteEsiste == false)
                {
                    return new CEsitoOperazione(EsitoOperazioneEnum.Ok, descrizione: "Salvataggio dati licenza: '" + esitoSalvataggioLicenza.Esito.descrizione + "'");
                }   


                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: "Errore in salvataggio dati licenza: '" + esitoSalvataggioLicenza.Esito.descrizione + "'");
            }
            else
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, descrizione: "");
            }


        }

        /// <summary>
        /// Rejects the demo licence code before any network call, then asks the CRM for the licence
        /// services of the user and customer pair. The licence counts as valid only if the call
        /// succeeds and _cliente.licenzeServizi.codice_risposta equals 1.
        /// </summary>
        async Task<CEsitoOperazione> VerificaLicenzaCliente()
        {

            CApiServerCrmDalriNixLab apiCrm = new CApiServerCrmDalriNixLab();

            if (this._cliente.codiceLicenzaGeco == CContestoApplicazione.CodiceLicenzaDemo)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: "Impossibile aggiungere la licenza 'Demo'");
            }
            CUtenteCliente utenteCliente = new CUtenteCliente
            {
                utente = this._utente,
                cliente = this._cliente
            };

            var servLicenza = await apiCrm.GetServiziLicenza(utenteCliente, true, true, CUtility.GetVersioneLauncherString(), CancellationToken.None);            

            if (servLicenza.Success)
            {
                if (_cliente.licenzeServizi.codice_risposta != 1)
                {
                    return new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: "Licenza non valida.");
                }
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, descrizione: "");
            }
            else
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: "Licenza non valida.");
            }


        }

        #region Codice generato dalla finestra di progettazione

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer component container only on an explicit dispose, then lets the
            // base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInserimentoClienteDalriNixLab));
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.txtPasswordLicenza = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.txtCodiceLicenza = new Telerik.WinControls.UI.RadTextBoxControl();
            this.cmdSalva = new Telerik.WinControls.UI.RadButton();
            this.tlpGenerale = new System.Windows.Forms.TableLayoutPanel();
            this.tlpEsterno = new System.Windows.Forms.TableLayoutPanel();
            this.tlpBottoniSotto = new System.Windows.Forms.TableLayoutPanel();
            ((ISupportInitialize)(_errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPasswordLicenza)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCodiceLicenza)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSalva)).BeginInit();
            this.tlpGenerale.SuspendLayout();
            this.tlpEsterno.SuspendLayout();
            this.tlpBottoniSotto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radLabel2
            // 
            this.radLabel2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.radLabel2.Location = new System.Drawing.Point(3, 56);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new System.Drawing.Size(62, 19);
            this.radLabel2.TabIndex = 31;
            this.radLabel2.Tag = "";
            this.radLabel2.Text = "Password";
            // 
            // txtPasswordLicenza
            // 
            this.tlpGenerale.SetColumnSpan(this.txtPasswordLicenza, 2);
            this.txtPasswordLicenza.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPasswordLicenza.Location = new System.Drawing.Point(3, 81);
            this.txtPasswordLicenza.Name = "txtPasswordLicenza";
            this.txtPasswordLicenza.NullText = "Inserisci la password";
            this.txtPasswordLicenza.ShowClearButton = true;
            this.txtPasswordLicenza.Size = new System.Drawing.Size(294, 22);
            this.txtPasswordLicenza.TabIndex = 30;
            this.txtPasswordLicenza.Tag = "Password";
            // 
            // radLabel3
            // 
            this.radLabel3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.radLabel3.Location = new System.Drawing.Point(3, 3);
            this.radLabel3.Name = "radLabel3";
            this.radLabel3.Size = new System.Drawing.Size(46, 19);
            this.radLabel3.TabIndex = 29;
            this.radLabel3.Tag = "";
            this.radLabel3.Text = "Codice";
            // 
            // txtCodiceLicenza
            // 
            this.tlpGenerale.SetColumnSpan(this.txtCodiceLicenza, 2);
            this.txtCodiceLicenza.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCodiceLicenza.Location = new System.Drawing.Point(3, 28);
            this.txtCodiceLicenza.Name = "txtCodiceLicenza";
            this.txtCodiceLicenza.NullText = "inserisci il codice licenza";
            this.txtCodiceLicenza.ShowClearButton = true;
            this.txtCodiceLicenza.Size = new System.Drawing.Size(294, 22);
            this.txtCodiceLicenza.TabIndex = 28;
            this.txtCodiceLicenza.Tag = "";
            // 
            // cmdSalva
            // 
            this.cmdSalva.Dock = System.Windows.Forms.DockStyle.Top;
            this.cmdSalva.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdSalva.Location = new System.Drawing.Point(224, 3);
            this.cmdSalva.Name = "cmdSalva";
            this.cmdSalva.Size = new System.Drawing.Size(94, 36);
            this.cmdSalva.TabIndex = 1;
            this.cmdSalva.Text = "Salva";
            this.cmdSalva.Click += new System.EventHandler(this.cmdSalva_Click);
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdSalva.GetChildAt(0))).Text = "Salva";
            ((Telerik.WinControls.VisualElement)(this.cmdSalva.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.VisualElement)(this.cmdSalva.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.VisualElement)(this.cmdSalva.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSalva.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // tlpGenerale
            // 
            this.tlpGenerale.ColumnCount = 3;
            this.tlpGenerale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpGenerale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpGenerale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpGenerale.Controls.Add(this.txtPasswordLicenza, 0, 3);
            this.tlpGenerale.Controls.Add(this.radLabel2, 0, 2);
            this.tlpGenerale.Controls.Add(this.radLabel3, 0, 0);
            this.tlpGenerale.Controls.Add(this.txtCodiceLicenza, 0, 1);
            this.tlpGenerale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpGenerale.Location = new System.Drawing.Point(3, 3);
            this.tlpGenerale.Name = "tlpGenerale";
            this.tlpGenerale.RowCount = 5;
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpGenerale.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpGenerale.Size = new System.Drawing.Size(321, 126);
            this.tlpGenerale.TabIndex = 10;
            // 
            // tlpEsterno
            // 
            this.tlpEsterno.ColumnCount = 1;
            this.tlpEsterno.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.Controls.Add(this.tlpBottoniSotto, 0, 1);
            this.tlpEsterno.Controls.Add(this.tlpGenerale, 0, 0);
            this.tlpEsterno.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpEsterno.Location = new System.Drawing.Point(0, 0);
            this.tlpEsterno.Name = "tlpEsterno";
            this.tlpEsterno.RowCount = 2;
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tlpEsterno.Size = new System.Drawing.Size(327, 182);
            this.tlpEsterno.TabIndex = 11;
            // 
            // tlpBottoniSotto
            // 
            this.tlpBottoniSotto.ColumnCount = 2;
            this.tlpBottoniSotto.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpBottoniSotto.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tlpBottoniSotto.Controls.Add(this.cmdSalva, 1, 0);
            this.tlpBottoniSotto.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpBottoniSotto.Location = new System.Drawing.Point(3, 135);
            this.tlpBottoniSotto.Name = "tlpBottoniSotto";
            this.tlpBottoniSotto.RowCount = 1;
            this.tlpBottoniSotto.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpBottoniSotto.Size = new System.Drawing.Size(321, 44);
            this.tlpBottoniSotto.TabIndex = 0;
            // 
            // frmInserimentoClienteDalriNixLab
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(327, 182);
            this.Controls.Add(this.tlpEsterno);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MinimumSize = new System.Drawing.Size(335, 212);
            this.Name = "frmInserimentoClienteDalriNixLab";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cliente";
            ((ISupportInitialize)(_errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPasswordLicenza)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCodiceLicenza)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSalva)).EndInit();
            this.tlpGenerale.ResumeLayout(false);
            this.tlpGenerale.PerformLayout();
            this.tlpEsterno.ResumeLayout(false);
            this.tlpBottoniSotto.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Designer-created controls; the two licence text boxes are the ones bound to _cliente and
        /// checked by the validator.
        /// </summary>
        private RadButton cmdSalva;
        private RadLabel radLabel2;
        private RadTextBoxControl txtPasswordLicenza;
        private RadLabel radLabel3;
        private RadTextBoxControl txtCodiceLicenza;
        private TableLayoutPanel tlpGenerale;
        private TableLayoutPanel tlpEsterno;
        private TableLayoutPanel tlpBottoniSotto;
    }

    
}
