using System.Net.Sockets;
using System.Reflection;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.Applicazione.API;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using Xunit;

// The launcher's context is one per process: the test classes share it, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TLauncher.Tests
{
    /// <summary>The launcher's context loaded as the start loads it, pointed at the stand-in REST server on 127.0.0.1:5080.</summary>
    internal static class ContestoDiProva
    {
        /// <summary>
        /// The URLs of the loaded environment are set to this address, and the reachability check
        /// dials the same host and port.
        /// </summary>
        public const string UrlServer = "http://127.0.0.1:5080/";

        /// <summary>
        /// Any test may call this: only the first call in the process loads the settings, while
        /// every call sets the URLs again and repeats the server check.
        /// </summary>
        public static CContestoApplicazione Assicura()
        {
            // XDG_CONFIG_HOME is given a new folder under the temp path only when it is unset.
            // This happens before the context is created or loaded, so the whole process sees one
            // value.
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "tlauncher-test-" + Guid.NewGuid().ToString("N")));
            // Reuses the context another test class already made; a new one with default start
            // options is created only when none exists.
            var app = CContestoApplicazione.GetInstance() ?? CContestoApplicazione.Crea(new COpzioniDiAvvio());
            // A null Configurazione means the settings were never loaded: the theme is put in
            // place first, and a failed load stops the test with its message.
            if (app.Configurazione == null)
            {
                AssicuraTema();
                var esito = app.CaricaConfigurazione();
                Assert.True(esito.Success, esito.GetMessage());
            }
            var ambiente = app.Configurazione.Ambiente;
            // Chained assignment: all four URLs get UrlServer, whatever the settings file held.
            ambiente.UrlOAuth = ambiente.UrlServerApiCrm = ambiente.UrlServerApiAggiornamenti = ambiente.UrlDownloadInstallazioni = UrlServer;
            AvviaServerSeServe();
            return app;
        }

        /// <summary>The start reads the theme (tema.json, the images) beside the program: here the program is the test host.</summary>
        public static void AssicuraTema()
        {
            // Here ExecutablePath is the test host, so Tema is looked for beside it. The copy from
            // the output folder happens only when that folder is missing.
            string tema = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Tema");
            if (!Directory.Exists(tema)) CopiaCartella(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tema"), tema);
        }

        /// <summary>
        /// Copies the files with overwrite, then recurses into each subfolder, so the destination
        /// mirrors the whole tree.
        /// </summary>
        private static void CopiaCartella(string pOrigine, string pDestinazione)
        {
            Directory.CreateDirectory(pDestinazione);
            foreach (string file in Directory.GetFiles(pOrigine)) File.Copy(file, Path.Combine(pDestinazione, Path.GetFileName(file)), true);
            foreach (string cartella in Directory.GetDirectories(pOrigine)) CopiaCartella(cartella, Path.Combine(pDestinazione, Path.GetFileName(cartella)));
        }

        /// <summary>Starts the stand-in REST server with its run.sh when nothing answers on 127.0.0.1:5080.</summary>
        public static void AvviaServerSeServe()
        {
            if (Raggiungibile()) return;
            // The script path is quoted so spaces survive. The call waits for the script to exit,
            // so the script has to leave the server running and return.
            var processo = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash",
                $"\"{Path.Combine(RadiceRepository.Trova(), "stubs", "servers", "run.sh")}\"") { UseShellExecute = false });
            processo.WaitForExit();
            Assert.True(Raggiungibile(), "server REST di prova non raggiungibile su 127.0.0.1:5080");
        }

        /// <summary>
        /// A TCP connect that does not finish within 2000 ms makes Wait return false, and a refused
        /// connect throws; the catch turns that into false.
        /// </summary>
        private static bool Raggiungibile()
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync("127.0.0.1", 5080).Wait(2000) && client.Connected;
            }
            catch (Exception) { return false; }
        }
    }

    /// <summary>The settings of the start, and the login of frmLogin against the stand-in sign-in server.</summary>
    public class AvvioTests
    {
        /// <summary>
        /// doLoginAsync is static and non-public, so it is found by reflection. Called with the CRM
        /// API helper and a request, it returns a delegate, and invoking that delegate yields the
        /// task.
        /// </summary>
        private static async Task<DalriNixCommon.CEsitoOperazione> Accedi(string pLogin, string pPassword)
        {
            // frmLogin's own login step, as its Accedi button runs it.
            var doLogin = typeof(frmLogin).GetMethod("doLoginAsync", BindingFlags.NonPublic | BindingFlags.Static);
            var richiesta = new CReqLogin { mail = pLogin, password = pPassword, chiave_segreta = CContestoApplicazione.GetInstance().ChiaveSegreta, clienti_ids = new List<int>() };
            var lavoro = (Delegate)doLogin.Invoke(null, new object[] { CApiServerFactory.getCrmApiHelper(), richiesta });
            var compito = (Task)lavoro.DynamicInvoke();
            await compito;
            // The task's generic result type is unknown at compile time, so Result is read by
            // reflection and cast to the outcome.
            return (DalriNixCommon.CEsitoOperazione)compito.GetType().GetProperty("Result").GetValue(compito);
        }

        private static object Proprieta(object pOggetto, string pNome) => pOggetto.GetType().GetProperty(pNome).GetValue(pOggetto);

        [Fact]
        public void SettingsAreSavedAndReadBackWithTheAccountPasswordEncrypted()
        {
            var app = ContestoDiProva.Assicura();
            Assert.Equal(TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab, app.Configurazione.TemaDistributore.Brand);
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(new CUtente { Login = "prova@esempio.example", Password = "Segreta.123" });
            app.Configurazione.TimeoutConnectGecoDB = 4321;
            // Save writes configurazione.json in the launcher's user folder, which is the file
            // read back below.
            app.Configurazione.Save();

            string file = Path.Combine(TLauncher.varie.CUtility.GetPercorsoCartellaUtenteLauncher(), "configurazione.json");
            // The plain password must not appear in the saved text, yet the reload below must
            // return it unchanged.
            Assert.DoesNotContain("Segreta.123", File.ReadAllText(file));
            var riletta = CConfigurazione.Load();
            // 4321 marks that the reloaded settings are the ones just saved; the URL check shows
            // that the environment set by Assicura was saved too.
            Assert.Equal(4321, riletta.TimeoutConnectGecoDB);
            Assert.Equal("Segreta.123", Assert.Single(riletta.ListaAccountLicenza).Password);
            Assert.Equal(ContestoDiProva.UrlServer, riletta.Ambiente.UrlOAuth);
        }

        [Fact]
        public async Task LoginAcceptsTheRightPasswordRefusesAWrongOneAndFallsBackOfflineToSavedAccounts()
        {
            var app = ContestoDiProva.Assicura();

            var riuscito = await Accedi("mario.rossi@studiorossi.example", "Rossi.2025");
            Assert.False(riuscito.IsErrore, riuscito.descrizione);
            var risposta = (TLauncher.API.moduli.crm.risposte.CResLogin)Proprieta(riuscito.datoAggiuntivo, "ApiResult");
            // The accepted reply is turned into the account object, which must carry an access
            // token.
            var account = CGestioneUtenti.OttieniOggettoUtenteDaLogin("mario.rossi@studiorossi.example", "Rossi.2025", true, risposta).Data;
            Assert.Equal("mario.rossi@studiorossi.example", account.Login);
            Assert.False(string.IsNullOrEmpty(account.access_token));

            var errato = await Accedi("mario.rossi@studiorossi.example", "sbagliata");
            Assert.True(errato.IsErrore);
            // A wrong password gives an error whose text begins with "Accesso non riuscito".
            Assert.StartsWith("Accesso non riuscito", errato.descrizione);

            // With the sign-in server out of reach, a saved account still signs in with its saved password.
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(account);
            string url = app.Configurazione.Ambiente.UrlOAuth;
            // Port 9 on loopback is not expected to answer, so the sign-in server is out of reach.
            // The URL is restored in finally because the context is shared.
            app.Configurazione.Ambiente.UrlOAuth = "http://127.0.0.1:9/";
            try
            {
                // The upper-case login still matches the saved account, so the offline comparison
                // ignores case.
                var offline = await Accedi("MARIO.ROSSI@studiorossi.example", "Rossi.2025");
                Assert.False(offline.IsErrore, offline.descrizione);
                Assert.True((bool)Proprieta(offline.datoAggiuntivo, "Offline"));
                Assert.True((await Accedi("mario.rossi@studiorossi.example", "altra")).IsErrore);
            }
            finally
            {
                app.Configurazione.Ambiente.UrlOAuth = url;
            }
        }

        [Fact]
        public void ABrokenSettingsFileGivesTheLoadingErrorThatTheStartShows()
        {
            ContestoDiProva.Assicura();
            string file = Path.Combine(TLauncher.varie.CUtility.GetPercorsoCartellaUtenteLauncher(), "configurazione.json");
            // The current file is kept in memory and written back in finally, so later tests load
            // valid settings.
            string salvato = File.ReadAllText(file);
            // Truncated JSON with the value after the key missing.
            File.WriteAllText(file, "{ \"TimeoutConnectGecoDB\": ");
            try
            {
                // As Program.Main does: a new context, whose settings are not read yet, loads the file.
                var esito = CContestoApplicazione.Crea(new COpzioniDiAvvio()).CaricaConfigurazione();
                Assert.True(esito.Failure);
            }
            finally
            {
                File.WriteAllText(file, salvato);
            }
        }
    }
}
