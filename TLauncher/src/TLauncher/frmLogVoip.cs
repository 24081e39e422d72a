/*
 * Searches the VoIP call log in PostgreSQL call-log databases and shows the matching calls in a
 * read-only grid. The constructor builds the grid columns and sets the date range to the hour
 * before the form opened. "Estrai dati" collects the distinct log databases of the configured VoIP
 * lines and reads them one after another with LeggiLogChiamateVoip. It then merges the rows newest
 * first and binds them through MostraRighe, which also keeps them in RigheEstratte. A double click
 * on a row opens a modeless frmLogDetail with the text from GetTestoDettaglio. OK validates and
 * closes with DialogResult.OK, and Annulla closes with Cancel.
 */
using Npgsql;
using Telerik.WinControls.UI;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.varie;

namespace TLauncher
{
    /// <summary>
    /// The call log of the VoIP lines: the rows of log_chiamate_voip in the call-log databases of the configured
    /// lines, between two dates and filtered by number, extension and name ("Estrai dati"); a double click shows
    /// a row in full (frmLogDetail).
    /// </summary>
    public class frmLogVoip : frmBase
    {
        /// <summary>Most rows read from each database at a time.</summary>
        private const int MassimoRighe = 5000;

        /// <summary>
        /// to_regclass gives NULL when the name does not resolve to a relation on the search path,
        /// so this query returns false rather than an error when the table is missing.
        /// </summary>
        private const string SQL_ESISTE_TABELLA = "SELECT to_regclass('log_chiamate_voip') IS NOT NULL";

        /// <summary>
        /// Both date bounds are inclusive. An empty text parameter switches its filter off. The
        /// number matches as a case-sensitive substring (LIKE) and the extension must match
        /// exactly. The name matches case-insensitively (ILIKE) against first name, surname and
        /// company joined by spaces, and concat_ws skips NULL columns. For example, "rossi" matches
        /// a surname of "Rossi". Ordering by id after data_ora decides ties, so the LIMIT cut is
        /// repeatable. When more rows match than the limit, the oldest are the ones dropped.
        /// </summary>
        private const string SQL_LEGGI_LOG =
            "SELECT id, tipo, data_ora, numero_chiamante, id_anagrafica, nome, cognome, ragione_sociale, id_client, " +
            "os_user, pc_name, ip_receiver, interno FROM log_chiamate_voip " +
            "WHERE data_ora >= @dal AND data_ora <= @al " +
            "AND (@numero = '' OR numero_chiamante LIKE '%' || @numero || '%') " +
            "AND (@interno = '' OR interno = @interno) " +
            "AND (@nome = '' OR concat_ws(' ', nome, cognome, ragione_sociale) ILIKE '%' || @nome || '%') " +
            "ORDER BY data_ora DESC, id DESC LIMIT @limite";

        /// <summary>The rows shown in the grid after the last extraction.</summary>
        public List<CLogChiamateVoip> RigheEstratte { get; private set; } = new List<CLogChiamateVoip>();

        #region Components and designer

        private System.ComponentModel.IContainer components;


