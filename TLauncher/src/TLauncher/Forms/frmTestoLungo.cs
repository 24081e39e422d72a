/*
 * Shows a long text read-only in a modal dialog, in a monospaced box that does not wrap, with
 * buttons to copy the text or close the dialog. MostraForm fills in the title and text, shows the
 * dialog, and disposes it when it returns.
 */
namespace TLauncher.forms
{
    /// <summary>
    /// Shows a long text (account details, active connections ...) read-only, in a fixed-width font, with a button
    /// that copies it to the clipboard.
    /// </summary>
    public class frmTestoLungo : frmBase
    {
        public frmTestoLungo()
        {
            InitializeComponent();
            cmdCopia.Click += (s, e) => CopiaTesto();
            cmdChiudi.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            // This runs after MostraForm has set the text, so the styling is applied once the form
            // is shown. The focus then moves to Chiudi, with nothing selected in the text.
            Shown += (s, e) => { ApplicaStile(); txtTesto.SelectionLength = 0; cmdChiudi.Focus(); };
        }

        public static DialogResult MostraForm(string pTitolo, string pTesto, IWin32Window pPadre = null)
        {
            using (var form = new frmTestoLungo())
            {
                form.Text = pTitolo ?? "";
                // The box wants Windows line ends: a text built with \n alone would show on one line.
                form.txtTesto.Text = (pTesto ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                // A parent that is a Control counts only while it is visible. Any other parent
                // counts whenever it is not null. With no usable parent the dialog is shown
                // without an owner.
                bool padreVisibile = pPadre is Control controllo ? controllo.Visible : pPadre != null;
                if (padreVisibile) form.StartPosition = FormStartPosition.CenterParent;
                return form.ShowDialog(padreVisibile ? pPadre : null);
            }
        }

        private void CopiaTesto()
        {
            try
            {
                // Empty text is skipped because Clipboard.SetText rejects an empty string. Any
                // failure is shown as a warning and the dialog stays open.
                if (!string.IsNullOrEmpty(txtTesto.Text)) Clipboard.SetText(txtTesto.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Impossibile copiare il testo negli appunti: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = Color.White;
        }

        private void InitializeComponent()
        {
            this.txtTesto = new TextBox();
            this.pnlBottoni = new FlowLayoutPanel();
            this.cmdChiudi = new Button();
            this.cmdCopia = new Button();
            this.pnlBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtTesto
            // 
            this.txtTesto.Dock = DockStyle.Fill;
            this.txtTesto.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.txtTesto.Multiline = true;
            this.txtTesto.Name = "txtTesto";
            this.txtTesto.ReadOnly = true;
            this.txtTesto.BackColor = Color.White;
            this.txtTesto.ScrollBars = ScrollBars.Both;
            this.txtTesto.WordWrap = false;
            this.txtTesto.TabIndex = 0;
            // 
            // pnlBottoni
            // 
            this.pnlBottoni.AutoSize = true;
            this.pnlBottoni.Dock = DockStyle.Bottom;
            this.pnlBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.pnlBottoni.Padding = new Padding(6);
            this.pnlBottoni.Controls.Add(this.cmdChiudi);
            this.pnlBottoni.Controls.Add(this.cmdCopia);
            this.pnlBottoni.Name = "pnlBottoni";
            // 
            // cmdChiudi
            // 
            this.cmdChiudi.Name = "cmdChiudi";
            this.cmdChiudi.Size = new Size(100, 28);
            this.cmdChiudi.Text = "Chiudi";
            // 
            // cmdCopia
            // 
            this.cmdCopia.Name = "cmdCopia";
            this.cmdCopia.Size = new Size(140, 28);
            this.cmdCopia.Text = "Copia negli appunti";
            // 
            // frmTestoLungo
            // 
            this.CancelButton = this.cmdChiudi;
            this.ClientSize = new Size(760, 520);
            this.Controls.Add(this.txtTesto);
            this.Controls.Add(this.pnlBottoni);
            this.Font = new Font("Segoe UI", 9F);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(400, 300);
            this.Name = "frmTestoLungo";
            this.ShowInTaskbar = false;
            this.pnlBottoni.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TextBox txtTesto;
        private FlowLayoutPanel pnlBottoni;
        private Button cmdChiudi;
        private Button cmdCopia;
    }
}
