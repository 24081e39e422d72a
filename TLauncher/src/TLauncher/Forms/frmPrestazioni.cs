/*
 * Shows a gestionale's performance readings as a chart and a list, in one of two modes. RealTime
 * samples its processes on a UI timer and keeps a rolling window of readings. Storico loads one
 * day's log file picked from the combo. Every change goes through _campioni (oldest first), the
 * list view (newest first) and a copy handed to the chart panel. OnFormPronta picks the mode and
 * OnFormClosed stops the timer; MostraForm returns a task that completes when the window closes.
 */
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.Configurazione;

namespace TLauncher.forms
{
    /// <summary>
    /// Performance of a gestionale: RealTime reads its processes every two seconds while the window is open; Storico
    /// shows a day of the log written by the monitoring (App._monitorManager). A list of the readings and a chart of
    /// CPU (0-100%) and memory (0-highest reading).
    /// </summary>
    public class frmPrestazioni : frmBase
    {
        /// <summary>
        /// Caps both the readings and the list rows in RealTime mode: at one reading every 2 s, 300
        /// readings cover the last ten minutes.
        /// </summary>
        private const int MassimoCampioniRealTime = 300;
        private const int IntervalloRealTimeMs = 2000;

        private readonly CConfigurazioneGestionale _gestionale;
        private readonly TipoMonitoraggioEnum _tipo;
        private readonly List<CCampionePrestazioni> _campioni = new List<CCampionePrestazioni>();
        /// <summary>
        /// Both are created only in RealTime mode and stay null in Storico, hence the
        /// null-conditional calls on them.
        /// </summary>
        private CCampionatorePrestazioni _campionatore;
        private System.Windows.Forms.Timer _timer;

        private Label lblStato;
        private ComboBox cmbGiorno;
        private CGraficoPrestazioni grafico;
        private ListView lvCampioni;
        private Button cmdAggiorna;
        private Button cmdChiudi;

        public frmPrestazioni(CConfigurazioneGestionale pGestionale, TipoMonitoraggioEnum pTipo)
        {
            _gestionale = pGestionale;
            _tipo = pTipo;
            InitializeComponent();
            Text = (pTipo == TipoMonitoraggioEnum.RealTime ? "Prestazioni in tempo reale - " : "Storico prestazioni - ") + pGestionale?.Descrizione;
        }

        /// <summary>Opens the window (not modal, owned by the main window); the task ends when it is closed.</summary>
        public static Task MostraForm(CConfigurazioneGestionale pGestionale, TipoMonitoraggioEnum pTipo)
        {
            // A null gestionale opens nothing, and the returned task is already complete.
            if (pGestionale == null) return Task.CompletedTask;
            var chiusura = new TaskCompletionSource<bool>();
            var form = new frmPrestazioni(pGestionale, pTipo);
            // Completing the task here is what lets a caller await the window's closing;
            // TrySetResult tolerates being reached more than once.
            form.FormClosed += (s, e) =>
            {
                chiusura.TrySetResult(true);
                form.Dispose();
            };
            // With a live main window as owner the window stays above it; otherwise it is shown
            // without an owner.
            if (App?.FormPrincipale != null && !App.FormPrincipale.IsDisposed) form.Show(App.FormPrincipale);
            else form.Show();
            return chiusura.Task;
        }

