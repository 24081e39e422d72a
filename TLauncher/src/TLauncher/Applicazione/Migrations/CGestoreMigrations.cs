/*
 * Runs one-off upgrade steps at launcher startup, each tied to a version string, and records
 * completed ones in migrations.json under the launcher's user folder. EseguiMigrationsSeNecessario
 * loads that record, picks the registered migrations that are neither recorded nor newer than the
 * running launcher, and runs them in order. Each success is appended to the file at once through
 * SalvaMigration. The first failure or exception stops the loop, and the stored configuration
 * version is updated and saved only when no step failed. The record shapes are nested private
 * classes serialized with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TLauncher;
using TLauncher.Configurazione;
using TLauncher.varie;
using TLauncher.Varie.Logging;
using DalriNixCommon;
using TLauncher.Applicazione.Varie.Vpn.OpenVpn;

namespace TLauncher.Applicazione.Migrations
{
    /// <summary>
    ///     Gestisce le migrazioni specifiche da eseguire all'avvio del launcher,
    ///     in base alle migrazioni già eseguite e alla versione corrente dell'applicazione.
    /// </summary>
    internal class CGestoreMigrations
    {
        /// <summary>
        /// Root object of migrations.json: a list of already executed versions.
        /// </summary>
        private sealed class MigrationsDb
        {
            public List<CMigrationRecord> Migrations { get; set; } = new();
        }

        private class CMigrationRecord
        {
            public string Version { get; set; }
            /// <summary>
            /// Written with DateTime.Now, so it holds local time.
            /// </summary>
            public DateTime ExecutedAt { get; set; }
        }

        private class CMigrationInfo
        {
            public string Version { get; set; }
            /// <summary>
            /// Returns true on success; false, like an exception, halts the remaining migrations.
            /// </summary>
            public Func<bool> MigrationAction { get; set; }
        }

        #region Metodi statici

        protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        #endregion

        #region Metodi pubblici

        /// <summary>
        ///     Esegue le migrazioni concrete necessarie in base alla versione installata.
        /// </summary>
        public void EseguiMigrationsSeNecessario()
        {
            _ = App.Configurazione.Ambiente.Versione;
            string appVersion = CUtility.GetVersioneLauncherString();
            MigrationsDb db = CaricaMigrationsDb();
            // Duplicate entries in the file collapse into one.
            var migrationsEseguite = db.Migrations.Select(m => m.Version).ToHashSet();
            List<CMigrationInfo> migrations = OttieniMigrations();

            // Esegui solo le migrazioni delle versioni non ancora applicate
            // e non superiori alla versione corrente
            var daEseguire = migrations.Where(m => !migrationsEseguite.Contains(m.Version) && !VersionGreater(m.Version, appVersion)).OrderBy(m => m.Version).ToList();
            bool eseguireSalvataggio = true;
            foreach (CMigrationInfo migration in daEseguire)
            {
                App.LogService.LogMessage("Sto per eseguire la migration " + migration.Version);
                bool riuscita = false;
                try
                {
                    // se siamo in modalità debug, mostra un messaggio informativo prima di eseguire la migrazione (così sappiamo esattamente quando parte)
                    if (CContestoApplicazione.isDebugging || CContestoApplicazione.EsecuzioneDaVisualStudio)
                    {
                        string messaggio = "Attenzione\n\n" + $"Sto per eseguire migrazione a {migration.Version}\n\n" + "Questo messaggio è visualizzato solo in modalità debug.";
                        MessageBox.Show(messaggio, "Migration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // If the action throws, riuscita stays false and the catch reports the error.
                    riuscita = migration.MigrationAction();
                }
                catch (Exception ex)
                {
                    string messaggio = $"Errore imprevisto durante la migration {migration.Version}\n\n" + $"Dettaglio errore:{ex}";
                    App.LogService.LogError(messaggio);
                    MessageBox.Show(messaggio, "Migration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (riuscita)
                {
                    // Recorded immediately, so a later failure does not make this step run again
                    // on the next start.
                    SalvaMigration(migration.Version);
                }
                else
                {
                    eseguireSalvataggio = false;
                    // Later migrations wait for the next start; steps already recorded are not
                    // repeated.
                    break;
                }
            }

            // Also true when nothing was pending, so the current version is stored on every clean
            // start.
            if (eseguireSalvataggio)
            {
                App.Configurazione.Ambiente.Versione = CUtility.GetVersioneLauncherString();
                App.Configurazione.Save();
            }
        }

        /// <summary>
        ///     Restituisce il percorso del file db delle migrazioni eseguite e crea la cartella se non esiste.
        /// </summary>
        private static string GetPathMigrationsDb()
        {
            string localAppData = CUtility.GetPercorsoCartellaUtenteLauncher();
            string migrationsFolder = Path.Combine(localAppData, "migrations");
            if (!Directory.Exists(migrationsFolder))
            {
                // The folder is created here so the later WriteAllText in SalvaMigration has a
                // directory to write into.
                Directory.CreateDirectory(migrationsFolder);
            }

            return Path.Combine(migrationsFolder, "migrations.json");
        }

        private static MigrationsDb CaricaMigrationsDb()
        {
            string filePath = GetPathMigrationsDb();

            if (!File.Exists(filePath))
                return new MigrationsDb();

            string json = File.ReadAllText(filePath);
            // An empty or null JSON body falls back to an empty record; malformed JSON throws to
            // the caller, which does not catch it.
            return JsonConvert.DeserializeObject<MigrationsDb>(json) ?? new MigrationsDb();
        }

        private static void SalvaMigration(string version)
        {
            string filePath = GetPathMigrationsDb();
            // Re-reads the file on each save instead of reusing the caller's copy, so every
            // earlier append is kept.
            MigrationsDb db = CaricaMigrationsDb();

            db.Migrations.Add(new CMigrationRecord { Version = version, ExecutedAt = DateTime.Now });

            string json = JsonConvert.SerializeObject(db, Formatting.Indented);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Determina se la versione v1 è maggiore di v2
        /// </summary>
        private static bool VersionGreater(string v1, string v2)
        {
            var version1 = new Version(v1);
            var version2 = new Version(v2);
            return version1.CompareTo(version2) > 0;
        }
        /// <summary>
        /// Registry of all migrations; a new step is added as one more entry with its version and
        /// action.
        /// </summary>
        private List<CMigrationInfo> OttieniMigrations()
        {
            var migrations = new List<CMigrationInfo>()
            {
                new CMigrationInfo { Version = "1.0.9.22", MigrationAction = Migrazione_1_0_9_22 },
                new CMigrationInfo { Version = "1.0.9.24", MigrationAction = Migrazione_1_0_9_24 },
                new CMigrationInfo { Version = "1.0.9.29", MigrationAction = Migrazione_1_0_9_29 }
            };
            return migrations;
        }

        private bool Migrazione_1_0_9_22()
        {
            // Does nothing, but returning true still records the version.
            return true;
        }

        private bool Migrazione_1_0_9_24()
        {
            var urlDownload = CAmbiente.GetUrl(App.Configurazione.TemaDistributore.Brand, AmbienteEnum.Produzione, TipoUrlEnum.Download);
            // The comparison ignores case, and the value changes only on a mismatch. It is
            // persisted by the configuration save at the end of EseguiMigrationsSeNecessario,
            // which runs only if every step succeeds.
            if (!App.Configurazione.Ambiente.UrlDownloadInstallazioni.EqualsIgnoreCase(urlDownload))
            {
                App.Configurazione.Ambiente.UrlDownloadInstallazioni = urlDownload;
            }

            return true;
        }

        private bool Migrazione_1_0_9_29()
        {
            try
            {
                // The check reports whether OpenVPN is installed and which profiles are
                // configured; a failed check returns false so the step is retried on the next
                // start.
                CEsitoOperazione<COpenVpnManager.CEsitoCheckMigrazioneOpenVpn> operazioneRapidaInstallazione = COpenVpnManager.Instance.EseguiCheckMigrazioneOpenVpn();
                if (!operazioneRapidaInstallazione.IsOk)
                {
                    App.LogService?.LogWarning($"Esito check migrazione OpenVPN terminato con errori: {operazioneRapidaInstallazione}");
                    return false;
                }

                COpenVpnManager.CEsitoCheckMigrazioneOpenVpn esitoCheck = operazioneRapidaInstallazione.GetdatoAggiuntivoTipizzato();
                // When OpenVPN is absent or has no profiles there is nothing to move, and the step
                // counts as done.
                if (esitoCheck.OpenVpnInstallato && esitoCheck.ProfiliConfigurati.Count > 0)
                {
                    App.LogService.LogMessage($"Migrazione profili OpenVPN iniziata per {esitoCheck.ProfiliConfigurati.Count} profili");

                    // Active connections are stopped before the profiles are migrated; if stopping
                    // fails, the migration is abandoned.
                    CEsitoOperazione operazioneRapidaTerminaVpn = COpenVpnManager.Instance.TerminaConnessioniOpenVpnAttiveConFallbackElevazione(4000);
                    if (!operazioneRapidaTerminaVpn.IsOk)
                    {
                        App.LogService?.LogWarning($"Esito stop connessioni OpenVPN terminato con errori: {operazioneRapidaTerminaVpn}");
                        return false;
                    }

                    // Migrates exactly the profiles found by the check above.
                    CEsitoOperazione<List<COpenVpnManager.COpenVpnProfilo>> operazioneRapidaMigrazione = COpenVpnManager.Instance.MigraProfiliOpenVpn(esitoCheck.ProfiliConfigurati);
                    if (operazioneRapidaMigrazione.IsOk)
                    {
                        App.LogService?.LogMessage("Migrazione profili OpenVPN terminata con successo per" +
                                                   $" {esitoCheck.ProfiliConfigurati.Count} profili");
                    }
                    else
                    {
                        App.LogService?.LogWarning($"Esito migrazione profili OpenVPN terminato con errori: {operazioneRapidaMigrazione}");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(Migrazione_1_0_9_29))} {ex}");
                // Returning false leaves the version unrecorded, so this migration runs again on
                // the next start.
                return false;
            }
        }

        #endregion
    }
}
