/*
 * Shows a modal dialog that collects PostgreSQL connection settings (server, port, database, user,
 * password and confirmation), validates them, tests a connection, and on OK either writes the
 * Gestionale configuration file or, for the LogVoip launch type, closes after an optional database
 * and table creation. MostraForm is the only entry point: it builds the form, attaches or creates
 * the view model, applies styling, binds the controls and shows the dialog, then returns the
 * dialog result with the EseguiGestionale flag. The view model is the shared state: controls write
 * into it through bindings, and every property change re-runs validation and sets whether the test
 * button is enabled. In developer mode an extra column lists connection presets kept in
 * CDeveloperModeService, and selecting, adding or deleting a preset reads or rewrites that
 * configuration. The OK path always runs in this order: validation, connection test,
 * missing-database handling, then close or save.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Npgsql;
using System.Resources;
using System.Collections.Generic;

using TLauncher.varie;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.Forms.ValidationUtils;
using TLauncher.varie.tipiSoftware;
using TLauncher.Applicazione.GestioneAccount;

namespace TLauncher
{
    /// <summary>
    /// Relies on frmBase for Validazione, ValidatoreForm, SegnalaErroreValidazione, _errorProvider
    /// and the ApplicaStile and ConfiguraValidatore hooks, and overrides the last two.
    /// </summary>
    public class frmConfiguraDb : frmBase
    {
        /// <summary>
        /// Carries both outcomes out of MostraForm, because the form itself is disposed before the
        /// caller can read it.
        /// </summary>
        public class frmConfiguraDbResult
        {
            public DialogResult DialogResult { get; set; }
            public bool EseguiGestionale { get; set; }

            public frmConfiguraDbResult(DialogResult dialogResult, bool eseguiGestionale)
            {
                DialogResult = dialogResult;
                EseguiGestionale = eseguiGestionale;
            }
        }

        /// <summary>
        /// Chooses what OK does after a good test: LogVoip closes without writing any file and may
        /// create the database with its table first, while Gestionale writes the configuration file
        /// through the view model's Gestionale object.
        /// </summary>
        public enum EnumTipoLancioFrmConfiguraDB
        {
            Gestionale,
            LogVoip
        }

        /// <summary>
        /// Null until MostraForm assigns it, so bindings, validation callbacks and the preset
        /// handlers can only work after that call.
        /// </summary>
        private CConfiguraDbVModel _viewModel;

        /// <summary>
        /// Starts true, and cmdOK_click resets it to true on each press. MostraForm copies it into
        /// the result after ShowDialog returns.
        /// </summary>
        private bool _eseguiGestionale = true;
        public bool EseguiGestionale { get => _eseguiGestionale; }
        /// <summary>
        /// Assigned by MostraForm before the dialog is shown. cmdOK_click reads it to choose
        /// between the LogVoip and Gestionale branches.
        /// </summary>
        private EnumTipoLancioFrmConfiguraDB _tipoLancio { get; set; }

        #region Dispose

        /// <summary>
        /// Disposes the designer container only on an explicit dispose, not on finalization, then
        /// lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.TableLayoutPanel tlpPrincipale;
        private Telerik.WinControls.UI.RadTextBoxControl txtPorta;
        private Telerik.WinControls.UI.RadTextBoxControl txtVerificaPassword;
        private Telerik.WinControls.UI.RadTextBoxControl txtPassword;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadTextBoxControl txtNomeDatabase;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadRadioButton rbPosizioneLocale;
        private Telerik.WinControls.UI.RadTextBoxControl txtIndirizzoServer;
        private Telerik.WinControls.UI.RadTextBoxControl txtUtente;
        private Telerik.WinControls.UI.RadRadioButton rbPosizioneRemota;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private Telerik.WinControls.UI.RadButton cmdTestConnessione;
        private Telerik.WinControls.UI.RadButton cmdCreaDb;
        private Telerik.WinControls.UI.RadLabel radLabel5;
        private Telerik.WinControls.UI.RadLabel radLabel6;
        private Telerik.WinControls.UI.RadLabel radLabel7;
        private Telerik.WinControls.UI.RadLabel radLabel8;
        private Telerik.WinControls.UI.RadLabel radLabel9;
        private Telerik.WinControls.UI.RadButton cmdOk;
        private Telerik.WinControls.UI.RadButton cmdAnnulla;
        private System.Windows.Forms.TableLayoutPanel tlpEsterno;
        private System.Windows.Forms.TableLayoutPanel tlpPulsanti;
        private Telerik.WinControls.UI.RadLabel radLabel10;
        /// <summary>
        /// Holds alias/connection pairs as KeyValuePair items. It is shown only when the
        /// constructor gives the last grid column a non-zero width.
        /// </summary>
        private Telerik.WinControls.UI.RadDropDownList cmbConnSviluppatore;
        private Telerik.WinControls.UI.RadButton cmdAggiungiConnSviluppatore;
        private Telerik.WinControls.UI.RadButton cmdEliminaConnSviluppatore;

        #endregion

        #region form
        /// <summary>
        /// Builds the controls and wires the button handlers. The view model does not exist yet, so
        /// the data bindings are deferred to MostraForm.
        /// </summary>
        public frmConfiguraDb() : base()
        {
            InitializeComponent();
            BackColor = Color.White;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Normal;
            this.Paint += frmConfiguraDb_Paint;
            this.Resize += frmConfiguraDb_Resize;
            this.Shown += frmConfiguraDb_Shown;
            cmdOk.Click += cmdOK_click;
            cmdAnnulla.Click += cmdAnnulla_Click;
            cmdTestConnessione.Click += cmdTest_click;
            // The create button stays hidden, but ViewModel_PropertyChanged still keeps its
            // Enabled state and colour in step with the test button.
            cmdCreaDb.Visible = false;
            // Aggiungo colonna vuota se NON in developer mode (aumenta larghezza se True)
            var larghezzaAggiuntivaDev = 0;
            if (CContestoApplicazione.IsDeveloperMode)
            {
                larghezzaAggiuntivaDev = 200;
            }
            // In developer mode the last column of the main grid gets 200 pixels for the preset
            // controls, and the form widens by the same amount. Otherwise the column shrinks to 0
            // and the form keeps its designer width.
            tlpPrincipale.ColumnStyles[(tlpPrincipale.ColumnCount - 1)] = new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, larghezzaAggiuntivaDev);
            // Example: a form 680 pixels wide becomes 880 in developer mode and stays 680
            // otherwise, so the other columns keep their width.
            Size = new System.Drawing.Size(Size.Width + larghezzaAggiuntivaDev, Size.Height);
            if (CContestoApplicazione.IsDeveloperMode)
            {
                // The combo is bound before its handler is attached. Selecting the prompt during
                // this first binding therefore never reaches
                // CmbConnSviluppatore_SelectedIndexChanged while _viewModel is still unassigned.
                DataBindingComboConnessioneSviluppatore();
                // Each handler is removed before it is added, so binding the same event twice can
                // never fire it twice.
                cmbConnSviluppatore.SelectedIndexChanged -= CmbConnSviluppatore_SelectedIndexChanged;
                cmbConnSviluppatore.SelectedIndexChanged += CmbConnSviluppatore_SelectedIndexChanged;
                cmdAggiungiConnSviluppatore.Click -= CmdAggiuntiConnSviluppatore_Click;
                cmdAggiungiConnSviluppatore.Click += CmdAggiuntiConnSviluppatore_Click;
                cmdEliminaConnSviluppatore.Click -= CmdEliminaConnSviluppatore_Click;
                cmdEliminaConnSviluppatore.Click += CmdEliminaConnSviluppatore_Click;
            }
        }

        /// <summary>
        /// Rebuilds the whole preset list each time it is called, including after every add or
        /// delete. When DbConnections is null, the combo keeps whatever it showed before.
        /// </summary>
        private void DataBindingComboConnessioneSviluppatore()
        {
            var connDev = CDeveloperModeService.Instance.Config.DbConnections;
            if (connDev is null)
            {
                return;
            }
            // The first entry is a prompt whose value is null. Selecting it leaves the fields
            // unchanged, and deleting it is refused by matching this exact text.
            var dizionarioOpzioni = new Dictionary<string, CParametriConnessioneDB>() { { "Seleziona una connessione...", null } };
            // Presets follow the prompt in the order the configuration dictionary enumerates them.
            foreach (var pair in connDev)
            {
                dizionarioOpzioni.Add(pair.Key, pair.Value);
            }
            // Wrapping the dictionary makes each row a KeyValuePair. This is why DisplayMember and
            // ValueMember are Key and Value, and why the handlers test DataBoundItem for that
            // type.
            var bs = new BindingSource()
            {
                DataSource = dizionarioOpzioni
            };
            // Assigning a new DataSource replaces the previous list, so added or removed presets
            // appear at once.
            cmbConnSviluppatore.DataSource = bs;
            cmbConnSviluppatore.DisplayMember = "Key";
            cmbConnSviluppatore.ValueMember = "Value";
            // Select the first element (prompt)
            cmbConnSviluppatore.SelectedIndex = 0;
        }

        /// <summary>
        /// Stores the current view-model fields as a named preset in the developer configuration,
        /// replacing any preset with the same alias after the user confirms.
        /// </summary>
        private void CmdAggiuntiConnSviluppatore_Click(object sender, System.EventArgs e)
        {
            // The validator returns (accepted, value, message). If the alias already exists, the
            // user confirms the overwrite here, before the dialog closes. Refusing keeps the
            // dialog open with the message shown.
            var alias = frmChiediValore.MostraForm("Nome alias connessione db", "Inserisci un nome/alias per questa connessione", "", input =>
            {
                // Returning false keeps the prompt open with the message, so the user can correct
                // the name without restarting.
                if (string.IsNullOrWhiteSpace(input))
                    return (false, null, "Il nome dell'alias non può essere vuoto.");

                if (CDeveloperModeService.Instance.Config.DbConnections.ContainsKey(input))
                {
                    var result = MessageBox.Show(
                        "Esiste già una connessione con questo alias. Vuoi sovrascriverla?",
                        "Conferma sovrascrittura",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    if (result != DialogResult.Yes)
                        return (false, null, "Esiste già una connessione con questo alias. Scegli un nome diverso.");
                }

                // The accepted name is handed back trimmed, so the key stored below has no
                // surrounding spaces.
                return (true, input.Trim(), null);
            }, this) as string;


            // A null alias means the dialog was cancelled, so nothing is stored.
            if (alias != null)
            {
                // The port is stored as text. CmbConnSviluppatore_SelectedIndexChanged later turns
                // it back into a number with int.Parse.
                var connInfo = new CParametriConnessioneDB
                {
                    Server = _viewModel.IndirizzoServer,
                    Port = _viewModel.Porta.ToString(),
                    Database = _viewModel.NomeDatabase,
                    User = _viewModel.Utente,
                    Password = _viewModel.Password,
                };

                // TryAdd fails only when the alias already exists. That overwrite was confirmed in
                // the validator, so the entry is replaced.
                if (!CDeveloperModeService.Instance.Config.DbConnections.TryAdd(alias, connInfo))
                {
                    CDeveloperModeService.Instance.Config.DbConnections[alias] = connInfo;
                }
                // The combo is rebound from the in-memory dictionary first, then the change is
                // saved and the configuration reloaded.
                DataBindingComboConnessioneSviluppatore();
                CDeveloperModeService.Instance.SaveChanges();
                CDeveloperModeService.Instance.ReloadConfig();
            }
        }


        /// <summary>
        /// Removes the selected preset from the developer configuration after a Yes/No
        /// confirmation. Answering No changes nothing.
        /// </summary>
        private void CmdEliminaConnSviluppatore_Click(object sender, System.EventArgs e)
        {
            // Only an entry bound as a key/value pair can be deleted. A missing selection does
            // nothing.
            if (cmbConnSviluppatore.SelectedItem?.DataBoundItem is KeyValuePair<string, CParametriConnessioneDB> selected)
            {
                string alias = selected.Key;
                if (alias == "Seleziona una connessione...") return;
                var conferma = MessageBox.Show(
                    $"Sei sicuro di voler eliminare la connessione '{alias}'?",
                    "Conferma eliminazione",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (conferma == DialogResult.Yes)
                {
                    // The same rebind, save and reload order as when a preset is added.
                    CDeveloperModeService.Instance.Config.DbConnections.Remove(alias);
                    DataBindingComboConnessioneSviluppatore();
                    CDeveloperModeService.Instance.SaveChanges();
                    CDeveloperModeService.Instance.ReloadConfig();
                }
            }
        }
        /// <summary>
        /// Loads a chosen preset into the view model rather than into the controls. The text boxes
        /// and radio buttons pick up the values through the bindings made in
        /// InitializeViewModelBindings.
        /// </summary>
        private void CmbConnSviluppatore_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            try
            {
                // Example: choosing alias "dev" with Server "localhost" and Port "5432" fills all
                // six fields and sets PosizioneLocale true and PosizioneRemota false.
                if (cmbConnSviluppatore.SelectedItem?.DataBoundItem is KeyValuePair<string, CParametriConnessioneDB> selected)
                {
                    // A null value comes from the prompt entry and leaves the current fields
                    // untouched.
                    CParametriConnessioneDB connInfo = (CParametriConnessioneDB)selected.Value;
                    if (connInfo != null)
                    {
                        _viewModel.IndirizzoServer = connInfo.Server;
                        // A non-numeric stored port throws here and lands in the catch below. The
                        // server address already copied stays in place.
                        _viewModel.Porta = int.Parse(connInfo.Port);
                        _viewModel.NomeDatabase = connInfo.Database;
                        _viewModel.Utente = connInfo.User;
                        _viewModel.Password = connInfo.Password;
                        // The confirmation is set to the same password so the match check in
                        // ConfiguraValidatore passes.
                        _viewModel.VerificaPassword = connInfo.Password;
                        _viewModel.PosizioneLocale = _viewModel.IndirizzoServer.EqualsIgnoreCase("localhost") ? true : false;
                        _viewModel.PosizioneRemota = !_viewModel.IndirizzoServer.EqualsIgnoreCase("localhost");
                        _viewModel.IsTestConnessioneEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is shown. The dialog stays open with the fields copied before
                // the failure.
                MessageBox.Show("Errore durante l'aggiornamento dai dati di connessione: " + ex.Message, "Errore Sviluppatore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //ritorno dialogResult
        public static frmConfiguraDbResult MostraForm(CConfiguraDbVModel pViewModel, EnumTipoLancioFrmConfiguraDB pTipoLancio, string pTitolo = "")
        {
            // The form is disposed when the dialog closes, so callers get only the returned result
            // object.
            using (var frm = new frmConfiguraDb())
            {
                // A null or empty title keeps the designer caption.
                if (!string.IsNullOrEmpty(pTitolo))
                {
                    frm.Text = pTitolo;
                }
                // The view model must be set before the bindings are created, because every
                // binding reads from it. A null argument gets a fresh default model.
                frm._viewModel = pViewModel;
                if (frm._viewModel is null)
                {
                    frm._viewModel = new CConfiguraDbVModel();
                }
                // Enabled at the start. Each later view-model property change overwrites it with
                // the validation result in ViewModel_PropertyChanged.
                frm._viewModel.IsTestConnessioneEnabled = true;
                frm._tipoLancio = pTipoLancio;
                // ApplicaStile masks the password boxes and applies the base style before any
                // bound value reaches the controls.
                frm.ApplicaStile();
                // Bindings are added after ApplicaStile, so the styling is in place before the
                // first value is pushed into the controls.
                frm.InitializeViewModelBindings();
                // EseguiGestionale is read after ShowDialog returns. In this code cmdOK_click
                // always sets it to true.
                return new frmConfiguraDbResult(frm.ShowDialog(), frm.EseguiGestionale);
            }
        }

        /// <summary>
        /// Binds each input two-way with OnPropertyChanged, so the view model updates on every
        /// keystroke and not only when focus leaves a field. It must run once per form, because
        /// WinForms rejects a second binding to the same control property.
        /// </summary>
        private void InitializeViewModelBindings()
        {
            // Binding campi testo
            txtUtente.DataBindings.Add("Text", _viewModel, "Utente", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            txtPassword.DataBindings.Add("Text", _viewModel, "Password", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            txtVerificaPassword.DataBindings.Add("Text", _viewModel, "VerificaPassword", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            txtNomeDatabase.DataBindings.Add("Text", _viewModel, "NomeDatabase", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            txtIndirizzoServer.DataBindings.Add("Text", _viewModel, "IndirizzoServer", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            // Porta holds a number on the view model, so the binding converts between the typed
            // text and that value.
            txtPorta.DataBindings.Add("Text", _viewModel, "Porta", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            // Binding radio
            rbPosizioneLocale.DataBindings.Add("IsChecked", _viewModel, "PosizioneLocale", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            rbPosizioneRemota.DataBindings.Add("IsChecked", _viewModel, "PosizioneRemota", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            // Binding proprietà abilitate (opzionale)
            txtIndirizzoServer.DataBindings.Add("Enabled", _viewModel, "IsIndirizzoServerEnabled", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            // The test button's Enabled state follows IsTestConnessioneEnabled, which
            // ViewModel_PropertyChanged keeps equal to the validation result.
            cmdTestConnessione.DataBindings.Add("Enabled", _viewModel, "IsTestConnessioneEnabled", false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            // Reagisci alle modifiche con PropertyChanged se la logica è più complessa
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Every property change of the view model re-runs the full validation. The test and create
        /// buttons are enabled and coloured only when all fields pass.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var validatore = Validazione();

            _viewModel.IsTestConnessioneEnabled = validatore.Success;

            cmdCreaDb.Enabled = _viewModel.IsTestConnessioneEnabled;
            // Example: with the user name cleared, validation fails, both buttons are disabled and
            // both get ColoreElementiDisabilitati. Once every rule passes they switch back to
            // ColoreElementi.
            var coloriBackground = _viewModel.IsTestConnessioneEnabled ? TemaDistributore.ColoreElementi : TemaDistributore.ColoreElementiDisabilitati;
            cmdTestConnessione.ImpostaColoreSfondo(coloriBackground);
            cmdCreaDb.ImpostaColoreSfondo(coloriBackground);
        }
        /// <summary>
        /// Adds password masking on top of the base styling. MostraForm calls it before any binding
        /// exists.
        /// </summary>
        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            txtPassword.UseSystemPasswordChar = true;
            txtVerificaPassword.UseSystemPasswordChar = true;
        }

        /// <summary>
        /// Builds an Npgsql keyword string from the view-model values exactly as typed, without
        /// trimming. Example: server db1, port 5432, database app and user admin give
        /// Host=db1;Port=5432;Database=app;Username=admin;Password= followed by the password.
        /// </summary>
        public string getConnectionString()
        {
            return $"Host={_viewModel.IndirizzoServer};Port={_viewModel.Porta};Database={_viewModel.NomeDatabase};Username={_viewModel.Utente};Password={_viewModel.Password}";
        }

        /// <summary>
        /// Returns a bool result. On a missing database, AdditionalData is true and the message
        /// names the database. Validation errors are reported to the user before the connection is
        /// tried.
        /// </summary>
        private async Task<CResult<bool>> TestConnessione()
        {
            try
            {
                // Validation is repeated here because cmdTest_click calls this method without
                // validating first, and an invalid form should never reach the database.
                var risultatoValidazione = Validazione();
                if (risultatoValidazione.Failure)
                {
                    SegnalaErroreValidazione(risultatoValidazione.GetMessage());
                    return new CErrorResult<bool>(risultatoValidazione.GetMessage());
                }

                // Uso db postgres per fare dei test di connessione. Il db può essere cambiato prima di connettersi o prima di effettuare le query
                var db = new CDatabase(getConnectionString());
                // The attempt is bounded by the application-wide connection timeout, so an
                // unreachable host fails instead of hanging.
                var dbRisposta = await db.getConnectionWithTimeout(CContestoApplicazione.TimeoutConnessioneDB);
                if (dbRisposta.Failure)
                {
                    // The driver message is kept inside the parentheses. The missing-database
                    // check below searches this combined text for the error code.
                    var messaggioErrore = $"Impossibile connettersi all'archivio ({dbRisposta.GetMessage()})";
                    var risultatoTestConnnessione = new CErrorResult<bool>(messaggioErrore);
                    // A missing database is recognised only by finding the error code inside the
                    // message text. Any other connection failure leaves AdditionalData unset.
                    if (messaggioErrore.Contains(CDatabase.CODICE_ERRORE_DB_INESISTENTE))
                    {
                        // AdditionalData = true is the signal cmdOK_click reads to offer creating
                        // the database.
                        risultatoTestConnnessione.AdditionalData = true;
                        risultatoTestConnnessione.Message = $"Il database '{_viewModel.NomeDatabase}' non esiste";
                    }
                    return risultatoTestConnnessione;
                }

                using NpgsqlConnection connessione = dbRisposta.Data;
                // The connection only proves the server is reachable. It is closed here and
                // disposed when the method ends through the using declaration.
                await connessione.CloseAsync();
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Exceptions become an error result, so callers only need to check Failure.
                return new CErrorResult<bool>(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Runs TestConnessione behind the progress dialog and reports the outcome in a message
        /// box. It never closes the dialog and never saves anything.
        /// </summary>
        private void cmdTest_click(object sender, System.EventArgs e)
        {
            // The async work runs detached from the click handler, and unhandled exceptions are
            // passed to the application log service.
            this.FireAndForgetSafeAsync(async () =>
            {
                // The test runs behind a progress dialog. Its result decides whether the error or
                // the success box is shown.
                var risposta = await FrmProgress.MostraForm("", "Verifica connessione...", this, TestConnessione);
                if (risposta.Failure)
                {
                    MessageBox.Show(risposta.GetMessage(), "Verifica Connessione archivio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show($"Connessione al database verificata con successo", "Verifica Connessione archivio", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }, App.LogService);
        }

        /// <summary>
        /// Runs the OK sequence: validate, test, handle a missing database, then close for LogVoip
        /// or save the configuration file for Gestionale. Every early return leaves the dialog
        /// open, and only an assignment of DialogResult.OK closes it.
        /// </summary>
        private void cmdOK_click(object sender, System.EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                try
                {
                    // The flag is reset on every press, so the dialog result reflects this attempt
                    // only.
                    _eseguiGestionale = true;
                    var dbNonEsiste = false;
                    // Validating here first means an invalid form shows its message once and
                    // returns before any connection attempt.
                    var validazione = Validazione();
                    if (validazione.Failure)
                    {
                        SegnalaErroreValidazione(validazione.GetMessage());
                        return;
                    }
                    // This point is reached only with valid fields. A failure here therefore comes
                    // from the connection attempt or from an exception inside TestConnessione.
                    var testConnessione = await TestConnessione();
                    if (testConnessione.Failure)
                    {
                        // This text is shown only when the failure is not a missing database.
                        var errore = testConnessione.GetMessage();
                        // A missing AdditionalData counts as "the database exists".
                        dbNonEsiste = testConnessione.AdditionalData != null && (bool)testConnessione.AdditionalData;
                        if (dbNonEsiste)
                        {
                            // For Gestionale, this method does not create the database. Answering
                            // Yes only leaves dbNonEsiste true, which selects the first-install
                            // template further down.
                            var rispostaChiediCrea = MessageBox.Show($"Il database specificato non esiste: vuoi crearlo?", "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            // Answering No keeps the dialog open. Answering Yes for the management
                            // software falls through to the save below, with dbNonEsiste true.
                            if (rispostaChiediCrea == DialogResult.No)
                            {
                                return;
                            }
                            else if (_tipoLancio == EnumTipoLancioFrmConfiguraDB.LogVoip)
                            {
                                // This connection targets the postgres database, because the
                                // requested database does not exist yet and cannot be the
                                // connection target.
                                var connectionString = $"Host={_viewModel.IndirizzoServer};" +
                                                       $"Port={_viewModel.Porta};" +
                                                       $"Database=postgres" +
                                                       $";Username={_viewModel.Utente};Password={_viewModel.Password}";
                                // CreaDbVoipLog gets the requested name while connected to the
                                // postgres database, and the table is created with this same
                                // CDatabase instance.
                                var db = new CDatabase(connectionString);
                                var creaDbRisposta = await db.CreaDbVoipLog(_viewModel.NomeDatabase);
                                if (creaDbRisposta.Failure)
                                {
                                    System.Windows.Forms.MessageBox.Show(creaDbRisposta.GetMessage(), "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                    // When creation fails, the table step is skipped and the
                                    // dialog stays open.
                                    return;
                                }
                                //tabella per voip log
                                db.CreaTabellaVoipLog();
                                //gestione param connessione e sequenza istruzioni già fatta su database chiamata, lascio dlg (nessuna info)
                                DialogResult = System.Windows.Forms.DialogResult.OK;
                                // Returning here skips the Gestionale save below, so no
                                // configuration file is written for LogVoip.
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show(errore, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }

                    // For the call log, the caller handles the connection parameters, so a
                    // successful test just closes the dialog with OK.
                    if (_tipoLancio == EnumTipoLancioFrmConfiguraDB.LogVoip)
                    {
                        //gestione param connessione e sequenza istruzioni già fatta su database chiamata, lascio dlg (nessuna info)
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                        // For LogVoip this line is reached only after a successful test, because
                        // every failure path above has already returned.
                        return;
                    }

                    // The "existing connection" template applies only when the configuration file
                    // is already on disk and the database was not just reported missing. Otherwise
                    // the first-install template is used.
                    string xmlConfig = File.Exists(Path.Combine(_viewModel.Gestionale.CartellaGestionale, _viewModel.Gestionale.Software.NomeFileConfigurazione)) && dbNonEsiste == false
                        ? CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE
                        : CSoftwareGeco.XMLCONFIG_PRIMA_INSTALLAZIONE
                        ;

                    // Values are trimmed only when saved. The connection test used them as typed.
                    var risultatoSalvataggio = _viewModel.Gestionale.SalvaFileConfigurazioneDB(_viewModel.NomeDatabase.Trim(), _viewModel.Utente.Trim(), _viewModel.Password.Trim(), _viewModel.IndirizzoServer.Trim(), _viewModel.Porta.ToString().Trim(), xmlConfig);
                    // SalvaFileConfigurazioneDB receives the trimmed values and the template
                    // chosen above. When it fails, the error box shows its message and the dialog
                    // stays open.
                    if (risultatoSalvataggio.Failure)
                    {
                        MessageBox.Show(risultatoSalvataggio.GetMessage(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The application configuration is refreshed only after the file was saved
                    // successfully, and then the dialog closes with OK.
                    App.AggiornaConfigurazioneGestionale(_viewModel.Gestionale);
                    // Setting DialogResult on the modal form closes it, which ends ShowDialog in
                    // MostraForm with OK.
                    DialogResult = DialogResult.OK;

                }
                catch (Exception ex)
                {
                    // Any unexpected error keeps the dialog open and shows the full exception
                    // text.
                    MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante("cmdOK_click")}' - '{ex}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }, App.LogService);
        }

        private void frmConfiguraDb_Shown(object sender, System.EventArgs e)
        {
            // Validating on Shown flags invalid fields as soon as the dialog appears. The result
            // itself is not used.
            Validazione();
        }

        private void frmConfiguraDb_Resize(object sender, System.EventArgs e)
        {

        }

        private void frmConfiguraDb_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void cmdAnnulla_Click(object sender, System.EventArgs e)
        {
            // Cancel closes the dialog without saving anything.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Registers the rules that Validazione checks: required server, user and database name, an
        /// integer port, password length, and matching passwords.
        /// </summary>
        protected override void ConfiguraValidatore()
        {
            ValidatoreForm.AggiungiControllo(txtIndirizzoServer, "indirizzo server", CValidationUtils.ValidaCampoObbligatorio);
            // The port must be an integer, which matches the int.Parse used when a developer
            // preset is loaded.
            ValidatoreForm.AggiungiControllo(txtPorta, "porta", CValidationUtils.ValidaCampoIntero);
            ValidatoreForm.AggiungiControllo(txtUtente, "utente", CValidationUtils.ValidaCampoObbligatorio);
            // Both password fields accept 4 to 100 characters.
            ValidatoreForm.AggiungiControllo(txtPassword, "password", CValidationUtils.ValidaCampoPassword, 4, 100);
            ValidatoreForm.AggiungiControllo(txtVerificaPassword, "verifica password", CValidationUtils.ValidaCampoPassword, 4, 100);
            ValidatoreForm.AggiungiControllo(txtNomeDatabase, "nome database", CValidationUtils.ValidaCampoObbligatorio);
            // This rule runs in addition to the per-field checks. It fails whenever the two texts
            // differ, even if both meet the length rule.
            ValidatoreForm.AggiungiValidazioneMultiControllo(
                controlli: new List<Telerik.WinControls.RadControl> { txtPassword, txtVerificaPassword },
                funzioneValidazione: (valori) =>
                {
                    // valori follows the order of the controls list: index 0 is the password and
                    // index 1 is the confirmation. The comparison is exact, including case and
                    // spaces.
                    if (valori[0] == valori[1])
                        return new CSuccessResult<bool>(true);
                    else
                        return new CErrorResult<bool>("Le password non corrispondono.");
                }
            );
        }

        /// <summary>
        /// Builds an outer two-row grid that holds the five-column, nineteen-row main grid and the
        /// OK/Annulla strip. The main grid's last column is set to 200 here, and the constructor
        /// then resizes it for developer mode. The base form's _errorProvider is included in the
        /// BeginInit/EndInit bracket.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfiguraDb));
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            tlpPrincipale = new System.Windows.Forms.TableLayoutPanel();
            radLabel1 = new Telerik.WinControls.UI.RadLabel();
            radLabel2 = new Telerik.WinControls.UI.RadLabel();
            rbPosizioneLocale = new Telerik.WinControls.UI.RadRadioButton();
            txtIndirizzoServer = new Telerik.WinControls.UI.RadTextBoxControl();
            this.rbPosizioneRemota = new Telerik.WinControls.UI.RadRadioButton();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.cmdCreaDb = new Telerik.WinControls.UI.RadButton();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel6 = new Telerik.WinControls.UI.RadLabel();
            this.txtNomeDatabase = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel7 = new Telerik.WinControls.UI.RadLabel();
            this.txtUtente = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel8 = new Telerik.WinControls.UI.RadLabel();
            this.txtPassword = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel9 = new Telerik.WinControls.UI.RadLabel();
            this.txtVerificaPassword = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.cmdTestConnessione = new Telerik.WinControls.UI.RadButton();
            this.txtPorta = new Telerik.WinControls.UI.RadTextBoxControl();
            this.radLabel10 = new Telerik.WinControls.UI.RadLabel();
            this.cmbConnSviluppatore = new Telerik.WinControls.UI.RadDropDownList();
            this.cmdAggiungiConnSviluppatore = new Telerik.WinControls.UI.RadButton();
            this.cmdEliminaConnSviluppatore = new Telerik.WinControls.UI.RadButton();
            this.cmdOk = new Telerik.WinControls.UI.RadButton();
            this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            this.tlpEsterno = new System.Windows.Forms.TableLayoutPanel();
            this.tlpPulsanti = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(_errorProvider)).BeginInit();
            this.tlpPrincipale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbPosizioneLocale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtIndirizzoServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbPosizioneRemota)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdCreaDb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNomeDatabase)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUtente)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtVerificaPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdTestConnessione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPorta)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbConnSviluppatore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAggiungiConnSviluppatore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEliminaConnSviluppatore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).BeginInit();
            this.tlpEsterno.SuspendLayout();
            this.tlpPulsanti.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpPrincipale
            // 
            this.tlpPrincipale.ColumnCount = 5;
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tlpPrincipale.Controls.Add(this.radLabel1, 0, 0);
            this.tlpPrincipale.Controls.Add(this.radLabel2, 0, 2);
            this.tlpPrincipale.Controls.Add(this.rbPosizioneLocale, 0, 3);
            this.tlpPrincipale.Controls.Add(this.txtIndirizzoServer, 0, 6);
            this.tlpPrincipale.Controls.Add(this.rbPosizioneRemota, 0, 4);
            this.tlpPrincipale.Controls.Add(this.radLabel3, 0, 5);
            this.tlpPrincipale.Controls.Add(this.cmdCreaDb, 1, 7);
            this.tlpPrincipale.Controls.Add(this.radLabel5, 2, 2);
            this.tlpPrincipale.Controls.Add(this.radLabel6, 2, 3);
            this.tlpPrincipale.Controls.Add(this.txtNomeDatabase, 2, 4);
            this.tlpPrincipale.Controls.Add(this.radLabel7, 2, 5);
            this.tlpPrincipale.Controls.Add(this.txtUtente, 2, 6);
            this.tlpPrincipale.Controls.Add(this.radLabel8, 2, 7);
            this.tlpPrincipale.Controls.Add(this.txtPassword, 2, 14);
            this.tlpPrincipale.Controls.Add(this.radLabel9, 2, 15);
            this.tlpPrincipale.Controls.Add(this.txtVerificaPassword, 2, 16);
            this.tlpPrincipale.Controls.Add(this.radLabel4, 0, 7);
            this.tlpPrincipale.Controls.Add(this.cmdTestConnessione, 0, 16);
            this.tlpPrincipale.Controls.Add(this.txtPorta, 0, 14);
            this.tlpPrincipale.Controls.Add(this.radLabel10, 4, 3);
            this.tlpPrincipale.Controls.Add(this.cmbConnSviluppatore, 4, 4);
            this.tlpPrincipale.Controls.Add(this.cmdAggiungiConnSviluppatore, 4, 5);
            this.tlpPrincipale.Controls.Add(this.cmdEliminaConnSviluppatore, 4, 6);
            this.tlpPrincipale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpPrincipale.Location = new System.Drawing.Point(3, 3);
            this.tlpPrincipale.Name = "tlpPrincipale";
            this.tlpPrincipale.RowCount = 19;
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 39F));
            this.tlpPrincipale.Size = new System.Drawing.Size(651, 313);
            this.tlpPrincipale.TabIndex = 47;
            // 
            // radLabel1
            // 
            this.tlpPrincipale.SetColumnSpan(this.radLabel1, 2);
            this.radLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radLabel1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel1.Location = new System.Drawing.Point(3, 3);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new System.Drawing.Size(219, 18);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "Configurazione connessione al database";
            // 
            // radLabel2
            // 
            this.tlpPrincipale.SetColumnSpan(this.radLabel2, 2);
            this.radLabel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radLabel2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel2.Location = new System.Drawing.Point(3, 27);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new System.Drawing.Size(102, 18);
            this.radLabel2.TabIndex = 1;
            this.radLabel2.Text = "Posizione archivio";
            // 
            // rbPosizioneLocale
            // 
            this.rbPosizioneLocale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbPosizioneLocale.Location = new System.Drawing.Point(3, 51);
            this.rbPosizioneLocale.Name = "rbPosizioneLocale";
            this.rbPosizioneLocale.Size = new System.Drawing.Size(95, 18);
            this.rbPosizioneLocale.TabIndex = 41;
            this.rbPosizioneLocale.Text = "E\' su questo pc";
            // 
            // txtIndirizzoServer
            // 
            this.txtIndirizzoServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtIndirizzoServer.Location = new System.Drawing.Point(3, 133);
            this.txtIndirizzoServer.Name = "txtIndirizzoServer";
            this.txtIndirizzoServer.NullText = "Inserisci l\'indirizzo del server";
            this.txtIndirizzoServer.ShowClearButton = true;
            this.txtIndirizzoServer.Size = new System.Drawing.Size(199, 24);
            this.txtIndirizzoServer.TabIndex = 43;
            this.txtIndirizzoServer.Tag = "Indirizzo";
            // 
            // rbPosizioneRemota
            // 
            this.rbPosizioneRemota.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbPosizioneRemota.Location = new System.Drawing.Point(3, 75);
            this.rbPosizioneRemota.Name = "rbPosizioneRemota";
            this.rbPosizioneRemota.Size = new System.Drawing.Size(136, 18);
            this.rbPosizioneRemota.TabIndex = 42;
            this.rbPosizioneRemota.Text = "E\' su un altro computer";
            // 
            // radLabel3
            // 
            this.radLabel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radLabel3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel3.Location = new System.Drawing.Point(3, 103);
            this.radLabel3.Name = "radLabel3";
            this.radLabel3.Size = new System.Drawing.Size(52, 18);
            this.radLabel3.TabIndex = 43;
            this.radLabel3.Text = "Indirizzo";
            // 
            // cmdCreaDb
            // 
            this.cmdCreaDb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmdCreaDb.Location = new System.Drawing.Point(208, 163);
            this.cmdCreaDb.Name = "cmdCreaDb";
            this.cmdCreaDb.Size = new System.Drawing.Size(14, 24);
            this.cmdCreaDb.TabIndex = 48;
            this.cmdCreaDb.Text = "Crea nuovo archivio...";
            // 
            // radLabel5
            // 
            this.tlpPrincipale.SetColumnSpan(this.radLabel5, 2);
            this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel5.Location = new System.Drawing.Point(228, 27);
            this.radLabel5.Name = "radLabel5";
            this.radLabel5.Size = new System.Drawing.Size(50, 18);
            this.radLabel5.TabIndex = 49;
            this.radLabel5.Text = "Archivio";
            // 
            // radLabel6
            // 
            this.radLabel6.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel6.Location = new System.Drawing.Point(228, 51);
            this.radLabel6.Name = "radLabel6";
            this.radLabel6.Size = new System.Drawing.Size(84, 18);
            this.radLabel6.TabIndex = 50;
            this.radLabel6.Text = "Nome archivio";
            // 
            // txtNomeDatabase
            // 
            this.txtNomeDatabase.Location = new System.Drawing.Point(228, 75);
            this.txtNomeDatabase.Name = "txtNomeDatabase";
            this.txtNomeDatabase.NullText = "Inserisci il nome del database";
            this.txtNomeDatabase.ShowClearButton = true;
            this.txtNomeDatabase.Size = new System.Drawing.Size(199, 22);
            this.txtNomeDatabase.TabIndex = 30;
            this.txtNomeDatabase.Tag = "NomeDatabase";
            // 
            // radLabel7
            // 
            this.radLabel7.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel7.Location = new System.Drawing.Point(228, 103);
            this.radLabel7.Name = "radLabel7";
            this.radLabel7.Size = new System.Drawing.Size(42, 18);
            this.radLabel7.TabIndex = 51;
            this.radLabel7.Text = "Utente";
            // 
            // txtUtente
            // 
            this.txtUtente.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtUtente.Location = new System.Drawing.Point(228, 133);
            this.txtUtente.Name = "txtUtente";
            this.txtUtente.NullText = "Inserisci il nome dell\'utente";
            this.txtUtente.ShowClearButton = true;
            this.txtUtente.Size = new System.Drawing.Size(199, 24);
            this.txtUtente.TabIndex = 24;
            this.txtUtente.Tag = "Utente";
            // 
            // radLabel8
            // 
            this.radLabel8.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel8.Location = new System.Drawing.Point(228, 163);
            this.radLabel8.Name = "radLabel8";
            this.radLabel8.Size = new System.Drawing.Size(57, 18);
            this.radLabel8.TabIndex = 52;
            this.radLabel8.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPassword.Location = new System.Drawing.Point(228, 193);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.NullText = "Inserisci la password";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.ShowClearButton = true;
            this.txtPassword.Size = new System.Drawing.Size(199, 22);
            this.txtPassword.TabIndex = 26;
            this.txtPassword.Tag = "Password";
            // 
            // radLabel9
            // 
            this.radLabel9.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel9.Location = new System.Drawing.Point(228, 221);
            this.radLabel9.Name = "radLabel9";
            this.radLabel9.Size = new System.Drawing.Size(100, 18);
            this.radLabel9.TabIndex = 53;
            this.radLabel9.Text = "Verifica password";
            // 
            // txtVerificaPassword
            // 
            this.txtVerificaPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtVerificaPassword.Location = new System.Drawing.Point(228, 245);
            this.txtVerificaPassword.Name = "txtVerificaPassword";
            this.txtVerificaPassword.NullText = "Inserisci la password";
            this.txtVerificaPassword.PasswordChar = '*';
            this.txtVerificaPassword.ShowClearButton = true;
            this.txtVerificaPassword.Size = new System.Drawing.Size(199, 24);
            this.txtVerificaPassword.TabIndex = 32;
            this.txtVerificaPassword.Tag = "Verifica Password";
            // 
            // radLabel4
            // 
            this.radLabel4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel4.Location = new System.Drawing.Point(3, 163);
            this.radLabel4.Name = "radLabel4";
            this.radLabel4.Size = new System.Drawing.Size(35, 18);
            this.radLabel4.TabIndex = 44;
            this.radLabel4.Text = "Porta";
            // 
            // cmdTestConnessione
            // 
            this.cmdTestConnessione.Location = new System.Drawing.Point(3, 245);
            this.cmdTestConnessione.Name = "cmdTestConnessione";
            this.cmdTestConnessione.Size = new System.Drawing.Size(199, 24);
            this.cmdTestConnessione.TabIndex = 47;
            this.cmdTestConnessione.Text = "Test connessione...";
            // 
            // txtPorta
            // 
            this.txtPorta.Location = new System.Drawing.Point(3, 193);
            this.txtPorta.Name = "txtPorta";
            this.txtPorta.NullText = "Porta";
            this.txtPorta.ShowClearButton = true;
            this.txtPorta.Size = new System.Drawing.Size(60, 22);
            this.txtPorta.TabIndex = 46;
            this.txtPorta.Tag = "Porta";
            // 
            // radLabel10
            // 
            this.radLabel10.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel10.Location = new System.Drawing.Point(453, 51);
            this.radLabel10.Name = "radLabel10";
            this.radLabel10.Size = new System.Drawing.Size(140, 18);
            this.radLabel10.TabIndex = 54;
            this.radLabel10.Text = "Connessioni sviluppatore";
            // 
            // cmbConnSviluppatore
            // 
            this.cmbConnSviluppatore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbConnSviluppatore.Location = new System.Drawing.Point(453, 75);
            this.cmbConnSviluppatore.Name = "cmbConnSviluppatore";
            this.cmbConnSviluppatore.Size = new System.Drawing.Size(195, 20);
            this.cmbConnSviluppatore.TabIndex = 55;
            this.cmbConnSviluppatore.Text = "radDropDownList1";
            // 
            // cmdAggiungiConnSviluppatore
            // 
            this.cmdAggiungiConnSviluppatore.Location = new System.Drawing.Point(453, 103);
            this.cmdAggiungiConnSviluppatore.Name = "cmdAggiungiConnSviluppatore";
            this.cmdAggiungiConnSviluppatore.Size = new System.Drawing.Size(195, 24);
            this.cmdAggiungiConnSviluppatore.TabIndex = 56;
            this.cmdAggiungiConnSviluppatore.Text = "Salva ...";
            // 
            // cmdEliminaConnSviluppatore
            // 
            this.cmdEliminaConnSviluppatore.Location = new System.Drawing.Point(453, 133);
            this.cmdEliminaConnSviluppatore.Name = "cmdEliminaConnSviluppatore";
            this.cmdEliminaConnSviluppatore.Size = new System.Drawing.Size(195, 24);
            this.cmdEliminaConnSviluppatore.TabIndex = 57;
            this.cmdEliminaConnSviluppatore.Text = "Elimina...";
            // 
            // cmdOk
            // 
            this.cmdOk.Dock = System.Windows.Forms.DockStyle.Top;
            this.cmdOk.Location = new System.Drawing.Point(3, 3);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(166, 28);
            this.cmdOk.TabIndex = 54;
            this.cmdOk.Text = "OK";
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Location = new System.Drawing.Point(532, 3);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(115, 28);
            this.cmdAnnulla.TabIndex = 55;
            this.cmdAnnulla.Text = "Annulla";
            // 
            // tlpEsterno
            // 
            this.tlpEsterno.ColumnCount = 1;
            this.tlpEsterno.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.Controls.Add(this.tlpPrincipale, 0, 0);
            this.tlpEsterno.Controls.Add(this.tlpPulsanti, 0, 1);
            this.tlpEsterno.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpEsterno.Location = new System.Drawing.Point(0, 0);
            this.tlpEsterno.Name = "tlpEsterno";
            this.tlpEsterno.RowCount = 2;
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpEsterno.Size = new System.Drawing.Size(657, 359);
            this.tlpEsterno.TabIndex = 48;
            // 
            // tlpPulsanti
            // 
            this.tlpPulsanti.ColumnCount = 3;
            this.tlpPulsanti.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.594234F));
            this.tlpPulsanti.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 67.40576F));
            this.tlpPulsanti.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 121F));
            this.tlpPulsanti.Controls.Add(this.cmdOk, 0, 0);
            this.tlpPulsanti.Controls.Add(this.cmdAnnulla, 2, 0);
            this.tlpPulsanti.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpPulsanti.Location = new System.Drawing.Point(3, 322);
            this.tlpPulsanti.Name = "tlpPulsanti";
            this.tlpPulsanti.RowCount = 1;
            this.tlpPulsanti.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpPulsanti.Size = new System.Drawing.Size(651, 34);
            this.tlpPulsanti.TabIndex = 48;
            // 
            // frmConfiguraDb
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(657, 359);
            this.Controls.Add(this.tlpEsterno);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MinimumSize = new System.Drawing.Size(486, 344);
            this.Name = "frmConfiguraDb";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurazione connessione al database";
            ((System.ComponentModel.ISupportInitialize)(_errorProvider)).EndInit();
            this.tlpPrincipale.ResumeLayout(false);
            this.tlpPrincipale.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbPosizioneLocale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtIndirizzoServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbPosizioneRemota)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdCreaDb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNomeDatabase)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUtente)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtVerificaPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdTestConnessione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPorta)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbConnSviluppatore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAggiungiConnSviluppatore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEliminaConnSviluppatore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
            this.tlpEsterno.ResumeLayout(false);
            this.tlpPulsanti.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
    }
    #endregion
}