        protected override void OnFormPronta()
        {
            base.OnFormPronta();
            if (_tipo == TipoMonitoraggioEnum.RealTime)
            {
                // The day combo and Aggiorna only serve the log, so RealTime hides them.
                cmbGiorno.Visible = false;
                cmdAggiorna.Visible = false;
                _campionatore = new CCampionatorePrestazioni(_gestionale);
                _timer = new System.Windows.Forms.Timer { Interval = IntervalloRealTimeMs };
                _timer.Tick += (s, e) => AggiungiCampioneRealTime();
                // The first reading is taken at once, so the window is not empty for the first two
                // seconds.
                AggiungiCampioneRealTime();
                _timer.Start();
            }
            else
            {
                CaricaGiorni();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // In Storico mode _timer is null and these calls do nothing.
            _timer?.Stop();
            _timer?.Dispose();
            base.OnFormClosed(e);
        }

        private void AggiungiCampioneRealTime()
        {
            try
            {
                var campione = _campionatore.Rileva();
                _campioni.Add(campione);
                // When the 301st reading arrives the oldest one is dropped, so the chart never
                // spans more than 300 readings.
                if (_campioni.Count > MassimoCampioniRealTime) _campioni.RemoveAt(0);
                // The list is newest first, so a new row goes on top and any overflow is trimmed
                // from the bottom.
                lvCampioni.Items.Insert(0, CreaRiga(campione));
                while (lvCampioni.Items.Count > MassimoCampioniRealTime) lvCampioni.Items.RemoveAt(lvCampioni.Items.Count - 1);
                bool registrazione = App?._monitorManager?.IsMonitorAttivo(_gestionale) == true;
                lblStato.Text = (campione.NumeroProcessi == 0 ? "Gestionale non in esecuzione. " : $"Processi: {campione.NumeroProcessi}. ") +
                                $"Lettura ogni {IntervalloRealTimeMs / 1000} s. " +
                                (registrazione ? "Monitoraggio con registrazione attivo." : "Monitoraggio con registrazione non attivo.");
                // A copy is passed so the chart's list does not grow under it when the next
                // reading is added.
                grafico.Campioni = _campioni.ToList();
            }
            catch (Exception ex)
            {
                // Any error stops sampling, and nothing in this form restarts the timer
                // afterwards.
                _timer?.Stop();
                lblStato.Text = "Errore nella lettura delle prestazioni: " + ex.Message;
                App?.LogService?.LogError($"Lettura prestazioni di '{_gestionale?.Descrizione}': {ex.Message}", ex: ex);
            }
        }

        private void CaricaGiorni()
        {
            cmbGiorno.Items.Clear();
            foreach (var file in CMonitorPrestazioniManager.GetFileStorico(_gestionale))
                cmbGiorno.Items.Add(new CVoceGiorno(file));
            // With no log files, the status says how to enable monitoring and the chart and list
            // are emptied.
            if (cmbGiorno.Items.Count == 0)
            {
                lblStato.Text = "Nessuna registrazione: attivare il monitoraggio dal menu del gestionale (Monitoraggio prestazioni gestionale).";
                MostraCampioni(new List<CCampionePrestazioni>());
                return;
            }
            // Items.Clear resets the selection, so setting index 0 raises SelectedIndexChanged and
            // loads the first day; this also holds after Aggiorna.
            cmbGiorno.SelectedIndex = 0;
        }

        private void cmbGiorno_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbGiorno.SelectedItem is not CVoceGiorno voce) return;
            try
            {
                var campioni = CMonitorPrestazioniManager.LeggiStorico(voce.File);
                MostraCampioni(campioni);
                // For example, CPU readings of 10, 20 and 30% give "CPU media 20.0% (max 30.0%)".
                // With no readings Average and Max are skipped, because both throw on an empty
                // sequence.
                lblStato.Text = $"{voce}: {campioni.Count} letture" + (campioni.Count > 0
                    ? $", CPU media {campioni.Average(c => c.CpuPercento):F1}% (max {campioni.Max(c => c.CpuPercento):F1}%), memoria max {campioni.Max(c => c.MemoriaMB):F1} MB"
                    : "");
            }
            catch (Exception ex)
            {
                lblStato.Text = "Errore nella lettura dello storico: " + ex.Message;
            }
        }

        private void MostraCampioni(List<CCampionePrestazioni> pCampioni)
        {
            _campioni.Clear();
            _campioni.AddRange(pCampioni);
            lvCampioni.BeginUpdate();
            lvCampioni.Items.Clear();
            // The readings stay oldest first in _campioni and are reversed only for the list;
            // BeginUpdate avoids a repaint per row.
            lvCampioni.Items.AddRange(pCampioni.AsEnumerable().Reverse().Select(CreaRiga).ToArray());
            lvCampioni.EndUpdate();
            grafico.Campioni = pCampioni.ToList();
        }

        /// <summary>
        /// The cell order must match the columns added in InitializeComponent.
        /// </summary>
        private static ListViewItem CreaRiga(CCampionePrestazioni pCampione) =>
            new ListViewItem(new[]
            {
                pCampione.DataOra.ToString("dd/MM/yyyy HH:mm:ss"),
                pCampione.NumeroProcessi.ToString(),
                pCampione.CpuPercento.ToString("F1"),
                pCampione.MemoriaMB.ToString("F1"),
                pCampione.MemoriaPrivataMB.ToString("F1"),
                pCampione.Thread.ToString(),
                pCampione.Handle.ToString(),
            });

        /// <summary>A log file in the day list, shown by its date.</summary>
        private class CVoceGiorno
        {
            public string File { get; }

            public CVoceGiorno(string pFile) => File = pFile;

            public override string ToString()
            {
                // The file name without the log prefix is parsed as yyyy-MM-dd and shown as
                // weekday and date; a name that does not parse is shown as it stands.
                string nome = Path.GetFileNameWithoutExtension(File).Substring(CMonitorPrestazioniManager.PrefissoFileLog.Length);
                return DateTime.TryParseExact(nome, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var data)
                    ? data.ToString("dddd dd/MM/yyyy")
                    : nome;
            }
        }

        /// <summary>Lines of CPU (0-100%) and memory (0-highest reading) over the readings, oldest on the left.</summary>
        private class CGraficoPrestazioni : Panel
        {
            private List<CCampionePrestazioni> _campioni = new List<CCampionePrestazioni>();

            public CGraficoPrestazioni()
            {
                // Double buffering avoids flicker, since the panel is repainted at every new
                // reading.
                DoubleBuffered = true;
                BackColor = Color.White;
                BorderStyle = BorderStyle.FixedSingle;
            }

            public List<CCampionePrestazioni> Campioni
            {
                get => _campioni;
                set
                {
                    _campioni = value ?? new List<CCampionePrestazioni>();
                    Invalidate();
                }
            }

