using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.Varie.Logging;
using DalriNixCommon;

namespace TLauncher.Varie.GestioneBackup
{
    /// <summary>
    /// Backup and restore of the gestionali's PostgreSQL archives: backup with pg_dump into a file
    /// (local), sent to the backup server too when remote, scheduled backups that keep only the newest
    /// files, restore with pg_restore. The work on the database is done by CDatabase; progress,
    /// notices and confirmations go through CallBacks, the tools' output lines through the events.
    /// </summary>
    public partial class CGestoreBackupRestore
    {
        /// <summary>Extension of a backup; "name.&lt;version&gt;_pgbak" also carries the archive's version.</summary>
        public const string ESTENSIONE_BACKUP = ".pgbak";
        public const string SUFFISSO_BACKUP_CON_VERSIONE = "_pgbak";

        public CBackupRestoreCallbacks CallBacks { get; set; } = new CBackupRestoreCallbacks();

        /// <summary>Each output line of pg_dump/pg_restore.</summary>
        public event EventHandler<CDatiRicevutiEventArgs> DataReceivedEventHandler;

        /// <summary>The command line just started (the password is never on it).</summary>
        public event EventHandler<string> GetLastCommandLine;

        #region Tipi

        /// <summary>What the caller is told or asked while an operation runs; every member may be null.</summary>
        public class CBackupRestoreCallbacks
        {
            public delegate void NotificaHandler(EsitoOperazioneEnum esito, string titolo, string messaggio, bool chiusuraSuClick);

            /// <summary>Progress text (each step and output line).</summary>
            public IProgress<CProgressoElaborazione> Progress { get; set; }

            /// <summary>Notices of a scheduled backup (start and outcome).</summary>
            public NotificaHandler OnNotifica { get; set; }

            /// <summary>Asked before creating a missing archive to restore into; false cancels. Null means yes.</summary>
            public Func<CConfigurazioneGestionale, string, string, Task<bool>> OnConfermaRestoreCreaDB { get; set; }

            /// <summary>Asked when the backup's version differs from the archive's; false cancels. Null means yes.</summary>
            public Func<CConfigurazioneGestionale, string, string, Task<bool>> OnConfermaRestoreVersConflict { get; set; }
        }

        /// <summary>Dato ritornato da un backup: il file prodotto e il log di esecuzione.</summary>
        public class CBackupResult
        {
            public ETipoBackup TipoBackup { get; set; }
            /// <summary>Cartella del file di backup</summary>
            public string Percorso { get; set; } = "";
            /// <summary>Nome del file di backup (senza cartella)</summary>
            public string NomeFileBackup { get; set; } = "";
            public string NomeFileBackupCompleto { get; set; } = "";
            /// <summary>Id given by the backup server to a remote backup.</summary>
            public string IdBackupRemoto { get; set; } = "";
            public List<CMessaggioLog> LogDettagliato { get; set; } = [];
        }

        /// <summary>
        /// Dato ritornato in caso di esito OK da una chiamata al Restore di un backup
        /// </summary>
        public class CResultRestoreBackup
        {
            /// <summary>
            /// nome del file di backup preso come input
            /// </summary>
            public String NomeFileBackupInput { get; set; }
            public string NomeDatabase { get; set; } = "";
            /// <summary>
            /// Log di esecuzione del restore backup
            /// </summary>
            public List<TLauncher.varie.CMessaggioLog> LogDettagliato { get; set; } = [];
        }

        /// <summary>One output line of a PostgreSQL tool.</summary>
        public class CDatiRicevutiEventArgs : EventArgs
        {
            public string Data { get; }
            public CDatiRicevutiEventArgs(string pData) { Data = pData; }
        }

        #endregion

        #region Utilità statiche

        public static string GetFileFilterForDialog() =>
            $"Backup archivio (*{ESTENSIONE_BACKUP};*{SUFFISSO_BACKUP_CON_VERSIONE})|*{ESTENSIONE_BACKUP};*{SUFFISSO_BACKUP_CON_VERSIONE}|Tutti i file (*.*)|*.*";

        /// <summary>"db_yyyyMMdd_HHmmss.pgbak", or "db_yyyyMMdd_HHmmss.&lt;version&gt;_pgbak" when the version is known.</summary>
        public static string GetDefaultBackupName(string pNomeDatabase, string pVersione)
        {
            string nome = $"{pNomeDatabase}_{DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture)}";
            return string.IsNullOrEmpty(pVersione) ? nome + ESTENSIONE_BACKUP : $"{nome}.{pVersione}{SUFFISSO_BACKUP_CON_VERSIONE}";
        }

