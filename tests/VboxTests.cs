/*
 * Runs end-to-end tests of the V-Box migration and the VPN, WireGuard and file-copy pieces it
 * relies on, against a local REST server, replacement Windows programs and a local PostgreSQL.
 * VboxDiProva is a class fixture, so xUnit makes one instance and shares it among the tests of
 * VboxTests. It builds and starts the server, puts the program folder first on PATH, and hands out
 * fresh application contexts whose settings point at this machine. Dispose undoes PATH, kills the
 * server and deletes the temporary folder. The wizard tests drive real windows through
 * RobotFinestre, which runs the wizard on its own STA thread and answers whatever window is open
 * every 100 ms.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using DalriVex.risposte;
using Newtonsoft.Json.Linq;
using Npgsql;
using TLauncher.Applicazione.Varie.CopiaFiles;
using TLauncher.Applicazione.Varie.Vpn.OpenVpn;
using TLauncher.Applicazione.Varie.WireGuard;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// What the V-Box tests run on: the stand-in REST server (stubs/servers) on a free port of 127.0.0.1 with a copy of its seed
    /// data, the stand-ins of the Windows programs (stubs/ProgrammiVpn) first on PATH with their state in a folder of
    /// their own, and an application context whose settings point the V-Box and the VPN at this machine.
    /// </summary>
    public sealed class VboxDiProva : IDisposable
    {
        /// <summary>
        /// Base address of the REST server on the free port chosen in the constructor. It ends with
        /// a slash, so routes such as oauth/loginV2 are appended directly.
        /// </summary>
        public string Url { get; }
        /// <summary>
        /// Root folder for this fixture, made unique by a GUID in N format (32 hex digits). It
        /// holds the built server, the copied data, the programs' state, backups and test files,
        /// and Dispose deletes it.
        /// </summary>
        public string Cartella { get; } = Path.Combine(Path.GetTempPath(), "tlauncher_vbox_" + Guid.NewGuid().ToString("N"));
        public string CartellaProgrammi { get; }
        /// <summary>
        /// The running server process, kept only so Dispose can kill it.
        /// </summary>
        private readonly Process _server;
        /// <summary>
        /// PATH as it was before the constructor prepends the program folder. Field initializers
        /// run before the constructor body, so this is the untouched value that Dispose restores.
        /// </summary>
        private readonly string _pathPrecedente = Environment.GetEnvironmentVariable("PATH");

        public VboxDiProva()
        {
            // Folder holding TLauncher.sln; the server project and the program folder are both
            // found relative to it.
            string radice = CercaRadice();
            CartellaProgrammi = Path.Combine(radice, "stubs", "ProgrammiVpn");
            Directory.CreateDirectory(Cartella);
            // Points the programs' state at Cartella/stato_programmi, the same folder
            // StatoProgrammi reads its JSON files from.
            Environment.SetEnvironmentVariable("TLAUNCHER_STANDIN_DIR", Path.Combine(Cartella, "stato_programmi"));
            // Prepended so that lookups of a program by name find the copies in this folder before
            // any system program with the same name.
            Environment.SetEnvironmentVariable("PATH", CartellaProgrammi + Path.PathSeparator + _pathPrecedente);

            string progetto = Path.Combine(radice, "stubs", "servers");
            string uscita = Path.Combine(Cartella, "server");
            // The server is built into the temporary folder, and the fixture fails unless dotnet
            // exits with 0. Esegui waits up to five minutes for the build.
            Assert.Equal(0, Esegui("dotnet", $"build \"{Path.Combine(progetto, "StandInServer.csproj")}\" -c Release -nologo -v q -o \"{uscita}\""));
            // The server works on a copy of its seed data, so state changes made by tests never
            // touch the project's data folder. Entries whose relative path starts with "stato" are
            // not copied.
            CopiaCartella(Path.Combine(progetto, "data"), Path.Combine(Cartella, "dati"));
            // Binding to port 0 makes the OS pick a free port. The listener is stopped straight
            // away so the server can take that port.
            var ascolto = new TcpListener(IPAddress.Loopback, 0);
            ascolto.Start();
            int porta = ((IPEndPoint)ascolto.LocalEndpoint).Port;
            ascolto.Stop();
            Url = $"http://127.0.0.1:{porta}/";
            // Starts the built server DLL with the chosen URL, the copied data folder and the
            // project folder as content root.
            _server = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{Path.Combine(uscita, "StandInServer.dll")}\" --urls {Url} --dati \"{Path.Combine(Cartella, "dati")}\" --contentRoot \"{progetto}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output is redirected and drained by empty handlers. A redirected pipe that nobody
            // reads can fill up and block the child process.
            _server.OutputDataReceived += (s, e) => { };
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            // Polls the port every 200 ms, with a 1 s connect timeout per try, for up to 60 s. The
            // assertion after the loop then fails the fixture with a message if the server never
            // started listening.
            var fine = DateTime.Now.AddSeconds(60);
            while (!CUtility.IsPortaRaggiungibile("127.0.0.1", porta, 1000).Result && DateTime.Now < fine) Thread.Sleep(200);
            Assert.True(CUtility.IsPortaRaggiungibile("127.0.0.1", porta, 1000).Result, "server REST di prova non partito");
        }

        /// <summary>A new application context whose V-Box, VPN and CRM addresses are this machine's.</summary>
        public CContestoApplicazione Contesto()
        {
            // Each call builds a new context; the configuration below is attached to it through
            // reflection.
            var app = CContestoApplicazione.Crea(new COpzioniDiAvvio());
            var configurazione = new CConfigurazione
            {
                TemaDistributore = new CTemaDistributore { Brand = EnumBrandSoftware.DalriNixLab, Nome = "Launcher di prova" },
                GestioneUtenti = new CGestioneUtenti(),
            };
            // The environment is initialized for the brand and production first. The lines that
            // follow then set the addresses this fixture needs.
            configurazione.Ambiente.Inizializza(EnumBrandSoftware.DalriNixLab, AmbienteEnum.Produzione);
            var ambiente = configurazione.Ambiente;
            // CRM API and OAuth both go to the test server, which serves the login and the V-Box
            // state routes used below.
            ambiente.UrlServerApiCrm = ambiente.UrlOAuth = Url;
            ambiente.IpServerVBox = "127.0.0.1";
            // The V-Box share is a local folder under Cartella. The migration test expects exactly
            // this path back as PercorsoSambaDestinazione.
            ambiente.CartellaSambaVBox = Directory.CreateDirectory(Path.Combine(Cartella, "samba_vbox")).FullName;
            // The WireGuard test finds this endpoint again in the services state file written when
            // the tunnel is installed.
            ambiente.EndpointWireGuardVBox = "127.0.0.1:51822";
            // The WireGuard tools download is served by the test server under this route.
            ambiente.UrlStrumentiWireGuard = Url + "T-Launcher/WireGuard/WireGuardTools.zip";
            // Points at the program folder's OpenVPNConnect.exe; the OpenVPN test later changes
            // this to a path that does not exist.
            ambiente.OpenVpnConnectPath = Path.Combine(CartellaProgrammi, "OpenVPNConnect.exe");
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.Configurazione)).SetValue(app, configurazione);
            // Software types are set up again after the configuration is attached, on every call.
            CGestoreTipiSoftware.Inizializza();
            return app;
        }

        /// <summary>Signs in a Gartevia account of the seed data: its customer with that customer's tokens.</summary>
        public CCliente AccediCliente(string pMail, string pPassword, string pIdCliente)
        {
            // UTF-8 encoding so that non-ASCII characters in the request and the JSON reply
            // survive the round trip.
            using var client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            // Posts mail and password as JSON to oauth/loginV2. The reply's "clienti" array lists
            // every customer of the account, each with its own tokens.
            var risposta = JObject.Parse(client.UploadString(Url + "oauth/loginV2", new JObject { ["mail"] = pMail, ["password"] = pPassword }.ToString()));
            // First throws InvalidOperationException if the account has no customer with that id.
            var c = risposta["clienti"].First(x => (string)x["id"] == pIdCliente);
            // Only id, name and the two tokens are filled in. Tests add the V-Box licence to this
            // object themselves.
            return new CCliente { id = pIdCliente, nome = (string)c["nome"], access_token = (string)c["access_token"], refresh_token = (string)c["refresh_token"] };
        }

        /// <summary>The V-Box state that the CRM stand-in keeps for the customer of the token.</summary>
        public string StatoVBox(CCliente pCliente, int pIdVBox)
        {
            using var client = new WebClient();
            // The server identifies the customer by its bearer access token, so the token chooses
            // whose V-Box state is read.
            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + pCliente.access_token;
            // Returns the "configurata" field, for example "da_configurare" before the migration
            // or "configurata" after it.
            return (string)JObject.Parse(client.DownloadString($"{Url}servizi/vbox/configurata?id={pIdVBox}"))["configurata"];
        }

        /// <summary>
        /// Reads a JSON state file written by the programs, for example credenziali.json or
        /// servizi.json. It throws if no program has written that file yet.
        /// </summary>
        public JObject StatoProgrammi(string pFile) =>
            JObject.Parse(File.ReadAllText(Path.Combine(Cartella, "stato_programmi", pFile)));

        /// <summary>The folder of TLauncher.sln: above the test program, else above this source file.</summary>
        private static string CercaRadice([System.Runtime.CompilerServices.CallerFilePath] string pFileSorgente = "")
        {
            // Tries the test's base directory first, then the folder of this source file recorded
            // at compile time. Each start is walked up to its root, and the first folder holding
            // TLauncher.sln wins.
            foreach (var inizio in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(pFileSorgente) })
                for (var c = new DirectoryInfo(inizio); c != null; c = c.Parent)
                    if (File.Exists(Path.Combine(c.FullName, "TLauncher.sln"))) return c.FullName;
            throw new DirectoryNotFoundException("TLauncher.sln non trovato");
        }

        private static void CopiaCartella(string pDa, string pA)
        {
            foreach (var file in Directory.GetFiles(pDa, "*", SearchOption.AllDirectories))
            {
                // The relative path is found by cutting pDa and one separator, so pDa must not end
                // with a separator.
                string relativo = file.Substring(pDa.Length + 1);
                // The check applies to the whole relative path, so both a top-level file such as
                // "stato.json" and everything under a top-level folder whose name starts with
                // "stato" are skipped.
                if (relativo.StartsWith("stato")) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(pA, relativo)));
                // File.Copy without overwrite: the target folder is new, so nothing is there to
                // replace.
                File.Copy(file, Path.Combine(pA, relativo));
            }
        }

        private static int Esegui(string pProgramma, string pArgomenti)
        {
            using var p = Process.Start(new ProcessStartInfo(pProgramma, pArgomenti) { UseShellExecute = false });
            // Waits at most five minutes; the caller only looks at the exit code.
            p.WaitForExit(300_000);
            return p.ExitCode;
        }

        public void Dispose()
        {
            // PATH and the state variable are put back before the server is stopped.
            Environment.SetEnvironmentVariable("PATH", _pathPrecedente);
            Environment.SetEnvironmentVariable("TLAUNCHER_STANDIN_DIR", null);
            // Kills the server only if it is still running. Errors are swallowed so the folder
            // deletion still runs.
            try { if (!_server.HasExited) _server.Kill(); } catch (Exception) { }
            // Recursive delete; failures are ignored so teardown always completes.
            try { Directory.Delete(Cartella, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The V-Box migration wizard driven through its windows (a "robot" on the windows' thread clicks Next,
    /// saves the backup where the test wants, types the V-Box password and answers the questions), the engine-based
    /// wizard, the WireGuard tunnel, the OpenVPN profile migration and the resumable copy of the V-Box files.
    /// </summary>
    public class VboxTests : IClassFixture<PostgresDiProva>, IClassFixture<VboxDiProva>
    {
        /// <summary>
        /// The same V-Box id is given to the customer's V-Box service and used to query its state
        /// on the server.
        /// </summary>
        private const int ID_VBOX = 77;
        private readonly PostgresDiProva _pg;
        private readonly VboxDiProva _vbox;

        public VboxTests(PostgresDiProva pPg, VboxDiProva pVbox)
        {
            _pg = pPg;
            _vbox = pVbox;
        }

        /// <summary>
        /// A Geco archive on this PC moves to the V-Box (here the local PostgreSQL, by the IpServerVBox setting): renamed,
        /// dumped, restored into the V-Box database, the configuration rewritten, the share's credentials saved, the CRM
        /// told; cancelling then brings back the name, the configuration and the CRM state.
        /// </summary>
        [Fact]
        public void Migrazione_SpostaLArchivioNelVBox_EAnnullandoRipristinaTutto()
        {
            // A fresh context, so the V-Box address, share folder and CRM URL are this fixture's.
            var app = _vbox.Contesto();
            // Origin database created with the prova rows, which LeggiRighe reads as "1:uno",
            // "2:due", "3:tre ùè".
            string origine = _pg.CreaDatabaseConRighe();
            // Gives the origin the tables the migration reads. The shared folder value
            // 'gecoserver_archivio' is expected back as PercorsoSambaOrigine
            // "gecoserver\archivio", and the signature and cover paths as PercorsiFirme and
            // PercorsiCopertineCondomini.
            EseguiSql(origine,
                "CREATE TABLE parametri (gruppo text, nome_proprieta text, valore_stringa text, valore_data timestamp, valore_path text, nome_macchina text)",
                "INSERT INTO parametri VALUES ('VERSIONE', 'VersioneAttualeDB', '5.2.0.0', now(), null, null), ('CARTELLE', 'CartellaCondivisa', 'gecoserver_archivio', null, null, '')",
                "CREATE TABLE amministratori (percorso_firma text)", "INSERT INTO amministratori VALUES ('_firme_rossi.png')",
                "CREATE TABLE condomini (id integer, nome text, percorso_copertina text)", "INSERT INTO condomini VALUES (1, 'Le Querce', '_copertine_querce.jpg')");
            // The V-Box archive is made empty by the V-Box's owner for the account's login, which is also the role the
            // restore runs as (the name of the archive): both made here through the postgres OS user, as BackupTests does.
            string nomeDbVBox = _pg.NuovoNome("tlvbox");
            // The role's password equals its name, which is what LeggiRighe connects with and what
            // the robot types in the password box. Both statements must succeed, giving psql exit
            // code 0.
            Assert.Equal(0, EseguiComePostgres($"CREATE ROLE {nomeDbVBox} LOGIN PASSWORD '{nomeDbVBox}'", $"CREATE DATABASE {nomeDbVBox} OWNER {nomeDbVBox}"));

            // Signs in as the seed account and keeps customer 4711 with its tokens, so StatoVBox
            // reads this customer's V-Box.
            var cliente = _vbox.AccediCliente("giulia.verdi@verdicondomini.example", "Verdi-2025", "4711");
            // Adds a V-Box service in state "da_configurare" whose database name is the empty
            // archive just made.
            cliente.licenzeServizi.licenze_gestionali.Add(new CServizioGestionale
            {
                servizi = { new CServizioVBOX { id_vbox = ID_VBOX, ip_db = "172.19.0.11", nome_db = nomeDbVBox, ip_samba = "172.19.0.12", samba = "samba", configurata = "da_configurare" } },
            });
            // The user's login and password are the role name, matching the role that owns the
            // V-Box database.
            var utente = new CUtente { Login = nomeDbVBox, Password = nomeDbVBox, Nome = "Giulia", listaClienti = { cliente } };
            string cartella = Directory.CreateDirectory(Path.Combine(_vbox.Cartella, "geco_" + origine)).FullName;
            var gestionale = new CConfigurazioneGestionale
            {
                Descrizione = "Geco di prova", CartellaGestionale = cartella, ClienteId = cliente.id,
                TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
            };
            // Writes the program's connection settings pointing at the origin database, so the
            // migration has a starting configuration to rewrite and later restore.
            var configurazioneIniziale = gestionale.SalvaFileConfigurazioneDB(origine, PostgresDiProva.Utente, PostgresDiProva.Password,
                PostgresDiProva.Server, PostgresDiProva.Porta, CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE);
            Assert.True(configurazioneIniziale.Success, configurazioneIniziale.GetMessage());
            // The name ends in "_pgbak"; the robot finds the file name box of the save dialog by
            // that ending.
            string fileBackup = Path.Combine(_vbox.Cartella, origine + ".backup_pgbak");

            var messaggi = new List<string>();
            // Snapshots taken by the robot at step 4, before it cancels, because the cancel then
            // undoes these changes.
            string statoCrmDopoPasso4 = null, databaseConfigDopoPasso4 = null;
            List<string> righeVBox = null;
            frmWizardVboxMigration.CWizardResult risultato = null;
            Task<frmWizardVboxMigration.CWizardResult> wizard = null;

            // Checks are ordered from the topmost window down: message box, password box, save
            // dialog, then the wizard itself. A step returns false to keep polling and true only
            // once the wizard's task has its result.
            RobotFinestre.Esegui(() => wizard = frmWizardVboxMigration.MostraForm(utente, gestionale, "Migrazione di prova"), () =>
            {
                // Every question is answered Yes and its text recorded. This includes the question
                // to restore the previous situation, which the cancel raises.
                if (RobotFinestre.MessageBox() is Form box) { messaggi.Add(RobotFinestre.TestoMessageBox(box)); box.DialogResult = DialogResult.Yes; return false; }
                if (RobotFinestre.Aperta<frmInputBox>() is frmInputBox password)
                {
                    RobotFinestre.Campo<TextBox>(password, "txtValore").Text = nomeDbVBox;
                    RobotFinestre.Clicca(RobotFinestre.Campo<Button>(password, "cmdOK"));
                    return false;
                }
                // The save dialog is found by its type name "DialogForm". Its combo box whose text
                // ends in "_pgbak" holds the proposed file name, which is replaced with the full
                // path wanted by the test.
                if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm") is Form salva)
                {
                    var nome = RobotFinestre.Tutti(salva).OfType<ComboBox>().First(c => c.Text.EndsWith("_pgbak"));
                    nome.Text = fileBackup;
                    // The "&" is removed because button captions may carry a mnemonic marker.
                    RobotFinestre.Clicca(RobotFinestre.Tutti(salva).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save"));
                    return false;
                }
                if (RobotFinestre.Aperta<frmWizardVboxMigration>() is frmWizardVboxMigration form)
                {
                    var wiz = RobotFinestre.Campo<Telerik.WinControls.UI.RadWizard>(form, "wizMigrazione");
                    // At step 4 the robot waits until the share credentials are saved and Next is
                    // enabled, meaning the migration work is done. It then snapshots the CRM
                    // state, the configured database and the V-Box rows, and presses Cancel.
                    if (wiz.SelectedPage == RobotFinestre.Campo<Telerik.WinControls.UI.WizardPage>(form, "pagPasso4"))
                    {
                        if (!RobotFinestre.Campo<bool>(form, "_credenzialiSambaSalvate") || !wiz.NextButton.Enabled) return false;
                        statoCrmDopoPasso4 = _vbox.StatoVBox(cliente, ID_VBOX);
                        databaseConfigDopoPasso4 = gestionale.GetParametriConnessioneDB().Data.Database;
                        righeVBox = LeggiRighe(nomeDbVBox);
                        RobotFinestre.Clicca(RobotFinestre.Bottone(wiz, wiz.CancelButton));
                    }
                    else if (wiz.NextButton.Enabled && RobotFinestre.Aperta<FrmProgress>() == null)
                    {
                        // Next is pressed only while it is enabled and no progress window is open,
                        // so a page still working is never skipped.
                        RobotFinestre.Clicca(RobotFinestre.Bottone(wiz, wiz.NextButton));
                    }
                    return false;
                }
                // The wizard task is null until MostraForm returns. The run ends only once it has
                // completed and its result has been captured.
                if (wizard?.IsCompleted != true) return false;
                risultato = wizard.Result;
                return true;
            }, 180_000);

            try
            {
                // State as it was at step 4: rows restored into the V-Box, configuration on the
                // V-Box database, CRM set to "configurata", backup written, share credentials
                // saved for 127.0.0.1.
                Assert.Equal(new[] { "1:uno", "2:due", "3:tre ùè" }, righeVBox);
                Assert.Equal(nomeDbVBox, databaseConfigDopoPasso4);
                Assert.Equal("configurata", statoCrmDopoPasso4);
                Assert.True(File.Exists(fileBackup));
                Assert.Equal(nomeDbVBox, (string)_vbox.StatoProgrammi("credenziali.json")["127.0.0.1"]["utente"]);

                // After the cancel: the wizard reports Cancel, the restore question was shown, and
                // the origin database, configuration and CRM state are back as before.
                Assert.Equal(DialogResult.Cancel, risultato.dialogResult);
                Assert.Contains(messaggi, m => m.Contains("Vuoi ripristinare la situazione precedente"));
                Assert.Equal(new[] { "1:uno", "2:due", "3:tre ùè" }, _pg.LeggiRighe(origine));
                var parametri = gestionale.GetParametriConnessioneDB().Data;
                Assert.Equal((origine, PostgresDiProva.Server), (parametri.Database, parametri.Server));
                Assert.Equal("da_configurare", _vbox.StatoVBox(cliente, ID_VBOX));
                Assert.Equal(@"gecoserver\archivio", risultato.PercorsoSambaOrigine);
                Assert.Equal(app.Configurazione.Ambiente.CartellaSambaVBox, risultato.PercorsoSambaDestinazione);
                Assert.Equal(new[] { "_firme_rossi.png" }, risultato.PercorsiFirme);
                Assert.Equal(new[] { "_copertine_querce.jpg" }, risultato.PercorsiCopertineCondomini);
            }
            finally
            {
                // Drops both V-Box and renamed origin databases (suffix "_migratovbox") before the
                // role that owns them. FORCE closes open connections and IF EXISTS lets cleanup
                // run whatever step failed.
                EseguiComePostgres($"DROP DATABASE IF EXISTS {nomeDbVBox} WITH (FORCE)", $"DROP DATABASE IF EXISTS {origine}_migratovbox WITH (FORCE)", $"DROP ROLE IF EXISTS {nomeDbVBox}");
            }
        }

        /// <summary>The engine-based wizard: its VPN step waits for the V-Box, then the wizard runs to its end.</summary>
        [Fact]
        public void WizardVbox_VerificaLaVpnEArrivaAllaFine()
        {
            // Only the context's side effects are needed: the settings and the software types.
            _vbox.Contesto();
            var cliente = new CCliente { id = "4711" };
            // A V-Box licence for customer 4711 so the wizard has a V-Box to check the VPN
            // against.
            cliente.licenzeServizi.licenze_gestionali.Add(new CServizioGestionale { servizi = { new CServizioVBOX { id_vbox = ID_VBOX, ip_db = "172.19.0.11", nome_db = "vbox" } } });
            var utente = new CUtente { Login = "prova", listaClienti = { cliente } };
            var gestionale = new CConfigurazioneGestionale { Descrizione = "Geco", ClienteId = "4711", TipoSoftware = EnumTipoSoftware.Geco };
            var messaggi = new List<string>();
            string testoVpn = null;
            DialogResult esito = DialogResult.None;

            // MostraForm returns the dialog result, and the robot treats any value other than None
            // as the end.
            RobotFinestre.Esegui(() => esito = frmWizVbox.MostraForm(utente, gestionale), () =>
            {
                // Each message box is confirmed with OK and its text kept; only the closing
                // "Wizard completato" is expected.
                if (RobotFinestre.MessageBox() is Form box) { messaggi.Add(RobotFinestre.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                // Once no wizard window is visible, the run ends as soon as the result has been
                // stored.
                if (RobotFinestre.Aperta<frmWizVbox>() is not frmWizVbox form) return esito != DialogResult.None;
                var wiz = RobotFinestre.Campo<Telerik.WinControls.UI.RadWizard>(form, "wizMigrazione");
                // On the VPN check page the robot waits until the label reports success before
                // going on.
                if (wiz.SelectedPage == RobotFinestre.Campo<Telerik.WinControls.UI.WizardPage>(form, "pagVerificaVpn"))
                {
                    testoVpn = RobotFinestre.Campo<Telerik.WinControls.UI.RadLabel>(form, "lblVerificaVpn").Text;
                    if (!testoVpn.Contains("verificata")) return false;
                }
                // Presses Finish on the completion page and Next on any other, once per 100 ms
                // tick.
                RobotFinestre.Clicca(RobotFinestre.Bottone(wiz, wiz.SelectedPage == wiz.CompletionPage ? wiz.FinishButton : wiz.NextButton));
                return false;
            });

            Assert.Contains("Connessione V-BOX verificata con successo.", testoVpn);
            Assert.Equal(new[] { "Wizard completato" }, messaggi);
            Assert.Equal(DialogResult.OK, esito);
        }

        /// <summary>
        /// WireGuard: the tools come from the download address of the settings, the tunnel service is installed, stopped
        /// and started through powershell/wireguard/sc (stand-ins here), and the V-Box answers at its address.
        /// </summary>
        [Fact]
        public async Task WireGuard_InstallaAvviaEFermaIlTunnelVersoIlVBox()
        {
            _vbox.Contesto();
            var wg = CWireGuardManager.Instance;
            // Six hex digits from a new GUID make the tunnel and service name unique to this run.
            string tunnel = "VBOXPROVA" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var testo = wg.CreaTestoFileConf(new CWireGuardManager.CWireGuardConfig
            {
                PrivateKey = "chiave-privata", PeerPublicKey = "chiave-pubblica", Address = "10.100.0.4/32", AllowedIPs = "172.19.0.0/24",
                Endpoint = CContestoApplicazione.GetInstance().Configurazione.Ambiente.EndpointWireGuardVBox,
            });
            Assert.True(testo.IsOk, testo.GetEsitiErrore());
            string conf = Path.Combine(wg.FolderWireGuardLauncher, tunnel + ".conf");
            // The conf file goes into the launcher's WireGuard folder and is deleted in finally
            // whatever the outcome.
            File.WriteAllText(conf, testo.GetdatoAggiuntivoTipizzato());
            try
            {
                // The service must not exist before installation, so the following checks prove
                // InstallService created it.
                Assert.False(wg.ServizioEsiste(tunnel).IsOk);
                var installazione = await wg.InstallService(conf);
                Assert.True(installazione.IsOk, installazione.GetEsitiErrore());
                Assert.True(wg.ServizioEsiste(tunnel).IsOk);
                Assert.Equal(true, wg.ServizioInEsecuzione(tunnel).datoAggiuntivo);
                // Services are recorded under the name "WireGuardTunnel$" plus the tunnel name,
                // with the endpoint read from the conf file.
                Assert.Equal("127.0.0.1:51822", (string)_vbox.StatoProgrammi("servizi.json")["WireGuardTunnel$" + tunnel]["endpoint"]);

                Assert.True(wg.StopService(tunnel).IsOk);
                Assert.Equal(false, wg.ServizioInEsecuzione(tunnel).datoAggiuntivo);
                Assert.True(wg.StartService(tunnel).IsOk);
                Assert.Equal(true, wg.ServizioInEsecuzione(tunnel).datoAggiuntivo);

                // IPVBOX matches the IpServerVBox setting; the reachability check below then
                // targets this machine.
                Assert.Equal("127.0.0.1", CWireGuardManager.IPVBOX);
                Assert.Equal(true, wg.VerificaRaggiungibilitaServerVbox().datoAggiuntivo);
            }
            finally
            {
                File.Delete(conf);
            }
        }

        /// <summary>
        /// OpenVPN: OpenVPN Connect is found through its setting, a profile towards our servers is recognised and
        /// migrated (port 1195 udp, tls-crypt, a backup beside it); with the setting on a missing program it is not installed.
        /// </summary>
        [Fact]
        public async Task OpenVpn_TrovaEMigraIlProfiloVersoINostriServer()
        {
            var app = _vbox.Contesto();
            // Uses the first candidate profile folder. It is created if missing and removed
            // afterwards only when this test created it.
            string cartellaProfili = new COpenVpnConnectAdapter().GetPossibiliCartelleProfili().First();
            bool cartellaNuova = !Directory.Exists(cartellaProfili);
            string profilo = Path.Combine(Directory.CreateDirectory(cartellaProfili).FullName, "prova_" + Guid.NewGuid().ToString("N") + ".ovpn");
            // A TCP profile on port 1194 with tls-auth and key-direction. After migration the test
            // expects UDP on 1195, tls-crypt, and no key-direction line.
            File.WriteAllText(profilo, "client\nproto tcp\nremote vpn.server.example 1194 tcp\nkey-direction 1\n<tls-auth>\nchiave\n</tls-auth>\n");
            try
            {
                Assert.True((await CUtility.VerificaSeOpenVpnConnectInstallato(app)).IsOk);
                var check = COpenVpnManager.Instance.EseguiCheckMigrazioneOpenVpn();
                Assert.True(check.IsOk, check.GetEsitiErrore());
                var dati = check.GetdatoAggiuntivoTipizzato();
                Assert.True(dati.OpenVpnInstallato && dati.EsisteProfiloNostriServer);
                // Single fails unless exactly one recognised profile is this test's file.
                var nostro = dati.ProfiliConfigurati.Single(p => p.PercorsoFile == profilo);

                var migrazione = COpenVpnManager.Instance.MigraProfiliOpenVpn(new[] { nostro });
                Assert.True(migrazione.IsOk, migrazione.GetEsitiErrore());
                Assert.Equal("1195", migrazione.GetdatoAggiuntivoTipizzato().Single().RemotePort);
                string migrato = File.ReadAllText(profilo);
                Assert.Contains("remote vpn.server.example 1195 udp", migrato);
                Assert.Contains("<tls-crypt>", migrato);
                Assert.DoesNotContain("key-direction", migrato);
                // Exactly one backup, named after the profile followed by a further part and
                // ".bak", must sit beside it.
                Assert.Single(Directory.GetFiles(cartellaProfili, Path.GetFileName(profilo) + ".*.bak"));
                Assert.True(COpenVpnManager.Instance.TerminaConnessioniOpenVpnAttiveConFallbackElevazione().IsOk);

                // Points the setting at a path that does not exist, so the same check must now
                // report OpenVPN Connect as not installed.
                app.Configurazione.Ambiente.OpenVpnConnectPath = Path.Combine(_vbox.Cartella, "mancante", "OpenVPNConnect.exe");
                Assert.False((await CUtility.VerificaSeOpenVpnConnectInstallato(app)).IsOk);
            }
            finally
            {
                // Deletes the profile and its backups by their common name prefix.
                foreach (var file in Directory.GetFiles(cartellaProfili, Path.GetFileName(profilo) + "*")) File.Delete(file);
                if (cartellaNuova) Directory.Delete(cartellaProfili);
            }
        }

        /// <summary>
        /// The copy of the V-Box files stops half way (cancelled) and keeps its recovery file; a new job given that file
        /// copies only what is missing (checksums on) and deletes it.
        /// </summary>
        [Fact]
        public async Task CopiaFiles_RiprendeDopoUnInterruzione()
        {
            _vbox.Contesto();
            string origine = Path.Combine(_vbox.Cartella, "copia_origine"), destinazione = Path.Combine(_vbox.Cartella, "copia_destinazione");
            // Six files spread over sotto0 and sotto1 by i % 2. File i is letter 'a'+i repeated
            // 1000+i times; for example i = 2 gives 1002 'c' characters.
            for (int i = 0; i < 6; i++)
            {
                Directory.CreateDirectory(Path.Combine(origine, "GeCoFile", "sotto" + i % 2));
                File.WriteAllText(Path.Combine(origine, "GeCoFile", "sotto" + i % 2, $"file{i}.txt"), new string((char)('a' + i), 1000 + i));
            }
            string recupero = Path.Combine(_vbox.Cartella, "CopiaFilesJob_Recupero_prova.json");
            using var annulla = new CancellationTokenSource();
            // SalvaJsonOgniXFiles = 1 writes the recovery file after every file, so at
            // cancellation it lists exactly what was copied.
            var primo = new CCopiaFilesJob { PathPercorsoRecuperoCopiaInterrotta = recupero, SalvaJsonOgniXFiles = 1 };
            primo.AggiungiCartelle(origine, destinazione);
            // Cancels when progress reaches 50%, which the assertions expect to be 3 of the 6
            // files. ProgressoSincrono reports on the copying thread, so the cancel takes effect
            // before the next file.
            var interrotto = await primo.EsecuzioneAsync(annulla.Token, new ProgressoSincrono(p => { if (p.Percentuale >= 50) annulla.Cancel(); }));

            Assert.False(interrotto.IsOk);
            // The recovery file is a JSON array of entries with Copiato and Destinazione. Only the
            // copied destinations are kept.
            var copiati = JArray.Parse(File.ReadAllText(recupero)).Where(f => (bool)f["Copiato"]).Select(f => (string)f["Destinazione"]).ToList();
            Assert.Equal(3, copiati.Count);
            // Overwrites one copied file; the test expects the resumed job to leave it untouched.
            File.WriteAllText(copiati[0], "già copiato");

            // The second job is given only the recovery file and no folders, so its file list
            // comes from that file.
            var ripresa = new CCopiaFilesJob { PathPercorsoRecuperoCopiaInterrotta = recupero, UtilizzaCheckSum = true };
            var esito = await ripresa.EsecuzioneAsync(CancellationToken.None);

            Assert.True(esito.IsOk, esito.GetEsitiErrore());
            Assert.False(File.Exists(recupero));
            Assert.Equal("già copiato", File.ReadAllText(copiati[0]));
            // Every other source file must match its destination.
            foreach (var file in Directory.GetFiles(origine, "*", SearchOption.AllDirectories).Select(f => f.Substring(origine.Length + 1)))
                if (Path.Combine(destinazione, file) != copiati[0]) Assert.Equal(File.ReadAllText(Path.Combine(origine, file)), File.ReadAllText(Path.Combine(destinazione, file)));
            Assert.Equal(100, ripresa.Progress);
        }

        /// <summary>A copy cut short leaves a shorter destination: without checksums, as the V-Box migration copies, it is copied again.</summary>
        [Fact]
        public async Task CopiaFiles_SenzaChecksumRicopiaUnaDestinazioneTroncata()
        {
            _vbox.Contesto();
            string origine = Directory.CreateDirectory(Path.Combine(_vbox.Cartella, "tronco_origine")).FullName;
            string destinazione = Directory.CreateDirectory(Path.Combine(_vbox.Cartella, "tronco_destinazione")).FullName;
            // Source is 5000 'x' characters and destination 1200, both one byte each in UTF-8, so
            // the size shows whether the copy was redone.
            File.WriteAllText(Path.Combine(origine, "archivio.dat"), new string('x', 5000));
            File.WriteAllText(Path.Combine(destinazione, "archivio.dat"), new string('x', 1200));

            // Checksums are off. The test expects the size difference alone to cause the copy
            // again.
            var job = new CCopiaFilesJob { PathPercorsoRecuperoCopiaInterrotta = Path.Combine(_vbox.Cartella, "CopiaFilesJob_Recupero_tronco.json"), UtilizzaCheckSum = false };
            job.AggiungiCartelle(origine, destinazione);
            var esito = await job.EsecuzioneAsync(CancellationToken.None);

            Assert.True(esito.IsOk, esito.GetEsitiErrore());
            Assert.Equal(5000, new FileInfo(Path.Combine(destinazione, "archivio.dat")).Length);
        }

        /// <summary>
        /// Calls the action directly on the reporting thread, so a cancel inside it happens before
        /// Report returns.
        /// </summary>
        private sealed class ProgressoSincrono : IProgress<CopiaProgress>
        {
            private readonly Action<CopiaProgress> _azione;
            public ProgressoSincrono(Action<CopiaProgress> pAzione) => _azione = pAzione;
            public void Report(CopiaProgress pValore) => _azione(pValore);
        }

        /// <summary>Runs statements as PostgreSQL's superuser (through the postgres OS user: the tests run as root).</summary>
        private static int EseguiComePostgres(params string[] pSql)
        {
            // runuser runs psql as the postgres OS user. ON_ERROR_STOP=1 stops at the first
            // failing statement and gives a non-zero exit code.
            using var p = Process.Start(new ProcessStartInfo("runuser", "-u postgres -- psql -q -v ON_ERROR_STOP=1 -d postgres")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // The first statement hides notices such as "does not exist, skipping". Each statement
            // is ended with a semicolon.
            foreach (var sql in new[] { "SET client_min_messages = warning" }.Concat(pSql)) p.StandardInput.WriteLine(sql + ";");
            // Closing standard input ends psql's script.
            p.StandardInput.Close();
            // Output is read to the end before waiting, so a full pipe cannot stall psql.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit(60_000);
            return p.ExitCode;
        }

        private static List<string> LeggiRighe(string pDatabaseERuolo)
        {
            // Connects as the role whose name and password equal the database name. Pooling is off
            // so no pooled connection is left open on the database after the read.
            using var connessione = new NpgsqlConnection($"Host=127.0.0.1;Port=5432;Database={pDatabaseERuolo};Username={pDatabaseERuolo};Password={pDatabaseERuolo};Pooling=false");
            connessione.Open();
            // Rows come back as "id:nome" in id order, for example "1:uno".
            using var reader = new NpgsqlCommand("SELECT id || ':' || nome FROM prova ORDER BY id", connessione).ExecuteReader();
            var righe = new List<string>();
            while (reader.Read()) righe.Add(reader.GetString(0));
            return righe;
        }

        private static void EseguiSql(string pDatabase, params string[] pSql)
        {
            using var connessione = new NpgsqlConnection(PostgresDiProva.ConnectionString(pDatabase));
            connessione.Open();
            // Statements run in order on one connection, so later ones see tables made by earlier
            // ones.
            foreach (var sql in pSql) new NpgsqlCommand(sql, connessione).ExecuteNonQuery();
        }
    }

    /// <summary>Runs windows on an STA thread with a message loop while a step looks at them every 100 ms and acts.</summary>
    internal static class RobotFinestre
    {
        /// <summary>Runs pAzione (which may show modal windows); ends when it has returned and pPasso returns true.</summary>
        public static void Esegui(Action pAzione, Func<bool> pPasso, int pTimeoutMs = 60_000)
        {
            // Only the first exception is kept (??=), whether it came from the action or from a
            // step.
            Exception errore = null;
            using var fatto = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // Mono posts every WinForms continuation to one control made on the first UI thread of the process:
                // made again on this thread, the awaits of the windows resume here even after an earlier thread ended.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
                var posta = new Control();
                posta.CreateControl();
                // With ?., nothing is set when the field does not exist.
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, posta);
                var contesto = new ApplicationContext();
                bool azioneFinita = false;
                // A WinForms timer ticks on this thread's message loop, so pPasso can touch
                // controls. It keeps ticking inside the nested loops of modal windows.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    bool fine;
                    // A step that throws ends the run with that exception.
                    try { fine = pPasso(); }
                    catch (Exception ex) { errore ??= ex; fine = true; }
                    // The run ends only when the step says done and the action has returned, or on
                    // an error. If the step is done while the action is still inside a modal
                    // window, every open form is closed, newest first, so the action can return.
                    if ((fine && azioneFinita) || errore != null) { timer.Stop(); fatto.Set(); contesto.ExitThread(); }
                    else if (fine) foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
                };
                EventHandler avvio = null;
                avvio = (s, e) =>
                {
                    // Runs once, on the first Idle, when the message loop is already running, so
                    // modal windows shown by pAzione have a loop behind them.
                    Application.Idle -= avvio;
                    timer.Start();
                    // A TargetInvocationException is unwrapped so the test reports the real error.
                    // azioneFinita is set even after an exception.
                    try { pAzione(); }
                    catch (Exception ex) { errore ??= ex is TargetInvocationException t ? t.InnerException : ex; }
                    azioneFinita = true;
                };
                Application.Idle += avvio;
                Application.Run(contesto);
            }) { IsBackground = true };
            // WinForms windows need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Under Mono a later UI thread's loop does not always end on ExitThread: the end of the work is what counts.
            if (!fatto.Wait(pTimeoutMs)) throw new TimeoutException("le finestre non si sono chiuse in tempo");
            // The join is bounded and its result ignored; completion is already known from the
            // event.
            thread.Join(5000);
            // Rethrows on the test thread while keeping the original stack trace.
            if (errore != null) ExceptionDispatchInfo.Capture(errore).Throw();
        }

        /// <summary>
        /// First visible form of that type, or null if none is open.
        /// </summary>
        public static T Aperta<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);

        /// <summary>A message box on screen (Mono draws it as a form of its own).</summary>
        public static Form MessageBox() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");

        /// <summary>
        /// Reads the message text from the form's private msgbox_text field. It falls back to the
        /// window title when that field is absent.
        /// </summary>
        public static string TestoMessageBox(Form pBox) =>
            pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(pBox) as string ?? pBox.Text;

        /// <summary>
        /// Reads a public or private instance field by name. A wrong name makes GetField return
        /// null and the call throw.
        /// </summary>
        public static T Campo<T>(object pOggetto, string pNome) =>
            (T)pOggetto.GetType().GetField(pNome, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(pOggetto);

        /// <summary>The button the wizard shows for one of its button elements.</summary>
        public static Button Bottone(Telerik.WinControls.UI.RadWizard pWizard, object pElemento) =>
            ((System.Collections.IDictionary)Campo<object>(pWizard, "_buttons"))[pElemento] as Button;

        /// <summary>Clicks from the message loop, so that a modal window the click opens can be answered by the next step.</summary>
        public static void Clicca(Button pBottone) => pBottone.BeginInvoke(new Action(pBottone.PerformClick));

        /// <summary>
        /// Depth-first: the control itself, then each child and its descendants in turn.
        /// </summary>
        public static IEnumerable<Control> Tutti(Control pControllo) => new[] { pControllo }.Concat(pControllo.Controls.OfType<Control>().SelectMany(Tutti));
    }
}
