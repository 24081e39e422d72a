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
        public const string Nome = "ContestoApplicazione";
    }

    /// <summary>
    /// The SIP switchboard stand-in (stubs/SipCentralino) started for the tests on free ports of 127.0.0.1 (so that
    /// an instance started by start.sh on 5060 is left alone); its commands go to its standard input.
    /// </summary>
    public sealed class CentralinoDiProva : IDisposable
    {
        private readonly Process _processo;
        private readonly BlockingCollection<string> _righe = new BlockingCollection<string>();

        public int Porta { get; }

        public CentralinoDiProva()
        {
            string radice = RadiceRepository.Trova();
            string progetto = Path.Combine(radice, "stubs", "SipCentralino", "SipCentralino.csproj");
            string dll = Path.Combine(radice, "stubs", "SipCentralino", "bin", "Debug", "net10.0", "SipCentralino.dll");
            if (!File.Exists(dll))
            {
                Assert.Equal(0, Esegui("dotnet", $"build \"{progetto}\" -nologo -v q"));
            }
            Porta = PortaLibera(SocketType.Dgram, ProtocolType.Udp);
            int controllo = PortaLibera(SocketType.Stream, ProtocolType.Tcp);
            _processo = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {Porta} --control {controllo}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _processo.OutputDataReceived += (s, e) => { if (e.Data != null) _righe.Add(e.Data); };
            _processo.ErrorDataReceived += (s, e) => { if (e.Data != null) _righe.Add(e.Data); };
            _processo.BeginOutputReadLine();
            _processo.BeginErrorReadLine();
            Assert.True(AttendiRiga(r => r.StartsWith("SIP switchboard stand-in"), 60), "il centralino di prova non è partito");
        }

        /// <summary>Sends a command (call, bye, cancel, list) and returns the first output line that pAttesa accepts.</summary>
        public string Comando(string pComando, Func<string, bool> pAttesa, int pSecondi = 10)
        {
            while (_righe.TryTake(out _)) { }
            _processo.StandardInput.WriteLine(pComando);
            _processo.StandardInput.Flush();
            string trovata = null;
            AttendiRiga(r => { if (pAttesa(r)) { trovata = r; return true; } return false; }, pSecondi);
            return trovata;
        }

        private bool AttendiRiga(Func<string, bool> pCondizione, int pSecondi)
        {
            var fine = DateTime.Now.AddSeconds(pSecondi);
            while (DateTime.Now < fine)
            {
                if (_righe.TryTake(out var riga, 200) && pCondizione(riga)) return true;
            }
            return false;
        }

        private static int PortaLibera(SocketType pTipo, ProtocolType pProtocollo)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, pTipo, pProtocollo);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        internal static int Esegui(string pProgramma, string pArgomenti)
        {
            using var processo = Process.Start(new ProcessStartInfo(pProgramma, pArgomenti) { UseShellExecute = false });
            processo.WaitForExit(300000);
            return processo.ExitCode;
        }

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

    internal static class RadiceRepository
    {
        /// <summary>The folder of TLauncher.sln: above the test program, else above this source file.</summary>
        public static string Trova([CallerFilePath] string pFileSorgente = "")
        {
            foreach (var inizio in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(pFileSorgente) })
            {
                for (var cartella = new DirectoryInfo(inizio); cartella != null; cartella = cartella.Parent)
                {
                    if (File.Exists(Path.Combine(cartella.FullName, "TLauncher.sln"))) return cartella.FullName;
                }
            }
            throw new DirectoryNotFoundException("TLauncher.sln non trovato");
        }
    }

    /// <summary>
    /// Job K: the launcher's VoIP line registers on the switchboard stand-in, an incoming call is looked up on the
    /// stand-in REST server (127.0.0.1:5080), shown in the call notice and handed to the linked gestionale over the
    /// launcher's pipe; the call is written to the VoIP-log database and read back by frmLogVoip; a wrong password
    /// gives the failed state.
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class VoipTests : IClassFixture<CentralinoDiProva>, IClassFixture<PostgresDiProva>
    {
        private const string UrlRicercaAnagrafiche = "http://127.0.0.1:5080/anagrafiche/telefono";

        private readonly CentralinoDiProva _centralino;
        private readonly PostgresDiProva _pg;

        public VoipTests(CentralinoDiProva pCentralino, PostgresDiProva pPg)
        {
            _centralino = pCentralino;
            _pg = pPg;
        }

        [Fact]
        public async Task Chiamata_da_numero_noto_notifica_e_messaggio_al_gestionale()
        {
            AvviaServerRestSeServe();
            string dbLog = _pg.NuovoNome("tlvoip_log");
            Assert.True((await new CDatabase(PostgresDiProva.ConnectionString("postgres")).CreaDbVoipLog(dbLog)).Success);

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
            var campoServer = typeof(CGestoreComunicazioni).GetField("_namedPipeServer", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.NotNull(campoServer);
            campoServer.SetValue(modulo, serverPipe);
            var stati = new ConcurrentQueue<EnumStatoVoip>();
            modulo.VoipConnectionStateChanged += (s, stato) => stati.Enqueue(stato);
            Imposta(contesto, nameof(CContestoApplicazione.ModuloComunicazioni), modulo);
            CNamedPipesClient gestionaleInEsecuzione = null;
            try
            {
                // Start: the pipe server and the account's VoIP lines.
                Assert.True(serverPipe.AvviaServer().IsOk);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "1 178\n");
                await Entro(modulo.StartVoip());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "2 179\n");
                Assert.True(await Attendi(() => modulo.GetStatoVoipGlobale() == EnumStatoVoip.Online), "linea non registrata");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "3 180\n");
                Assert.Contains(EnumStatoVoip.VoipConnesso, stati);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "4 181\n");

                // Stop and restart of the line.
                modulo.ChiudiTutteLeConnessioniVoip();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "5 184\n");
                Assert.False(modulo.AlmenoUnVoipClient);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "6 185\n");
                Assert.Equal(EnumStatoVoip.Offline, modulo.GetStatoVoipGlobale());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "7 186\n");
                await Task.Delay(1500);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "8 187\n");
                await modulo.StartVoip();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "9 188\n");
                Assert.Equal(EnumStatoVoip.Online, modulo.GetStatoVoipGlobale());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "10 189\n");
                Assert.NotNull(_centralino.Comando("list", r => r.StartsWith("201 ")));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "11 190\n");

                // The gestionale linked to the line runs and is connected to the launcher's pipe.
                gestionaleInEsecuzione = new CNamedPipesClient(nomePipe, Guid.NewGuid());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "12 193\n");
                var ricevuto = new TaskCompletionSource<CMessaggioRicezioneChiamataVoip>(TaskCreationOptions.RunContinuationsAsynchronously);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "13 194\n");
                gestionaleInEsecuzione.OnRicezioneMessaggio += m => { if (m is CMessaggioRicezioneChiamataVoip c) ricevuto.TrySetResult(c); };
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "14 195\n");
                Assert.True((await gestionaleInEsecuzione.Connetti()).IsOk);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "15 196\n");
                int pid = Process.GetCurrentProcess().Id;
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "16 197\n");
                Assert.True(await Attendi(() => modulo.NamedPipesServer.CheckIfClientIsConnected(pid)));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "17 198\n");
                contesto.AggiungiAGestionaliInEsecuzione(new CIstanzaGestionale { ProcessID = pid, ConfigId = gestionale.Id });
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "18 199\n");

                // A call from Giuseppe Ferri's mobile (anagrafiche.json of the stand-in server).
                Assert.StartsWith("INVITE", _centralino.Comando("call 3475550101 201", r => r.StartsWith("INVITE") || r.Contains("not registered")));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "19 202\n");
                Assert.True(await Attendi(() => CContestoApplicazione.FormNotificaVoip?.DatiChiamata != null), "nessuna notifica della chiamata");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "20 203\n");
                var notifica = CContestoApplicazione.FormNotificaVoip;
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "21 204\n");
                Assert.Equal("3475550101", notifica.DatiChiamata.Chiamante.Numero);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "22 205\n");
                var anagrafica = Assert.Single(notifica.DatiChiamata.GetAllAnagrafiche());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "23 206\n");
                Assert.Equal(501, anagrafica.id);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "24 207\n");
                Assert.Contains("Giuseppe Ferri", notifica.TestoAnagrafiche);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "25 208\n");
                Assert.StartsWith("3475550101", notifica.TestoChiamante);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "26 209\n");
                Assert.Contains(modulo.LogChiamateVoip, r => r.NumeroChiamante == "3475550101" && r.NomeChiamante.Contains("Giuseppe Ferri"));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "27 210\n");

                // The user opens the call in the gestionale: its button on the notice.
                var datiGestionale = Assert.Single(notifica.GestionaliApribili);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "28 213\n");
                Assert.Equal(gestionale.GestionaleGuid, datiGestionale.GestionaleID);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "29 214\n");
                var aperto = new TaskCompletionSource<CResult<bool>>(TaskCreationOptions.RunContinuationsAsynchronously);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "30 215\n");
                notifica.GestionaleAperto += (d, esito) => aperto.TrySetResult(esito);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "31 216\n");
                notifica.Invoke(new Action(() => TrovaBottone(notifica, datiGestionale).PerformClick()));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "32 217\n");
                var esitoApertura = await Entro(aperto.Task);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "33 218\n");
                Assert.True(esitoApertura.Success, esitoApertura.GetMessage());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "34 219\n");

                var messaggio = await Entro(ricevuto.Task);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "35 221\n");
                Assert.Equal(TipoMessaggioEnum.RicezioneChiamataVoip, messaggio.Action);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "36 222\n");
                Assert.Equal("3475550101", messaggio.Dettagli.NumeroChiamante);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "37 223\n");
                var perGestionale = Assert.Single(messaggio.Dettagli.Anagrafiche);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "38 224\n");
                Assert.Equal(501, perGestionale.IdAnagrafica);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "39 225\n");
                Assert.Equal("Giuseppe", perGestionale.Nome);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "40 226\n");
                Assert.Equal("Ferri", perGestionale.Cognome);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "41 227\n");

                // End of the call.
                Assert.NotNull(_centralino.Comando("bye", r => r.Contains("BYE") || r.Contains("CANCEL") || r.Contains("ended")));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "42 230\n");
                Assert.True(await Attendi(() => notifica.ChiamataTerminata), "fine chiamata non notificata");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "43 231\n");

                // The call log: the ring and the hand-over, read back by frmLogVoip ("Estrai dati").
                using var formLog = new TLauncher.frmLogVoip();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "44 234\n");
                formLog.ImpostaFiltri(DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), "555");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "45 235\n");
                CResult<List<CLogChiamateVoip>> righe = null;
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "46 236\n");
                Assert.True(await Attendi(async () => (righe = await formLog.EstraiDati()).Success && righe.Data.Count >= 2), righe?.GetMessage());
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "47 237\n");
                Assert.Contains(righe.Data, r => r.tipo == EnumTipoChiamataVoip.Squillo && r.numero_chiamante == "3475550101" && r.id_anagrafica == 501 && r.interno == "201");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "48 238\n");
                Assert.Contains(righe.Data, r => r.tipo == EnumTipoChiamataVoip.Risposta && r.id_client == pid.ToString() && r.cognome == "Ferri");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "49 239\n");
                Assert.Contains("Ferri", frmLogVoip.GetTestoDettaglio(righe.Data[0]));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "50 240\n");
                formLog.ImpostaFiltri(DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), "", "", "Nessuno");
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "51 241\n");
                Assert.Empty((await formLog.EstraiDati()).Data);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "52 242\n");

                notifica.Invoke(new Action(notifica.Close));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "53 244\n");
                Assert.True(await Attendi(() => CContestoApplicazione.FormNotificaVoip == null));
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "54 245\n");
            }
            finally
            {
                if (gestionaleInEsecuzione != null) await gestionaleInEsecuzione.Disconnetti();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "55 249\n");
                modulo.ChiudiTutteLeConnessioniVoip();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "56 250\n");
                serverPipe.Dispose();
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "57 251\n");
                await Task.Delay(1500);
                System.IO.File.AppendAllText("/tmp/voiptrace.txt", "58 252\n");
            }
        }

        [Fact]
        public async Task Password_sip_errata_stato_fallito()
        {
            var voip = NuovaLinea("sbagliata");
            var (contesto, _) = CreaContesto(voip);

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
                Assert.True(modulo.AlmenoUnVoipClient);
                Assert.Equal(EnumStatoVoip.Offline, modulo.GetStatoVoipGlobale());
                Assert.Equal("no extension registered", _centralino.Comando("list", r => true));
            }
            finally
            {
                modulo.ChiudiTutteLeConnessioniVoip();
            }
        }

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
            var contesto = CContestoApplicazione.Crea(new COpzioniDiAvvio());
            CContestoApplicazione.FormNotificaVoip = null;
            var configurazione = new CConfigurazione
            {
                TemaDistributore = new CTemaDistributore { Brand = EnumBrandSoftware.DalriNixLab, Nome = "Launcher di prova" },
                GestioneUtenti = new CGestioneUtenti(),
            };
            Imposta(contesto, nameof(CContestoApplicazione.Configurazione), configurazione);

            var gestionale = new CConfigurazioneGestionale { Descrizione = "Geco di prova", TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab };
            configurazione.ListaConfigurazioniGestionali.Add(gestionale);
            configurazione.ListaVoipConfig.Add(pVoip);
            var utente = new CUtente { Login = "voip.prova", Nome = "Prova" };
            utente.GetOpzioniGestionale(gestionale).IdConfigurazioneVoipAssociata = pVoip.Id.ToString();
            configurazione.ListaAccountLicenza.Add(utente);
            configurazione.GestioneUtenti.SetLoginAccountAttivo(utente.Login);
            Assert.Same(utente, configurazione.GestioneUtenti.AccountAttivo);
            Assert.Equal(new[] { gestionale }, utente.GetGestionaliAssociatiVoip(pVoip));
            return (contesto, gestionale);
        }

        /// <summary>The context's settings and pipe module are set by its start-up; here they are given directly.</summary>
        private static void Imposta(CContestoApplicazione pContesto, string pProprieta, object pValore) =>
            typeof(CContestoApplicazione).GetProperty(pProprieta, BindingFlags.Instance | BindingFlags.Public).SetValue(pContesto, pValore);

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

        /// <summary>The stand-in REST server answers on 127.0.0.1:5080, started by its script when it does not.</summary>
        private static void AvviaServerRestSeServe()
        {
            if (ServerRestRaggiungibile()) return;
            string script = Path.Combine(RadiceRepository.Trova(), "stubs", "servers", "run.sh");
            Assert.Equal(0, CentralinoDiProva.Esegui("bash", $"\"{script}\""));
            Assert.True(ServerRestRaggiungibile(), "server REST di prova non raggiungibile su 127.0.0.1:5080");
        }

        private static bool ServerRestRaggiungibile()
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync("127.0.0.1", 5080).Wait(2000) && client.Connected;
            }
            catch (Exception) { return false; }
        }

        private static Task<bool> Attendi(Func<bool> pCondizione, int pSecondi = 20) => Attendi(() => Task.FromResult(pCondizione()), pSecondi);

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

        private static async Task<T> Entro<T>(Task<T> pTask, int pSecondi = 45)
        {
            Assert.Same(pTask, await Task.WhenAny(pTask, Task.Delay(TimeSpan.FromSeconds(pSecondi))));
            return await pTask;
        }

        private static async Task Entro(Task pTask, int pSecondi = 45)
        {
            Assert.Same(pTask, await Task.WhenAny(pTask, Task.Delay(TimeSpan.FromSeconds(pSecondi))));
            await pTask;
        }
    }
}
