/*
 * Shows a modal choice between a local and a remote backup, with the proposed type preselected,
 * and returns the dialog outcome together with the chosen type. MostraForm sets the message and
 * the radio buttons, waits on ShowDialog, and reads the selection before the using block disposes
 * the form. The OK and Annulla buttons close the dialog through their own DialogResult, and
 * AcceptButton and CancelButton map Enter and Esc to them.
 */
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.Varie.GestioneBackup;

namespace TLauncher
{
    /// <summary>
    /// Asks which backup to make of a gestionale's archive: local (a file on this PC) or remote (the
    /// file and its copy on the backup server). Shown only when the remote backup is available.
    /// </summary>
    public class frmTipoBackup : frmBase
    {
        /// <summary>Outcome of the choice: TipoBackupSelezionato is NonDefinito unless DialogResult is OK.</summary>
        public class CRisultatoSelezioneTipoBackup
        {
            public DialogResult DialogResult { get; set; } = DialogResult.Cancel;
            public ETipoBackup TipoBackupSelezionato { get; set; } = ETipoBackup.NonDefinito;
        }

        private Label lblMessaggio;
        private RadioButton rdbLocale;
        private RadioButton rdbRemoto;
        private Button cmdOK;
        private Button cmdAnnulla;

        public frmTipoBackup()
        {
            InitializeComponent();
        }

        /// <summary>Remoto (also for Entrambi) or Locale, as the radio buttons show.</summary>
        public ETipoBackup TipoBackupSelezionato
        {
            get => rdbRemoto.Checked ? ETipoBackup.Remoto : ETipoBackup.Locale;
            set
            {
                // Entrambi has no radio button of its own, so it shows as Remoto; any other value,
                // NonDefinito included, checks Locale.
                rdbRemoto.Checked = value == ETipoBackup.Remoto || value == ETipoBackup.Entrambi;
                rdbLocale.Checked = !rdbRemoto.Checked;
            }
        }

        /// <summary>Shows the choice for the gestionale's archive, with pTipoProposto selected.</summary>
        public static CRisultatoSelezioneTipoBackup MostraForm(CConfigurazioneGestionale pGestionale, ETipoBackup pTipoProposto, IWin32Window pPadre)
        {
            using var form = new frmTipoBackup();
            form.lblMessaggio.Text = $"Quale backup vuoi fare dell'archivio del gestionale '{pGestionale?.Descrizione}'?";
            form.TipoBackupSelezionato = pTipoProposto;
            // Closing the window from the title bar also gives Cancel, so only the OK button
            // yields a backup type.
            var esito = form.ShowDialog(pPadre);
            return new CRisultatoSelezioneTipoBackup
            {
                DialogResult = esito,
                TipoBackupSelezionato = esito == DialogResult.OK ? form.TipoBackupSelezionato : ETipoBackup.NonDefinito,
            };
        }

        private void InitializeComponent()
        {
            lblMessaggio = new Label { Location = new Point(16, 14), Size = new Size(400, 36), Name = "lblMessaggio" };
            rdbLocale = new RadioButton
            {
                Location = new Point(24, 56), Size = new Size(390, 24), Name = "rdbLocale", TabIndex = 0,
                Text = "Backup locale: un file su questo computer",
            };
            rdbRemoto = new RadioButton
            {
                Location = new Point(24, 84), Size = new Size(390, 24), Name = "rdbRemoto", TabIndex = 1,
                Text = "Backup remoto: il file e la sua copia sul server dei backup",
            };
            cmdOK = new Button { Location = new Point(236, 128), Size = new Size(85, 28), Name = "cmdOK", TabIndex = 2, Text = "OK", DialogResult = DialogResult.OK };
            cmdAnnulla = new Button { Location = new Point(329, 128), Size = new Size(85, 28), Name = "cmdAnnulla", TabIndex = 3, Text = "Annulla", DialogResult = DialogResult.Cancel };

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(430, 170);
            Controls.AddRange(new Control[] { lblMessaggio, rdbLocale, rdbRemoto, cmdOK, cmdAnnulla });
            AcceptButton = cmdOK;
            CancelButton = cmdAnnulla;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmTipoBackup";
            Text = "Tipo di backup";
            ResumeLayout(false);
        }
    }
}
