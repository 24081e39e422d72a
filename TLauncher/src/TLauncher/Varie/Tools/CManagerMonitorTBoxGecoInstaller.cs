using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Text;
using DalriNixCommon;
using Newtonsoft.Json;
using TLauncher.Configurazione;
using TLauncher.varie.download;
using TLauncher.Varie.Logging;

namespace TLauncher.varie.tools
{
    /// <summary>
    /// Installs the T-Box monitor of this PC (MonitorTBoxGeco): downloads its package from the download address of the
    /// settings, unpacks it under the launcher's user folder and registers the Windows scheduled task that runs it with
    /// the settings typed in frmConfiguraMonitorTBox. Files, under CUtility.GetPercorsoCartellaUtenteLauncher():
    /// MonitorTBoxGeco\download\MonitorTBoxGeco.zip, MonitorTBoxGeco\bin\ (the program), MonitorTBoxGeco\info_monitor_tbox.json
    /// (the settings) and MonitorTBoxGeco\TaskTBoxMonitor.xml (the task made from libs\schedTasks\TemplateTaskTboxMonitor.xml).
    /// The task is registered with schtasks.exe; where that program does not exist (not Windows) the written XML stands
    /// in for the registered task.
    /// </summary>
    public class CManagerMonitorTBoxGecoInstaller
    {
        /// <summary>Outcome of CreaConfiguraScheduledTask, carried as the typed datum of its CEsitoOperazione.</summary>
        public class CEsitoConfigurazioneScheduledTask
        {
            public enum EsitoEnum
            {
                Configurato,
                TemplateTaskNonTrovato,
                ConfigurazioneFallita
            }

            public const EsitoEnum Configurato = EsitoEnum.Configurato;
            public const EsitoEnum TemplateTaskNonTrovato = EsitoEnum.TemplateTaskNonTrovato;
            public const EsitoEnum ConfigurazioneFallita = EsitoEnum.ConfigurazioneFallita;

            public EsitoEnum esito { get; set; }

            /// <summary>The task file written from the template (empty when none was written).</summary>
            public string PercorsoFileTask { get; set; } = "";

            /// <summary>True when the task was registered with the system's task scheduler, false when only its file was written.</summary>
            public bool RegistratoNelSistema { get; set; }
        }

        public const string NomeRisorsa = "MonitorTBoxGeco";
        public const string NomeFilePacchetto = "MonitorTBoxGeco.zip";
        public const string NomeFileInfo = "info_monitor_tbox.json";
        public const string NomeFileTemplateTask = "TemplateTaskTboxMonitor.xml";
        public const string NomeEseguibileMonitor = "MonitorTBoxGeco.exe";

        private static readonly object _lockIstanza = new object();
        private static CManagerMonitorTBoxGecoInstaller _istanza;

        private CRequestDataSorgentiAggiornamenti _sorgenti;
        private CLogService _logService;

        private CManagerMonitorTBoxGecoInstaller() { }

        /// <summary>The one installer, with the download address and the log given by the last call.</summary>
        public static CManagerMonitorTBoxGecoInstaller GetInstance(CRequestDataSorgentiAggiornamenti pSorgenti, CLogService pLogService)
        {
            lock (_lockIstanza)
            {
                _istanza ??= new CManagerMonitorTBoxGecoInstaller();
                _istanza._sorgenti = pSorgenti;
                _istanza._logService = pLogService;
                return _istanza;
            }
        }

        #region Percorsi

