/*
 * Log viewer window. The grid is rebuilt on Shown, on each filter, search or Aggiorna change, and
 * on a 2-second timer while the window is open. Each reload copies the log list under a lock,
 * filters it with FiltraEventi and adds one row per event. The event is kept in the row's Tag, so
 * a double click can build the detail text from it.
 */
using TLauncher.Varie.Logging;

namespace TLauncher.forms
{
    /// <summary>
    /// The log of this run (CLogService.GetLog(): the events the in-memory sink has kept), newest first, with a
    /// level filter and a text search. The list follows the log while the window is open; a double click opens the
    /// whole event (message, exception) in frmLogDetail.
    /// </summary>
    public class frmLog : frmBase
    {
        /// <summary>
        /// First item of the level combo. Selecting it, or passing null or empty, turns off the
        /// level filter in FiltraEventi.
        /// </summary>
        private const string TUTTI_I_LIVELLI = "Tutti";
        /// <summary>
        /// Length of the log at the last load. Starting at -1 differs from any count, including
        /// that of an empty log.
        /// </summary>
        private int _eventiMostrati = -1;

        public frmLog()
        {
            InitializeComponent();
            cmbLivello.Items.AddRange(new object[] { TUTTI_I_LIVELLI, "Error", "Warning", "Information", "Debug", "Fatal", "Verbose" });
            cmbLivello.SelectedIndex = 0;
            cmbLivello.SelectedIndexChanged += (s, e) => CaricaEventi(true);
            txtCerca.TextChanged += (s, e) => CaricaEventi(true);
            cmdAggiorna.Click += (s, e) => CaricaEventi(true);
            cmdChiudi.Click += (s, e) => Close();
            // RowIndex is -1 for a header double click, which is ignored.
            grdLog.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) MostraDettaglio(grdLog.Rows[e.RowIndex].Tag as CEventoLog); };
            tmrAggiornamento.Tick += (s, e) => CaricaEventi(false);
            // The timer starts only after the first forced load and stops when the form closes.
            Shown += (s, e) => { ApplicaStile(); CaricaEventi(true); tmrAggiornamento.Start(); };
            FormClosed += (s, e) => tmrAggiornamento.Stop();
        }

        /// <summary>Shows the window without blocking the main one (it stays open beside it).</summary>
        public void MostraForm()
        {
            Show();
            // A minimized window is restored before Activate, so calling MostraForm again brings
            // it back into view.
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// The events of the log, matched against the filter, newest first. The sink appends from any thread while
        /// this runs, so it works on a copy of the list.
        /// </summary>
        internal static List<CEventoLog> FiltraEventi(IEnumerable<CEventoLog> pEventi, string pLivello, string pTesto)
        {
            var risultato = new List<CEventoLog>();
            foreach (var evento in pEventi)
            {
                if (evento == null) continue;
                // Level matches ignore case. The search text is trimmed and searched, ignoring
                // case, in the category, short message, message and exception joined with spaces,
                // so " timeout " finds an event whose exception contains "Timeout".
                if (!string.IsNullOrEmpty(pLivello) && pLivello != TUTTI_I_LIVELLI
                    && !string.Equals(evento.Level, pLivello, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!string.IsNullOrWhiteSpace(pTesto)
                    && !TestoEvento(evento).Contains(pTesto.Trim(), StringComparison.OrdinalIgnoreCase))
                    continue;
                risultato.Add(evento);
            }
            // Events are gathered in their stored order; reversing puts the last stored one first.
            risultato.Reverse();
            return risultato;
        }

        private static string TestoEvento(CEventoLog pEvento) =>
            string.Join(" ", pEvento.Category, pEvento.ShortMessage, pEvento.Message, pEvento.Exception);

        /// <summary>Reloads the rows; on a timer tick only when the log has grown since the last load.</summary>
        private void CaricaEventi(bool pForza)
        {
            List<CEventoLog> log = App?.LogService?.GetLog();
            CEventoLog[] copia = new CEventoLog[0];
            // Rows are built from an array copied inside lock(log). With no log service the copy
            // is empty and the grid shows nothing.
            if (log != null) lock (log) copia = log.ToArray();
            // Timer reloads compare only the number of events, while filter changes always pass
            // pForza = true.
            if (!pForza && copia.Length == _eventiMostrati) return;
            _eventiMostrati = copia.Length;

            var eventi = FiltraEventi(copia, cmbLivello.SelectedItem as string, txtCerca.Text);
            grdLog.SuspendLayout();
            grdLog.Rows.Clear();
            foreach (var evento in eventi)
            {
                int riga = grdLog.Rows.Add(evento.Timestamp.ToString("dd/MM/yyyy HH:mm:ss"), evento.Level, evento.Category,
                    string.IsNullOrEmpty(evento.ShortMessage) ? PrimaRiga(evento.Message) : evento.ShortMessage);
                grdLog.Rows[riga].Tag = evento;
                if (string.Equals(evento.Level, "Error", StringComparison.OrdinalIgnoreCase) || string.Equals(evento.Level, "Fatal", StringComparison.OrdinalIgnoreCase))
                    grdLog.Rows[riga].DefaultCellStyle.ForeColor = Color.Firebrick;
                else if (string.Equals(evento.Level, "Warning", StringComparison.OrdinalIgnoreCase))
                    grdLog.Rows[riga].DefaultCellStyle.ForeColor = Color.DarkOrange;
            }
            grdLog.ResumeLayout();
            // Shows the filtered count against the whole snapshot, e.g. "12 eventi su 340".
            lblConteggio.Text = $"{eventi.Count} eventi su {copia.Length}";
        }

        /// <summary>
        /// Cuts at the first CR or LF: "abc\r\ndef" gives "abc", and null or empty gives an empty
        /// string.
        /// </summary>
        private static string PrimaRiga(string pTesto)
        {
            if (string.IsNullOrEmpty(pTesto)) return "";
            int fine = pTesto.IndexOfAny(new[] { '\r', '\n' });
            return fine < 0 ? pTesto : pTesto.Substring(0, fine);
        }

        private void MostraDettaglio(CEventoLog pEvento)
        {
            if (pEvento == null) return;
            string testo =
                $"Data: {pEvento.Timestamp:dd/MM/yyyy HH:mm:ss.fff}{Environment.NewLine}" +
                $"Livello: {pEvento.Level}{Environment.NewLine}" +
                $"Categoria: {pEvento.Category}{Environment.NewLine}" +
                $"Messaggio breve: {pEvento.ShortMessage}{Environment.NewLine}{Environment.NewLine}" +
                (pEvento.Message ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine) +
                (string.IsNullOrEmpty(pEvento.Exception) ? "" : $"{Environment.NewLine}{Environment.NewLine}Eccezione:{Environment.NewLine}{pEvento.Exception}");
            var dettaglio = new frmLogDetail(testo) { StartPosition = FormStartPosition.CenterParent };
            dettaglio.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            dettaglio.Dispose();
        }

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = Color.White;
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is created outside any container, so it is disposed here together with the
            // form.
            if (disposing) tmrAggiornamento.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlFiltri = new FlowLayoutPanel();
            this.lblLivello = new Label();
            this.cmbLivello = new ComboBox();
            this.lblCerca = new Label();
            this.txtCerca = new TextBox();
            this.cmdAggiorna = new Button();
            this.lblConteggio = new Label();
            this.grdLog = new DataGridView();
            this.pnlBottoni = new FlowLayoutPanel();
            this.cmdChiudi = new Button();
            this.tmrAggiornamento = new System.Windows.Forms.Timer();
            ((System.ComponentModel.ISupportInitialize)this.grdLog).BeginInit();
            this.pnlFiltri.SuspendLayout();
            this.pnlBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFiltri
            // 
            this.pnlFiltri.AutoSize = true;
            this.pnlFiltri.Dock = DockStyle.Top;
            this.pnlFiltri.Padding = new Padding(6);
            this.pnlFiltri.Controls.AddRange(new Control[] { this.lblLivello, this.cmbLivello, this.lblCerca, this.txtCerca, this.cmdAggiorna, this.lblConteggio });
            this.pnlFiltri.Name = "pnlFiltri";
            // 
            // lblLivello
            // 
            this.lblLivello.AutoSize = true;
            this.lblLivello.Margin = new Padding(3, 8, 3, 3);
            this.lblLivello.Text = "Livello:";
            // 
            // cmbLivello
            // 
            this.cmbLivello.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLivello.Name = "cmbLivello";
            this.cmbLivello.Width = 120;
            // 
            // lblCerca
            // 
            this.lblCerca.AutoSize = true;
            this.lblCerca.Margin = new Padding(12, 8, 3, 3);
            this.lblCerca.Text = "Cerca:";
            // 
            // txtCerca
            // 
            this.txtCerca.Name = "txtCerca";
            this.txtCerca.Width = 220;
            // 
            // cmdAggiorna
            // 
            this.cmdAggiorna.Name = "cmdAggiorna";
            this.cmdAggiorna.Size = new Size(90, 26);
            this.cmdAggiorna.Text = "Aggiorna";
            // 
            // lblConteggio
            // 
            this.lblConteggio.AutoSize = true;
            this.lblConteggio.Margin = new Padding(12, 8, 3, 3);
            this.lblConteggio.Name = "lblConteggio";
            // 
            // grdLog
            // 
            this.grdLog.AllowUserToAddRows = false;
            this.grdLog.AllowUserToDeleteRows = false;
            this.grdLog.BackgroundColor = Color.White;
            this.grdLog.ColumnCount = 4;
            this.grdLog.Columns[0].HeaderText = "Data";
            this.grdLog.Columns[0].Width = 140;
            this.grdLog.Columns[1].HeaderText = "Livello";
            this.grdLog.Columns[1].Width = 90;
            this.grdLog.Columns[2].HeaderText = "Categoria";
            this.grdLog.Columns[2].Width = 110;
            this.grdLog.Columns[3].HeaderText = "Messaggio";
            this.grdLog.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.grdLog.Dock = DockStyle.Fill;
            this.grdLog.MultiSelect = false;
            this.grdLog.Name = "grdLog";
            this.grdLog.ReadOnly = true;
            this.grdLog.RowHeadersVisible = false;
            this.grdLog.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // pnlBottoni
            // 
            this.pnlBottoni.AutoSize = true;
            this.pnlBottoni.Dock = DockStyle.Bottom;
            this.pnlBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.pnlBottoni.Padding = new Padding(6);
            this.pnlBottoni.Controls.Add(this.cmdChiudi);
            this.pnlBottoni.Name = "pnlBottoni";
            // 
            // cmdChiudi
            // 
            this.cmdChiudi.Name = "cmdChiudi";
            this.cmdChiudi.Size = new Size(100, 28);
            this.cmdChiudi.Text = "Chiudi";
            // 
            // tmrAggiornamento
            // 
            this.tmrAggiornamento.Interval = 2000;
            // 
            // frmLog
            // 
            this.ClientSize = new Size(900, 560);
            this.Controls.Add(this.grdLog);
            this.Controls.Add(this.pnlBottoni);
            this.Controls.Add(this.pnlFiltri);
            this.Font = new Font("Segoe UI", 9F);
            this.MinimumSize = new Size(600, 360);
            this.Name = "frmLog";
            this.Text = "Log";
            ((System.ComponentModel.ISupportInitialize)this.grdLog).EndInit();
            this.pnlFiltri.ResumeLayout(false);
            this.pnlFiltri.PerformLayout();
            this.pnlBottoni.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private FlowLayoutPanel pnlFiltri;
        private Label lblLivello;
        private ComboBox cmbLivello;
        private Label lblCerca;
        private TextBox txtCerca;
        private Button cmdAggiorna;
        private Label lblConteggio;
        private DataGridView grdLog;
        private FlowLayoutPanel pnlBottoni;
        private Button cmdChiudi;
        private System.Windows.Forms.Timer tmrAggiornamento;
    }
}
