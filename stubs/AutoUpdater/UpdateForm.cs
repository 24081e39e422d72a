// Stand-in for the AutoUpdater.NET library (not served by any registry): the update dialog. It tells the
// versions, offers update / remind me later / skip this version (only update when mandatory), downloads
// the installer to %TEMP% (or AutoUpdater.DownloadPath) with a progress bar and starts it.
using System.ComponentModel;
using System.Diagnostics;
using System.Net;

namespace AutoUpdaterDotNET
{
    internal sealed class UpdateForm : Form
    {
        private readonly UpdateInfoEventArgs _args;
        private readonly bool _scaricaSubito;
        private readonly Label _testo = new Label { Dock = DockStyle.Fill, AutoSize = false };
        private readonly LinkLabel _novita = new LinkLabel { Dock = DockStyle.Bottom, Height = 22, Text = "Novità di questa versione" };
        private readonly ProgressBar _barra = new ProgressBar { Dock = DockStyle.Bottom, Height = 20, Visible = false };
        private readonly Button _aggiorna = new Button { Text = "Aggiorna", AutoSize = true };
        private readonly Button _piuTardi = new Button { Text = "Ricordamelo più tardi", AutoSize = true };
        private readonly Button _salta = new Button { Text = "Salta questa versione", AutoSize = true };
        private WebClient _client;

        /// <summary>Full path of the downloaded installer, once downloaded.</summary>
        public string FileScaricato { get; private set; }

        public UpdateForm(UpdateInfoEventArgs args, bool scaricaSubito)
        {
            _args = args;
            _scaricaSubito = scaricaSubito;
            var titolo = string.IsNullOrEmpty(AutoUpdater.AppTitle) ? "l'applicazione" : AutoUpdater.AppTitle;
            Text = "Aggiornamento " + titolo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 170);
            Padding = new Padding(12);

            _testo.Text = $"È disponibile la versione {args.CurrentVersion} di {titolo}.\n" +
                          $"La versione installata è {args.InstalledVersion}.\n\n" +
                          (args.Mandatory?.Value == true ? "L'aggiornamento è obbligatorio." : "Vuoi aggiornare adesso?");
            _novita.Visible = !string.IsNullOrEmpty(args.ChangelogURL);
            // The changelog opens in the default browser through the shell in this stub, while
            // AutoUpdater.NET shows the release notes inside the update dialog itself, in an
            // embedded browser.
            _novita.LinkClicked += (s, e) =>
            {
                try { Process.Start(new ProcessStartInfo(args.ChangelogURL) { UseShellExecute = true }); }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };

            var pulsanti = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            pulsanti.Controls.AddRange(new Control[] { _aggiorna, _piuTardi, _salta });
            _piuTardi.Visible = _salta.Visible = args.Mandatory?.Value != true;
            Controls.Add(_testo);
            Controls.Add(_novita);
            Controls.Add(_barra);
            Controls.Add(pulsanti);
            AcceptButton = _aggiorna;

            _aggiorna.Click += (s, e) => Scarica();
            // Here "remind me later" always waits AutoUpdater.RemindLaterDays days.
            // AutoUpdater.NET, by default, opens a separate dialog where the user picks the delay.
            _piuTardi.Click += (s, e) =>
            {
                AutoUpdater.PersistenceProvider?.SetRemindLater(DateTime.Now.AddDays(AutoUpdater.RemindLaterDays));
                DialogResult = DialogResult.Cancel;
            };
            _salta.Click += (s, e) =>
            {
                if (Version.TryParse(args.CurrentVersion, out var v))
                    AutoUpdater.PersistenceProvider?.SetSkippedVersion(v);
                DialogResult = DialogResult.Cancel;
            };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_scaricaSubito) Scarica();
        }

        private void Scarica()
        {
            if (string.IsNullOrEmpty(_args.DownloadURL))
            {
                MessageBox.Show(this, "Il file di aggiornamento non indica da dove scaricare l'installazione.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var uri = new Uri(_args.DownloadURL);
            var nome = Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
            if (string.IsNullOrEmpty(nome) || nome.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                nome = (AutoUpdater.AppTitle ?? "update") + "_setup.exe";
            var cartella = string.IsNullOrEmpty(AutoUpdater.DownloadPath) ? Path.GetTempPath() : AutoUpdater.DownloadPath;
            Directory.CreateDirectory(cartella);
            FileScaricato = Path.Combine(cartella, nome);

            _aggiorna.Enabled = _piuTardi.Enabled = _salta.Enabled = false;
            _barra.Visible = true;
            _barra.Value = 0;
            _testo.Text = $"Scaricamento di {nome} in corso...";

            // The installer is downloaded inside this dialog and never checked against a checksum.
            // AutoUpdater.NET downloads in a separate progress dialog and verifies the checksum
            // when the update XML gives one.
            _client = new WebClient();
            _client.DownloadProgressChanged += (s, e) =>
            {
                if (e.TotalBytesToReceive > 0) _barra.Value = Math.Min(100, e.ProgressPercentage);
                else _barra.Style = ProgressBarStyle.Marquee;
            };
            _client.DownloadFileCompleted += DownloadCompletato;
            _client.DownloadFileAsync(uri, FileScaricato);
        }

        private void DownloadCompletato(object sender, AsyncCompletedEventArgs e)
        {
            _client.Dispose();
            _client = null;
            if (e.Cancelled || IsDisposed)
                return;
            if (e.Error != null)
            {
                _barra.Visible = false;
                _testo.Text = "Scaricamento non riuscito: " + e.Error.Message;
                _aggiorna.Enabled = _piuTardi.Enabled = _salta.Enabled = true;
                return;
            }
            try
            {
                AutoUpdater.AvviaInstaller(FileScaricato, _args.InstallerArgs);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _barra.Visible = false;
                _testo.Text = "Impossibile avviare l'installazione: " + ex.Message;
                _aggiorna.Enabled = _piuTardi.Enabled = _salta.Enabled = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _client?.CancelAsync();
            base.OnFormClosing(e);
        }
    }
}