        public static string GetCartellaMonitor() => Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), NomeRisorsa);
        public static string GetCartellaProgramma() => Path.Combine(GetCartellaMonitor(), "bin");
        public static string GetPercorsoPacchetto() => Path.Combine(GetCartellaMonitor(), "download", NomeFilePacchetto);
        public static string GetPercorsoFileInfo() => Path.Combine(GetCartellaMonitor(), NomeFileInfo);
        public static string GetPercorsoFileTask() => Path.Combine(GetCartellaMonitor(), "TaskTBoxMonitor.xml");
        public static string GetPercorsoTemplateTask() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libs", "schedTasks", NomeFileTemplateTask);

        /// <summary>Address of the package: {download address}/MonitorTBoxGeco/MonitorTBoxGeco.zip.</summary>
        public string GetUrlPacchetto() => _sorgenti?.GetUrlRisorsa(NomeRisorsa, NomeFilePacchetto) ?? "";

        #endregion Percorsi

        /// <summary>
        /// The monitor's saved settings (info_monitor_tbox.json); with none saved yet, empty settings with the active
        /// account's e-mail.
        /// </summary>
        public Task<CEsitoOperazione<CInfoMonitorTBoxFile>> GetInfoFileTBox(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    string percorso = GetPercorsoFileInfo();
                    CInfoMonitorTBoxFile info = null;
                    if (File.Exists(percorso))
                        info = JsonConvert.DeserializeObject<CInfoMonitorTBoxFile>(File.ReadAllText(percorso));
                    if (info == null)
                    {
                        var account = CContestoApplicazione.GetInstance()?.Configurazione?.GestioneUtenti?.AccountAttivo;
                        info = new CInfoMonitorTBoxFile { EmailUtente = account?.Email ?? "" };
                    }
                    return CEsitoOperazione<CInfoMonitorTBoxFile>.CreaEsitoOK(info);
                }
                catch (OperationCanceledException)
                {
                    return new CEsitoOperazione<CInfoMonitorTBoxFile>(EsitoOperazioneEnum.Cancellata, "Operazione annullata dall'utente");
                }
                catch (Exception ex)
                {
                    _logService?.LogError($"Lettura delle impostazioni del monitor T-Box: {ex.Message}", ex: ex);
                    return CEsitoOperazione<CInfoMonitorTBoxFile>.CreaEsitoErrore($"Impossibile leggere le impostazioni del monitor T-Box ({GetPercorsoFileInfo()}): {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Orders the download of the monitor's package through pDownloader (App.CommandDownloader). The download runs in
        /// App.ModuloDownload; its end (CurrentJobCompleteEvent) hands the file to SetupMonitorTBox.
        /// </summary>
        public Task<CEsitoOperazione> UpdateMonitorTBoxGeco(CCommandDownloader pDownloader, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return Task.FromResult(new CEsitoOperazione(EsitoOperazioneEnum.Cancellata, "Operazione annullata dall'utente"));
            if (pDownloader == null)
                return Task.FromResult(CEsitoOperazione.CreaEsitoErrore("Gestore dei download non disponibile"));

            string url = GetUrlPacchetto();
            if (string.IsNullOrEmpty(url))
                return Task.FromResult(CEsitoOperazione.CreaEsitoErrore("Nelle impostazioni manca l'indirizzo di download delle installazioni (UrlDownloadInstallazioni)"));

            _logService?.LogMessage($"Aggiornamento monitor T-Box: download di {url}", EnumGravita.OK);
            return Task.FromResult(pDownloader.AccodaDownload(NomeRisorsa, url, GetPercorsoPacchetto()));
        }

        /// <summary>
        /// Unpacks the downloaded package into the monitor's program folder; with pulisci the folder is emptied first (the
        /// saved settings are kept: they live outside it).
        /// </summary>
        public CEsitoOperazione SetupMonitorTBox(string pPercorsoPacchetto, bool pulisci)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pPercorsoPacchetto) || !File.Exists(pPercorsoPacchetto))
                    return CEsitoOperazione.CreaEsitoErrore($"Pacchetto del monitor T-Box non trovato: '{pPercorsoPacchetto}'");

                string cartella = GetCartellaProgramma();
                if (pulisci && Directory.Exists(cartella))
                    Directory.Delete(cartella, true);

                var risultato = CUtility.DecomprimiFilesInCartella(pPercorsoPacchetto, cartella, true);
                if (risultato.Failure)
                    return CEsitoOperazione.CreaEsitoErrore($"Impossibile estrarre il pacchetto del monitor T-Box: {risultato.GetMessage()}");

                _logService?.LogMessage($"Monitor T-Box estratto in {cartella}", EnumGravita.OK);
                return CEsitoOperazione.CreaEsitoOK(cartella);
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Preparazione del monitor T-Box: {ex.Message}", ex: ex);
                return CEsitoOperazione.CreaEsitoErrore($"Preparazione del monitor T-Box: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves pInfo, writes the scheduled task from the template (the monitor's program with pInfo as its arguments,
        /// started at logon and restarted when it stops) and registers it. The typed datum is always set.
        /// </summary>
        public async Task<CEsitoOperazione<CEsitoConfigurazioneScheduledTask>> CreaConfiguraScheduledTask(CInfoMonitorTBoxFile pInfo)
        {
            var dato = new CEsitoConfigurazioneScheduledTask { esito = CEsitoConfigurazioneScheduledTask.ConfigurazioneFallita };
            CEsitoOperazione<CEsitoConfigurazioneScheduledTask> Errore(string pTesto)
            {
                _logService?.LogWarning("Configurazione attività monitor T-Box: " + pTesto);
                return new CEsitoOperazione<CEsitoConfigurazioneScheduledTask>(EsitoOperazioneEnum.Errore, pTesto) { datoAggiuntivo = dato };
            }

            try
            {
                if (pInfo == null || string.IsNullOrWhiteSpace(pInfo.HumanReadableNatServer))
                    return Errore("Indirizzo del NAT server mancante");

                Directory.CreateDirectory(GetCartellaMonitor());
                File.WriteAllText(GetPercorsoFileInfo(), JsonConvert.SerializeObject(pInfo, Formatting.Indented));

                string percorsoTemplate = GetPercorsoTemplateTask();
                if (!File.Exists(percorsoTemplate))
                {
                    dato.esito = CEsitoConfigurazioneScheduledTask.TemplateTaskNonTrovato;
                    return Errore($"Modello dell'attività non trovato: {percorsoTemplate}");
                }

                string eseguibile = TrovaEseguibileMonitor();
                if (eseguibile == null)
                    return Errore($"Il monitor T-Box non è installato in {GetCartellaProgramma()}: eseguire prima l'aggiornamento");

                string argomenti = $"--nat-server \"{pInfo.HumanReadableNatServer}\" --nat-code {pInfo.CodiceNatServer} " +
                                   $"--tenant \"{pInfo.Tenant}\" --email \"{pInfo.EmailUtente}\" --cliente \"{pInfo.CodiceCliente}\"";
                string testo = File.ReadAllText(percorsoTemplate)
                    .Replace("{{DESCRIZIONE}}", SecurityElement.Escape($"Monitor T-Box di {_sorgenti?.NomeProdotto}"))
                    .Replace("{{UTENTE}}", SecurityElement.Escape(CUtility.GetUtenteWindowsCorrente()))
                    .Replace("{{DATA_INIZIO}}", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"))
                    .Replace("{{ESEGUIBILE}}", SecurityElement.Escape(eseguibile))
                    .Replace("{{ARGOMENTI}}", SecurityElement.Escape(argomenti))
                    .Replace("{{CARTELLA}}", SecurityElement.Escape(Path.GetDirectoryName(eseguibile)));
                dato.PercorsoFileTask = GetPercorsoFileTask();
                File.WriteAllText(dato.PercorsoFileTask, testo, Encoding.Unicode);

                string nomeTask = $"{(string.IsNullOrEmpty(_sorgenti?.NomeProdotto) ? "TLauncher" : _sorgenti.NomeProdotto)}\\{NomeRisorsa}";
                var (avviato, codiceUscita, output) = await EseguiSchtasks($"/Create /TN \"{nomeTask}\" /XML \"{dato.PercorsoFileTask}\" /F");
                if (!avviato)
                {
                    // No task scheduler on this system: the task file is the result.
                    dato.esito = CEsitoConfigurazioneScheduledTask.Configurato;
                    string testoEsito = $"Utilità di pianificazione non disponibile: attività '{nomeTask}' scritta in {dato.PercorsoFileTask} e non registrata";
                    _logService?.LogWarning(testoEsito);
                    return new CEsitoOperazione<CEsitoConfigurazioneScheduledTask>(EsitoOperazioneEnum.Ok, testoEsito) { datoAggiuntivo = dato };
                }
                if (codiceUscita != 0)
                    return Errore($"schtasks.exe ha restituito {codiceUscita}: {output}");

                dato.esito = CEsitoConfigurazioneScheduledTask.Configurato;
                dato.RegistratoNelSistema = true;
                _logService?.LogMessage($"Attività '{nomeTask}' del monitor T-Box registrata ({pInfo})", EnumGravita.OK);
                return new CEsitoOperazione<CEsitoConfigurazioneScheduledTask>(EsitoOperazioneEnum.Ok, $"Attività '{nomeTask}' registrata") { datoAggiuntivo = dato };
            }
            catch (Exception ex)
            {
                _logService?.LogError($"Configurazione attività monitor T-Box: {ex.Message}", ex: ex);
                return Errore(ex.Message);
            }
        }

        /// <summary>MonitorTBoxGeco.exe in the program folder, else its first .exe; null when none.</summary>
        private static string TrovaEseguibileMonitor()
        {
            string cartella = GetCartellaProgramma();
            if (!Directory.Exists(cartella)) return null;
            string predefinito = Path.Combine(cartella, NomeEseguibileMonitor);
            if (File.Exists(predefinito)) return predefinito;
            return Directory.GetFiles(cartella, "*.exe", SearchOption.AllDirectories).OrderBy(f => f.Length).FirstOrDefault();
        }

        /// <summary>Runs schtasks.exe; avviato is false when the program does not exist on this system.</summary>
        private static async Task<(bool avviato, int codiceUscita, string output)> EseguiSchtasks(string pArgomenti)
        {
            var psi = new ProcessStartInfo("schtasks.exe", pArgomenti)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process processo;
            try
            {
                processo = Process.Start(psi);
            }
            catch (Win32Exception)
            {
                return (false, -1, "");
            }
            if (processo == null) return (false, -1, "");
            using (processo)
            {
                var output = processo.StandardOutput.ReadToEndAsync();
                var errori = processo.StandardError.ReadToEndAsync();
                await Task.Run(() => processo.WaitForExit(30000));
                if (!processo.HasExited)
                {
                    try { processo.Kill(); } catch (InvalidOperationException) { }
                    return (true, -1, "schtasks.exe non ha risposto entro 30 secondi");
                }
                return (true, processo.ExitCode, ((await output) + " " + (await errori)).Trim());
            }
        }
    }
}
