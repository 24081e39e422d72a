using System.Collections.Concurrent;
using System.Text.Json;
using TLauncher;
using TLauncher.varie;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
    /// <summary>
    /// Process-wide singleton holding one connection per device IP; IPs compare case-insensitively
    /// everywhere, so "A" and "a" share one entry.
    /// </summary>
    internal class CTBoxConnectionManager : IAsyncDisposable
    {
        #region Dati e proprietà e tipi supporto

        public enum TBoxConnectionState
        {
            Idle,
            Connecting,
            Connected,
            Failed,
            Stopped,
            Disconnected
        }

        private class CTBox
        {
            public ITBoxConnection Connection { get; }

            public CTBox(ITBoxConnection connection)
            {
                Connection = connection;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first callers still
        /// get a single instance and a single health timer.
        /// </summary>
        private static readonly Lazy<CTBoxConnectionManager> _instance = new(() => new CTBoxConnectionManager());
        public static CTBoxConnectionManager Instance => _instance.Value;

        // Lock per sincronizzare l'accesso ai file sullo stesso processo (LOG)
        private readonly object _logFileLock = new();

        // Lock per sincronizzare l'accesso ai file sullo stesso processo (CURRENT STATE)
        private readonly object _currentStateFileLock = new();

        // Lock per sincronizzare l'accesso ai file sullo stesso processo (LAST DATA)
        private readonly object _lastDataFileLock = new();

        // Campi di stato principali
        private readonly ConcurrentDictionary<string, CTBox> _connections = new(StringComparer.OrdinalIgnoreCase);

        // Set atomico delle connessioni che hanno mai ricevuto almeno un dato valido.
        // Usato per emettere ConnectionStarted al primo dato, indipendentemente
        // dallo stato dell'oggetto TBoxConnection interno.
        private readonly ConcurrentDictionary<string, object?> _liveConnections = new();

        // Timer di controllo periodico (sempre attivo: se la connessione viene meno, va gestita l'emissione del relativo evento)
        private readonly System.Threading.Timer _healthCheckTimer;

        private bool _disposed;

        #endregion Dati e proprietà e tipi supporto

        private CTBoxConnectionManager()
        {
            var intervallo = TimeSpan.FromSeconds(20);
            // The callback runs on a thread-pool thread every 20 seconds from 20 seconds after
            // construction, so StatoChanged subscribers must not assume the UI thread.
            _healthCheckTimer = new System.Threading.Timer(_ => ControllaSituazioneTBox(), null, intervallo, intervallo);
        }

        #region EventHandler pubblici

        /// <summary>Nuovo campione T-Box ricevuto (JSON completo già deserializzato).</summary>
        public event EventHandler<CTBoxDataEventArgs>? DataReceived;

        /// <summary>Alert raggruppato rilevato da una connessione T-Box.</summary>
        public event EventHandler<CTBoxAlertEventArgs>? AlertRaised;

        /// <summary>
        /// La connessione TCP è avvenuta con successo ed è stato ricevuto il primo dato valido
        /// da queste connessione.
        /// </summary>
        public event EventHandler<CTBoxConnectionStartedEventArgs>? ConnectionStarted;

        /// <summary>
        /// La connessione TCP è stata chiusa (graceful disconnect o stop volontario)
        /// e il dato salvato corrispondente rimosso dall'in-memory.
        /// </summary>
        public event EventHandler<CTBoxConnectionStoppedEventArgs>? ConnectionStopped;

        /// <summary>
        /// Evento emesso quando lo stato della connessione T-Box è stato aggiornato
        /// </summary>
        public event EventHandler<CTBoxStatusChangedEventArgs>? StatoChanged;
        #endregion EventHandler pubblici

        #region Metodi
        /// <summary>
        /// Apre connessioni TCP per tutti gli IP distinti nelle config e chiude quelle non più presenti.
        /// </summary>
        public async Task RefreshConnectionsAsync(IEnumerable<TLauncher.Configurazione.CConfigurazioneGestionale> configs)
        {
            // Blank or whitespace IPs are dropped, and duplicates differing only by case collapse
            // to one connection.
            var activeIps = configs
                .Where(c => !string.IsNullOrWhiteSpace(c.TBoxIp))
                .Select(c => c.TBoxIp!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Chiudi connessioni non più presenti nelle config
            var toStop = new List<Task>();
            var stoppedIps = new List<string>();
            // ToList snapshots the keys so removal during the loop does not depend on the live
            // enumeration of the dictionary.
            foreach (var ip in _connections.Keys.Except(activeIps, StringComparer.OrdinalIgnoreCase).ToList())
            {
                // Only the caller that wins TryRemove stops the connection, so a concurrent stop
                // of the same IP cannot stop it twice.
                if (_connections.TryRemove(ip, out var record))
                {
                    toStop.Add(record.Connection.StopAsync());
                    stoppedIps.Add(ip);
                    // Clearing the live marker lets a later connection to the same IP raise
                    // ConnectionStarted again on its first sample.
                    _liveConnections.TryRemove(ip, out _);
                    // Raised after removal, so the IP reports Ok because it is no longer in the
                    // dictionary.
                    InvocaEventoCambioStatoTBox(ip);
                }
            }
            if (toStop.Count > 0)
            {
                // All stops run in parallel; if any throws, the exception propagates here and no
                // ConnectionStopped is raised for any of them.
                await Task.WhenAll(toStop);

                // Notifica la chiusura solo dopo che lo stop è completo
                foreach (var ip in stoppedIps)
                {
                    ConnectionStopped?.Invoke(this, new CTBoxConnectionStoppedEventArgs(ip));
                    InvocaEventoCambioStatoTBox(ip);
                }
            }

            // Apri nuove connessioni avendo cura di definire il comportamento in caso di disconnect/esito negativo dell'avvio della connessione
            foreach (var ip in activeIps.Except(_connections.Keys, StringComparer.OrdinalIgnoreCase))
            {
                // Port 8081 is fixed for every device; callbacks receive the source IP so one
                // closure shape serves every connection.
                var tbox = new CTBox(
                    new CTBoxConnectionTCP(
                        ip,
                        onData: (ipsrc, d) =>
                        {
                            // Emetti ConnectionStarted UNA SOLA VOLTA al primo dato ricevuto da questa connessione.
                            // TryAdd è atomico: se l'IP è già presente, ConnectionStarted NON viene emesso di nuovo,
                            // anche se il record nel ConcurrentDictionary è stato rimpiazzato da una riconnessione T-Box.
                            if (_liveConnections.TryAdd(ipsrc, null))
                                ConnectionStarted?.Invoke(this, new CTBoxConnectionStartedEventArgs(ipsrc));

                            // Samples go to disk only when running under Visual Studio, keeping
                            // file I/O off the data path otherwise.
                            if (CContestoApplicazione.EsecuzioneDaVisualStudio)
                                LogForDebug(ipsrc, d);
                            DataReceived?.Invoke(this, new CTBoxDataEventArgs(ipsrc, d));
                            // Each sample and alert also refreshes health, so the icon updates
                            // without waiting for the 20-second tick.
                            InvocaEventoCambioStatoTBox(ipsrc);
                        },
                        onAlert: (ipsrc, a) =>
                        {
                            AlertRaised?.Invoke(this, new CTBoxAlertEventArgs(ipsrc, a));
                            InvocaEventoCambioStatoTBox(ipsrc);
                        },
                        8081));

                // If another refresh added the same IP first, this connection is discarded without
                // being started.
                if (_connections.TryAdd(ip, tbox))
                {
                    // Avvia su thread di background per NON bloccare il thread corrente
                    _ = StartConnectionSafelyAsync(tbox.Connection, ip);
                    InvocaEventoCambioStatoTBox(ip);
                }
            }
        }

        /// <summary>
        /// Avvia una connessione TBox in modo asincrono e sicuro.
        /// Gli eventuali errori durante l'avvio vengono registrati senza propagarsi,
        /// evitando che eccezioni non gestite interrompano il thread corrente.
        /// </summary>
        private async Task StartConnectionSafelyAsync(ITBoxConnection connection, string ip)
        {
            try
            {
                // Exceptions are caught and not rethrown, so the discarded task never faults.
                await connection.StartAsync();
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance()?.LogService?.LogError(
                    $"Errore durante l'avvio della connessione T-Box per l'IP {ip}: {ex.Message}");

                InvocaEventoCambioStatoTBox(ip);
            }
        }

        private void ControllaSituazioneTBox()
        {
            // Enumerating a ConcurrentDictionary is safe while other threads add or remove; newly
            // added or removed IPs may or may not be seen in this pass.
            foreach (var ip in _connections.Keys)
            {
                // Forza la notifica del cambio di stato, così il NotifyIcon può aggiornare l'icona
                InvocaEventoCambioStatoTBox(ip);
            }
        }

        /// <summary>
        /// An IP not in the dictionary reports Ok, which is how stopped devices clear their warning
        /// state.
        /// </summary>
        private void InvocaEventoCambioStatoTBox(string pTBoxIp)
        {
            var lStatoSalute = TBoxSeverity.Ok;

            // ChiediStatoSaluteAllaConnection looks the IP up again, so a removal between the two
            // lookups still yields Ok.
            if (_connections.TryGetValue(pTBoxIp, out _))
                lStatoSalute = ChiediStatoSaluteAllaConnection(pTBoxIp);

            var args = new CTBoxStatusChangedEventArgs(pTBoxIp, lStatoSalute);
            StatoChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Restituisce l'ultimo JSON completo ricevuto dalla T-Box.
        /// Cerca prima in memoria (connessione attiva), poi su disco.
        /// Usato dal form di dettaglio all'apertura.
        /// </summary>
        public CTBoxDati? GetLastData(string ip)
        {
            // Memoria: connessione attiva
            if (_connections.TryGetValue(ip, out var record) && record.Connection.LastData is not null)
                return record.Connection.LastData;

            // Flessibilità: tenta di leggere il campione recuperato da disco
            try
            {
                var lastPath = Path.Combine(GetLogPath(ip), "last_data.json");
                if (!File.Exists(lastPath)) return null;
                lock (_lastDataFileLock)
                {
                    var content = File.ReadAllText(lastPath);
                    // Deserialize returns null when the file content is the JSON literal null, so
                    // callers must handle null in either branch.
                    return JsonSerializer.Deserialize<CTBoxDati>(content);
                }
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance().LogService?.LogError(
                    $"Errore durante la lettura dell'ultimo campione T-Box per l'IP {ip}: {ex.Message}");
                return null;
            }
        }

        public DateTime? GetLastReceived(string ip)
        {
            // Null both for an unknown IP and when the connection reports no receive time.
            if (!_connections.TryGetValue(ip, out var record)) return null;
            return record.Connection.LastReceivedAt;
        }
        /// <summary>
        /// Restituisce lo stato degli alert correnti per ogni connessione T-Box attiva,
        /// su tutte le connessioni o a filtro di un unico IP.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<CTBoxAlertState>> GetCurrentAlertStatesByIp(string pFiltroIp = "")
        {
            var lReturn = _connections
                .ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.Connection.CurrentAlertStates,
                    StringComparer.OrdinalIgnoreCase);

            // Empty filter means all IPs; a filter that matches nothing returns an empty
            // dictionary, not null.
            if (!string.IsNullOrEmpty(pFiltroIp))
                lReturn = lReturn.Where(x => string.Equals(x.Key, pFiltroIp, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary();

            return lReturn;
        }

        /// <summary>
        /// Restituisce lo stato aggregato di tutte le connessioni T-Box attive.
        /// </summary>
        public IReadOnlyDictionary<string, TBoxConnectionState> GetAllConnectionStates(string pFiltroIp = "")
        {
            var lReturn = _connections
                .ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.Connection.ConnectionState,
                    StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(pFiltroIp))
                lReturn = lReturn.Where(x => string.Equals(x.Key, pFiltroIp, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary();

            return lReturn;
        }

        /// <summary>
        /// Ignora l'alert identificato dall'Id dell'alert.
        /// </summary>
        public void DismissAlert(string ip, string pId)
        {
            if (_connections.TryGetValue(ip, out var record))
                record.Connection.DismissAlert(pId);
        }

        /// <summary>
        /// Chiude tutte le connessioni attive senza cancellare i log.
        /// </summary>
        public async Task StopAllConnectionsAsync()
        {
            var ips = _connections.Keys.ToList();
            // Nothing to stop means no ConnectionStopped or status events.
            if (ips.Count == 0) return;

            var toStop = new List<Task>();
            foreach (var ip in ips)
            {
                if (_connections.TryRemove(ip, out var record))
                {
                    toStop.Add(record.Connection.StopAsync());
                    // IPs removed concurrently by another caller are skipped here but still get
                    // ConnectionStopped and a status event below.
                    _liveConnections.TryRemove(ip, out _);
                }
            }

            // If any StopAsync throws, none of the notifications below are raised.
            await Task.WhenAll(toStop);

            // Notifica tutti gli IP interessati e forza la notifica del cambio di stato, così il NotifyIcon può aggiornare l'icona
            foreach (var ip in ips)
            {
                ConnectionStopped?.Invoke(this, new CTBoxConnectionStoppedEventArgs(ip));
                InvocaEventoCambioStatoTBox(ip);
            }
        }

        /// <summary>
        /// Chiude la connessione del solo IP indicato
        /// </summary>
        public async Task StopConnectionAsync(string ip)
        {
            // Blank IPs are ignored; an IP not present does nothing and raises no events.
            if (string.IsNullOrWhiteSpace(ip)) return;

            if (_connections.TryRemove(ip, out var record))
            {
                // The live marker is cleared only after stop completes; a sample arriving
                // meanwhile does not raise ConnectionStarted again because the marker is still
                // set.
                await record.Connection.StopAsync();
                _liveConnections.TryRemove(ip, out _);
                ConnectionStopped?.Invoke(this, new CTBoxConnectionStoppedEventArgs(ip));

                // Forza la notifica del cambio di stato, così il NotifyIcon può aggiornare l'icona
                InvocaEventoCambioStatoTBox(ip);
            }
        }
        #endregion Metodi

        #region Dispose

        public void Dispose()
        {
            // The flag is not synchronized, so concurrent Dispose and DisposeAsync calls can both
            // pass this check.
            if (_disposed) return;

            _disposed = true;
            _healthCheckTimer.Dispose();

            // Background – non bloccante per il chiamante
            _ = StopAllConnectionsAsync();
        }

        public async ValueTask DisposeAsync()
        {
            if (_disposed) return;

            _disposed = true;
            _healthCheckTimer.Dispose();
            // ConfigureAwait(false) means stop events may fire on a thread-pool thread rather than
            // the caller's context.
            await StopAllConnectionsAsync().ConfigureAwait(false);
        }
        #endregion Dispose

        #region Metodi Figli

        public bool IsMonitorAttivo(string ip)
        {
            return _connections.ContainsKey(ip);
        }

        public bool IsAnyMonitorAttivo()
        {
            return !_connections.IsEmpty;
        }

        /// <summary>
        /// Restituisce lo stato di salute della connessione dell'IP richiesto (Ok se non presente).
        /// </summary>
        private TBoxSeverity ChiediStatoSaluteAllaConnection(string pIpTBox)
        {
            // Both empty and unknown-IP cases map to Ok, so absence of a connection never shows as
            // a fault.
            if (_connections.IsEmpty)
                return TBoxSeverity.Ok;

            if (!_connections.TryGetValue(pIpTBox, out var record))
                return TBoxSeverity.Ok;

            return record.Connection.StatoSalute;
        }

        /// <summary>
        /// Scrive ogni campione ricevuto nel file log della T-Box.
        /// Formato: una riga JSON per campione (JSONL).
        /// Thread-safe: usa un lock per evitare collisioni se lo stesso processo
        /// scrive sullo stesso file in parallelo (raro ma possibile in casi edge).
        /// </summary>
        public void LogForDebug(string ip, CTBoxDati data)
        {
            try
            {
                var jsonSingleLine = JsonSerializer.Serialize(data);
                var logDir = GetLogPath(ip);
                Directory.CreateDirectory(logDir);

                var logPath = Path.Combine(logDir, "samples.jsonl");

                // The lock serializes appends within this process only; other processes writing
                // the same file are not coordinated.
                lock (_logFileLock)
                {
                    // One compact JSON object per line followed by the platform newline, forming a
                    // JSONL file that is never truncated here.
                    File.AppendAllText(logPath, jsonSingleLine + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance()?.LogService?.LogError(
                    $"Errore imprevisto in " + CUtility.GetFunzioneChiamante() + ": " + ex.Message);
            }
        }

        public static string GetLogPath(string pIpTbox)
        {
            return Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(),
                "MonitorPrestazioni",
                "TBox", pIpTbox ?? "");
        }

        #endregion Metodi Figli

    }
}
