/*
 * Drives the launcher's main window without a user. Its private handlers are invoked by
 * reflection, and each modal dialog they open is answered by a robot callback that CRobotUi.Esegui
 * keeps calling; the callback returns true once the step is over. Each test starts from Prepara,
 * which resets the shared application context to one account with an empty list of gestionali. The
 * tests then check results both in the window and in the configuration re-read with
 * CConfigurazione.Load. The tests share process-wide state (the context, a static flag and
 * environment variables), and their xUnit collection runs them one at a time.
 */
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// The rows of the main window's list of gestionali and adding an installation found on this PC, through
    /// frmMain's own handlers and the
    /// dialogs they open, answered by the robot of SupportoTests. The desktop and the local data folder of the user
    /// (where the discovery looks) are temporary folders of the test.
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class GestionaliTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the Guid gives every test its own root
        /// folder, which Dispose removes.
        /// </summary>
        private readonly string _radice = Path.Combine(Path.GetTempPath(), "tlauncher_gest_" + Guid.NewGuid().ToString("N"));
        private string Desktop => Path.Combine(_radice, "Desktop");
        private string DatiLocali => Path.Combine(_radice, "DatiLocali");

        public GestionaliTests()
        {
            // Environment variables are process-wide, so every test overwrites them with its own
            // folders before it touches the window.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DatiLocali);
            Directory.CreateDirectory(Desktop);
            Directory.CreateDirectory(DatiLocali);
        }

        public void Dispose()
        {
            // Cleanup is best effort: any exception from the recursive delete is swallowed so it
            // cannot fail a test that has already passed.
            try { Directory.Delete(_radice, true); } catch (Exception) { }
        }

        /// <summary>The launcher's context with an active account of one customer, no gestionale, and its main window (not shown).</summary>
        private static (CContestoApplicazione, frmMain, CCliente) Prepara()
        {
            // The context outlives a single test, which is why its lists are cleared below instead
            // of being built anew.
            var app = ContestoDiProva.Assicura();
            // The software registry is initialised only while its list is empty, so only the first
            // test to get here fills it.
            if (CGestoreTipiSoftware.SoftwareGestiti.Count == 0) CGestoreTipiSoftware.Inizializza();
            var cliente = new CCliente { id = "100231", nome = "Studio Amministrazioni Rossi S.r.l.", codiceLicenzaGeco = "100231", passwordLicenzaGeco = "K7F2Q9M4" };
            var utente = new CUtente { id = "1", Login = "mario.rossi@studiorossi.example", Nome = "Mario", Cognome = "Rossi", listaClienti = { cliente } };
            app.Configurazione.ListaConfigurazioniGestionali.Clear();
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(utente);
            // Makes the account just added the active one; the licence check in the install test
            // looks at this account's customer.
            app.Configurazione.GestioneUtenti.SetLoginAccountAttivo(utente.Login);
            // Reuses a communications module that is already there and creates one only when it is
            // null.
            Imposta(app, nameof(CContestoApplicazione.ModuloComunicazioni), app.ModuloComunicazioni ?? new CGestoreComunicazioni());
            frmMain form = null;
            // The window is built through the robot runner like every UI step here; the robot
            // returns true at once because no dialog is expected while the window is constructed.
            CRobotUi.Esegui(() => form = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)), () => true);
            Imposta(app, nameof(CContestoApplicazione.FormPrincipale), form);
            return (app, form, cliente);
        }

        /// <summary>
        /// Sets a property of the context by name through reflection, for properties the tests must
        /// replace.
        /// </summary>
        private static void Imposta(CContestoApplicazione pContesto, string pProprieta, object pValore) =>
            typeof(CContestoApplicazione).GetProperty(pProprieta, BindingFlags.Instance | BindingFlags.Public).SetValue(pContesto, pValore);

        /// <summary>
        /// Invokes a non-public instance method by name, which is how the tests reach the window's
        /// event handlers and private operations.
        /// </summary>
        private static object Chiama(object pOggetto, string pMetodo, params object[] pArgomenti) =>
            pOggetto.GetType().GetMethod(pMetodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pOggetto, pArgomenti);

        /// <summary>
        /// Reads an instance field, public or not, by name; the tests use it for the controls a
        /// form holds in fields.
        /// </summary>
        private static T Campo<T>(object pOggetto, string pNome) =>
            (T)pOggetto.GetType().GetField(pNome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(pOggetto);

        /// <summary>A Geco installation: its folder GeCoMax with the program in it.</summary>
        private static string CreaInstallazione(string pCartellaBase)
        {
            string cartella = Path.Combine(pCartellaBase, "GeCoMax");
            Directory.CreateDirectory(cartella);
            // The program file holds only plain text; the tests rely on the file's presence and
            // path, never on running it.
            File.WriteAllText(Path.Combine(cartella, "Geco2010.exe"), "programma di prova");
            return cartella;
        }

        /// <summary>Answers the input box of frmMain (rename, shortcut name) with pTesto; a message box gets pRisposta.</summary>
        private static Func<bool> Rispondi(string pTesto, List<string> pMessaggi, DialogResult pRisposta = DialogResult.OK)
        {
            // Tracks whether this robot has already acted. Once it has, the absence of any dialog
            // means the step is finished.
            bool visto = false;
            return () =>
            {
                // Every message box is recorded and answered with pRisposta. The robot keeps going
                // (returns false) so the next call can see whether more dialogs follow.
                if (CRobotUi.MessageBoxAperta() is Form box) { pMessaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = pRisposta; visto = true; return false; }
                var input = CRobotUi.Trova<frmInputBox>();
                if (input == null) return visto;
                // The input box is filled and confirmed only once. Because visto also turns true
                // after a message box, an input box that appears after a message box is left
                // untouched.
                if (!visto) { CRobotUi.Controllo<TextBox>(input, "txtValore").Text = pTesto; visto = true; CRobotUi.Clicca(input, "cmdOK"); }
                return false;
            };
        }

        [Fact]
        public void RigheDellElenco_CollegamentoRinominaRiordinoEliminazione_SalvatiERiletti()
        {
            var (app, form, _) = Prepara();
            // Three gestionali with Ordine 0, 1 and 2 and ids starting at 7100. Each has its own
            // installation folder so that a shortcut can point at it.
            var gestionali = new[] { "Primo", "Secondo", "Terzo" }.Select((nome, i) => new CConfigurazioneGestionale
            {
                Id = 7100 + i, Ordine = i, Descrizione = nome, TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
                CartellaGestionale = CreaInstallazione(Path.Combine(_radice, nome)),
            }).ToList();
            app.Configurazione.ListaConfigurazioniGestionali.AddRange(gestionali);
            var messaggi = new List<string>();
            // The field of the window holding the list of gestionali is named
            // ucElencoAggiornamenti.
            var elenco = Campo<TLauncher.forms.userControls.UcElencoGestionali>(form, "ucElencoAggiornamenti");
            // Selects the list item whose bound row has the same Id as the given configuration.
            void Seleziona(CConfigurazioneGestionale g) => elenco.GetListView().Select(new[] {
                elenco.GetListView().Items.First(i => ((TLauncher.varie.viewModels.CDataRowGestionali)i.DataBoundItem).Id == g.Id) });
            // Sends a key straight to the window's KeyDown handler, with the window as sender.
            void Tasto(Keys pTasto) => Chiama(form, "frmMain_KeyDown", form, new KeyEventArgs(pTasto));

            // F5 loads the rows; the row menu's "Crea collegamento sul desktop" asks the shortcut's name.
            CRobotUi.Esegui(() => Tasto(Keys.F5), () => true);
            // After F5 the rows appear in Ordine order.
            Assert.Equal(new[] { "Primo", "Secondo", "Terzo" }, elenco.GetListView().Items.Select(i => ((TLauncher.varie.viewModels.CDataRowGestionali)i.DataBoundItem).Descrizione));
            // The menu item's Tag carries the configuration the command applies to.
            CRobotUi.Esegui(() => Chiama(form, "CreaCollegamentoDesktop_Click", new RadMenuItem { Tag = gestionali[0] }, EventArgs.Empty),
                Rispondi("Collegamento al primo", messaggi));
            // The collected message texts become the failure message, so an unexpected message box
            // explains why the shortcut is missing.
            Assert.True(File.Exists(Path.Combine(Desktop, "Collegamento al primo.lnk")), string.Join("\n", messaggi));

            // F2 on the selected row renames it, and its shortcut with it.
            CRobotUi.Esegui(() => { Seleziona(gestionali[0]); Tasto(Keys.F2); }, Rispondi("Rinominato", messaggi));
            // Exactly one file remains on the desktop, so renaming replaced the old shortcut
            // rather than adding a second one.
            Assert.Equal(new[] { "Rinominato.lnk" }, Directory.GetFiles(Desktop).Select(Path.GetFileName));

            // Dragging the first row onto the third: the list's drop moves the row, then the window's handler saves the order.
            CRobotUi.Esegui(() =>
            {
                // The robot reorders the bound list as a drop would. Moving row 0 to index 2 turns
                // Primo, Secondo, Terzo into Secondo, Terzo, Rinominato.
                var righe = (System.ComponentModel.BindingList<TLauncher.varie.viewModels.CDataRowGestionali>)elenco.GetListView().DataSource;
                var trascinata = righe[0];
                righe.RemoveAt(0);
                righe.Insert(2, trascinata);
                // Only this handler saves the new order; reordering the bound list on its own
                // persists nothing.
                Chiama(form, "UcElencoAggiornamenti_AfterRiordinamentoDragAndDrop", elenco, EventArgs.Empty);
            }, () => true);

            // Del on the selected row, confirmed: it leaves the list; the saved order is the dragged one.
            CRobotUi.Esegui(() => { Seleziona(gestionali[1]); Tasto(Keys.Delete); }, Rispondi(null, messaggi, DialogResult.Yes));
            Assert.Contains(messaggi, m => m.StartsWith("Eliminare da ") && m.Contains("'Secondo'"));
            // The configuration is loaded again from its saved form, so the asserts below check
            // what was persisted, not what is in memory.
            var riletta = CConfigurazione.Load().ListaConfigurazioniGestionali.OrderBy(g => g.Ordine).ToList();
            Assert.Equal(new[] { "Terzo", "Rinominato" }, riletta.Select(g => g.Descrizione));
            // After Secondo is removed, the survivors are numbered 0 and 1 rather than keeping
            // their dragged positions 1 and 2.
            Assert.Equal(new[] { 0, 1 }, riletta.Select(g => g.Ordine));
            // Deleting a row that had no shortcut leaves the renamed shortcut of another row in
            // place.
            Assert.Equal(new[] { "Rinominato.lnk" }, Directory.GetFiles(Desktop).Select(Path.GetFileName));
        }

        [Fact]
        public void AggiungiEsistente_TrovaLInstallazioneNeiDatiLocaliELAggiunge()
        {
            var (app, form, _) = Prepara();
            // The installation sits in a subfolder of the local data folder, which is where the
            // discovery looks.
            string cartella = CreaInstallazione(Path.Combine(DatiLocali, "Studio Rossi"));
            // Writes the configuration file that CSoftwareGeco provides as a constant next to the
            // program file.
            File.WriteAllText(Path.Combine(cartella, "MSInfoXMLIni.xml"), CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE);
            bool scelto = false;

            // The menu's "Aggiungi gestionale": the installations found are offered, the user picks this one.
            CRobotUi.Esegui(() => Chiama(form, "AggiungiGestionaleEsistente"), () =>
            {
                // Any message box during discovery fails the test, and its text becomes the
                // exception message.
                if (CRobotUi.MessageBoxAperta() is Form box) throw new InvalidOperationException(CRobotUi.TestoMessageBox(box));
                if (!scelto && CRobotUi.Trova<frmSceltaEnum>() is frmSceltaEnum scelta)
                {
                    // Picks the radio button whose text ends with this installation's folder.
                    // Single throws when no option matches or more than one does.
                    CRobotUi.Tutti(scelta).OfType<RadioButton>().Single(r => r.Text.EndsWith(cartella)).Checked = true;
                    scelto = true;
                    CRobotUi.Clicca(scelta, "cmdOK");
                }
                // The robot returns true only after the choice has been made and the configuration
                // list holds an entry.
                return scelto && app.Configurazione.ListaConfigurazioniGestionali.Count > 0;
            });

            var aggiunto = Assert.Single(CConfigurazione.Load().ListaConfigurazioniGestionali);
            Assert.Equal(cartella, aggiunto.CartellaGestionale);
            Assert.Equal(EnumTipoSoftware.Geco, aggiunto.TipoSoftware);
            // The description is taken from the installation folder's name.
            Assert.Equal("GeCoMax", aggiunto.Descrizione);
        }

        [Fact]
        public void InstallaNuovo_SenzaLicenzaRifiuta_ConLicenzaIlWizardScaricaDecomprimeEConfigura()
        {
            var (app, form, cliente) = Prepara();
            var geco = CGestoreTipiSoftware.SoftwareGestiti.First(s => s.TipoSoftware == EnumTipoSoftware.Geco && s.BrandSoftware == EnumBrandSoftware.DalriNixLab);
            var messaggi = new List<string>();
            Task installazione = null;
            // InstallaSoftware returns a Task. The step ends only when the robot says so and that
            // task has completed, so asserts never race the installation.
            void Installa(Func<bool> pRobot) => CRobotUi.Esegui(() => installazione = (Task)Chiama(form, "InstallaSoftware", geco),
                () => pRobot() && installazione.IsCompleted);

            // The customer has no licence for the software: the refusal is shown and nothing is installed.
            Installa(Rispondi(null, messaggi));
            // The customer has no licence yet, so the only message is the refusal, matched word
            // for word.
            Assert.Equal(new[] { $"Il cliente '{cliente.nome}' non ha una licenza valida per il software '{geco.Descrizione}'." }, messaggi);

            // Behind the check: the wizard (advanced type, so no modules) downloads, unzips and configures.
            cliente.licenzeServizi.licenze_gestionali.Add(new DalriVex.risposte.CServizioGestionale { codice_servizio = geco.GetCodiceProdottoCrm(), codice_crm = "GECO-100231", attivo = true });
            // This is a static flag, so the finally block restores it even when the install fails
            // and the other tests run without it.
            CContestoApplicazione.AbilitaOperazioniAvanzate = true;
            try
            {
                Installa(() =>
                {
                    // The stand-in's package has no program in it, so the desktop shortcut is refused (and acknowledged).
                    if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                    // Once the wizard is gone the robot returns true, and Installa still waits for
                    // the task itself.
                    if (CRobotUi.Trova<frmWizInstallazioneGeCo>() is not frmWizInstallazioneGeCo wizard) return true;
                    var wiz = Campo<RadWizard>(wizard, "wizMigrazione");
                    // On the contract page, and only while acceptance is still unticked, the robot
                    // scrolls the contract text to its end and then ticks acceptance.
                    if (wiz.SelectedPage == Campo<WizardPage>(wizard, "pagContratto") && !Campo<RadCheckBox>(wizard, "chkContrattoAccetta").Checked)
                    {
                        var contratto = Campo<RichTextBox>(wizard, "txtContratto");
                        contratto.SelectionStart = contratto.TextLength;
                        contratto.ScrollToCaret();
                        Campo<RadCheckBox>(wizard, "chkContrattoAccetta").CheckState = CheckState.Checked;
                    }
                    if (wiz.SelectedPage == Campo<WizardPage>(wizard, "pagTipoInstallazione"))
                        Campo<RadRadioButton>(wizard, "rdbClientWindowService").Checked = true;
                    // The robot picks the visible, enabled button labelled Avanti or Fine; while
                    // the wizard is busy no such button may exist and the robot just waits.
                    var bottone = CRobotUi.Tutti(wiz).OfType<Button>().FirstOrDefault(b => b.Visible && b.Enabled && (b.Text == "Avanti" || b.Text == "Fine"));
                    // BeginInvoke queues the click on the wizard's message loop, so the page
                    // change happens after the robot has returned instead of inside the robot
                    // call.
                    if (bottone != null) wizard.BeginInvoke(new Action(bottone.PerformClick));
                    return false;
                });
            }
            finally { CContestoApplicazione.AbilitaOperazioniAvanzate = false; }

            // The expected folder is the local data folder, then the software's default executable
            // folder, then the licence code.
            string cartella = Path.Combine(DatiLocali, geco.DefaultCartellaEsegubile, "GECO-100231");
            // Skip(1) drops the refusal from the first attempt. Every later message must be the
            // missing-program notice.
            Assert.All(messaggi.Skip(1), m => Assert.Contains("Geco2010.exe' non esiste", m));
            // The package contents ended up in the installation folder.
            Assert.True(File.Exists(Path.Combine(cartella, "versione.txt")));
            var installato = Assert.Single(app.Configurazione.ListaConfigurazioniGestionali);
            Assert.Equal((cartella, "GECO-100231", cliente.id), (installato.CartellaGestionale, installato.LicenzaId, installato.ClienteId));
        }

        [Fact]
        public async Task ConfiguraDb_PasswordErrataRifiutata_QuellaGiustaSalvaIlFileEDbOk()
        {
            var (app, form, _) = Prepara();
            // Disposing the test server object releases the database at the end of the test.
            using var pg = new PostgresDiProva();
            string db = pg.CreaDatabaseConRighe();
            using (var connessione = new Npgsql.NpgsqlConnection(PostgresDiProva.ConnectionString(db)))
            {
                connessione.Open();
                // Gives the new database a parametri table with a version row, so the launcher
                // sees an archive with a known version.
                new Npgsql.NpgsqlCommand("CREATE TABLE parametri (gruppo text, nome_proprieta text, valore_stringa text, valore_data timestamp)", connessione).ExecuteNonQuery();
                var inserisci = new Npgsql.NpgsqlCommand("INSERT INTO parametri VALUES (@gruppo, @nome, @valore, now())", connessione);
                inserisci.Parameters.AddWithValue("gruppo", "VERSIONE");
                inserisci.Parameters.AddWithValue("nome", "VersioneAttualeDB");
                inserisci.Parameters.AddWithValue("valore", "5.1.3.0");
                inserisci.ExecuteNonQuery();
            }
            var gestionale = new CConfigurazioneGestionale
            {
                Id = 7200, Descrizione = "Archivio da configurare", TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
                CartellaGestionale = CreaInstallazione(_radice),
            };
            app.Configurazione.ListaConfigurazioniGestionali.Add(gestionale);
            // Before the dialog runs, the gestionale has no database settings.
            Assert.Equal(StatoVerificaDBEnum.NonConfigurato, (await gestionale.VerificaDB()).Data.statoVerifica);
            var messaggi = new List<string>();
            // Step counter: 0 fills the form with a wrong password, 1 waits for the refusal and
            // then enters the right one, and 2 waits for the dialog to close.
            int passo = 0;

            // The row menu's "Configura archivio": a wrong password is refused by the test, the right one is saved by OK.
            CRobotUi.Esegui(() => Chiama(form, "ConfiguraParametriDb_Click", new RadMenuItem { Tag = gestionale }, EventArgs.Empty), () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                var dialogo = CRobotUi.Trova<frmConfiguraDb>();
                // The robot waits while no dialog is found or a progress form is open. It returns
                // true only once step 2 is reached and the dialog has closed.
                if (dialogo == null || CRobotUi.Trova<FrmProgress>() != null) return passo == 2 && dialogo == null;
                void Scrivi(string pNome, string pTesto) => CRobotUi.Controllo<RadTextBoxControl>(dialogo, pNome).Text = pTesto;
                var test = CRobotUi.Controllo<RadButton>(dialogo, "cmdTestConnessione");
                if (passo == 0)
                {
                    CRobotUi.Controllo<RadRadioButton>(dialogo, "rbPosizioneRemota").Checked = true;
                    Assert.True(CRobotUi.Controllo<RadTextBoxControl>(dialogo, "txtIndirizzoServer").Enabled, "server remoto non modificabile");
                    Scrivi("txtIndirizzoServer", PostgresDiProva.Server);
                    Scrivi("txtNomeDatabase", db);
                    Scrivi("txtUtente", PostgresDiProva.Utente);
                    Scrivi("txtPassword", "sbagliata");
                    // The test button must stay disabled while the password and its verification
                    // differ; here the verification is still empty.
                    Assert.False(test.Enabled, "password e verifica diverse accettate");
                    Scrivi("txtVerificaPassword", "sbagliata");
                    passo = 1;
                    CRobotUi.Clicca(dialogo, "cmdTestConnessione");
                }
                else if (passo == 1 && messaggi.Count == 1)
                {
                    Scrivi("txtPassword", PostgresDiProva.Password);
                    Scrivi("txtVerificaPassword", PostgresDiProva.Password);
                    passo = 2;
                    CRobotUi.Clicca(dialogo, "cmdOk");
                }
                return false;
            });

            // 28P01 is the PostgreSQL error code for a failed password authentication.
            Assert.StartsWith("Impossibile connettersi all'archivio (28P01: password authentication failed", Assert.Single(messaggi));
            // OK wrote the software's configuration file into the installation folder.
            Assert.True(File.Exists(Path.Combine(gestionale.CartellaGestionale, gestionale.Software.NomeFileConfigurazione)));
            // The saved settings now reach the database.
            Assert.Equal(StatoVerificaDBEnum.Ok, (await gestionale.VerificaDB()).Data.statoVerifica);
        }
    }
}
