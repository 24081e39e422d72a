/*
 * Shows a modal outcome window. MostraForm fills the icon, the message and the normalized details,
 * then sizes and places the form and returns the dialog result. Copy and Save send the same text
 * (message, blank line, details) to the clipboard or to a UTF-8 file, and turn any failure into a
 * warning box.
 */
namespace TLauncher.forms
{
    /// <summary>
    /// The outcome of an operation with its log: the icon of the outcome (as in a message box), the message, and
    /// below it the log or data text, read-only, which can be copied to the clipboard or saved to a file.
    /// </summary>
    public class frmEsitoConLog : frmBase
    {
        public frmEsitoConLog()
        {
            InitializeComponent();
            cmdCopia.Click += (s, e) => CopiaDettagli();
            cmdSalva.Click += (s, e) => SalvaDettagli();
            cmdChiudi.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            // On Shown the style is applied, any selection in the details is cleared and focus
            // goes to Chiudi, so Enter closes the window at once.
            Shown += (s, e) => { ApplicaStile(); txtDettagli.SelectionLength = 0; cmdChiudi.Focus(); };
        }

        /// <summary>
        /// Shows the outcome over pPadre (modal). pFinestraEstesa opens the window over most of the screen, for
        /// long data such as the settings dump.
        /// </summary>
        public static DialogResult MostraForm(string pTitolo, string pMessaggio, string pDettagli, MessageBoxIcon pIcona,
            Form pPadre = null, bool pFinestraEstesa = false)
        {
            using (var form = new frmEsitoConLog())
            {
                form.Text = pTitolo ?? "";
                form.lblMessaggio.Text = pMessaggio ?? "";
                // Line endings are first collapsed to LF and then expanded to the platform
                // newline, so both "a\nb" and "a\r\nb" show one line break in the multiline
                // TextBox; expanding alone would turn CRLF into CR CR LF.
                form.txtDettagli.Text = (pDettagli ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                form.picIcona.Image = GetIcona(pIcona)?.ToBitmap();

                if (pFinestraEstesa)
                {
                    // The size is three quarters of the working area of the parent's screen, or of
                    // the form's own screen when there is no parent: a 1920×1040 area gives
                    // 1440×780.
                    var area = Screen.FromControl(pPadre ?? (Control)form).WorkingArea;
                    form.Size = new Size(area.Width * 3 / 4, area.Height * 3 / 4);
                    form.StartPosition = FormStartPosition.CenterScreen;
                }
                else if (pPadre != null && pPadre.Visible)
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                }

                // A hidden or missing parent is not passed as owner, so the dialog then has none.
                return form.ShowDialog(pPadre != null && pPadre.Visible ? pPadre : null);
            }
        }

        /// <summary>The system icon a message box would show for pIcona; none for MessageBoxIcon.None.</summary>
        internal static Icon GetIcona(MessageBoxIcon pIcona)
        {
            switch (pIcona)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;            // = Hand, Stop
                case MessageBoxIcon.Warning: return SystemIcons.Warning;        // = Exclamation
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Information: return SystemIcons.Information; // = Asterisk
                default: return null;
            }
        }

