/*
 * A modal dialog that edits a CInfoMonitorTBoxFile. Assigning InfoVolatile copies its values into
 * the text boxes. OK validates the fields, writes them back into that same object (creating one if
 * none was set) and closes with DialogResult.OK. The NAT server field holds an address and a code
 * joined by a colon, and TryLeggiNatServer splits it both for the check and for the save.
 */
using System.Net.Mail;
using TLauncher.varie.tools;

namespace TLauncher.forms
{
    /// <summary>
    /// Settings of the T-Box monitor of this PC, asked before its scheduled task is made: the NAT server it reports to
    /// ("address:code"), the tenant, the user's e-mail and the customer code. InfoVolatile fills the fields before
    /// ShowDialog and, after OK, holds what was typed (OK closes only with valid values).
    /// </summary>
    public class frmConfiguraMonitorTBox : frmBase
    {
        /// <summary>
        /// The caller's own instance, which the dialog changes directly on OK rather than through a
        /// copy.
        /// </summary>
        private CInfoMonitorTBoxFile _infoVolatile;

        private Label lblIntestazione;
        private Label lblIndirizzoNatServer;
        private Label lblTenant;
        private Label lblEmailUtente;
        private Label lblCodCliente;
        internal TextBox txtIndirizzoNatServer;
        internal TextBox txtTenant;
        internal TextBox txtEmailUtente;
        internal TextBox txtCodCliente;
        private Button cmdOK;
        private Button cmdAnnulla;

        public frmConfiguraMonitorTBox()
        {
            InitializeComponent();
        }

        public CInfoMonitorTBoxFile InfoVolatile
        {
            get => _infoVolatile;
            set
            {
                _infoVolatile = value;
                // A null value empties every field.
                txtIndirizzoNatServer.Text = value?.GetIndirizzoNatServerCompleto() ?? "";
                txtTenant.Text = value?.Tenant ?? "";
                txtEmailUtente.Text = value?.EmailUtente ?? "";
                txtCodCliente.Text = value?.CodiceCliente ?? "";
            }
        }

        /// <summary>The text of the NAT server field split into address and code; false when it is not "address:number".</summary>
        public static bool TryLeggiNatServer(string pTesto, out string pIndirizzo, out int pCodice)
        {
            pIndirizzo = "";
            pCodice = 0;
            // Exactly one colon is allowed: "host:1234" gives host and 1234, while "host", "a:b:1"
            // and a negative code all fail.
            var parti = (pTesto ?? "").Trim().Split(':');
            if (parti.Length != 2 || string.IsNullOrWhiteSpace(parti[0])) return false;
            pIndirizzo = parti[0].Trim();
            return int.TryParse(parti[1].Trim(), out pCodice) && pCodice >= 0;
        }

        private string ValidaCampi()
        {
            if (!TryLeggiNatServer(txtIndirizzoNatServer.Text, out _, out _))
                return "Indicare il NAT server nella forma indirizzo:codice (es. nat.example:1234).";
            if (string.IsNullOrWhiteSpace(txtTenant.Text))
                return "Indicare il tenant.";
            string email = txtEmailUtente.Text.Trim();
            if (email.Length > 0)
            {
                try
                {
                    if (new MailAddress(email).Address != email) return "L'indirizzo e-mail non è valido.";
                }
                catch (FormatException)
                {
                    return "L'indirizzo e-mail non è valido.";
                }
            }
            return null;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            string errore = ValidaCampi();
            if (errore != null)
            {
                SegnalaErroreValidazione(errore);
                return;
            }
            // The return value is ignored because ValidaCampi has just shown that the text parses.
            TryLeggiNatServer(txtIndirizzoNatServer.Text, out string indirizzo, out int codice);
            _infoVolatile ??= new CInfoMonitorTBoxFile();
            _infoVolatile.HumanReadableNatServer = indirizzo;
            _infoVolatile.CodiceNatServer = codice;
            _infoVolatile.Tenant = txtTenant.Text.Trim();
            _infoVolatile.EmailUtente = txtEmailUtente.Text.Trim();
            _infoVolatile.CodiceCliente = txtCodCliente.Text.Trim();
            // Setting DialogResult before Close is what makes ShowDialog return OK to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Lays out the controls by hand. Annulla closes the dialog only through its DialogResult
        /// and the CancelButton (Esc), with no handler, while Enter triggers cmdOK's validation.
        /// </summary>
        private void InitializeComponent()
        {
            lblIntestazione = new Label
            {
                Location = new Point(16, 12), Size = new Size(420, 34), Name = "lblIntestazione",
                Text = "Impostazioni del monitor T-Box di questo computer: il programma di monitoraggio viene avviato da un'attività pianificata.",
            };
            lblIndirizzoNatServer = new Label { Location = new Point(16, 58), Size = new Size(140, 20), Name = "lblIndirizzoNatServer", Text = "NAT server (ind.:codice)" };
            txtIndirizzoNatServer = new TextBox { Location = new Point(160, 55), Size = new Size(276, 23), Name = "txtIndirizzoNatServer", TabIndex = 0 };
            lblTenant = new Label { Location = new Point(16, 90), Size = new Size(140, 20), Name = "lblTenant", Text = "Tenant" };
            txtTenant = new TextBox { Location = new Point(160, 87), Size = new Size(276, 23), Name = "txtTenant", TabIndex = 1 };
            lblEmailUtente = new Label { Location = new Point(16, 122), Size = new Size(140, 20), Name = "lblEmailUtente", Text = "E-mail utente" };
            txtEmailUtente = new TextBox { Location = new Point(160, 119), Size = new Size(276, 23), Name = "txtEmailUtente", TabIndex = 2 };
            lblCodCliente = new Label { Location = new Point(16, 154), Size = new Size(140, 20), Name = "lblCodCliente", Text = "Codice cliente" };
            txtCodCliente = new TextBox { Location = new Point(160, 151), Size = new Size(276, 23), Name = "txtCodCliente", TabIndex = 3 };
            cmdOK = new Button { Location = new Point(258, 194), Size = new Size(85, 28), Name = "cmdOK", TabIndex = 4, Text = "OK" };
            cmdAnnulla = new Button { Location = new Point(351, 194), Size = new Size(85, 28), Name = "cmdAnnulla", TabIndex = 5, Text = "Annulla", DialogResult = DialogResult.Cancel };
            cmdOK.Click += cmdOK_Click;

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(452, 236);
            Controls.AddRange(new Control[]
            {
                lblIntestazione, lblIndirizzoNatServer, txtIndirizzoNatServer, lblTenant, txtTenant,
                lblEmailUtente, txtEmailUtente, lblCodCliente, txtCodCliente, cmdOK, cmdAnnulla,
            });
            AcceptButton = cmdOK;
            CancelButton = cmdAnnulla;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmConfiguraMonitorTBox";
            Text = "Configura monitor T-Box";
            ResumeLayout(false);
        }
    }
}
