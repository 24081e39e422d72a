using System.Diagnostics;
using System.Net;
using Npgsql;
using TLauncher.Configurazione;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// Updates against the stand-in REST server (stubs/servers): a gestionale updated from one version to the next, and
    /// the launcher's self-update check. STANDIN_URL names another address of the server (as run.sh reads it).
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class AggiornamentiTests : IClassFixture<PostgresDiProva>
    {
        private readonly PostgresDiProva _pg;

        public AggiornamentiTests(PostgresDiProva pPg) => _pg = pPg;

        /// <summary>
        /// The STANDIN_URL environment variable overrides the default address. Contesto uses the
        /// same value for both the update API and the download location.
        /// </summary>
        private static string UrlServer => Environment.GetEnvironmentVariable("STANDIN_URL") ?? "http://127.0.0.1:5080/";

        /// <summary>The launcher's context with the DalriNixLab theme and its update servers at the stand-in (started when it does not answer).</summary>
        private static CContestoApplicazione Contesto()
        {
            // Reuses the context another test may have created, so the configuration is replaced
            // only when it has another brand.
            var app = CContestoApplicazione.GetInstance() ?? CContestoApplicazione.Crea(new COpzioniDiAvvio());
            if (app.Configurazione?.TemaDistributore?.Brand != EnumBrandSoftware.DalriNixLab)
            {
                var configurazione = new CConfigurazione { GestioneUtenti = new CGestioneUtenti() };
                configurazione.TemaDistributore = new CTemaDistributore { Brand = EnumBrandSoftware.DalriNixLab, Nome = "Launcher di prova" };
                configurazione.Ambiente.Inizializza(EnumBrandSoftware.DalriNixLab, AmbienteEnum.Produzione);
                typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.Configurazione)).SetValue(app, configurazione);
            }
            if (CGestoreTipiSoftware.SoftwareGestiti.Count == 0) CGestoreTipiSoftware.Inizializza();
            // The URLs are set on every call, so the server address always wins over what the
            // configuration held.
            app.Configurazione.Ambiente.UrlServerApiAggiornamenti = app.Configurazione.Ambiente.UrlDownloadInstallazioni = UrlServer;

            if (!Risponde())
            {
                using var avvio = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(RadiceRepository.Trova(), "stubs", "servers", "run.sh")}\"") { UseShellExecute = false });
                // Waits up to 300000 ms, five minutes, for the start script to exit, then requires
                // an answer.
                avvio.WaitForExit(300_000);
                Assert.True(Risponde(), "server REST di prova non raggiungibile su " + UrlServer);
            }
            return app;
        }

        private static bool Risponde()
        {
            // Any HTTP answer, even an error status, means the server is up. Only a failure with
            // no response counts as down, and non-web exceptions propagate.
            try { new WebClient().DownloadString(UrlServer); return true; }
            catch (WebException ex) { return ex.Response != null; }
        }

        [Fact]
        public async Task UpdateFromOneVersionToTheNextPutsTheNewFilesInTheGestionaleFolder()
        {
            var app = Contesto();
            // The archive is already at 5.2.0.0 (another workstation updated it): this PC needs only the files.
            string db = _pg.CreaDatabaseConRighe();
            using (var connessione = new NpgsqlConnection(PostgresDiProva.ConnectionString(db)))
            {
                connessione.Open();
                new NpgsqlCommand("CREATE TABLE parametri (gruppo text, nome_proprieta text, valore_stringa text, valore_data timestamp); " +
                    "INSERT INTO parametri VALUES ('VERSIONE', 'VersioneAttualeDB', '5.2.0.0', now())", connessione).ExecuteNonQuery();
            }
            string cartella = Path.Combine(Path.GetTempPath(), "tlauncher_agg_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(cartella, "Modelli"));
            File.WriteAllText(Path.Combine(cartella, "versione.txt"), "5.1.3.0");
            File.WriteAllText(Path.Combine(cartella, "Modelli", "convocazione.txt"), "modello della 5.1.3.0");
            // A random Id from 9000 to 9999 keeps this entry apart from gestionali already in the
            // list; the finally block removes it.
            var gestionale = new CConfigurazioneGestionale
            {
                Id = 9000 + new Random().Next(1000), Descrizione = "GecoMax di prova", CartellaGestionale = cartella,
                TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
            };
            Assert.True(gestionale.Software.SalvaFileConfigurazioneDB(gestionale, db, PostgresDiProva.Utente, PostgresDiProva.Password,
                PostgresDiProva.Server, PostgresDiProva.Porta, CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE).Success);
            app.Configurazione.ListaConfigurazioniGestionali.Add(gestionale);
            try
            {
                // The version of the executable is given by hand, and DB info plus the
                // DatiDisponibili state are set before the update check reads the row.
                var riga = new CDataRowGestionali(gestionale) { VersioneEseguibile = "5.1.3.0" };
                var datiDb = await riga.CompletaConInfoProvenientiDalDB();
                Assert.True(datiDb.IsOk, datiDb.descrizione);
                riga.ImpostaStato(EnumStatoDatiGestionale.DatiDisponibili);

                var gestione = new CGestioneAggiornamenti(CancellationToken.None);
                var verifica = await gestione.VerificaAggiornamentiGestionale(riga);
                Assert.True(verifica.Success, verifica.GetMessage());
                Assert.Equal(EnumTipoAggiornamento.AggiornamentoDisponibile, riga.DatiAggiornamento.StatoAggiornamento);
                Assert.Equal(new Version(5, 2, 0, 0), riga.DatiAggiornamento.VersioneDisponibile);

                var esito = await gestione.EffettuaAggiornamento(new List<CDataRowGestionali> { riga });
                Assert.True(esito.Success, esito.GetMessage());
                string versioneServer = Path.Combine(RadiceRepository.Trova(), "stubs", "servers", "data", "aggiornamenti", "dalrinix", "1", "5.2.0.0");
                foreach (var file in Directory.GetFiles(versioneServer, "*", SearchOption.AllDirectories))
                    Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(cartella, file.Substring(versioneServer.Length + 1))));
                Assert.Null(riga.DatiAggiornamento.VersioneScelta);
            }
            finally
            {
                app.Configurazione.ListaConfigurazioniGestionali.Remove(gestionale);
                try { Directory.Delete(cartella, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void OnlyANewerMajorOrMinorDatabaseVersionAsksEveryWorkstationToUpdate()
        {
            // Only the third version part differs here, so no workstation-wide update is needed.
            // The minor change from 1 to 2 below requires one.
            Assert.False(CVersionsHelper.VerificaSeRichiedeAggiornamentoTuttiPC(new Version(5, 1, 0, 0), new Version(5, 1, 3, 0)));
            Assert.True(CVersionsHelper.VerificaSeRichiedeAggiornamentoTuttiPC(new Version(5, 1, 3, 0), new Version(5, 2, 0, 0)));
        }

        [Fact]
        public void SelfUpdateCheckFindsANewerLauncherVersion()
        {
            var app = Contesto();
            AutoUpdaterDotNET.UpdateInfoEventArgs trovato = null;
            AutoUpdaterDotNET.CheckForUpdateEventHandler gestore = a => trovato = a;
            // Synchronous makes Start run the check and raise CheckForUpdateEvent before
            // returning, so trovato is set when the asserts run.
            AutoUpdaterDotNET.AutoUpdater.Synchronous = true;
            AutoUpdaterDotNET.AutoUpdater.InstalledVersion = CUtility.GetVersioneLauncher();
            AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += gestore;
            try
            {
                // The feed the launcher's VerificaEdEseguiAggiornamentiLauncher reads.
                AutoUpdaterDotNET.AutoUpdater.Start(app.GetUrlAggiornamentiLauncher());
            }
            finally
            {
                AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent -= gestore;
                // Unsubscribing and clearing InstalledVersion keep the static AutoUpdater state
                // from leaking into other tests.
                AutoUpdaterDotNET.AutoUpdater.InstalledVersion = null;
            }

            Assert.NotNull(trovato);
            Assert.Null(trovato.Error);
            Assert.True(trovato.IsUpdateAvailable);
            // The feed must offer a version above the running launcher, and its download URL must
            // return some data.
            Assert.True(new Version(trovato.CurrentVersion) > CUtility.GetVersioneLauncher());
            using var client = new WebClient();
            Assert.NotEmpty(client.DownloadData(trovato.DownloadURL));
        }
    }
}