        private Telerik.WinControls.UI.RadPanel pnlSotto;
        private Telerik.WinControls.UI.RadButton cmdOK;
        private Telerik.WinControls.UI.RadButton cmdAnnulla;
        private Telerik.WinControls.UI.RadTextBox txtNome;
        private Telerik.WinControls.UI.RadLabel radLabel13;
        private Telerik.WinControls.UI.RadTextBox txtInterno;
        private Telerik.WinControls.UI.RadLabel radLabel12;
        private Telerik.WinControls.UI.RadTextBox txtNumeroTelefono;
        private Telerik.WinControls.UI.RadLabel radLabel11;
        private Telerik.WinControls.UI.RadDateTimePicker dtpAllaDataOra;
        private Telerik.WinControls.UI.RadLabel lblAllaDataOra;
        private Telerik.WinControls.UI.RadDateTimePicker dtpDallaDataOra;
        private Telerik.WinControls.UI.RadGridView grdLogVoip;
        private Telerik.WinControls.UI.RadLabel radLabel10;
        private Telerik.WinControls.UI.RadButton cmdEstraiDatiVoip;
        public frmLogVoip()
        {
            InitializeComponent();

            this.BackColor = Color.White;
            // Setup Form Parameters
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Normal;

            // Bind Events
            this.Paint += (sender, e) => frmLogVoip_Paint(sender, e);
            this.Resize += (sender, e) => frmLogVoip_Resize(sender, e);
            this.Shown += (sender, e) => frmLogVoip_Shown(sender, e);
            // Bottoni
            this.cmdOK.Click += new System.EventHandler(cmdOK_Click);
            this.cmdAnnulla.Click += new System.EventHandler(cmdAnnulla_Click);
            this.grdLogVoip.CellDoubleClick += grdLogVoip_CellDoubleClick;
            // AutoGenerateColumns is set to false in here, so the grid shows only the columns
            // added by this call; it runs before any data is bound.
            ConfiguraGrigliaLog();
            // Runs after InitializeComponent so the styling applies to controls that already
            // exist.
            ApplicaStile();
            EffettuaDataBinding();


            // configurato sulle ore correnti, e meno un'ora fino a cui arriva
            this.dtpDallaDataOra.Value = DateTime.Now.AddHours(-1);
            // The picker values set in InitializeComponent are fixed design-time values; these two
            // lines replace them so the form opens on the hour before construction. DateTime.Now
            // is read twice, so the range can be a few milliseconds longer than one hour.
            this.dtpAllaDataOra.Value = DateTime.Now;
        }

