/*
 * End-to-end tests for the launcher's VoIP features, run against a separate switchboard process
 * and a PostgreSQL server. A class fixture builds and starts the switchboard on free loopback
 * ports, then drives it through its standard input and reads its output lines from a queue. Each
 * test first swaps a fresh configuration, one signed-in account and a communications module into
 * the process-wide application context. It then places calls through the switchboard and polls the
 * call notice, the pipe messages and the log database until the expected state appears. Dispose
 * puts the context's previous settings back, because the context is shared with the other tests in
 * the same collection.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MessaggiTrayGeco;
using NorriNo;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.forms.toast;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// The tests that make the launcher's application context (one per process): they run one at a time.
    /// </summary>
    [CollectionDefinition(Nome)]
    public class ContestoApplicazioneCollection
    {
        /// <summary>
        /// The collection name that the test class repeats in its Collection attribute; xUnit runs
        /// the tests of one collection one after another, so the shared application context is
        /// never changed by two tests at once.
        /// </summary>
        public const string Nome = "ContestoApplicazione";
    }

    /// <summary>
    /// The SIP switchboard stand-in (stubs/SipCentralino) started for the tests on free ports of 127.0.0.1 (so that
    /// an instance started by start.sh on 5060 is left alone); its commands go to its standard input.
    /// </summary>
    public sealed class CentralinoDiProva : IDisposable
    {
        /// <summary>
        /// The switchboard process lives as long as the fixture and is killed in Dispose.
        /// </summary>
        private readonly Process _processo;
        /// <summary>
        /// Every standard-output and standard-error line of the switchboard, in order of arrival;
        /// Comando and AttendiRiga consume lines from it.
        /// </summary>
        private readonly BlockingCollection<string> _righe = new BlockingCollection<string>();

        /// <summary>
        /// The UDP port the switchboard listens on for SIP; NuovaLinea copies it into the line's
        /// Port.
        /// </summary>
        public int Porta { get; }

        public CentralinoDiProva()
        {
            string radice = RadiceRepository.Trova();
            string progetto = Path.Combine(radice, "stubs", "SipCentralino", "SipCentralino.csproj");
            // The switchboard is built only when its output assembly is missing; the build must
            // exit with 0, or the fixture fails at once.
            string dll = Path.Combine(radice, "stubs", "SipCentralino", "bin", "Debug", "net10.0", "SipCentralino.dll");
            if (!File.Exists(dll))
            {
                Assert.Equal(0, Esegui("dotnet", $"build \"{progetto}\" -nologo -v q"));
            }
            // SIP goes over UDP and the control channel over TCP, so each port is taken from a
            // socket of the matching type.
            Porta = PortaLibera(SocketType.Dgram, ProtocolType.Udp);
            int controllo = PortaLibera(SocketType.Stream, ProtocolType.Tcp);
            _processo = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Porta} --control {controllo}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // A null Data marks the end of the stream, so it is not queued.
            _processo.OutputDataReceived += (s, e) => { if (e.Data != null) _righe.Add(e.Data); };
            _processo.ErrorDataReceived += (s, e) => { if (e.Data != null) _righe.Add(e.Data); };
            _processo.BeginOutputReadLine();
            _processo.BeginErrorReadLine();
            // Waits up to 60 seconds for the start banner; any other line read in that time is
            // dropped.
            Assert.True(AttendiRiga(r => r.StartsWith("SIP switchboard stand-in"), 60), "il centralino di prova non è partito");
        }

        /// <summary>Sends a command (call, bye, cancel, list) and returns the first output line that pAttesa accepts.</summary>
        public string Comando(string pComando, Func<string, bool> pAttesa, int pSecondi = 10)
        {
            // Empties the queue first so that a line printed before this command cannot be taken
            // as its answer.
            while (_righe.TryTake(out _)) { }
            _processo.StandardInput.WriteLine(pComando);
            _processo.StandardInput.Flush();
            string trovata = null;
            // Lines that the predicate rejects are taken from the queue and lost; when nothing
            // matches in time, trovata stays null and the caller gets null.
            AttendiRiga(r => { if (pAttesa(r)) { trovata = r; return true; } return false; }, pSecondi);
            return trovata;
        }

        /// <summary>
        /// Polls the queue in 200 ms steps until the deadline and returns true at the first line
        /// that meets the condition; lines that fail it are dropped.
        /// </summary>
        private bool AttendiRiga(Func<string, bool> pCondizione, int pSecondi)
        {
            var fine = DateTime.Now.AddSeconds(pSecondi);
            while (DateTime.Now < fine)
            {
                if (_righe.TryTake(out var riga, 200) && pCondizione(riga)) return true;
            }
            return false;
        }

        /// <summary>
        /// Binding to port 0 makes the operating system pick a free port; the socket is closed on
        /// return, so the port is free again for the switchboard to bind.
        /// </summary>
        private static int PortaLibera(SocketType pTipo, ProtocolType pProtocollo)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, pTipo, pProtocollo);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>
        /// Runs a program in the same console, waits at most five minutes for it, and returns its
        /// exit code.
        /// </summary>
        internal static int Esegui(string pProgramma, string pArgomenti)
        {
            using var processo = Process.Start(new ProcessStartInfo(pProgramma, pArgomenti) { UseShellExecute = false });
            processo.WaitForExit(300000);
            return processo.ExitCode;
        }

        /// <summary>
        /// Kill can throw when the process ends between the HasExited check and the call; that
        /// exception is ignored so that Dispose is always reached.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!_processo.HasExited) _processo.Kill();
            }
            catch (Exception) { }
            _processo.Dispose();
        }
    }

    /// <summary>
    /// Finds the repository root from the test's output folder or from the source file's folder.
    /// </summary>
    internal static class RadiceRepository
    {
        /// <summary>The folder of TLauncher.sln: above the test program, else above this source file.</summary>
        public static string Trova([CallerFilePath] string pFileSorgente = "")
        {
            // Tries the output folder first, then the folder that CallerFilePath fills in at
            // compile time.
            foreach (var inizio in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(pFileSorgente) })
            {
                // Walks up through the parent folders until one holds the solution file or the
                // drive root is passed.
                for (var cartella = new DirectoryInfo(inizio); cartella != null; cartella = cartella.Parent)
                {
                    if (File.Exists(Path.Combine(cartella.FullName, "TLauncher.sln"))) return cartella.FullName;
                }
            }
            // Reached only when neither start point has the solution file above it.
            throw new DirectoryNotFoundException("TLauncher.sln non trovato");
        }
    }

    /// <summary>
    /// The launcher's VoIP line registers on the switchboard stand-in, an incoming call is looked up on the
    /// stand-in REST server (127.0.0.1:5080), shown in the call notice and handed to the linked gestionale over the
    /// launcher's pipe; the call is written to the VoIP-log database and read back by frmLogVoip; a wrong password
    /// gives the failed state.
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class VoipTests : IClassFixture<CentralinoDiProva>, IClassFixture<PostgresDiProva>, IDisposable
    {
        /// <summary>
        /// The lookup URL given to the line by NuovaLinea; the second test clears it.
        /// </summary>
        private const string UrlRicercaAnagrafiche = "http://127.0.0.1:5080/anagrafiche/telefono";

        private readonly CentralinoDiProva _centralino;
        private readonly PostgresDiProva _pg;

        /// <summary>The context's settings and pipe module before the test, put back after it (other tests share the context).</summary>
        private readonly CContestoApplicazione _contestoPrecedente = CContestoApplicazione.GetInstance();
        /// <summary>
        /// xUnit makes a new instance for each test, so these fields hold the state from just
        /// before that test; they are null when no context exists yet.
        /// </summary>
        private readonly CConfigurazione _configurazionePrecedente = CContestoApplicazione.GetInstance()?.Configurazione;
        private readonly CGestoreComunicazioni _moduloPrecedente = CContestoApplicazione.GetInstance()?.ModuloComunicazioni;
        private readonly frmMain _formPrincipalePrecedente = CContestoApplicazione.GetInstance()?.FormPrincipale;

        /// <summary>
        /// Both fixtures are made once for the class and handed to every instance.
        /// </summary>
        public VoipTests(CentralinoDiProva pCentralino, PostgresDiProva pPg)
        {
            _centralino = pCentralino;
            _pg = pPg;
        }

        public void Dispose()
        {
            // The notice reference is static, so it is cleared even when there was no earlier
            // context to put back.
            CContestoApplicazione.FormNotificaVoip = null;
            // With no earlier context there is nothing to put back.
            if (_contestoPrecedente == null) return;
            Imposta(_contestoPrecedente, nameof(CContestoApplicazione.Configurazione), _configurazionePrecedente);
            Imposta(_contestoPrecedente, nameof(CContestoApplicazione.ModuloComunicazioni), _moduloPrecedente);
            Imposta(_contestoPrecedente, nameof(CContestoApplicazione.FormPrincipale), _formPrincipalePrecedente);
        }

        [Fact]
        public async Task Chiamata_da_numero_noto_notifica_e_messaggio_al_gestionale()
        {
            ContestoDiProva.AvviaServerSeServe();
            string dbLog = _pg.NuovoNome("tlvoip_log");
            // The log database gets a new name from the fixture and is created through the
            // "postgres" maintenance database.
            Assert.True((await new CDatabase(PostgresDiProva.ConnectionString("postgres")).CreaDbVoipLog(dbLog)).Success);

            // The right password, so the line registers as extension 201.
            var voip = NuovaLinea("centralino201");
            voip.ConfigurazioneDatabaseLog = new CConfigurazioneDatabaseLog
            {
                Host = PostgresDiProva.Server, Port = PostgresDiProva.Porta, Database = dbLog,
                User = PostgresDiProva.Utente, Password = PostgresDiProva.Password,
            };
            var (contesto, gestionale) = CreaContesto(voip);

            // The launcher's pipe server under a name of this test (the brand's name is the one of a launcher that
            // may be running on this machine), given to the module as StartMessaging does.
            string nomePipe = "TLauncherVoipTest_" + Guid.NewGuid().ToString("N");
            var serverPipe = new CNamedPipesServer(nomePipe);
            var modulo = new CGestoreComunicazioni();
            // The module's pipe server is a private field, so it is set through reflection;
            // NotNull makes a renamed field fail here rather than later in the test.
            var campoServer = typeof(CGestoreComunicazioni).GetField("_namedPipeServer", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.NotNull(campoServer);
            campoServer.SetValue(modulo, serverPipe);
            // The queue is thread-safe, so the handler may add states from any thread while the
            // test reads them.
            var stati = new ConcurrentQueue<EnumStatoVoip>();
            modulo.VoipConnectionStateChanged += (s, stato) => stati.Enqueue(stato);
            Imposta(contesto, nameof(CContestoApplicazione.ModuloComunicazioni), modulo);
            CNamedPipesClient gestionaleInEsecuzione = null;
            try
            {
                // Start: the pipe server and the account's VoIP lines.
                Assert.True(serverPipe.AvviaServer().IsOk);
                // Entro fails the test if the start takes longer than 45 seconds.
                await Entro(modulo.StartVoip());
                Assert.True(await Attendi(() => modulo.GetStatoVoipGlobale() == EnumStatoVoip.Online), "linea non registrata");
                Assert.Contains(EnumStatoVoip.VoipConnesso, stati);

                // Stop and restart of the line.
                modulo.ChiudiTutteLeConnessioniVoip();
                // After closing, the module holds no VoIP client and the global state is Offline.
                Assert.False(modulo.AlmenoUnVoipClient);
                Assert.Equal(EnumStatoVoip.Offline, modulo.GetStatoVoipGlobale());
                await Task.Delay(1500);
                await modulo.StartVoip();
                Assert.Equal(EnumStatoVoip.Online, modulo.GetStatoVoipGlobale());
                // The switchboard's list output has a line starting with "201 " only while
                // extension 201 is registered, which shows the restart reached it.
                Assert.NotNull(_centralino.Comando("list", r => r.StartsWith("201 ")));

                // The gestionale linked to the line runs and is connected to the launcher's pipe.
                gestionaleInEsecuzione = new CNamedPipesClient(nomePipe, Guid.NewGuid());
                var ricevuti = new BlockingCollection<CMessaggioRicezioneChiamataVoip>();
                gestionaleInEsecuzione.OnRicezioneMessaggio += m => { if (m is CMessaggioRicezioneChiamataVoip c) ricevuti.Add(c); };
                Assert.True((await gestionaleInEsecuzione.Connetti()).IsOk);
                int pid = Process.GetCurrentProcess().Id;
                // The server is checked by process ID, so the test waits until the client's
                // connection is seen under that ID.
                Assert.True(await Attendi(() => modulo.NamedPipesServer.CheckIfClientIsConnected(pid)));
                // Records the client as a running instance of the linked gestionale, which the
                // later check on GestionaliApribili expects to find.
                contesto.AggiungiAGestionaliInEsecuzione(new CIstanzaGestionale { ProcessID = pid, ConfigId = gestionale.Id });

                // A call from Giuseppe Ferri's mobile (anagrafiche.json of the stand-in server).
                Assert.StartsWith("INVITE", _centralino.Comando("call 3475550101 201", r => r.StartsWith("INVITE") || r.Contains("not registered")));
                // The notice form is published in a static property; the test polls until it
                // exists and holds the call data.
                Assert.True(await Attendi(() => CContestoApplicazione.FormNotificaVoip?.DatiChiamata != null), "nessuna notifica della chiamata");
                var notifica = CContestoApplicazione.FormNotificaVoip;
                Assert.Equal("3475550101", notifica.DatiChiamata.Chiamante.Numero);
                // Assert.Single also returns the one contact found for the number, here ID 501.
                var anagrafica = Assert.Single(notifica.DatiChiamata.GetAllAnagrafiche());
                Assert.Equal(501, anagrafica.id);
                Assert.Contains("Giuseppe Ferri", notifica.TestoAnagrafiche);
                Assert.StartsWith("3475550101", notifica.TestoChiamante);
                // The call is also kept in the module's in-memory call log, with the name of the
                // contact found.
                Assert.Contains(modulo.LogChiamateVoip, r => r.NumeroChiamante == "3475550101" && r.NomeChiamante.Contains("Giuseppe Ferri"));

                // The user opens the call in the gestionale: its button on the notice.
                var datiGestionale = Assert.Single(notifica.GestionaliApribili);
                Assert.Equal(gestionale.GestionaleGuid, datiGestionale.GestionaleID);
                // RunContinuationsAsynchronously keeps the test's continuation from running inline
                // inside the handler on the notice's thread.
                var aperto = new TaskCompletionSource<CResult<bool>>(TaskCreationOptions.RunContinuationsAsynchronously);
                notifica.GestionaleAperto += (d, esito) => aperto.TrySetResult(esito);
                // The notice's controls belong to its own thread, so the click is run there
                // through Invoke; the button is found by the data object in its Tag.
                notifica.Invoke(new Action(() => TrovaBottone(notifica, datiGestionale).PerformClick()));
                var esitoApertura = await Entro(aperto.Task);
                Assert.True(esitoApertura.Success, esitoApertura.GetMessage());

                // Waits up to 20 seconds for the call message that the click sends to the
                // gestionale over the pipe.
                Assert.True(ricevuti.TryTake(out var messaggio, TimeSpan.FromSeconds(20)), "messaggio della chiamata non arrivato al gestionale");
                Assert.Equal(TipoMessaggioEnum.RicezioneChiamataVoip, messaggio.Action);
                Assert.Equal("3475550101", messaggio.Dettagli.NumeroChiamante);
                var perGestionale = Assert.Single(messaggio.Dettagli.Anagrafiche);
                Assert.Equal(501, perGestionale.IdAnagrafica);
                Assert.Equal("Giuseppe", perGestionale.Nome);
                Assert.Equal("Ferri", perGestionale.Cognome);

                // The same hand-over from the Windows toast of the call (its JSON payload).
                var comandoToast = Assert.IsType<CApriGestionaleSuChiamataVoip>(CToastCommands.GetCommand(EnumToastActions.ChiamataVoip.ToString()));
                // The payload is the JSON of the same data object the notice button carried, so a
                // second message with the same contact is expected.
                var esitoToast = await Entro(comandoToast.EseguiAsync(Newtonsoft.Json.JsonConvert.SerializeObject(datiGestionale)));
                Assert.True(esitoToast.Success, esitoToast.GetMessage());
                Assert.True(ricevuti.TryTake(out var daToast, TimeSpan.FromSeconds(20)), "messaggio del toast non arrivato al gestionale");
                Assert.Equal(501, Assert.Single(daToast.Dettagli.Anagrafiche).IdAnagrafica);

                // End of the call.
                Assert.NotNull(_centralino.Comando("bye", r => r.Contains("BYE") || r.Contains("CANCEL") || r.Contains("ended")));
                Assert.True(await Attendi(() => notifica.ChiamataTerminata), "fine chiamata non notificata");

                // The call log: the ring and the hand-over, read back by frmLogVoip ("Estrai dati").
                var formLog = SenzaContestoWinForms(() => new TLauncher.frmLogVoip());
                try
                {
                    // The time window covers the last hour and one minute ahead; the caller number
                    // 3475550101 contains "555".
                    formLog.ImpostaFiltri(DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), "555");
                    CResult<List<CLogChiamateVoip>> righe = null;
                    // Polls because the log rows may be written after the call ends; righe keeps
                    // the last result, and its message is read only after Attendi returns, so a
                    // failure shows the last error.
                    Assert.True(await Attendi(async () => (righe = await formLog.EstraiDati()).Success && righe.Data.Count >= 2), righe?.GetMessage());
                    // The ring row carries the caller, the contact ID and the extension.
                    Assert.Contains(righe.Data, r => r.tipo == EnumTipoChiamataVoip.Squillo && r.numero_chiamante == "3475550101" && r.id_anagrafica == 501 && r.interno == "201");
                    // The answer row carries the process ID of the gestionale that received the
                    // call.
                    Assert.Contains(righe.Data, r => r.tipo == EnumTipoChiamataVoip.Risposta && r.id_client == pid.ToString() && r.cognome == "Ferri");
                    Assert.Contains("Ferri", frmLogVoip.GetTestoDettaglio(righe.Data[0]));
                    // The same time window with these filters must return no rows.
                    formLog.ImpostaFiltri(DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), "", "", "Nessuno");
                    Assert.Empty((await formLog.EstraiDati()).Data);
                }
                finally
                {
                    // Disposing the form also runs inside the wrapper, which puts the thread's
                    // context back.
                    SenzaContestoWinForms(() => { formLog.Dispose(); return true; });
                }

                // Close also runs on the notice's thread; afterwards the static reference is
                // expected to go back to null.
                notifica.Invoke(new Action(notifica.Close));
                Assert.True(await Attendi(() => CContestoApplicazione.FormNotificaVoip == null));
            }
            finally
            {
                // The client is disconnected before the VoIP lines close and the pipe server is
                // disposed.
                if (gestionaleInEsecuzione != null) await gestionaleInEsecuzione.Disconnetti();
                modulo.ChiudiTutteLeConnessioniVoip();
                serverPipe.Dispose();
                await Task.Delay(1500);
            }
        }

        [Fact]
        public async Task Chiamata_cercata_nel_database_del_gestionale()
        {
            // The gestionale's archive: two contacts, one of them reached on its mobile, linked to two condominiums.
            string archivio = _pg.NuovoNome("tlvoip_geco");
            // The archive database name comes from the fixture, so each run gets an empty database
            // of its own.
            EseguiSql("postgres", $"CREATE DATABASE {archivio}");
            EseguiSql(archivio, "CREATE TABLE anagrafiche (id integer PRIMARY KEY, nome text, cognome text, ragione_sociale text, telefono text, cellulare text)");
            EseguiSql(archivio, "CREATE TABLE condomini (id integer PRIMARY KEY, nome text, percorso_copertina text)");
            EseguiSql(archivio, "CREATE TABLE condomini_anagrafiche (id_condominio integer, id_anagrafica integer)");
            // Contact 7's mobile is the one the call below comes from; contact 8's numbers match
            // nothing.
            EseguiSql(archivio, "INSERT INTO anagrafiche VALUES (7, 'Anna', 'Costa', '', '06 5550202', '+39 348 555 0202'), (8, 'Marco', 'Neri', '', '06 5550808', '')");
            EseguiSql(archivio, "INSERT INTO condomini VALUES (1, 'Parco dei Pini', ''), (2, 'Via Nomentana 318', '')");
            // Contact 7 is linked to condominiums 1 and 2, and contact 8 only to condominium 2.
            EseguiSql(archivio, "INSERT INTO condomini_anagrafiche VALUES (1, 7), (2, 7), (2, 8)");

            var voip = NuovaLinea("centralino201");
            // With no lookup URL, the contact can only come from the gestionale's own database.
            voip.UrlAPIGetDatiAnagraficiDaNumero = "";
            voip.AzioneChiamataInArrivo = EnumAzioneChiamataVoip.MostraSoloNotifica;
            var (contesto, gestionale) = CreaContesto(voip);
            CGestoreTipiSoftware.Inizializza();
            // A new temporary folder for each run, where the database settings are saved.
            gestionale.CartellaGestionale = Path.Combine(Path.GetTempPath(), "tlvoip_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(gestionale.CartellaGestionale);
            var salvataggio = gestionale.SalvaFileConfigurazioneDB(archivio, PostgresDiProva.Utente, PostgresDiProva.Password, PostgresDiProva.Server, PostgresDiProva.Porta, "");
            Assert.True(salvataggio.Success, salvataggio.GetMessage());
            // The saved settings must read back with the archive's name.
            Assert.Equal(archivio, gestionale.ParametriDB?.Database);

            // This module is given no pipe server, so no message goes to a gestionale.
            var modulo = new CGestoreComunicazioni();
            Imposta(contesto, nameof(CContestoApplicazione.ModuloComunicazioni), modulo);
            try
            {
                await Entro(modulo.StartVoip());
                Assert.Equal(EnumStatoVoip.Online, modulo.GetStatoVoipGlobale());

                // The caller "0039348-5550202" differs from the stored "+39 348 555 0202" only by
                // prefix and separators, and the test expects it to find contact 7.
                Assert.StartsWith("INVITE", _centralino.Comando("call 0039348-5550202 201", r => r.StartsWith("INVITE") || r.Contains("not registered")));
                Assert.True(await Attendi(() => CContestoApplicazione.FormNotificaVoip?.DatiChiamata != null), "nessuna notifica della chiamata");
                var notifica = CContestoApplicazione.FormNotificaVoip;
                var anagrafica = Assert.Single(notifica.DatiChiamata.GetAllAnagrafiche());
                Assert.Equal(7, anagrafica.id);
                // Both condominiums linked to contact 7 are loaded with it and listed in the
                // notice text.
                Assert.Equal(2, anagrafica.condomini.Count);
                Assert.Contains("Anna Costa (Parco dei Pini ,Via Nomentana 318)", notifica.TestoAnagrafiche);
                // MostraSoloNotifica: no gestionale to open.
                Assert.Empty(notifica.GestionaliApribili);

                _centralino.Comando("bye", r => r.Contains("BYE") || r.Contains("CANCEL") || r.Contains("ended"));
                Assert.True(await Attendi(() => notifica.ChiamataTerminata), "fine chiamata non notificata");
                notifica.Invoke(new Action(notifica.Close));
            }
            finally
            {
                modulo.ChiudiTutteLeConnessioniVoip();
                await Task.Delay(1500);
                // Removing the temporary folder may fail; the error is ignored so that it cannot
                // hide the test's own result.
                try { Directory.Delete(gestionale.CartellaGestionale, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void Scelta_voip_mostra_solo_descrizione_interno_e_server()
        {
            // CreaContesto is called only for its side effect on the shared context; its return
            // value is not used.
            var voip = NuovaLinea("centralino201");
            CreaContesto(voip);
            SenzaContestoWinForms(() =>
            {
                // The form is made inside the wrapper so the thread's synchronization context is
                // put back.
                using var form = new frmSceltaVoip();
                form.ImpostaDataSource(new List<CConfigurazioneClientVoip> { voip });
                // The line's password is not among the columns.
                Assert.Equal(new[] { "Descrizione", "NumeroInterno", "Server" }, form.Grid.Columns.Cast<Telerik.WinControls.UI.GridViewColumn>().Select(c => c.FieldName).ToArray());
                // With one line in the source, the selected element is that same object.
                Assert.Same(voip, form.GetElementoSelezionato());
                return true;
            });
        }

        [Fact]
        public async Task Password_sip_errata_stato_fallito()
        {
            // Any password other than "centralino201" makes the registration fail.
            var voip = NuovaLinea("sbagliata");
            var (contesto, _) = CreaContesto(voip);

            // TestVoip tries the line without a module and reports the registration failure
            // through its error code.
            var prova = await Entro(CGestoreComunicazioni.TestVoip(voip));
            Assert.False(prova.Success);
            Assert.Equal(LorbeLor.ErrorCode.RegistrationFailed, prova.ErrorCode);

            var modulo = new CGestoreComunicazioni();
            var stati = new ConcurrentQueue<EnumStatoVoip>();
            modulo.VoipConnectionStateChanged += (s, stato) => stati.Enqueue(stato);
            Imposta(contesto, nameof(CContestoApplicazione.ModuloComunicazioni), modulo);
            try
            {
                await Entro(modulo.StartVoip());
                Assert.Contains(EnumStatoVoip.VoipDisconnesso, stati);
                Assert.DoesNotContain(EnumStatoVoip.VoipConnesso, stati);
                // The client still exists after the failed registration, yet the global state
                // stays Offline.
                Assert.True(modulo.AlmenoUnVoipClient);
                Assert.Equal(EnumStatoVoip.Offline, modulo.GetStatoVoipGlobale());
                // The predicate accepts any line, so this is the first output line after "list".
                Assert.Equal("no extension registered", _centralino.Comando("list", r => true));
            }
            finally
            {
                modulo.ChiudiTutteLeConnessioniVoip();
            }
        }

        /// <summary>
        /// A line for extension 201 on the switchboard fixture's port; only the password changes
        /// between tests.
        /// </summary>
        private CConfigurazioneClientVoip NuovaLinea(string pPassword) => new CConfigurazioneClientVoip
        {
            Descrizione = "Centralino di prova",
            NumeroInterno = "201",
            Server = "127.0.0.1",
            Port = _centralino.Porta.ToString(),
            Login = "201",
            Password = pPassword,
            RegistrationExpiry = 120,
            UrlAPIGetDatiAnagraficiDaNumero = UrlRicercaAnagrafiche,
            AzioneChiamataInArrivo = EnumAzioneChiamataVoip.ApriGestionale,
        };

        /// <summary>
        /// The application context of a run signed in with one account, whose only gestionale is linked to the line
        /// (what the settings and the login give at the start).
        /// </summary>
        private static (CContestoApplicazione, CConfigurazioneGestionale) CreaContesto(CConfigurazioneClientVoip pVoip)
        {
            // Reuses the context of the process when one exists, else creates it.
            var contesto = CContestoApplicazione.GetInstance() ?? CContestoApplicazione.Crea(new COpzioniDiAvvio());
            // Clears any notice left over from an earlier test so the polls below see only this
            // test's call.
            CContestoApplicazione.FormNotificaVoip = null;
            var configurazione = new CConfigurazione
            {
                TemaDistributore = new CTemaDistributore { Brand = EnumBrandSoftware.DalriNixLab, Nome = "Launcher di prova" },
                GestioneUtenti = new CGestioneUtenti(),
            };
            // The context is given a new configuration on each call, replacing the one set by any
            // earlier test.
            Imposta(contesto, nameof(CContestoApplicazione.Configurazione), configurazione);
            // No main window in these tests: the call notice gets a thread of its own (as before the main window exists).
            Imposta(contesto, nameof(CContestoApplicazione.FormPrincipale), null);

            var gestionale = new CConfigurazioneGestionale { Descrizione = "Geco di prova", TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab };
            configurazione.ListaConfigurazioniGestionali.Add(gestionale);
            configurazione.ListaVoipConfig.Add(pVoip);
            var utente = new CUtente { Login = "voip.prova", Nome = "Prova" };
            // The line is linked to the gestionale through the user's options for it, by the
            // line's ID as text.
            utente.GetOpzioniGestionale(gestionale).IdConfigurazioneVoipAssociata = pVoip.Id.ToString();
            configurazione.ListaAccountLicenza.Add(utente);
            // Signs in the one account; the two asserts check that it is active and that the line
            // leads back to the gestionale.
            configurazione.GestioneUtenti.SetLoginAccountAttivo(utente.Login);
            Assert.Same(utente, configurazione.GestioneUtenti.AccountAttivo);
            Assert.Equal(new[] { gestionale }, utente.GetGestionaliAssociatiVoip(pVoip));
            return (contesto, gestionale);
        }

        /// <summary>
        /// Runs pAzione (making or disposing a window on the test's thread) and puts back the thread's
        /// synchronization context, which WinForms replaces with one that needs a message loop: without it the
        /// test's next awaits would never resume.
        /// </summary>
        private static T SenzaContestoWinForms<T>(Func<T> pAzione)
        {
            // Keeps the current context so it can be restored even when pAzione throws.
            var contesto = SynchronizationContext.Current;
            try
            {
                return pAzione();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(contesto);
            }
        }

        /// <summary>The context's settings and pipe module are set by its start-up; here they are given directly.</summary>
        private static void Imposta(CContestoApplicazione pContesto, string pProprieta, object pValore) =>
            typeof(CContestoApplicazione).GetProperty(pProprieta, BindingFlags.Instance | BindingFlags.Public).SetValue(pContesto, pValore);

        /// <summary>
        /// Each statement opens its own connection to the named database, which is closed when the
        /// method returns.
        /// </summary>
        private static void EseguiSql(string pDatabase, string pSql)
        {
            using var connessione = new Npgsql.NpgsqlConnection(PostgresDiProva.ConnectionString(pDatabase));
            connessione.Open();
            using var comando = new Npgsql.NpgsqlCommand(pSql, connessione);
            comando.ExecuteNonQuery();
        }

        /// <summary>
        /// Depth-first search of the control tree for the button whose Tag is the very same object;
        /// returns null when there is none.
        /// </summary>
        private static Button TrovaBottone(Control pContenitore, CDatiTrovatiPerGestionale pDati)
        {
            foreach (Control figlio in pContenitore.Controls)
            {
                if (figlio is Button b && ReferenceEquals(b.Tag, pDati)) return b;
                var trovato = TrovaBottone(figlio, pDati);
                if (trovato != null) return trovato;
            }
            return null;
        }

        /// <summary>
        /// Wraps a synchronous condition as a task so both overloads share one polling loop.
        /// </summary>
        private static Task<bool> Attendi(Func<bool> pCondizione, int pSecondi = 20) => Attendi(() => Task.FromResult(pCondizione()), pSecondi);

        /// <summary>
        /// Checks the condition every 100 ms until the deadline, then once more, so a condition
        /// that becomes true at the very end still counts; with the default 20 seconds that is
        /// about 200 checks.
        /// </summary>
        private static async Task<bool> Attendi(Func<Task<bool>> pCondizione, int pSecondi = 20)
        {
            var fine = DateTime.Now.AddSeconds(pSecondi);
            while (DateTime.Now < fine)
            {
                if (await pCondizione()) return true;
                await Task.Delay(100);
            }
            return await pCondizione();
        }

        /// <summary>
        /// If the delay ends first, Assert.Same fails and the task is left running; otherwise
        /// awaiting the task returns its result or rethrows its exception.
        /// </summary>
        private static async Task<T> Entro<T>(Task<T> pTask, int pSecondi = 45)
        {
            Assert.Same(pTask, await Task.WhenAny(pTask, Task.Delay(TimeSpan.FromSeconds(pSecondi))));
            return await pTask;
        }

        /// <summary>
        /// The same time limit for a task with no result.
        /// </summary>
        private static async Task Entro(Task pTask, int pSecondi = 45)
        {
            Assert.Same(pTask, await Task.WhenAny(pTask, Task.Delay(TimeSpan.FromSeconds(pSecondi))));
            await pTask;
        }
    }
}
