using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.Varie.Logging;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
    /// <summary>
    /// Owns one link to one appliance: a background loop connects, reads newline-delimited JSON
    /// reports and reconnects after every drop, error or timeout until stopped.
    /// </summary>
    internal class CTBoxConnectionTCP : ITBoxConnection, IAsyncDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly Action<string, CTBoxDati> _onData;
        private readonly CTBoxAlertManager _alertEngine;

        private readonly CancellationTokenSource _cts = new();
        protected readonly CLoggerHelper _logger;
        private Task _executingTask;

        private static TLauncher.CContestoApplicazione App =>
            TLauncher.CContestoApplicazione.GetInstance();

        // proprieta pubbliche ------

        public CTBoxDati LastData { get; private set; }
        public DateTime? LastReceivedAt { get; private set; }
        public CTBoxConnectionManager.TBoxConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// Tre stati semantici distinti — la UI non deve mai distinguere "dato
        /// vecchio" da "link giù": sono problemi diversi e colori diversi.
        /// </summary>
        public TBoxSeverity StatoSalute
        {
            get
            {
                if (ConnectionState == CTBoxConnectionManager.TBoxConnectionState.Connecting)
                    return TBoxSeverity.Warning; // grigio/giallo, "in corso"
                // Relies on the enum order placing every non-working state (Disconnected, Failed,
                // Stopped) after Connected; reordering the enum would change this check.
                if (ConnectionState > CTBoxConnectionManager.TBoxConnectionState.Connected)
                    return TBoxSeverity.Critical; // nessun dato possibile

                // Connected, ma il dato potrebbe essere vecchio
                if ((!LastReceivedAt.HasValue ||
                     DateTime.UtcNow - LastReceivedAt.Value > StaleConnectionThreshold) &&
                    ConnectionState == CTBoxConnectionManager.TBoxConnectionState.Connected)
                    return TBoxSeverity.Critical;

                // Only reached when Connected with a report newer than StaleConnectionThreshold,
                // so alert severity never hides a dead or stalled link.
                return _alertEngine.GetCurrentSeverity();
            }
        }

        public IEnumerable<CTBoxAlertState> CurrentAlertStates => _alertEngine.GetCurrentAlertStates();

        /// <summary>
        /// Port defaults to 8081. onAlert goes to the alert engine, while onData is called on the
        /// background thread for every parsed report.
        /// </summary>
        public CTBoxConnectionTCP(string ip, Action<string, CTBoxDati> onData, Action<string, CTBoxAlert> onAlert,
            int port = 8081)
        {
            _ip = ip;
            _port = port;
            _onData = onData;
            // Il registro delle politiche vive QUI (ciclo di vita del sensore,
            // stessa tecnica dell'overlay di CTBoxMonitorControl) e viene passato
            // all'engine, che dovrebbe essere "dumb".
            _alertEngine = new CTBoxAlertManager(ip, onAlert, new CTBoxPolicyRegistry());
            _logger = new(App, GetType().Name);
        }

        public Task StartAsync()
        {
            // Registra subito "sto tentando": senza questo la UI partirebbe
            // dal default Disconnected e mostrerebbe un falso "offline" anche
            // quando la connessione sta andando bene.
            ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Connecting;
            // The token passed to Task.Run only stops a loop that has not started yet; once
            // running, the loop checks cancellation itself.
            _executingTask = Task.Run(async () =>
            {
                while (!_cts.Token.IsCancellationRequested)
                {
                    try
                    {
                        ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Connecting;
                        await ConnectAndListenAsync(_cts.Token);

                        // Disconnessione normale (il TBox ha chiuso)
                        ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Disconnected;
                        _logger?.LogMessage(
                            $"[TBox TCP {_ip}] Connessione terminata. Riconnessione tra {ReconnectDelay.TotalSeconds}s...");
                        // A clean close also waits ReconnectDelay, so a box that accepts and
                        // closes at once is retried every 10s rather than in a tight loop.
                        await Task.Delay(ReconnectDelay, _cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Stopped;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, including the TimeoutException from a slow connect,
                        // sets Failed and keeps retrying; it never ends the loop.
                        ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Failed;
                        _logger?.LogWarning(
                            $"[TBox TCP {_ip}] Errore di connessione: {ex.Message}. " +
                            $"Ritentativo tra {ReconnectDelay.TotalSeconds}s");
                        try
                        {
                            await Task.Delay(ReconnectDelay, _cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Stopped;
                            break;
                        }
                    }
                }

                App.LogService.LogWarning("StartAsync uscito.");
            }, _cts.Token);
            return _executingTask;
        }

        private async Task ConnectAndListenAsync(CancellationToken ct)
        {
            // Each attempt uses a fresh TcpClient, disposed at the end of the attempt together
            // with its stream and reader.
            using var tcp = new TcpClient();

            // Timeout esplicito sulla connessione EVITA IL TASK ZOMBIE
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCts.CancelAfter(ConnectionTimeout);

            try
            {
                await tcp.ConnectAsync(_ip, _port, timeoutCts.Token);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // Il timeout interno è scattato (non è un cancel dall'esterno)
                throw new TimeoutException(
                    $"Timeout ({ConnectionTimeout.TotalSeconds}s) durante la connessione a {_ip}:{_port}.");
            }

            ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Connected;
            _logger?.LogMessage($"[TBox TCP {_ip}] Connesso.");

            // Reports are short lines, so small packets are sent without batching delay.
            tcp.NoDelay = true;
            using var stream = tcp.GetStream();
            using var reader = new StreamReader(stream);

            while (tcp.Connected && !ct.IsCancellationRequested)
            {
                string line = await reader.ReadLineAsync(ct).ConfigureAwait(false);
                // Null means the server closed the stream. An empty line also ends the connection
                // and leads to a reconnect.
                if (string.IsNullOrEmpty(line)) break; // Server chiuso

                CTBoxDati dati;
                try
                {
                    dati = JsonSerializer.Deserialize<CTBoxDati>(line, JsonOpts);
                }
                catch (JsonException e)
                {
                    _logger?.LogWarning($"[TBox TCP {_ip}] Errore parsing JSON: {e.Message}");
                    // A malformed line is dropped without closing the link; the next line is still
                    // read.
                    continue; // Riga corrotta, skip e continua
                }

                // A line holding the JSON literal null deserializes to null and is ignored.
                if (dati != null)
                {
                    LastData = dati;
                    LastReceivedAt = DateTime.UtcNow;
                    _onData(_ip, dati);

                    // Evaluate runs before SalvaUltimoCampione, so the evaluation sees the new
                    // report while the saved sample still holds the previous one.
                    _alertEngine.Evaluate(dati);

                    _alertEngine.SalvaUltimoCampione(dati); 
                }
            }
        }
        public async Task StopAsync()
        {
            // Stopping twice is a no-op, so DisposeAsync after an explicit StopAsync is harmless.
            if(_cts.IsCancellationRequested)
                return;
            ConnectionState = CTBoxConnectionManager.TBoxConnectionState.Stopped;
            await _cts.CancelAsync().ConfigureAwait(false);

            if (_executingTask is not null)
            {
                // Cap a 2s anche se la connessione/lettura bloccata non si
                // sblocca per la cancellazione (non usa timeout proprio):
                // Dispose cleanup (task fire-and-forget) e non-Dispose
                // (Application_ApplicationExit sul thread UI) non devono
                // restare appesi per sempre.
                await Task.WhenAny(_executingTask, Task.Delay(TimeSpan.FromSeconds(2))).ConfigureAwait(false);
            }
        }

        public void DismissAlert(string pId)
        {
            _alertEngine.Dismiss(pId);
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                await StopAsync().ConfigureAwait(false);
            }
            finally
            {
                // Disposed even when StopAsync throws, so the token source is always released.
                _cts.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        // --- parametri ---
        static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Caps only the connect phase; reads have no timeout, and a silent but open link shows up
        /// only through StaleConnectionThreshold.
        /// </summary>
        static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

        // Se non riceviamo un dato per più di questo tempo in stato Connected,
        // consideriamo la connessione "stalled" (es. NAT drop)
        static readonly TimeSpan StaleConnectionThreshold = TimeSpan.FromMinutes(1);

        static readonly JsonSerializerOptions JsonOpts = new()
            { PropertyNameCaseInsensitive = true };
    }
}
