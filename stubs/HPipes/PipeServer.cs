// Stand-in for the H.Pipes library (not served): the server end of a named pipe, one connection per client.
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using H.Formatters;
using H.Pipes.Args;

namespace H.Pipes
{
    /// <summary>
    /// Listens on a named pipe and accepts any number of clients: every client gets its own pipe instance and
    /// <see cref="PipeConnection{T}"/> (own id and name, the client's process id), read on its own task.
    /// </summary>
    public sealed class PipeServer<T> : IDisposable
    {
        private readonly IFormatter _formatter;
        private readonly ConcurrentDictionary<int, PipeConnection<T>> _connessioni = new ConcurrentDictionary<int, PipeConnection<T>>();
        private int _ultimoId;

        public PipeServer(string pipeName, IFormatter formatter = null)
        {
            PipeName = pipeName;
            _formatter = formatter ?? new NewtonsoftJsonFormatter();
        }

        public string PipeName { get; }
        public bool IsStarted { get; private set; }
        /// <summary>How long a new client has to send its first frame (its process id) before it is dropped.</summary>
        public TimeSpan HandshakeTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public IReadOnlyCollection<PipeConnection<T>> ConnectedClients => _connessioni.Values.OrderBy(c => c.Id).ToList();

        public event EventHandler<ConnectionEventArgs<T>> ClientConnected;
        public event EventHandler<ConnectionEventArgs<T>> ClientDisconnected;
        public event EventHandler<ConnectionMessageEventArgs<T>> MessageReceived;
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        /// <summary>Opens the first pipe instance (so a name that cannot be used fails here) and starts accepting clients.</summary>
        public Task StartAsync(CancellationToken cancellationToken = default)
        {
            if (IsStarted) throw new InvalidOperationException($"Server '{PipeName}' già avviato");
            var istanza = NuovaIstanza();
            IsStarted = true;
            Task.Run(() => AccettaClientAsync(istanza));
            return Task.CompletedTask;
        }

        /// <summary>Writes the message to every connected client for which the filter is true (every one without a filter).</summary>
        public Task WriteAsync(T value, Func<PipeConnection<T>, bool> filtro = null, CancellationToken cancellationToken = default) =>
            Task.WhenAll(ConnectedClients.Where(c => filtro == null || filtro(c)).Select(c => c.WriteAsync(value, cancellationToken)));

        public Task StopAsync()
        {
            if (!IsStarted) return Task.CompletedTask;
            IsStarted = false;
            // A pending WaitForConnectionAsync ignores cancellation and Dispose under Mono: a throwaway client releases it.
            try { using (var sblocco = new NamedPipeClientStream(".", PipeName)) sblocco.Connect(500); } catch { }
            foreach (var connessione in _connessioni.Values) connessione.Dispose();
            // On Unix the pipe is a socket file in the temp folder, which stays behind after the last instance closes.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                try { File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName)); } catch { }
            return Task.CompletedTask;
        }

        public void Dispose() => StopAsync();

        private NamedPipeServerStream NuovaIstanza() => new NamedPipeServerStream(PipeName, PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private async Task AccettaClientAsync(NamedPipeServerStream istanza)
        {
            while (IsStarted)
            {
                try
                {
                    await istanza.WaitForConnectionAsync().ConfigureAwait(false);
                    if (!IsStarted) break;
                    var connessa = istanza;
                    istanza = NuovaIstanza();
                    _ = AccogliAsync(connessa);
                }
                catch (Exception ex)
                {
                    if (!IsStarted) break;
                    ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(ex));
                    istanza.Dispose();
                    await Task.Delay(100).ConfigureAwait(false);
                    try { istanza = NuovaIstanza(); } catch (Exception ex2) { ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(ex2)); IsStarted = false; return; }
                }
            }
            istanza.Dispose();
        }

        private async Task AccogliAsync(NamedPipeServerStream stream)
        {
            int pid;
            try
            {
                var lettura = PipeConnection<T>.LeggiFrameAsync(stream);
                if (await Task.WhenAny(lettura, Task.Delay(HandshakeTimeout)).ConfigureAwait(false) != lettura || lettura.Result?.Length != 4)
                {
                    stream.Dispose(); // not a client of this library (or one that went away at once, e.g. a probe)
                    return;
                }
                pid = BitConverter.ToInt32(lettura.Result, 0);
            }
            catch
            {
                stream.Dispose();
                return;
            }
            var connessione = new PipeConnection<T>(Interlocked.Increment(ref _ultimoId), PipeName, stream, _formatter, pid);
            connessione.MessageReceived += (s, e) => MessageReceived?.Invoke(this, e);
            connessione.ExceptionOccurred += (s, e) => ExceptionOccurred?.Invoke(this, e);
            connessione.Disconnected += (s, e) =>
            {
                if (_connessioni.TryRemove(connessione.Id, out _)) ClientDisconnected?.Invoke(this, e);
            };
            _connessioni[connessione.Id] = connessione;
            ClientConnected?.Invoke(this, new ConnectionEventArgs<T>(connessione));
            connessione.AvviaLettura();
        }
    }
}