        private void CopiaDettagli()
        {
            try
            {
                string testo = lblMessaggio.Text + Environment.NewLine + Environment.NewLine + txtDettagli.Text;
                // The text always holds at least the two newlines, so it is never empty; clipboard
                // errors fall into the catch below.
                Clipboard.SetText(testo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Impossibile copiare il testo negli appunti: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void SalvaDettagli()
        {
            using (var dialogo = new SaveFileDialog
            {
                Filter = "File di testo (*.txt)|*.txt|Tutti i file (*.*)|*.*",
                FileName = $"esito_{DateTime.Now:yyyyMMdd_HHmmss}.txt",
            })
            {
                if (dialogo.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Encoding.UTF8 makes WriteAllText start the file with a byte order mark.
                    File.WriteAllText(dialogo.FileName, lblMessaggio.Text + Environment.NewLine + Environment.NewLine + txtDettagli.Text, System.Text.Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Impossibile salvare il file: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = Color.White;
        }

        /// <summary>
        /// Docking follows reverse z-order: the header and button panels, added last, are placed
        /// first, and txtDettagli, added first, fills the space left between them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpIntestazione = new TableLayoutPanel();
            this.picIcona = new PictureBox();
            this.lblMessaggio = new Label();
            this.txtDettagli = new TextBox();
            this.pnlBottoni = new FlowLayoutPanel();
            this.cmdChiudi = new Button();
            this.cmdCopia = new Button();
            this.cmdSalva = new Button();
            ((System.ComponentModel.ISupportInitialize)this.picIcona).BeginInit();
            this.tlpIntestazione.SuspendLayout();
            this.pnlBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpIntestazione
            // 
            this.tlpIntestazione.AutoSize = true;
            this.tlpIntestazione.ColumnCount = 2;
            this.tlpIntestazione.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48F));
            this.tlpIntestazione.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpIntestazione.Controls.Add(this.picIcona, 0, 0);
            this.tlpIntestazione.Controls.Add(this.lblMessaggio, 1, 0);
            this.tlpIntestazione.Dock = DockStyle.Top;
            this.tlpIntestazione.Padding = new Padding(8);
            this.tlpIntestazione.RowCount = 1;
            this.tlpIntestazione.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpIntestazione.Name = "tlpIntestazione";
            // 
            // picIcona
            // 
            this.picIcona.Size = new Size(40, 40);
            this.picIcona.SizeMode = PictureBoxSizeMode.CenterImage;
            this.picIcona.Name = "picIcona";
            // 
            // lblMessaggio
            // 
            this.lblMessaggio.AutoSize = true;
            this.lblMessaggio.Anchor = AnchorStyles.Left;
            this.lblMessaggio.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblMessaggio.MaximumSize = new Size(620, 0);
            this.lblMessaggio.Name = "lblMessaggio";
            // 
            // txtDettagli
            // 
            this.txtDettagli.BackColor = Color.White;
            this.txtDettagli.Dock = DockStyle.Fill;
            this.txtDettagli.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.txtDettagli.Multiline = true;
            this.txtDettagli.Name = "txtDettagli";
            this.txtDettagli.ReadOnly = true;
            this.txtDettagli.ScrollBars = ScrollBars.Both;
            this.txtDettagli.WordWrap = false;
            // 
            // pnlBottoni
            // 
            this.pnlBottoni.AutoSize = true;
            this.pnlBottoni.Dock = DockStyle.Bottom;
            this.pnlBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.pnlBottoni.Padding = new Padding(6);
            this.pnlBottoni.Controls.Add(this.cmdChiudi);
            this.pnlBottoni.Controls.Add(this.cmdSalva);
            this.pnlBottoni.Controls.Add(this.cmdCopia);
            this.pnlBottoni.Name = "pnlBottoni";
            // 
            // cmdChiudi
            // 
            this.cmdChiudi.Name = "cmdChiudi";
            this.cmdChiudi.Size = new Size(100, 28);
            this.cmdChiudi.Text = "Chiudi";
            // 
            // cmdSalva
            // 
            this.cmdSalva.Name = "cmdSalva";
            this.cmdSalva.Size = new Size(110, 28);
            this.cmdSalva.Text = "Salva su file...";
            // 
            // cmdCopia
            // 
            this.cmdCopia.Name = "cmdCopia";
            this.cmdCopia.Size = new Size(140, 28);
            this.cmdCopia.Text = "Copia negli appunti";
            // 
            // frmEsitoConLog
            // 
            this.CancelButton = this.cmdChiudi;
            this.ClientSize = new Size(700, 460);
            this.Controls.Add(this.txtDettagli);
            this.Controls.Add(this.pnlBottoni);
            this.Controls.Add(this.tlpIntestazione);
            this.Font = new Font("Segoe UI", 9F);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(420, 300);
            this.Name = "frmEsitoConLog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)this.picIcona).EndInit();
            this.tlpIntestazione.ResumeLayout(false);
            this.tlpIntestazione.PerformLayout();
            this.pnlBottoni.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TableLayoutPanel tlpIntestazione;
        private PictureBox picIcona;
        private Label lblMessaggio;
        private TextBox txtDettagli;
        private FlowLayoutPanel pnlBottoni;
        private Button cmdChiudi;
        private Button cmdCopia;
        private Button cmdSalva;
    }
}
