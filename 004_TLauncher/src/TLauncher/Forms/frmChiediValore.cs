namespace TLauncher.forms
{
    /// <summary>
    /// Asks a value as text and hands it to the caller's check, which turns it into the value wanted (an int, a
    /// trimmed key ...): (true, valore, _) closes the window and returns valore; (false, _, errore) keeps it open with
    /// errore shown. Annulla, Esc or closing the window return null.
    /// </summary>
    public class frmChiediValore : frmBase
    {
        private Func<string, (bool ok, object valore, string errore)> _validazione;
        private object _valore;

        public frmChiediValore()
        {
            InitializeComponent();
            cmdOK.Click += CmdOK_Click;
            cmdAnnulla.Click += (s, e) => { _valore = null; DialogResult = DialogResult.Cancel; Close(); };
            txtValore.TextChanged += (s, e) => { lblErrore.Text = ""; ResetStatoErroreControllo(txtValore); };
            Shown += (s, e) => { ApplicaStile(); txtValore.Focus(); txtValore.SelectAll(); };
        }

        /// <summary>The value the check made from the text, or null when the user gave up.</summary>
        public static object MostraForm(string pTitolo, string pMessaggio, string pValoreIniziale,
            Func<string, (bool ok, object valore, string errore)> validazione, IWin32Window pPadre)
        {
            using (var form = new frmChiediValore())
            {
                form.Text = pTitolo ?? "";
                form.lblMessaggio.Text = pMessaggio ?? "";
                form.txtValore.Text = pValoreIniziale ?? "";
                form._validazione = validazione;
                bool padreVisibile = pPadre is Control controllo ? controllo.Visible : pPadre != null;
                if (padreVisibile) form.StartPosition = FormStartPosition.CenterParent;

                return form.ShowDialog(padreVisibile ? pPadre : null) == DialogResult.OK ? form._valore : null;
            }
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            string testo = txtValore.Text ?? "";
            (bool ok, object valore, string errore) esito;
            try
            {
                // With no check the text itself is the value.
                esito = _validazione == null ? (true, testo, null) : _validazione(testo);
            }
            catch (Exception ex)
            {
                esito = (false, null, ex.Message);
            }

            if (!esito.ok)
            {
                string messaggio = string.IsNullOrWhiteSpace(esito.errore) ? "Valore non valido" : esito.errore;
                lblErrore.Text = messaggio;
                SetStatoErroreControllo(txtValore, messaggio);
                txtValore.Focus();
                return;
            }

            _valore = esito.valore;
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
            this.lblMessaggio = new Label();
            this.txtValore = new TextBox();
            this.lblErrore = new Label();
            this.pnlBottoni = new FlowLayoutPanel();
            this.cmdOK = new Button();
            this.cmdAnnulla = new Button();
            this.tlpContenitore.SuspendLayout();
            this.pnlBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpContenitore
            // 
            this.tlpContenitore.ColumnCount = 1;
            this.tlpContenitore.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpContenitore.Controls.Add(this.lblMessaggio, 0, 0);
            this.tlpContenitore.Controls.Add(this.txtValore, 0, 1);
            this.tlpContenitore.Controls.Add(this.lblErrore, 0, 2);
            this.tlpContenitore.Controls.Add(this.pnlBottoni, 0, 3);
            this.tlpContenitore.Dock = DockStyle.Fill;
            this.tlpContenitore.Padding = new Padding(10);
            this.tlpContenitore.RowCount = 4;
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpContenitore.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpContenitore.Name = "tlpContenitore";
            // 
            // lblMessaggio
            // 
            this.lblMessaggio.AutoSize = true;
            this.lblMessaggio.Margin = new Padding(3, 3, 3, 6);
            this.lblMessaggio.MaximumSize = new Size(420, 0);
            this.lblMessaggio.Name = "lblMessaggio";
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
            this.lblErrore.MaximumSize = new Size(420, 0);
            this.lblErrore.Name = "lblErrore";
            // 
            // pnlBottoni
            // 
            this.pnlBottoni.AutoSize = true;
            this.pnlBottoni.Dock = DockStyle.Fill;
            this.pnlBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.pnlBottoni.Controls.Add(this.cmdAnnulla);
            this.pnlBottoni.Controls.Add(this.cmdOK);
            this.pnlBottoni.Name = "pnlBottoni";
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
            // frmChiediValore
            // 
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdAnnulla;
            this.ClientSize = new Size(460, 170);
            this.Controls.Add(this.tlpContenitore);
            this.Font = new Font("Segoe UI", 9F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmChiediValore";
            this.ShowInTaskbar = false;
            this.pnlBottoni.ResumeLayout(false);
            this.tlpContenitore.ResumeLayout(false);
            this.tlpContenitore.PerformLayout();
            this.ResumeLayout(false);
        }

        private TableLayoutPanel tlpContenitore;
        private Label lblMessaggio;
        private TextBox txtValore;
        private Label lblErrore;
        private FlowLayoutPanel pnlBottoni;
        private Button cmdOK;
        private Button cmdAnnulla;
    }
}
