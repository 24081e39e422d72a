/*
 * Modal one-line input dialog. MostraForm fills the question, the initial value, the password mode
 * and an optional check, shows the form and returns the dialog result, with the text only on OK.
 * The OK handler runs the check first and keeps the window open while it fails; any edit clears
 * the shown error.
 */
using TLauncher.varie;

namespace TLauncher.forms
{
    /// <summary>
    /// Asks one line of text (a name, an address, a password): OK returns it, Annulla or Esc return NoScelta. An
    /// optional check runs on OK; while it fails the window stays open with the check's message under the field.
    /// </summary>
    public partial class frmInputBox : frmBase
    {
        /// <summary>
        /// Null means no check. MostraForm sets it before ShowDialog, so the OK handler always sees
        /// it.
        /// </summary>
        private Func<string, CResult<bool>> _validazione;

        public frmInputBox()
        {
            InitializeComponent();
            cmdOK.Click += CmdOK_Click;
            cmdAnnulla.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            txtValore.TextChanged += (s, e) => { lblErrore.Text = ""; ResetStatoErroreControllo(txtValore); };
            // Selecting the whole initial value lets the first keystroke replace it.
            Shown += (s, e) => { ApplicaStile(); txtValore.Focus(); txtValore.SelectAll(); };
        }

        /// <summary>
        /// Shows the dialog over pPadre. pPassword hides the characters; pValidazione, when given, must accept the
        /// text before the dialog closes with OK.
        /// </summary>
        internal static CInputBoxResult MostraForm(string pTitolo, string pDomanda, string pValoreIniziale, Form pPadre,
            bool pPassword = false, Func<string, CResult<bool>> pValidazione = null)
        {
            using (var form = new frmInputBox())
            {
                form.Text = pTitolo ?? "";
                form.lblDomanda.Text = pDomanda ?? "";
                form.txtValore.Text = pValoreIniziale ?? "";
                form.txtValore.UseSystemPasswordChar = pPassword;
                form._validazione = pValidazione;
                if (pPadre != null && pPadre.Visible) form.StartPosition = FormStartPosition.CenterParent;

                var risultato = new CInputBoxResult { dialogResult = form.ShowDialog(pPadre != null && pPadre.Visible ? pPadre : null) };
                // On any result other than OK, input is left unset.
                if (risultato.dialogResult == DialogResult.OK) risultato.input = form.txtValore.Text ?? "";
                return risultato;
            }
        }

        /// <summary>
        /// cmdOK is the AcceptButton and has no DialogResult of its own, so Enter also goes through
        /// this check, and only the explicit assignment below closes the window.
        /// </summary>
        private void CmdOK_Click(object sender, EventArgs e)
        {
            if (_validazione != null)
            {
                CResult<bool> esito;
                try
                {
                    esito = _validazione(txtValore.Text);
                }
                catch (Exception ex)
                {
                    // An exception from the check becomes a failed result carrying its message, so
                    // it keeps the window open instead of escaping.
                    esito = new CErrorResult<bool>(ex.Message);
                }
                // A null result counts as a failure and shows the fallback text.
                if (esito == null || esito.Failure)
                {
                    string messaggio = esito?.GetMessage() ?? "Valore non valido";
                    lblErrore.Text = messaggio;
                    SetStatoErroreControllo(txtValore, messaggio);
                    txtValore.Focus();
                    return;
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = Color.White;
        }

        private void InitializeComponent()
        {
            this.tlpContenitore = new TableLayoutPanel();
            this.lblDomanda = new Label();
            this.txtValore = new TextBox();
            this.lblErrore = new Label();
            this.tlpBottoni = new FlowLayoutPanel();
            this.cmdOK = new Button();
            this.cmdAnnulla = new Button();
            this.tlpContenitore.SuspendLayout();
            this.tlpBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpContenitore
            // 
            this.tlpContenitore.ColumnCount = 1;
            this.tlpContenitore.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpContenitore.Controls.Add(this.lblDomanda, 0, 0);
            this.tlpContenitore.Controls.Add(this.txtValore, 0, 1);
            this.tlpContenitore.Controls.Add(this.lblErrore, 0, 2);
            this.tlpContenitore.Controls.Add(this.tlpBottoni, 0, 3);
            this.tlpContenitore.Dock = DockStyle.Fill;
            this.tlpContenitore.Padding = new Padding(10);
            this.tlpContenitore.RowCount = 4;
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.Name = "tlpContenitore";
            // 
            // lblDomanda
            // 
            this.lblDomanda.AutoSize = true;
            this.lblDomanda.Margin = new Padding(3, 3, 3, 6);
            this.lblDomanda.MaximumSize = new Size(400, 0);
            this.lblDomanda.Name = "lblDomanda";
            // 
            // txtValore
            // 
            this.txtValore.Dock = DockStyle.Fill;
            this.txtValore.Name = "txtValore";
            this.txtValore.TabIndex = 0;
            // 
            // lblErrore
            // 
            this.lblErrore.AutoSize = true;
            this.lblErrore.ForeColor = Color.Firebrick;
            this.lblErrore.MaximumSize = new Size(400, 0);
            this.lblErrore.Name = "lblErrore";
            // 
            // tlpBottoni
            // 
            this.tlpBottoni.AutoSize = true;
            this.tlpBottoni.Dock = DockStyle.Fill;
            this.tlpBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.tlpBottoni.Controls.Add(this.cmdAnnulla);
            this.tlpBottoni.Controls.Add(this.cmdOK);
            this.tlpBottoni.Name = "tlpBottoni";
            // 
            // cmdOK
            // 
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(100, 28);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "OK";
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new Size(100, 28);
            this.cmdAnnulla.TabIndex = 2;
            this.cmdAnnulla.Text = "Annulla";
            // 
            // frmInputBox
            // 
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdAnnulla;
            this.ClientSize = new Size(440, 170);
            this.Controls.Add(this.tlpContenitore);
            this.Font = new Font("Segoe UI", 9F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInputBox";
            this.ShowInTaskbar = false;
            this.tlpBottoni.ResumeLayout(false);
            this.tlpContenitore.ResumeLayout(false);
            this.tlpContenitore.PerformLayout();
            this.ResumeLayout(false);
        }

        private TableLayoutPanel tlpContenitore;
        private Label lblDomanda;
        private TextBox txtValore;
        private Label lblErrore;
        private FlowLayoutPanel tlpBottoni;
        private Button cmdOK;
        private Button cmdAnnulla;
    }
}