        /// <summary>Version written in a backup's name ("...317_pgbak" gives "317"), else "".</summary>
        public static string GetVersioneDaNomeFileBackup(string pFileBackup)
        {
            var m = Regex.Match(Path.GetFileName(pFileBackup ?? ""), @"\.(\d+)" + SUFFISSO_BACKUP_CON_VERSIONE + "$", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>--BackupType of the command line: 0 Locale, 1 Online, 2 Entrambi; other values NonDefinito.</summary>
        public static ETipoBackup ConvertiIntAETipoBackup(int pTipoBackup) => pTipoBackup switch
        {
            0 => ETipoBackup.Locale,
            1 => ETipoBackup.Online,
            2 => ETipoBackup.Entrambi,
            _ => ETipoBackup.NonDefinito,
        };

        /// <summary>
        /// Remote backups go to the DalriNix Lab backup server, in the name of the gestionale's
        /// customer: OK when the brand is DalriNix Lab and the active account has that customer.
        /// </summary>
        public static CEsitoOperazione IsBackupRemotoDisponibile(CConfigurazioneGestionale pGestionale)
        {
            var configurazione = CContestoApplicazione.GetInstance()?.Configurazione;
            if (configurazione?.TemaDistributore?.Brand != EnumBrandSoftware.DalriNixLab)
                return new CEsitoOperazione(EsitoOperazioneEnum.NonAttiva, "Il backup remoto non è disponibile per questo distributore");
            var utente = configurazione.GestioneUtenti?.AccountAttivo;
            if (utente == null)
                return CEsitoOperazione.CreaEsitoErrore("Nessun account attivo per il backup remoto");
            var cliente = pGestionale?.GetClienteAssociato(utente);
            if (cliente?.GetdatoAggiuntivoTipizzato() == null)
                return CEsitoOperazione.CreaEsitoErrore(cliente?.GetEsitiErrore() ?? "Gestionale non indicato");
            return CEsitoOperazione.CreaEsitoOK(cliente.GetdatoAggiuntivoTipizzato());
        }

        public static string GetMessaggiLogEstesi(CBackupResult pRisultato)
        {
            if (pRisultato == null) return "";
            var sb = new StringBuilder();
            sb.AppendLine($"File di backup: {pRisultato.NomeFileBackupCompleto}");
            if (!string.IsNullOrEmpty(pRisultato.IdBackupRemoto)) sb.AppendLine($"Id del backup remoto: {pRisultato.IdBackupRemoto}");
            return AggiungiLog(sb, pRisultato.LogDettagliato);
        }

        public static string GetMessaggiLogEstesi(CResultRestoreBackup pRisultato)
        {
            if (pRisultato == null) return "";
            var sb = new StringBuilder();
            sb.AppendLine($"Ripristino di '{pRisultato.NomeDatabase}' dal file {pRisultato.NomeFileBackupInput}");
            return AggiungiLog(sb, pRisultato.LogDettagliato);
        }

        private static string AggiungiLog(StringBuilder pTesto, List<CMessaggioLog> pLog)
        {
            pTesto.AppendLine();
            foreach (var riga in pLog ?? new List<CMessaggioLog>()) pTesto.AppendLine(riga.ToString());
            return pTesto.ToString();
        }

        /// <summary>
        /// Keeps in the folder the newest pMaxFile backups of the archive (names made by
        /// GetDefaultBackupName, newest by time of last write) and deletes the others; other files are
        /// left alone. Returns the files deleted.
        /// </summary>
        public static List<string> EliminaBackupInEccesso(string pCartella, string pNomeDatabase, int pMaxFile)
        {
            var eliminati = new List<string>();
            if (pMaxFile <= 0 || !Directory.Exists(pCartella)) return eliminati;
            var nomeBackup = new Regex("^" + Regex.Escape(pNomeDatabase) + @"_\d{8}_\d{4,6}(\.pgbak|\.\d+_pgbak)$", RegexOptions.IgnoreCase);
            var daEliminare = new DirectoryInfo(pCartella).GetFiles()
                .Where(f => nomeBackup.IsMatch(f.Name))
                .OrderByDescending(f => f.LastWriteTimeUtc).ThenByDescending(f => f.Name, StringComparer.Ordinal)
                .Skip(pMaxFile);
            foreach (var file in daEliminare)
            {
                file.Delete();
                eliminati.Add(file.FullName);
            }
            return eliminati;
        }

        #endregion

        #region Backup

        /// <summary>
        /// Backup of a gestionale's archive into pPercorso\pNomeFile; Remoto/Entrambi also send it to
        /// the backup server (with no folder given the local copy is a temporary file).
        /// </summary>
        public async Task<CEsitoOperazione<CBackupResult>> EseguiBackupPostgres(CConfigurazioneGestionale pGestionale, string pPercorso, string pNomeFile, bool pSoloStruttura, ETipoBackup pTipoBackup)
        {
            var parametri = pGestionale?.GetParametriConnessioneDB();
            if (parametri == null || parametri.Failure)
                return CEsitoOperazione<CBackupResult>.CreaEsitoErrore($"Impossibile ottenere i parametri di connessione al database per il gestionale {pGestionale}");
            return await EseguiBackupInternoAsync(parametri.Data, pGestionale, pPercorso, pNomeFile, pSoloStruttura, pTipoBackup);
        }

        /// <summary>Local backup of a database given by its connection data.</summary>
        public Task<CEsitoOperazione<CBackupResult>> EseguiBackupPostgres(string pNomeDatabase, string pUtente, string pPassword, string pServer, string pPorta, string pPercorso, string pNomeFile, bool pSoloStruttura)
        {
            var parametri = new CParametriConnessioneDB { Database = pNomeDatabase, User = pUtente, Password = pPassword, Server = pServer, Port = pPorta };
            return EseguiBackupInternoAsync(parametri, null, pPercorso, pNomeFile, pSoloStruttura, ETipoBackup.Locale);
        }

        /// <summary>
        /// Scheduled backup (--DoBackup): doBackup names the gestionale (its id or installation path),
        /// the file gets the default name in backupFolder and only the newest backupMaxFilesRetain
        /// backups of that archive are kept there (0 keeps all). Start and outcome go to OnNotifica.
        /// </summary>
        public async Task<CEsitoOperazione<CBackupResult>> EseguiBackupPostgresSchedulato(string doBackup, string backupFolder, int backupMaxFilesRetain, ETipoBackup backupType)
        {
            var gestionale = CContestoApplicazione.GetInstance()?.TrovaGestionalePerBackup(doBackup);
            var parametri = gestionale?.GetParametriConnessioneDB();
            if (parametri == null || parametri.Failure)
            {
                string errore = gestionale == null
                    ? $"Gestionale '{doBackup}' non trovato tra quelli configurati"
                    : $"Impossibile ottenere i parametri di connessione al database per il gestionale {gestionale}";
                Notifica(EsitoOperazioneEnum.Errore, TITOLO_BACKUP_SCHEDULATO, errore, true);
                return CEsitoOperazione<CBackupResult>.CreaEsitoErrore(errore);
            }
            var versione = await gestionale.GetDatiVersioneGestionale();
            string numeroVersione = versione.Success && versione.Data?.VersioneAttualeDB != null ? versione.Data.VersioneAttualeDB.ToString().Replace(".", "") : "";
            return await EseguiBackupSchedulato(parametri.Data, backupFolder, backupMaxFilesRetain, backupType, gestionale, numeroVersione);
        }

        private const string TITOLO_BACKUP_SCHEDULATO = "Backup schedulato";

        /// <summary>The scheduled backup of an archive given by its connection data (see EseguiBackupPostgresSchedulato).</summary>
        public async Task<CEsitoOperazione<CBackupResult>> EseguiBackupSchedulato(CParametriConnessioneDB pParametri, string pCartella, int pMaxFileDaMantenere, ETipoBackup pTipoBackup, CConfigurazioneGestionale pGestionale = null, string pVersione = "")
        {
            Notifica(EsitoOperazioneEnum.info, TITOLO_BACKUP_SCHEDULATO, $"Backup di {pParametri} in corso...", false);
            var esito = await EseguiBackupInternoAsync(pParametri, pGestionale, pCartella, GetDefaultBackupName(pParametri.Database, pVersione), false, pTipoBackup);
            if (esito.IsOk && !string.IsNullOrEmpty(pCartella))
            {
                try
                {
                    foreach (var file in EliminaBackupInEccesso(pCartella, pParametri.Database, pMaxFileDaMantenere))
                        esito.GetdatoAggiuntivoTipizzato().LogDettagliato.Add(new CMessaggioLog($"Eliminato il backup meno recente '{file}'"));
                }
                catch (Exception ex)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.Attenzione, TipoErroreEnum.Generico, $"{esito.descrizione}, ma non è stato possibile eliminare i backup meno recenti: {ex.Message}");
                }
            }
            Notifica(esito.esito, TITOLO_BACKUP_SCHEDULATO, esito.descrizione, !esito.IsOk);
            return esito;
        }