        private static void EffettuaDataBinding()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch does nothing
            // unless components is created elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
            this.pnlSotto = new Telerik.WinControls.UI.RadPanel();
            this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            this.cmdOK = new Telerik.WinControls.UI.RadButton();
            this.txtNome = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel13 = new Telerik.WinControls.UI.RadLabel();
            this.txtInterno = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel12 = new Telerik.WinControls.UI.RadLabel();
            this.txtNumeroTelefono = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel11 = new Telerik.WinControls.UI.RadLabel();
            this.dtpAllaDataOra = new Telerik.WinControls.UI.RadDateTimePicker();
            this.lblAllaDataOra = new Telerik.WinControls.UI.RadLabel();
            this.dtpDallaDataOra = new Telerik.WinControls.UI.RadDateTimePicker();
            this.grdLogVoip = new Telerik.WinControls.UI.RadGridView();
            this.radLabel10 = new Telerik.WinControls.UI.RadLabel();
            this.cmdEstraiDatiVoip = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlSotto)).BeginInit();
            this.pnlSotto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtInterno)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumeroTelefono)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpAllaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAllaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpDallaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEstraiDatiVoip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlSotto
            // 
            this.pnlSotto.Controls.Add(this.cmdAnnulla);
            this.pnlSotto.Controls.Add(this.cmdOK);
            this.pnlSotto.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSotto.Location = new System.Drawing.Point(0, 481);
            this.pnlSotto.Name = "pnlSotto";
            this.pnlSotto.Size = new System.Drawing.Size(941, 56);
            this.pnlSotto.TabIndex = 9;
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAnnulla.Location = new System.Drawing.Point(818, 16);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(109, 28);
            this.cmdAnnulla.TabIndex = 3;
            this.cmdAnnulla.Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOK.Location = new System.Drawing.Point(727, 16);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(85, 28);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // txtNome
            // 
            this.txtNome.Location = new System.Drawing.Point(536, 41);
            this.txtNome.Name = "txtNome";
            this.txtNome.Size = new System.Drawing.Size(198, 20);
            this.txtNome.TabIndex = 30;
            // 
            // radLabel13
            // 
            this.radLabel13.Location = new System.Drawing.Point(536, 21);
            this.radLabel13.Name = "radLabel13";
            this.radLabel13.Size = new System.Drawing.Size(37, 18);
            this.radLabel13.TabIndex = 29;
            this.radLabel13.Text = "Nome";
            // 
            // txtInterno
            // 
            this.txtInterno.Location = new System.Drawing.Point(417, 41);
            this.txtInterno.Name = "txtInterno";
            this.txtInterno.Size = new System.Drawing.Size(100, 20);
            this.txtInterno.TabIndex = 28;
            // 
            // radLabel12
            // 
            this.radLabel12.Location = new System.Drawing.Point(417, 21);
            this.radLabel12.Name = "radLabel12";
            this.radLabel12.Size = new System.Drawing.Size(42, 18);
            this.radLabel12.TabIndex = 27;
            this.radLabel12.Text = "Interno";
            // 
            // txtNumeroTelefono
            // 
            this.txtNumeroTelefono.Location = new System.Drawing.Point(297, 41);
            this.txtNumeroTelefono.Name = "txtNumeroTelefono";
            this.txtNumeroTelefono.Size = new System.Drawing.Size(100, 20);
            this.txtNumeroTelefono.TabIndex = 26;
            // 
            // radLabel11
            // 
            this.radLabel11.Location = new System.Drawing.Point(297, 21);
            this.radLabel11.Name = "radLabel11";
            this.radLabel11.Size = new System.Drawing.Size(92, 18);
            this.radLabel11.TabIndex = 25;
            this.radLabel11.Text = "Numero telefono";
            // 
            // dtpAllaDataOra
            // 
            this.dtpAllaDataOra.CalendarSize = new System.Drawing.Size(290, 320);
            this.dtpAllaDataOra.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpAllaDataOra.CustomFormat = "dd/MM/yyyy HH:mm";
            this.dtpAllaDataOra.Location = new System.Drawing.Point(159, 39);
            this.dtpAllaDataOra.Name = "dtpAllaDataOra";
            this.dtpAllaDataOra.Size = new System.Drawing.Size(123, 20);
            this.dtpAllaDataOra.TabIndex = 23;
            this.dtpAllaDataOra.TabStop = false;
            this.dtpAllaDataOra.Text = "16/04/2024 15:10";
            this.dtpAllaDataOra.Value = new System.DateTime(2024, 4, 16, 15, 10, 32, 987);
            // 
            // lblAllaDataOra
            // 
            this.lblAllaDataOra.Location = new System.Drawing.Point(157, 21);
            this.lblAllaDataOra.Name = "lblAllaDataOra";
            this.lblAllaDataOra.Size = new System.Drawing.Size(77, 18);
            this.lblAllaDataOra.TabIndex = 22;
            this.lblAllaDataOra.Text = "Alla data/ora";
            // 
            // dtpDallaDataOra
            // 
            this.dtpDallaDataOra.CalendarSize = new System.Drawing.Size(290, 320);
            this.dtpDallaDataOra.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDallaDataOra.CustomFormat = "dd/MM/yyyy HH:mm";
            this.dtpDallaDataOra.Location = new System.Drawing.Point(14, 39);
            this.dtpDallaDataOra.Name = "dtpDallaDataOra";
            this.dtpDallaDataOra.Size = new System.Drawing.Size(123, 20);
            this.dtpDallaDataOra.TabIndex = 21;
            this.dtpDallaDataOra.TabStop = false;
            this.dtpDallaDataOra.Text = "16/04/2024 15:10";
            this.dtpDallaDataOra.Value = new System.DateTime(2024, 4, 16, 15, 10, 32, 987);
            // 
            // grdLogVoip
            // 
            this.grdLogVoip.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdLogVoip.Location = new System.Drawing.Point(0, 78);
            this.grdLogVoip.MasterTemplate.ViewDefinition = tableViewDefinition1;
            this.grdLogVoip.Name = "grdLogVoip";
            this.grdLogVoip.Size = new System.Drawing.Size(941, 397);
            this.grdLogVoip.TabIndex = 19;
            // 
            // radLabel10
            // 
            this.radLabel10.Location = new System.Drawing.Point(12, 21);
            this.radLabel10.Name = "radLabel10";
            this.radLabel10.Size = new System.Drawing.Size(77, 18);
            this.radLabel10.TabIndex = 20;
            this.radLabel10.Text = "Dalla data/ora";
            // 
            // cmdEstraiDatiVoip
            // 
            this.cmdEstraiDatiVoip.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdEstraiDatiVoip.Location = new System.Drawing.Point(794, 35);
            this.cmdEstraiDatiVoip.Name = "cmdEstraiDatiVoip";
            this.cmdEstraiDatiVoip.Size = new System.Drawing.Size(96, 28);
            this.cmdEstraiDatiVoip.TabIndex = 31;
            this.cmdEstraiDatiVoip.Text = "Estrai dati";
            this.cmdEstraiDatiVoip.Click += new System.EventHandler(this.cmdEstraiDatiVoip_Click);
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).Text = "Estrai dati";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // frmLogVoip
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(941, 537);
            this.Controls.Add(this.cmdEstraiDatiVoip);
            this.Controls.Add(this.txtNome);
            this.Controls.Add(this.radLabel13);
            this.Controls.Add(this.txtInterno);
            this.Controls.Add(this.radLabel12);
            this.Controls.Add(this.txtNumeroTelefono);
            this.Controls.Add(this.radLabel11);
            this.Controls.Add(this.dtpAllaDataOra);
            this.Controls.Add(this.lblAllaDataOra);
            this.Controls.Add(this.dtpDallaDataOra);
            this.Controls.Add(this.grdLogVoip);
            this.Controls.Add(this.radLabel10);
            this.Controls.Add(this.pnlSotto);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // No resource file goes with this form: the application's icon.
            this.Icon = System.Drawing.SystemIcons.Application;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmLogVoip";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log centralino VoIP";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlSotto)).EndInit();
            this.pnlSotto.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtInterno)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumeroTelefono)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpAllaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAllaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpDallaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEstraiDatiVoip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                // On validation failure the dialog stays open with DialogResult unchanged, so the
                // caller never sees OK for invalid input.
                CResult<bool> esitoValidazione = Validazione();
                if (esitoValidazione.Failure)
                {
                    frmBase.SegnalaErroreValidazione(esitoValidazione.GetMessage());
                    return;
                }

                // Restituisci il risultato e chiudi
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception leaves the form open and reports the full exception text,
                // including stack trace, to the user.
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante("cmdOK_Click")}' - '{ex.ToString()}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The result of Validazione is discarded here, so a failure at show time reports nothing;
        /// only cmdOK_Click acts on it.
        /// </summary>
        private void frmLogVoip_Shown(System.Object sender, System.EventArgs e)
        {
            Validazione();
        }

        private void frmLogVoip_Resize(System.Object sender, System.EventArgs e)
        {
        }

        private void frmLogVoip_Paint(System.Object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        /// <summary>
        /// Shows the form modeless; DialogResult set by OK or Cancel is then only readable by code
        /// holding this instance, not returned by Show.
        /// </summary>
        public void MostraForm()
        {
            // Show does nothing on a form that is already visible; Activate brings it to the front
            // and gives it focus.
            this.Show();
            this.Activate();
        }
        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            // For a form opened with Show, setting DialogResult alone does not close it, so Close
            // is called explicitly.
            this.Close();
        }

        protected override void ConfiguraValidatore()
        {
        }

        private async void cmdEstraiDatiVoip_Click(object sender, EventArgs e)
        {
            // async void (event handler): every error is shown here.
            try
            {
                // While the extraction is awaited the UI stays responsive, so disabling the button
                // stops a second click from starting an overlapping extraction.
                cmdEstraiDatiVoip.Enabled = false;
                var esito = await EstraiDati();
                if (esito.Failure)
                {
                    MessageBox.Show(this, esito.GetMessage(), "Log centralino VoIP", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The form can be closed and disposed while the extraction is awaited, so the
                // button is touched only if the form still exists.
                if (!IsDisposed) cmdEstraiDatiVoip.Enabled = true;
            }
        }

        /// <summary>Filters of the window: date range, number, extension and name.</summary>
        public void ImpostaFiltri(DateTime pDalla, DateTime pAlla, string pNumero = "", string pInterno = "", string pNome = "")
        {
            // Only the controls are set; no extraction runs until EstraiDati is called. Null text
            // becomes empty, which switches that filter off in the query.
            dtpDallaDataOra.Value = pDalla;
            dtpAllaDataOra.Value = pAlla;
            txtNumeroTelefono.Text = pNumero ?? "";
            txtInterno.Text = pInterno ?? "";
            txtNome.Text = pNome ?? "";
        }

        /// <summary>
        /// "Estrai dati": the calls of the window's filters from the call-log database of every configured line
        /// (each database read once), newest first, shown in the grid. A database that cannot be read is reported
        /// in the result; the rows of the others are shown all the same.
        /// </summary>
        public async Task<CResult<List<CLogChiamateVoip>>> EstraiDati()
        {
            DateTime dalla = dtpDallaDataOra.Value;
            DateTime alla = dtpAllaDataOra.Value;
            // Equal bounds are accepted and select only calls logged at exactly that moment.
            if (dalla > alla)
            {
                return new CErrorResult<List<CLogChiamateVoip>>("La data/ora iniziale è successiva a quella finale");
            }
            // Trimming makes a filter of only spaces count as empty, so the query ignores it.
            string numero = (txtNumeroTelefono.Text ?? "").Trim();
            string interno = (txtInterno.Text ?? "").Trim();
            string nome = (txtNome.Text ?? "").Trim();

            // A null configuration or list gives an empty sequence and ends in the "no database"
            // error below. The grouping key is host, port and database lowercased. For example,
            // "Srv|5432|Log" and "srv|5432|log" become one group, read once, using the first
            // line's configuration of that group.
            var databaseLog = (App?.Configurazione?.ListaVoipConfig ?? new System.Collections.ObjectModel.ObservableCollection<CConfigurazioneClientVoip>())
                .Where(CGestoreComunicazioni.IsLogVoipConfigurato)
                .Select(c => c.ConfigurazioneDatabaseLog)
                .GroupBy(d => $"{d.Host}|{d.Port}|{d.Database}".ToLowerInvariant())
                .Select(g => g.First())
                .ToList();
            // The grid is cleared so rows from an earlier extraction are not left on screen with
            // this error.
            if (databaseLog.Count == 0)
            {
                MostraRighe(new List<CLogChiamateVoip>());
                return new CErrorResult<List<CLogChiamateVoip>>("Nessun client VoIP ha un database di log delle chiamate configurato");
            }

            var righe = new List<CLogChiamateVoip>();
            var errori = new List<string>();
            foreach (var database in databaseLog)
            {
                // The await has no ConfigureAwait(false), so EstraiDati resumes on the UI thread
                // after each database. The databases are read in sequence, not in parallel.
                var letti = await LeggiLogChiamateVoip(database, dalla, alla, numero, interno, nome);
                if (letti.Failure) errori.Add(letti.GetMessage());
                else righe.AddRange(letti.Data);
            }
            // Each database's rows are already newest first; this sort merges them across
            // databases. OrderByDescending is stable, so calls with the same time keep the order
            // in which the databases were read. The total can reach MassimoRighe times the number
            // of databases.
            righe = righe.OrderByDescending(r => r.data_ora).ToList();
            MostraRighe(righe);

            // An error is returned only when at least one database failed and no row was read at
            // all. For example, with two databases where one is unreachable and the other yields
            // 10 rows, the result is a success with 10 rows and the error message is not passed
            // on. If every database succeeds with no rows, the result is a success with an empty
            // list.
            return errori.Count > 0 && righe.Count == 0
                ? new CErrorResult<List<CLogChiamateVoip>>(string.Join(Environment.NewLine, errori))
                : new CSuccessResult<List<CLogChiamateVoip>>(righe);
        }

        /// <summary>
        /// The rows of log_chiamate_voip in one call-log database between two times, filtered by part of the
        /// number, the extension and part of the name (first name, surname or company), newest first. A database
        /// where no call was logged yet (no table) gives no rows.
        /// </summary>
        public static async Task<CResult<List<CLogChiamateVoip>>> LeggiLogChiamateVoip(CConfigurazioneDatabaseLog pDatabase, DateTime pDalla, DateTime pAlla,
                                                                                       string pNumero = "", string pInterno = "", string pNome = "")
        {
            var db = new CDatabase(pDatabase.ConnectionString);
            try
            {
                // ConfigureAwait(false) lets the continuations run off the UI thread. This static
                // method touches no control, and its caller resumes on its own context.
                var apertura = await db.getConnectionWithTimeout(CContestoApplicazione.TimeoutConnessioneDB).ConfigureAwait(false);
                if (apertura.Failure)
                {
                    return new CErrorResult<List<CLogChiamateVoip>>($"Log chiamate VoIP {db}: {apertura.GetMessage()}");
                }
                // From here the connection is disposed on every return path, including the early
                // return for a missing table.
                using var connessione = apertura.Data;
                var righe = new List<CLogChiamateVoip>();
                using (var esiste = new NpgsqlCommand(SQL_ESISTE_TABELLA, connessione))
                {
                    // The cast cannot meet a NULL, because IS NOT NULL always yields true or
                    // false.
                    if (!(bool)await esiste.ExecuteScalarAsync().ConfigureAwait(false))
                    {
                        // A missing table is not an error: the database simply contributes no
                        // rows.
                        return new CSuccessResult<List<CLogChiamateVoip>>(righe);
                    }
                }

                using var comando = new NpgsqlCommand(SQL_LEGGI_LOG, connessione);
                // The kind is forced to Unspecified so the picker value is sent as a plain date
                // and time, with no time-zone conversion by the driver.
                comando.Parameters.AddWithValue("dal", DateTime.SpecifyKind(pDalla, DateTimeKind.Unspecified));
                comando.Parameters.AddWithValue("al", DateTime.SpecifyKind(pAlla, DateTimeKind.Unspecified));
                comando.Parameters.AddWithValue("numero", pNumero ?? "");
                comando.Parameters.AddWithValue("interno", pInterno ?? "");
                comando.Parameters.AddWithValue("nome", pNome ?? "");
                // The limit applies to each database separately, not to the merged result.
                comando.Parameters.AddWithValue("limite", MassimoRighe);
                using var reader = await comando.ExecuteReaderAsync().ConfigureAwait(false);
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    // Columns are read by position in the SELECT order, so a change to the column
                    // list in SQL_LEGGI_LOG must shift these indexes. Only id_anagrafica and the
                    // text columns accept NULL; a NULL in id, tipo or data_ora throws and ends in
                    // the catch below.
                    righe.Add(new CLogChiamateVoip
                    {
                        id = reader.GetInt32(0),
                        tipo = (EnumTipoChiamataVoip)reader.GetInt32(1),
                        data_ora = reader.GetDateTime(2),
                        numero_chiamante = LeggiTesto(reader, 3),
                        id_anagrafica = reader.IsDBNull(4) ? (int?)null : reader.GetInt32(4),
                        nome = LeggiTesto(reader, 5),
                        cognome = LeggiTesto(reader, 6),
                        ragione_sociale = LeggiTesto(reader, 7),
                        id_client = LeggiTesto(reader, 8),
                        os_user = LeggiTesto(reader, 9),
                        pc_name = LeggiTesto(reader, 10),
                        ip_receiver = LeggiTesto(reader, 11),
                        interno = LeggiTesto(reader, 12),
                    });
                }
                return new CSuccessResult<List<CLogChiamateVoip>>(righe);
            }
            catch (Exception ex)
            {
                // An exception partway through reading discards the rows already read from this
                // database; only the message is returned.
                return new CErrorResult<List<CLogChiamateVoip>>($"Errore durante la lettura del log chiamate VoIP su {db}: {ex.Message}");
            }
        }

        /// <summary>
        /// A NULL column becomes null instead of letting GetString throw.
        /// </summary>
        private static string LeggiTesto(NpgsqlDataReader pReader, int pColonna) => pReader.IsDBNull(pColonna) ? null : pReader.GetString(pColonna);

        /// <summary>The columns of the grid (bound to CLogChiamateVoip).</summary>
        private void ConfiguraGrigliaLog()
        {
            // Adding, deleting and editing are all switched off, so the grid only displays the
            // extracted rows.
            grdLogVoip.AutoGenerateColumns = false;
            grdLogVoip.AllowAddNewRow = false;
            grdLogVoip.AllowDeleteRow = false;
            grdLogVoip.AllowEditRow = false;
            grdLogVoip.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            grdLogVoip.Columns.Add(new GridViewDateTimeColumn(nameof(CLogChiamateVoip.data_ora)) { HeaderText = "Data/ora", FormatString = "{0:dd/MM/yyyy HH:mm:ss}" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.tipo)) { HeaderText = "Tipo" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.numero_chiamante)) { HeaderText = "Numero" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.interno)) { HeaderText = "Interno" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.nome)) { HeaderText = "Nome" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.cognome)) { HeaderText = "Cognome" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.ragione_sociale)) { HeaderText = "Ragione sociale" });
            // Only these nine fields appear in the grid; the id, client id and IP address are
            // shown only in the detail text.
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.pc_name)) { HeaderText = "PC" });
            grdLogVoip.Columns.Add(new GridViewTextBoxColumn(nameof(CLogChiamateVoip.os_user)) { HeaderText = "Utente" });
        }

        private void MostraRighe(List<CLogChiamateVoip> pRighe)
        {
            // RigheEstratte is replaced before the grid is rebound, including with an empty list
            // when no database is configured.
            RigheEstratte = pRighe;
            grdLogVoip.UpdateThreadSafe(() => grdLogVoip.DataSource = pRighe);
        }

        /// <summary>Every field of one logged call, one a line (the text frmLogDetail shows).</summary>
        public static string GetTestoDettaglio(CLogChiamateVoip pRiga)
        {
            // A null row gives an empty text rather than an exception.
            if (pRiga == null) return "";
            // Each label is padded to 18 characters so the values start in the same column. A null
            // field, including a null id_anagrafica, prints as nothing after its label.
            return $"Data/ora:         {pRiga.data_ora:dd/MM/yyyy HH:mm:ss}{Environment.NewLine}" +
                   $"Tipo:             {pRiga.tipo}{Environment.NewLine}" +
                   $"Numero chiamante: {pRiga.numero_chiamante}{Environment.NewLine}" +
                   $"Interno:          {pRiga.interno}{Environment.NewLine}" +
                   $"Id anagrafica:    {pRiga.id_anagrafica}{Environment.NewLine}" +
                   $"Nome:             {pRiga.nome}{Environment.NewLine}" +
                   $"Cognome:          {pRiga.cognome}{Environment.NewLine}" +
                   $"Ragione sociale:  {pRiga.ragione_sociale}{Environment.NewLine}" +
                   $"Id client:        {pRiga.id_client}{Environment.NewLine}" +
                   $"Utente:           {pRiga.os_user}{Environment.NewLine}" +
                   $"PC:               {pRiga.pc_name}{Environment.NewLine}" +
                   $"Indirizzo IP:     {pRiga.ip_receiver}";
        }

        private void grdLogVoip_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // Rows with no CLogChiamateVoip behind them, such as header or system rows, and a null
            // Row are ignored.
            if (e.Row?.DataBoundItem is not CLogChiamateVoip riga) return;
            var dettaglio = new frmLogDetail(GetTestoDettaglio(riga)) { Text = $"Chiamata del {riga.data_ora:dd/MM/yyyy HH:mm:ss}" };
            // The window is modeless and owned by this form; each double click opens another one.
            dettaglio.Show(this);
        }
    }
}