            protected override void OnResize(EventArgs eventargs)
            {
                base.OnResize(eventargs);
                // The drawing scales with the client size, so every resize needs a repaint.
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                var g = e.Graphics;
                // The plot leaves 40 px on the left for the percent labels and 22 px on top for
                // the legend. Math.Max keeps its size at least 1 on a very small panel.
                var area = new Rectangle(40, 22, Math.Max(1, ClientSize.Width - 50), Math.Max(1, ClientSize.Height - 32));
                using var grigio = new Pen(Color.Gainsboro);
                for (int i = 0; i <= 4; i++)
                {
                    // Gridlines are at 0, 25, 50, 75 and 100%: with a height of 200, i = 1 lies 50
                    // px above the bottom.
                    int y = area.Bottom - area.Height * i / 4;
                    g.DrawLine(grigio, area.Left, y, area.Right, y);
                    TextRenderer.DrawText(g, $"{i * 25}%", Font, new Point(2, y - 7), Color.Gray);
                }

                // Memory is scaled to the highest reading, at least 1 MB so the division never is
                // by zero. With readings of 200 and 400 MB, 400 reaches the top and 200 reaches
                // half height.
                double memoriaMassima = _campioni.Count > 0 ? Math.Max(1, _campioni.Max(c => c.MemoriaMB)) : 1;
                TextRenderer.DrawText(g, "CPU %", Font, new Point(area.Left, 3), Color.Firebrick);
                TextRenderer.DrawText(g, $"Memoria (max {memoriaMassima:F0} MB)", Font, new Point(area.Left + 70, 3), Color.RoyalBlue);
                // DrawLines needs at least two points, so with fewer readings only the axes and
                // legend are drawn.
                if (_campioni.Count < 2) return;

                // Readings are spread evenly across the width: with 5 readings and width 700,
                // index 2 lands at Left + 350. The fraction is clamped to 0..1, so CPU above 100%
                // stays inside the area.
                PointF Punto(int pIndice, double pFrazione) => new PointF(
                    area.Left + area.Width * pIndice / (float)(_campioni.Count - 1),
                    area.Bottom - (float)(area.Height * Math.Max(0, Math.Min(1, pFrazione))));

                var cpu = _campioni.Select((c, i) => Punto(i, c.CpuPercento / 100)).ToArray();
                var memoria = _campioni.Select((c, i) => Punto(i, c.MemoriaMB / memoriaMassima)).ToArray();
                using var penCpu = new Pen(Color.Firebrick, 2);
                using var penMemoria = new Pen(Color.RoyalBlue, 2);
                // Memory is drawn first so that the CPU line stays on top where they overlap.
                g.DrawLines(penMemoria, memoria);
                g.DrawLines(penCpu, cpu);
            }
        }

        /// <summary>
        /// Controls and events are wired here; CancelButton makes Esc close the window.
        /// </summary>
        private void InitializeComponent()
        {
            lblStato = new Label { Location = new Point(12, 10), Size = new Size(560, 36), Name = "lblStato", Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            cmbGiorno = new ComboBox { Location = new Point(580, 10), Size = new Size(190, 23), Name = "cmbGiorno", DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Top | AnchorStyles.Right, TabIndex = 0 };
            grafico = new CGraficoPrestazioni { Location = new Point(12, 52), Size = new Size(758, 200), Name = "grafico", Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            lvCampioni = new ListView
            {
                Location = new Point(12, 260), Size = new Size(758, 230), Name = "lvCampioni", View = View.Details, FullRowSelect = true, GridLines = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, TabIndex = 1,
            };
            lvCampioni.Columns.Add("Data e ora", 140);
            lvCampioni.Columns.Add("Processi", 70, HorizontalAlignment.Right);
            lvCampioni.Columns.Add("CPU %", 70, HorizontalAlignment.Right);
            lvCampioni.Columns.Add("Memoria MB", 100, HorizontalAlignment.Right);
            lvCampioni.Columns.Add("Mem. privata MB", 110, HorizontalAlignment.Right);
            lvCampioni.Columns.Add("Thread", 70, HorizontalAlignment.Right);
            lvCampioni.Columns.Add("Handle", 70, HorizontalAlignment.Right);
            cmdAggiorna = new Button { Location = new Point(592, 500), Size = new Size(85, 28), Name = "cmdAggiorna", Text = "Aggiorna", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, TabIndex = 2 };
            cmdChiudi = new Button { Location = new Point(685, 500), Size = new Size(85, 28), Name = "cmdChiudi", Text = "Chiudi", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, TabIndex = 3 };
            cmbGiorno.SelectedIndexChanged += cmbGiorno_SelectedIndexChanged;
            cmdAggiorna.Click += (s, e) => CaricaGiorni();
            cmdChiudi.Click += (s, e) => Close();

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(782, 540);
            MinimumSize = new Size(600, 420);
            Controls.AddRange(new Control[] { lblStato, cmbGiorno, grafico, lvCampioni, cmdAggiorna, cmdChiudi });
            CancelButton = cmdChiudi;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmPrestazioni";
            ResumeLayout(false);
        }
    }
}