        private async Task<CEsitoOperazione<CBackupResult>> EseguiBackupInternoAsync(CParametriConnessioneDB pParametri, CConfigurazioneGestionale pGestionale, string pPercorso, string pNomeFile, bool pSoloStruttura, ETipoBackup pTipoBackup)
        {
            var risultato = new CBackupResult { TipoBackup = pTipoBackup };
            var esito = new CEsitoOperazione<CBackupResult>(EsitoOperazioneEnum.nonSpecificato) { datoAggiuntivo = risultato };
            try
            {
                if (pTipoBackup == ETipoBackup.NonDefinito)
                    return Errore(esito, "Tipo di backup non indicato");
                bool remoto = pTipoBackup == ETipoBackup.Remoto || pTipoBackup == ETipoBackup.Entrambi;
                if (remoto && pGestionale == null)
                    return Errore(esito, "Il backup remoto richiede un gestionale configurato");
                bool fileTemporaneo = string.IsNullOrEmpty(pPercorso);
                if (fileTemporaneo && !remoto)
                    return Errore(esito, "Cartella del backup non indicata");
                string cartella = fileTemporaneo ? Path.Combine(Path.GetTempPath(), "TLauncherBackup") : pPercorso;
                string nomeFile = string.IsNullOrEmpty(pNomeFile) ? GetDefaultBackupName(pParametri.Database, "") : pNomeFile;

                AggiornaProgresso($"Backup di {pParametri}...");
                var db = new CDatabase(pParametri.getConnectionString());
                var backup = await db.BackupPostgreSQL(Path.Combine(cartella, nomeFile), pSoloStruttura, RigaOutput(risultato.LogDettagliato), RigaComando(risultato.LogDettagliato));
                if (backup.Failure)
                    return Errore(esito, backup.GetMessage());
                risultato.NomeFileBackupCompleto = backup.Data;
                risultato.Percorso = Path.GetDirectoryName(backup.Data);
                risultato.NomeFileBackup = Path.GetFileName(backup.Data);

                if (remoto)
                {
                    AggiornaProgresso($"Invio del backup di {pParametri} al server remoto...");
                    var invio = await InviaBackupRemotoAsync(pGestionale, backup.Data);
                    if (fileTemporaneo) CUtility.EliminaFile(backup.Data, false);
                    if (!invio.IsOk)
                        return Errore(esito, $"Backup di {pParametri} creato ma non inviato al server remoto: {invio.descrizione}");
                    risultato.IdBackupRemoto = invio.GetdatoAggiuntivoTipizzato() ?? "";
                    risultato.LogDettagliato.Add(new CMessaggioLog($"Backup inviato al server remoto (id {risultato.IdBackupRemoto})"));
                }

                esito.AssegnaEsito(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno,
                    remoto && fileTemporaneo ? $"Backup di {pParametri} inviato al server remoto" : $"Backup di {pParametri} completato in '{backup.Data}'");
                return esito;
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex, $"Errore imprevisto nel backup di {pParametri}");
                CUtility.GetLogger()?.LogError(esito.descrizione, "", ex);
                return esito;
            }
        }

