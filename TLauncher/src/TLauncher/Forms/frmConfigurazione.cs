/*
 * A two-tab settings dialog. The constructor builds the controls, wires their events and loads
 * App.Configurazione into them. The VoIP profiles are deep-copied into a private list, which the
 * list box and property grid edit. OK runs Validazione: on failure it brings the VoIP tab forward
 * and shows the messages, and otherwise it writes every control and the edited profiles back into
 * App.Configurazione and closes with OK.
 */
using Newtonsoft.Json;
using TLauncher.Configurazione;
using TLauncher.varie;

namespace TLauncher.forms
{
    /// <summary>
    /// The launcher's settings: the options of the list and of the log, the timeouts, and the VoIP client profiles
    /// (switchboard, extension, softphone). The window works on copies; OK writes them into App.Configurazione and
    /// the caller saves the settings and restarts VoIP. Annulla leaves the settings as they were.
    /// </summary>
    public class frmConfigurazione : frmBase
    {
        /// <summary>Copies of the VoIP profiles being edited (the settings' own list is replaced only on OK).</summary>
        private readonly List<CConfigurazioneClientVoip> _profiliVoip = new List<CConfigurazioneClientVoip>();

        public frmConfigurazione()
        {
            InitializeComponent();
            cmdOK.Click += CmdOK_Click;
            cmdAnnulla.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            cmdAggiungiVoip.Click += (s, e) => AggiungiProfiloVoip();
            cmdEliminaVoip.Click += (s, e) => EliminaProfiloVoip();
            // The list box holds the profile objects themselves, so the grid edits the selected
            // copy directly.
            lstVoip.SelectedIndexChanged += (s, e) => { grdProfiloVoip.SelectedObject = lstVoip.SelectedItem; cmdEliminaVoip.Enabled = lstVoip.SelectedItem != null; };
            // Refills the list after each grid edit and keeps the same row selected, so the shown
            // items are rebuilt from the edited profiles.
            grdProfiloVoip.PropertyValueChanged += (s, e) => AggiornaElencoVoip(lstVoip.SelectedIndex);
            // The base styling plus the white background is applied once the window is shown.
            Shown += (s, e) => ApplicaStile();
            // When App is null, CaricaDati returns at once and the controls keep their initial
            // values.
            CaricaDati(App?.Configurazione);
        }

        /// <summary>Puts the current settings into the controls.</summary>
        private void CaricaDati(CConfigurazione pConfigurazione)
        {
            if (pConfigurazione == null) return;
            chkVisualizzazioneCompatta.Checked = pConfigurazione.VisualizzazioneCompatta;
            chkMostraNomeArchivio.Checked = pConfigurazione.MostraNomeArchivioInElenco;
            chkChiediLogin.Checked = pConfigurazione.ChiediLoginSeCambioUtente;
            chkAutoInstallWireGuard.Checked = pConfigurazione.AutoInstallWireGuard;
            chkAbilitaLog.Checked = pConfigurazione.AbilitaLog;
            chkStackTrace.Checked = pConfigurazione.IncludiStackTraceNeiLog;
            chkWhiteLabel.Checked = pConfigurazione.AbilitaWhiteLabel;
            // NumericUpDown.Value throws when set outside Minimum..Maximum, so Limita clamps
            // stored values first. For example, a timeout of 200 ms loads as 500, and a saved
            // value of 200000 loads as 120000.
            numTimeoutDb.Value = Limita(numTimeoutDb, pConfigurazione.TimeoutConnectGecoDB);
            numSecondiNotificaVoip.Value = Limita(numSecondiNotificaVoip, pConfigurazione.SecondiChiusuraNotificaVoip);
            numCaratteriChiamante.Value = Limita(numCaratteriChiamante, pConfigurazione.LimiteCaratteriNumeroChiamante);

            _profiliVoip.Clear();
            foreach (var profilo in pConfigurazione.ListaVoipConfig)
                _profiliVoip.Add(JsonConvert.DeserializeObject<CConfigurazioneClientVoip>(JsonConvert.SerializeObject(profilo)));
            // Selects the first profile, or nothing when there are none.
            AggiornaElencoVoip(_profiliVoip.Count > 0 ? 0 : -1);
        }

