using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using TLauncher.Configurazione;
using TLauncher.varie;
using TLauncher.Varie.Logging;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
    /// <summary>
    /// One reading of the performance of a gestionale: its processes (those the launcher started and those running
    /// from its program), their CPU load since the previous reading and their memory.
    /// </summary>
    public class CCampionePrestazioni
    {
        public DateTime DataOra { get; set; }
        public int NumeroProcessi { get; set; }

        /// <summary>CPU used by the processes since the previous reading, in percent of the whole machine (0-100).</summary>
        public double CpuPercento { get; set; }

        /// <summary>Working set of the processes, in MB.</summary>
        public double MemoriaMB { get; set; }

        /// <summary>Private memory of the processes, in MB.</summary>
        public double MemoriaPrivataMB { get; set; }

        public int Thread { get; set; }
        public int Handle { get; set; }

        public override string ToString() =>
            $"{DataOra:yyyy-MM-dd HH:mm:ss} processi {NumeroProcessi}, CPU {CpuPercento:F1}%, memoria {MemoriaMB:F1} MB (privata {MemoriaPrivataMB:F1} MB), thread {Thread}, handle {Handle}";
    }

    /// <summary>Reads the performance of one gestionale; it keeps the processor time of the last reading to work out the CPU load.</summary>
    public class CCampionatorePrestazioni
    {
        private readonly CConfigurazioneGestionale _gestionale;
        private readonly Dictionary<int, (TimeSpan Cpu, DateTime Istante)> _ultimiTempi = new Dictionary<int, (TimeSpan, DateTime)>();

        public CCampionatorePrestazioni(CConfigurazioneGestionale pGestionale)
        {
            _gestionale = pGestionale;
        }

        public CCampionePrestazioni Rileva()
        {
            var campione = new CCampionePrestazioni { DataOra = DateTime.Now };
            var adesso = DateTime.UtcNow;
            var visti = new HashSet<int>();
            double cpuSecondi = 0, finestraSecondi = 0;

            foreach (var processo in GetProcessi())
            {
                using (processo)
                {
                    try
                    {
                        if (processo.HasExited || !visti.Add(processo.Id)) continue;
                        processo.Refresh();
                        campione.NumeroProcessi++;
                        campione.MemoriaMB += processo.WorkingSet64 / 1048576.0;
                        campione.MemoriaPrivataMB += processo.PrivateMemorySize64 / 1048576.0;
                        campione.Thread += processo.Threads.Count;
                        try { campione.Handle += processo.HandleCount; } catch (Exception) { }

                        var cpu = processo.TotalProcessorTime;
                        if (_ultimiTempi.TryGetValue(processo.Id, out var precedente))
                        {
                            cpuSecondi += (cpu - precedente.Cpu).TotalSeconds;
                            finestraSecondi = Math.Max(finestraSecondi, (adesso - precedente.Istante).TotalSeconds);
                        }
                        _ultimiTempi[processo.Id] = (cpu, adesso);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception || ex is NotSupportedException)
                    {
                        // The process ended while it was read, or it cannot be read: it is left out.
                    }
                }
            }

            foreach (var pid in _ultimiTempi.Keys.Where(k => !visti.Contains(k)).ToList())
                _ultimiTempi.Remove(pid);
            if (finestraSecondi > 0)
                campione.CpuPercento = Math.Round(Math.Max(0, Math.Min(100, cpuSecondi / finestraSecondi / Environment.ProcessorCount * 100)), 1);
            campione.MemoriaMB = Math.Round(campione.MemoriaMB, 1);
            campione.MemoriaPrivataMB = Math.Round(campione.MemoriaPrivataMB, 1);
            return campione;
        }

        /// <summary>The processes the launcher started for the gestionale, and those named as its program.</summary>
        private IEnumerable<Process> GetProcessi()
        {
            var app = CContestoApplicazione.GetInstance();
            foreach (var istanza in app?.GetIstanzeInEsecuzione(_gestionale) ?? new List<CIstanzaGestionale>())
            {
                Process processo = null;
                try { processo = Process.GetProcessById(istanza.ProcessID); }
                catch (ArgumentException) { }
                if (processo != null) yield return processo;
            }

            string eseguibile = null;
            try { eseguibile = _gestionale.Software?.NomeEseguibile; }
            catch (Exception) { }
            if (string.IsNullOrWhiteSpace(eseguibile)) yield break;
            foreach (var processo in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(eseguibile)))
                yield return processo;
        }
    }

    internal class CCampionePrestazioniEventArgs : EventArgs
    {
        public CConfigurazioneGestionale Gestionale { get; }
        public CCampionePrestazioni Campione { get; }

        public CCampionePrestazioniEventArgs(CConfigurazioneGestionale pGestionale, CCampionePrestazioni pCampione)
        {
            Gestionale = pGestionale;
            Campione = pCampione;
        }
    }

    /// <summary>
    /// The launcher's monitoring (App._monitorManager), in two parts.
    /// Performance of the gestionali: AvviaMonitoraggio reads a gestionale's processes every given interval and appends
    /// each reading to GetPathLogSubDir(gestionale)\prestazioni_yyyy-MM-dd.jsonl (read back by frmPrestazioni);
    /// monitoring lasts until FermaMonitoraggio or the end of the run.
    /// T-Box: AvviaMonitoraggioTBox links CTBoxConnectionManager to the T-Box addresses of the configured gestionali, and
    /// its StatoChanged and AlertRaised are raised again here as StatoChanged and TBoxAlertRaised, on the socket's
    /// thread.
    /// </summary>
    internal class CMonitorPrestazioniManager
    {
        public const string PrefissoFileLog = "prestazioni_";
        public const int IntervalloMinimoMs = 1000;

        private class CMonitoraggio
        {
            public CConfigurazioneGestionale Gestionale;
            public CCampionatorePrestazioni Campionatore;
            public System.Threading.Timer Timer;
            public int IntervalloMs;
            public readonly object Lock = new object();
            public bool Fermato;
        }

        private readonly ConcurrentDictionary<string, CMonitoraggio> _monitoraggi = new ConcurrentDictionary<string, CMonitoraggio>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lockFile = new object();

        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        /// <summary>Health of a T-Box changed (also every 20 seconds): see CTBoxConnectionManager.StatoChanged.</summary>
        public event EventHandler<CTBoxStatusChangedEventArgs> StatoChanged;

        /// <summary>A T-Box alert to show to the user: see CTBoxConnectionManager.AlertRaised.</summary>
        public event EventHandler<CTBoxAlertEventArgs> TBoxAlertRaised;

        /// <summary>A performance reading of a monitored gestionale, after it is written to the log.</summary>
        public event EventHandler<CCampionePrestazioniEventArgs> CampioneRilevato;

        public CMonitorPrestazioniManager()
        {
            var manager = CTBoxConnectionManager.Instance;
            manager.StatoChanged += (s, e) => StatoChanged?.Invoke(this, e);
            manager.AlertRaised += (s, e) => TBoxAlertRaised?.Invoke(this, e);
        }

        #region T-Box

        /// <summary>Opens a link to the T-Box address (TBoxIp) of every configured gestionale that has one, and closes the others.</summary>
        public async Task AvviaMonitoraggioTBox()
        {
            var gestionali = App?.Configurazione?.ListaConfigurazioniGestionali;
            if (gestionali == null) return;
            var conTBox = gestionali.Where(g => !string.IsNullOrWhiteSpace(g.TBoxIp)).ToList();
            if (conTBox.Count > 0)
                App?.LogService?.LogMessage("Monitoraggio T-Box: " + string.Join(", ", conTBox.Select(g => $"{g.Descrizione} -> {g.TBoxIp}")), EnumGravita.OK);
            await CTBoxConnectionManager.Instance.RefreshConnectionsAsync(gestionali);
        }

        #endregion T-Box

        #region Prestazioni gestionali

        /// <summary>Folder of a gestionale's performance log: MonitorPrestazioni\Gestionali\&lt;GestionaleGuid&gt; under the launcher's user folder.</summary>
        public static string GetPathLogSubDir(CConfigurazioneGestionale pGestionale)
        {
            return Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "MonitorPrestazioni", "Gestionali", GetChiave(pGestionale));
        }

        /// <summary>The gestionale's log files, newest first.</summary>
        public static List<string> GetFileStorico(CConfigurazioneGestionale pGestionale)
        {
            string cartella = GetPathLogSubDir(pGestionale);
            if (!Directory.Exists(cartella)) return new List<string>();
            return Directory.GetFiles(cartella, PrefissoFileLog + "*.jsonl").OrderByDescending(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The readings of one log file; unreadable lines are skipped.</summary>
        public static List<CCampionePrestazioni> LeggiStorico(string pFile)
        {
            var campioni = new List<CCampionePrestazioni>();
            if (!File.Exists(pFile)) return campioni;
            string[] righe;
            using (var stream = new FileStream(pFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                righe = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var riga in righe)
            {
                try
                {
                    var campione = JsonSerializer.Deserialize<CCampionePrestazioni>(riga);
                    if (campione != null) campioni.Add(campione);
                }
                catch (JsonException) { }
            }
            return campioni;
        }

        public bool IsMonitorAttivo(CConfigurazioneGestionale pGestionale)
        {
            return pGestionale != null && _monitoraggi.ContainsKey(GetChiave(pGestionale));
        }

        /// <summary>Starts reading the gestionale's performance every pIntervalloMs milliseconds (at least one second); a running monitoring takes the new interval.</summary>
        public void AvviaMonitoraggio(CConfigurazioneGestionale pGestionale, int pIntervalloMs)
        {
            if (pGestionale == null) throw new ArgumentNullException(nameof(pGestionale));
            int intervallo = Math.Max(IntervalloMinimoMs, pIntervalloMs);
            FermaMonitoraggio(pGestionale, false);

            var monitoraggio = new CMonitoraggio
            {
                Gestionale = pGestionale,
                Campionatore = new CCampionatorePrestazioni(pGestionale),
                IntervalloMs = intervallo,
            };
            _monitoraggi[GetChiave(pGestionale)] = monitoraggio;
            // The first reading only sets the processor times, so the load of the second one is over a whole interval.
            monitoraggio.Timer = new System.Threading.Timer(_ => Campiona(monitoraggio), null, 0, intervallo);
            App?.LogService?.LogMessage($"Monitoraggio prestazioni di '{pGestionale.Descrizione}' avviato: una lettura ogni {intervallo / 1000.0:0.#} s in {GetPathLogSubDir(pGestionale)}", EnumGravita.OK);
        }

        /// <summary>Stops the gestionale's monitoring (nothing when not running); pRichiestaUtente only changes the log line.</summary>
        public void FermaMonitoraggio(CConfigurazioneGestionale pGestionale, bool pRichiestaUtente)
        {
            if (pGestionale == null) return;
            if (!_monitoraggi.TryRemove(GetChiave(pGestionale), out var monitoraggio)) return;
            lock (monitoraggio.Lock)
            {
                monitoraggio.Fermato = true;
                monitoraggio.Timer?.Dispose();
            }
            App?.LogService?.LogMessage($"Monitoraggio prestazioni di '{pGestionale.Descrizione}' fermato" + (pRichiestaUtente ? " dall'utente" : ""), EnumGravita.OK);
        }

        private void Campiona(CMonitoraggio pMonitoraggio)
        {
            CCampionePrestazioni campione;
            // The lock keeps two ticks of a slow reading from running together and a stopped monitoring from writing.
            if (!System.Threading.Monitor.TryEnter(pMonitoraggio.Lock)) return;
            try
            {
                if (pMonitoraggio.Fermato) return;
                campione = pMonitoraggio.Campionatore.Rileva();
                ScriviCampione(pMonitoraggio.Gestionale, campione);
            }
            catch (Exception ex)
            {
                App?.LogService?.LogError($"Errore nella lettura delle prestazioni di '{pMonitoraggio.Gestionale.Descrizione}': {ex.Message}", ex: ex);
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(pMonitoraggio.Lock);
            }
            CampioneRilevato?.Invoke(this, new CCampionePrestazioniEventArgs(pMonitoraggio.Gestionale, campione));
        }

        private void ScriviCampione(CConfigurazioneGestionale pGestionale, CCampionePrestazioni pCampione)
        {
            string cartella = GetPathLogSubDir(pGestionale);
            Directory.CreateDirectory(cartella);
            string file = Path.Combine(cartella, $"{PrefissoFileLog}{pCampione.DataOra:yyyy-MM-dd}.jsonl");
            lock (_lockFile)
            {
                File.AppendAllText(file, JsonSerializer.Serialize(pCampione) + Environment.NewLine);
            }
        }

        /// <summary>The gestionale's saved GestionaleGuid; for a configuration without one, its folder made safe for a file name.</summary>
        private static string GetChiave(CConfigurazioneGestionale pGestionale)
        {
            if (pGestionale.GestionaleGuid != Guid.Empty) return pGestionale.GestionaleGuid.ToString("N");
            string nome = string.IsNullOrWhiteSpace(pGestionale.CartellaGestionale) ? pGestionale.Descrizione ?? "gestionale" : pGestionale.CartellaGestionale;
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { ':', '\\', '/' }))
                nome = nome.Replace(c, '_');
            return nome;
        }

        #endregion Prestazioni gestionali
    }
}