        /// <summary>Sends a backup file to the backup server; Data of the outcome is the server's id of the backup.</summary>
        private Task<CEsitoOperazione<string>> InviaBackupRemotoAsync(CConfigurazioneGestionale pGestionale, string pFileBackup)
        {
            Task<CEsitoOperazione<string>> invio = null;
            InviaBackupRemoto(pGestionale, pFileBackup, ref invio);
            return invio ?? Task.FromResult(CEsitoOperazione<string>.CreaEsitoErrore("invio al server dei backup non disponibile in questa versione del launcher"));
        }

        /// <summary>
        /// Implemented in CGestoreBackupRestore.Remoto.cs, the client of the backup server, kept in its
        /// own file because it needs the pipe contract's backup messages; without it remote backups fail.
        /// </summary>
        partial void InviaBackupRemoto(CConfigurazioneGestionale pGestionale, string pFileBackup, ref Task<CEsitoOperazione<string>> pInvio);

        #endregion

        #region Restore

        /// <summary>
        /// Restore of a backup into a gestionale's archive, replacing the objects it holds. A missing
        /// archive is created (after OnConfermaRestoreCreaDB); a backup whose name carries a version
        /// other than the archive's needs OnConfermaRestoreVersConflict.
        /// </summary>
        public async Task<CEsitoOperazione<CResultRestoreBackup>> EseguiRestorePostgres(CConfigurazioneGestionale pGestionale, string pFileBackup)
        {
            var risultato = new CResultRestoreBackup { NomeFileBackupInput = pFileBackup };
            var esito = new CEsitoOperazione<CResultRestoreBackup>(EsitoOperazioneEnum.nonSpecificato) { datoAggiuntivo = risultato };
            try
            {
                var parametri = pGestionale?.GetParametriConnessioneDB();
                if (parametri == null || parametri.Failure)
                    return Errore(esito, $"Impossibile ottenere i parametri di connessione al database per il gestionale {pGestionale}");
                risultato.NomeDatabase = parametri.Data.Database;

                var esiste = await new CDatabase(parametri.Data.getConnectionStringForSystemDB()).EsisteDatabase(parametri.Data.Database);
                if (esiste.Failure)
                    return Errore(esito, esiste.GetMessage());
                if (!esiste.Data)
                {
                    if (!await Conferma(CallBacks?.OnConfermaRestoreCreaDB, pGestionale, "Archivio inesistente",
                            $"L'archivio {parametri.Data} non esiste.\n\nVuoi crearlo e ripristinarvi il backup?"))
                        return Annullato(esito);
                }
                else
                {
                    string versioneBackup = GetVersioneDaNomeFileBackup(pFileBackup);
                    var versione = string.IsNullOrEmpty(versioneBackup) ? null : await pGestionale.GetDatiVersioneGestionale();
                    string versioneArchivio = versione != null && versione.Success && versione.Data?.VersioneAttualeDB != null ? versione.Data.VersioneAttualeDB.ToString().Replace(".", "") : "";
                    if (versioneArchivio != "" && versioneArchivio != versioneBackup &&
                        !await Conferma(CallBacks?.OnConfermaRestoreVersConflict, pGestionale, "Versioni diverse",
                            $"Il backup è della versione {versioneBackup}, l'archivio {parametri.Data} della versione {versioneArchivio}.\n\nVuoi ripristinare comunque il backup?"))
                        return Annullato(esito);
                }
                return await EseguiRestoreInternoAsync(esito, parametri.Data, pFileBackup, true, true, null);
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex, $"Errore imprevisto nel ripristino da '{pFileBackup}'");
                return esito;
            }
        }

        /// <summary>
        /// Restore of a backup into a database given by its connection data: pCreaDatabase creates it
        /// when missing, pNoOwner leaves the objects to the connected user, pRuolo (if given) is the role
        /// the restore runs as.
        /// </summary>
        public Task<CEsitoOperazione<CResultRestoreBackup>> EseguiRestorePostgres(string pFileBackup, string pNomeDatabase, string pUtente, string pPassword, string pServer, string pPorta, bool pCreaDatabase, bool pNoOwner, string pRuolo)
        {
            var parametri = new CParametriConnessioneDB { Database = pNomeDatabase, User = pUtente, Password = pPassword, Server = pServer, Port = pPorta };
            var esito = new CEsitoOperazione<CResultRestoreBackup>(EsitoOperazioneEnum.nonSpecificato)
            {
                datoAggiuntivo = new CResultRestoreBackup { NomeFileBackupInput = pFileBackup, NomeDatabase = pNomeDatabase },
            };
            return EseguiRestoreInternoAsync(esito, parametri, pFileBackup, pCreaDatabase, pNoOwner, pRuolo);
        }

        private async Task<CEsitoOperazione<CResultRestoreBackup>> EseguiRestoreInternoAsync(CEsitoOperazione<CResultRestoreBackup> pEsito, CParametriConnessioneDB pParametri, string pFileBackup, bool pCreaDatabase, bool pNoOwner, string pRuolo)
        {
            var log = pEsito.GetdatoAggiuntivoTipizzato().LogDettagliato;
            try
            {
                if (!File.Exists(pFileBackup))
                    return Errore(pEsito, $"Il file di backup '{pFileBackup}' non esiste");
                // An archive that already exists is cleaned of the backup's objects before they are
                // created again; a new one is empty.
                bool pulisci = true;
                if (pCreaDatabase)
                {
                    var dbSistema = new CDatabase(pParametri.getConnectionStringForSystemDB());
                    var esiste = await dbSistema.EsisteDatabase(pParametri.Database);
                    if (esiste.Failure) return Errore(pEsito, esiste.GetMessage());
                    if (!esiste.Data)
                    {
                        AggiornaProgresso($"Creazione del database {pParametri}...");
                        var creazione = await dbSistema.CreaDatabase(pParametri.Database);
                        if (creazione.Failure) return Errore(pEsito, creazione.GetMessage());
                        log.Add(new CMessaggioLog($"Creato il database '{pParametri.Database}'"));
                        pulisci = false;
                    }
                }

                AggiornaProgresso($"Ripristino di {pParametri}...");
                var db = new CDatabase(pParametri.getConnectionString());
                var restore = await db.RestorePostgreSQL(pFileBackup, pulisci, pNoOwner, pRuolo, RigaOutput(log), RigaComando(log));
                if (restore.Failure)
                    return Errore(pEsito, restore.GetMessage());
                pEsito.AssegnaEsito(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, $"Ripristino di {pParametri} da '{pFileBackup}' completato");
                return pEsito;
            }
            catch (Exception ex)
            {
                pEsito.AssegnaEsitoDaEccezione(ex, $"Errore imprevisto nel ripristino di {pParametri}");
                CUtility.GetLogger()?.LogError(pEsito.descrizione, "", ex);
                return pEsito;
            }
        }

        private static async Task<bool> Conferma(Func<CConfigurazioneGestionale, string, string, Task<bool>> pDomanda, CConfigurazioneGestionale pGestionale, string pTitolo, string pMessaggio) =>
            pDomanda == null || await pDomanda(pGestionale, pTitolo, pMessaggio);

        private static CEsitoOperazione<T> Annullato<T>(CEsitoOperazione<T> pEsito)
        {
            pEsito.AssegnaEsito(EsitoOperazioneEnum.Cancellata, TipoErroreEnum.AnnullaOperazione, "Ripristino annullato dall'utente");
            return pEsito;
        }

        #endregion

        #region Notifiche e output

        private static CEsitoOperazione<T> Errore<T>(CEsitoOperazione<T> pEsito, string pMessaggio)
        {
            pEsito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Generico, pMessaggio);
            CUtility.GetLogger()?.LogError(pMessaggio);
            return pEsito;
        }

        private void AggiornaProgresso(string pTesto) =>
            CallBacks?.Progress?.Report(new CProgressoElaborazione { MessaggioPersonalizzato = pTesto });

        /// <summary>A notice to the caller; a failing handler must not stop the backup.</summary>
        private void Notifica(EsitoOperazioneEnum pEsito, string pTitolo, string pMessaggio, bool pChiusuraSuClick)
        {
            try
            {
                CallBacks?.OnNotifica?.Invoke(pEsito, pTitolo, pMessaggio, pChiusuraSuClick);
            }
            catch (Exception ex)
            {
                CUtility.GetLogger()?.LogError($"Errore nella notifica '{pTitolo}': {ex.Message}", "", ex);
            }
        }

        /// <summary>Each output line goes to the log, the event and the progress text.</summary>
        private Action<string> RigaOutput(List<CMessaggioLog> pLog) => riga =>
        {
            lock (pLog) pLog.Add(CMessaggioLog.DaRigaStrumentoPostgres(riga));
            DataReceivedEventHandler?.Invoke(this, new CDatiRicevutiEventArgs(riga));
            AggiornaProgresso(riga);
        };

        private Action<string> RigaComando(List<CMessaggioLog> pLog) => riga =>
        {
            lock (pLog) pLog.Add(new CMessaggioLog("Comando: " + riga));
            GetLastCommandLine?.Invoke(this, riga);
        };

        #endregion
    }

    /// <summary>Icon of the message box that shows an outcome of a backup or restore.</summary>
    public static class CEstensioniEsitoBackup
    {
        public static MessageBoxIcon GetIconaPerMessageBox(this CEsitoOperazione pEsito)
        {
            if (pEsito == null || pEsito.IsErrore) return MessageBoxIcon.Error;
            return pEsito.IsOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
        }
    }
}