        private static decimal Limita(NumericUpDown pControllo, int pValore) =>
            Math.Min(pControllo.Maximum, Math.Max(pControllo.Minimum, pValore));

        private void AggiornaElencoVoip(int pIndiceSelezionato)
        {
            lstVoip.BeginUpdate();
            // Clearing and refilling drops the selection, so it is set again afterwards. An
            // out-of-range index (-1 or past the end) selects nothing and empties the grid.
            lstVoip.Items.Clear();
            foreach (var profilo in _profiliVoip) lstVoip.Items.Add(profilo);
            lstVoip.EndUpdate();
            lstVoip.SelectedIndex = pIndiceSelezionato >= 0 && pIndiceSelezionato < _profiliVoip.Count ? pIndiceSelezionato : -1;
            if (lstVoip.SelectedIndex < 0) grdProfiloVoip.SelectedObject = null;
            cmdEliminaVoip.Enabled = lstVoip.SelectedIndex >= 0;
        }

        private void AggiungiProfiloVoip()
        {
            _profiliVoip.Add(new CConfigurazioneClientVoip { Descrizione = "Nuovo profilo VoIP" });
            AggiornaElencoVoip(_profiliVoip.Count - 1);
        }

        private void EliminaProfiloVoip()
        {
            if (!(lstVoip.SelectedItem is CConfigurazioneClientVoip profilo)) return;
            if (MessageBox.Show(this, $"Eliminare il profilo VoIP '{profilo.Descrizione}'?", "Profili VoIP",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            int indice = _profiliVoip.IndexOf(profilo);
            _profiliVoip.Remove(profilo);
            // Selects the row that took the removed one's place, or the new last row. Deleting
            // index 2 of 3 selects 1, and deleting the only profile gives -1, which clears the
            // grid.
            AggiornaElencoVoip(Math.Min(indice, _profiliVoip.Count - 1));
        }

        /// <summary>A VoIP profile needs a switchboard, an extension and a numeric port.</summary>
        protected override CResult<bool> Validazione()
        {
            var errori = new List<string>();
            foreach (var profilo in _profiliVoip)
            {
                string nome = string.IsNullOrWhiteSpace(profilo.Descrizione) ? "(senza descrizione)" : profilo.Descrizione;
                if (string.IsNullOrWhiteSpace(profilo.Server))
                    errori.Add($"Profilo VoIP '{nome}': indicare il server del centralino.");
                if (string.IsNullOrWhiteSpace(profilo.NumeroInterno))
                    errori.Add($"Profilo VoIP '{nome}': indicare il numero interno.");
                // Port is stored as text, so "0", "70000" and "abc" all fail here.
                if (!int.TryParse(profilo.Port, out int porta) || porta <= 0 || porta > 65535)
                    errori.Add($"Profilo VoIP '{nome}': la porta deve essere un numero tra 1 e 65535.");
            }
            // Every problem is gathered, one per line, instead of stopping at the first one.
            return errori.Count == 0 ? new CSuccessResult<bool>(true) : new CErrorResult<bool>(string.Join("\n", errori));
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            var esito = Validazione();
            if (esito.Failure)
            {
                // Only the VoIP profiles are validated, so that tab is brought forward to show
                // what failed.
                tabSchede.SelectedTab = tabVoip;
                SegnalaErroreValidazione(esito.GetMessage());
                return;
            }
            SalvaDati(App.Configurazione);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Writes the controls back into the settings (in memory: the caller saves them).</summary>
        private void SalvaDati(CConfigurazione pConfigurazione)
        {
            pConfigurazione.VisualizzazioneCompatta = chkVisualizzazioneCompatta.Checked;
            pConfigurazione.MostraNomeArchivioInElenco = chkMostraNomeArchivio.Checked;
            pConfigurazione.ChiediLoginSeCambioUtente = chkChiediLogin.Checked;
            pConfigurazione.AutoInstallWireGuard = chkAutoInstallWireGuard.Checked;
            pConfigurazione.AbilitaLog = chkAbilitaLog.Checked;
            pConfigurazione.IncludiStackTraceNeiLog = chkStackTrace.Checked;
            pConfigurazione.AbilitaWhiteLabel = chkWhiteLabel.Checked;
            pConfigurazione.TimeoutConnectGecoDB = (int)numTimeoutDb.Value;
            pConfigurazione.SecondiChiusuraNotificaVoip = (int)numSecondiNotificaVoip.Value;
            pConfigurazione.LimiteCaratteriNumeroChiamante = (int)numCaratteriChiamante.Value;

            // The collection itself is kept (it may be watched); only its content is replaced.
            pConfigurazione.ListaVoipConfig.Clear();
            foreach (var profilo in _profiliVoip) pConfigurazione.ListaVoipConfig.Add(profilo);
        }

        /// <summary>
        /// Runs after the base styling, so this background is the last one set.
        /// </summary>
        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = Color.White;
        }

        private static CheckBox NuovaCasella(string pNome, string pTesto) =>
            new CheckBox { Name = pNome, Text = pTesto, AutoSize = true, Margin = new Padding(3, 4, 3, 4) };

        /// <summary>
        /// A field's minimum, maximum and step also bound, through Limita, what CaricaDati can load
        /// into it.
        /// </summary>
        private static NumericUpDown NuovoNumero(string pNome, int pMinimo, int pMassimo, int pPasso) =>
            new NumericUpDown { Name = pNome, Minimum = pMinimo, Maximum = pMassimo, Increment = pPasso, Width = 100, TextAlign = HorizontalAlignment.Right };

        /// <summary>
        /// Each general option takes its own row in pnlGenerale, with RowCount advanced after each
        /// one is added. The numbers sit in the second column, beside their labels. The VoIP tab
        /// pairs the profile list with a property grid for the selected profile, and the add and
        /// delete buttons span both columns below them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabSchede = new TabControl();
            this.tabGenerale = new TabPage();
            this.tabVoip = new TabPage();
            this.pnlGenerale = new TableLayoutPanel();
            this.chkVisualizzazioneCompatta = NuovaCasella("chkVisualizzazioneCompatta", "Visualizzazione compatta dell'elenco dei gestionali");
            this.chkMostraNomeArchivio = NuovaCasella("chkMostraNomeArchivio", "Mostra il nome dell'archivio nell'elenco");
            this.chkChiediLogin = NuovaCasella("chkChiediLogin", "Chiedi la password quando si cambia account");
            this.chkAutoInstallWireGuard = NuovaCasella("chkAutoInstallWireGuard", "Installa automaticamente il tunnel WireGuard della V-Box");
            this.chkAbilitaLog = NuovaCasella("chkAbilitaLog", "Registra nel log anche avvisi e informazioni (non solo gli errori)");
            this.chkStackTrace = NuovaCasella("chkStackTrace", "Includi lo stack delle chiamate nel log");
            this.chkWhiteLabel = NuovaCasella("chkWhiteLabel", "Versione senza marchio (white label, dal prossimo avvio)");
            this.numTimeoutDb = NuovoNumero("numTimeoutDb", 500, 120000, 500);
            this.numSecondiNotificaVoip = NuovoNumero("numSecondiNotificaVoip", 0, 3600, 5);
            this.numCaratteriChiamante = NuovoNumero("numCaratteriChiamante", 1, 30, 1);
            this.tlpVoip = new TableLayoutPanel();
            this.lstVoip = new ListBox();
            this.grdProfiloVoip = new PropertyGrid();
            this.pnlBottoniVoip = new FlowLayoutPanel();
            this.cmdAggiungiVoip = new Button();
            this.cmdEliminaVoip = new Button();
            this.pnlBottoni = new FlowLayoutPanel();
            this.cmdOK = new Button();
            this.cmdAnnulla = new Button();
            this.tabSchede.SuspendLayout();
            this.tabGenerale.SuspendLayout();
            this.tabVoip.SuspendLayout();
            this.pnlGenerale.SuspendLayout();
            this.tlpVoip.SuspendLayout();
            this.pnlBottoniVoip.SuspendLayout();
            this.pnlBottoni.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlGenerale: one option per row, the numbers with their label on the left
            // 
            this.pnlGenerale.ColumnCount = 2;
            this.pnlGenerale.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.pnlGenerale.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.pnlGenerale.Dock = DockStyle.Fill;
            this.pnlGenerale.Padding = new Padding(8);
            this.pnlGenerale.AutoScroll = true;
            this.pnlGenerale.Name = "pnlGenerale";
            foreach (var casella in new[] { chkVisualizzazioneCompatta, chkMostraNomeArchivio, chkChiediLogin, chkAutoInstallWireGuard, chkAbilitaLog, chkStackTrace, chkWhiteLabel })
            {
                this.pnlGenerale.Controls.Add(casella, 0, this.pnlGenerale.RowCount);
                this.pnlGenerale.SetColumnSpan(casella, 2);
                this.pnlGenerale.RowCount++;
            }
            foreach (var (testo, numero) in new[] {
                ("Timeout di connessione al database (ms)", numTimeoutDb),
                ("Chiusura della notifica di chiamata VoIP (secondi)", numSecondiNotificaVoip),
                ("Cifre del numero chiamante mostrate nella notifica", numCaratteriChiamante) })
            {
                this.pnlGenerale.Controls.Add(new Label { Text = testo, AutoSize = true, Margin = new Padding(3, 8, 12, 3) }, 0, this.pnlGenerale.RowCount);
                this.pnlGenerale.Controls.Add(numero, 1, this.pnlGenerale.RowCount);
                this.pnlGenerale.RowCount++;
            }
            // 
            // tabGenerale
            // 
            this.tabGenerale.Controls.Add(this.pnlGenerale);
            this.tabGenerale.Name = "tabGenerale";
            this.tabGenerale.Text = "Generale";
            this.tabGenerale.UseVisualStyleBackColor = true;
            // 
            // tlpVoip: profiles on the left, the selected one's fields on the right
            // 
            this.tlpVoip.ColumnCount = 2;
            this.tlpVoip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 230F));
            this.tlpVoip.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpVoip.RowCount = 2;
            this.tlpVoip.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpVoip.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpVoip.Controls.Add(this.lstVoip, 0, 0);
            this.tlpVoip.Controls.Add(this.grdProfiloVoip, 1, 0);
            this.tlpVoip.Controls.Add(this.pnlBottoniVoip, 0, 1);
            this.tlpVoip.SetColumnSpan(this.pnlBottoniVoip, 2);
            this.tlpVoip.Dock = DockStyle.Fill;
            this.tlpVoip.Padding = new Padding(6);
            this.tlpVoip.Name = "tlpVoip";
            // 
            // lstVoip
            // 
            this.lstVoip.Dock = DockStyle.Fill;
            this.lstVoip.IntegralHeight = false;
            this.lstVoip.Name = "lstVoip";
            // 
            // grdProfiloVoip
            // 
            this.grdProfiloVoip.Dock = DockStyle.Fill;
            this.grdProfiloVoip.HelpVisible = false;
            this.grdProfiloVoip.ToolbarVisible = false;
            this.grdProfiloVoip.PropertySort = PropertySort.NoSort;
            this.grdProfiloVoip.Name = "grdProfiloVoip";
            // 
            // pnlBottoniVoip
            // 
            this.pnlBottoniVoip.AutoSize = true;
            this.pnlBottoniVoip.Dock = DockStyle.Fill;
            this.pnlBottoniVoip.Controls.Add(this.cmdAggiungiVoip);
            this.pnlBottoniVoip.Controls.Add(this.cmdEliminaVoip);
            this.pnlBottoniVoip.Name = "pnlBottoniVoip";
            // 
            // cmdAggiungiVoip
            // 
            this.cmdAggiungiVoip.Name = "cmdAggiungiVoip";
            this.cmdAggiungiVoip.Size = new Size(110, 28);
            this.cmdAggiungiVoip.Text = "Aggiungi";
            // 
            // cmdEliminaVoip
            // 
            this.cmdEliminaVoip.Enabled = false;
            this.cmdEliminaVoip.Name = "cmdEliminaVoip";
            this.cmdEliminaVoip.Size = new Size(110, 28);
            this.cmdEliminaVoip.Text = "Elimina";
            // 
            // tabVoip
            // 
            this.tabVoip.Controls.Add(this.tlpVoip);
            this.tabVoip.Name = "tabVoip";
            this.tabVoip.Text = "Centralino VoIP";
            this.tabVoip.UseVisualStyleBackColor = true;
            // 
            // tabSchede
            // 
            this.tabSchede.Controls.Add(this.tabGenerale);
            this.tabSchede.Controls.Add(this.tabVoip);
            this.tabSchede.Dock = DockStyle.Fill;
            this.tabSchede.Name = "tabSchede";
            // 
            // pnlBottoni
            // 
            this.pnlBottoni.AutoSize = true;
            this.pnlBottoni.Dock = DockStyle.Bottom;
            this.pnlBottoni.FlowDirection = FlowDirection.RightToLeft;
            this.pnlBottoni.Padding = new Padding(6);
            this.pnlBottoni.Controls.Add(this.cmdAnnulla);
            this.pnlBottoni.Controls.Add(this.cmdOK);
            this.pnlBottoni.Name = "pnlBottoni";
            // 
            // cmdOK
            // 
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(100, 28);
            this.cmdOK.Text = "OK";
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new Size(100, 28);
            this.cmdAnnulla.Text = "Annulla";
            // 
            // frmConfigurazione
            // 
            this.CancelButton = this.cmdAnnulla;
            this.ClientSize = new Size(720, 480);
            this.Controls.Add(this.tabSchede);
            this.Controls.Add(this.pnlBottoni);
            this.Font = new Font("Segoe UI", 9F);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(560, 400);
            this.Name = "frmConfigurazione";
            this.ShowInTaskbar = false;
            this.Text = "Configurazione";
            this.pnlGenerale.ResumeLayout(false);
            this.pnlGenerale.PerformLayout();
            this.tabGenerale.ResumeLayout(false);
            this.pnlBottoniVoip.ResumeLayout(false);
            this.tlpVoip.ResumeLayout(false);
            this.tlpVoip.PerformLayout();
            this.tabVoip.ResumeLayout(false);
            this.tabSchede.ResumeLayout(false);
            this.pnlBottoni.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TabControl tabSchede;
        private TabPage tabGenerale;
        private TabPage tabVoip;
        private TableLayoutPanel pnlGenerale;
        private CheckBox chkVisualizzazioneCompatta;
        private CheckBox chkMostraNomeArchivio;
        private CheckBox chkChiediLogin;
        private CheckBox chkAutoInstallWireGuard;
        private CheckBox chkAbilitaLog;
        private CheckBox chkStackTrace;
        private CheckBox chkWhiteLabel;
        private NumericUpDown numTimeoutDb;
        private NumericUpDown numSecondiNotificaVoip;
        private NumericUpDown numCaratteriChiamante;
        private TableLayoutPanel tlpVoip;
        private ListBox lstVoip;
        private PropertyGrid grdProfiloVoip;
        private FlowLayoutPanel pnlBottoniVoip;
        private Button cmdAggiungiVoip;
        private Button cmdEliminaVoip;
        private FlowLayoutPanel pnlBottoni;
        private Button cmdOK;
        private Button cmdAnnulla;
    }
}
