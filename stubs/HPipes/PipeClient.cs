// Stand-in for the H.Pipes library (not served): the client end of a named pipe.
using System.Diagnostics;
using System.IO.Pipes;
using H.Formatters;
using H.Pipes.Args;

namespace H.Pipes
{
    /// <summary>Connects to a <see cref="PipeServer{T}"/> and exchanges messages of type T with it.</summary>
    public sealed class PipeClient<T> : IDisposable
    {
        private readonly IFormatter _formatter;

        public PipeClient(string pipeName, string serverName = ".", IFormatter formatter = null)
        {
            PipeName = pipeName;
            ServerName = serverName;
            _formatter = formatter ?? new NewtonsoftJsonFormatter();
        }

        public string PipeName { get; }
        public string ServerName { get; }
        /// <summary>How long <see cref="ConnectAsync"/> waits for a server to accept before it fails with a TimeoutException.</summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(2);
        public PipeConnection<T> Connection { get; private set; }
        public bool IsConnected => Connection?.IsConnected == true;

        public event EventHandler<ConnectionMessageEventArgs<T>> MessageReceived;
        public event EventHandler<ConnectionEventArgs<T>> Connected;
        public event EventHandler<ConnectionEventArgs<T>> Disconnected;
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            if (IsConnected) return;
            var stream = new NamedPipeClientStream(ServerName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await stream.ConnectAsync((int)ConnectTimeout.TotalMilliseconds, cancellationToken).ConfigureAwait(false);
                // The first frame tells the server which process is at this end.
                await PipeConnection<T>.ScriviFrameAsync(stream, BitConverter.GetBytes(Process.GetCurrentProcess().Id), cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
            var connessione = new PipeConnection<T>(0, PipeName, stream, _formatter, 0);
            connessione.MessageReceived += (s, e) => MessageReceived?.Invoke(this, e);
            connessione.ExceptionOccurred += (s, e) => ExceptionOccurred?.Invoke(this, e);
            connessione.Disconnected += (s, e) => Disconnected?.Invoke(this, e);
            Connection = connessione;
            connessione.AvviaLettura();
            Connected?.Invoke(this, new ConnectionEventArgs<T>(connessione));
        }

        public Task DisconnectAsync() => Connection?.DisconnectAsync() ?? Task.CompletedTask;

        public Task WriteAsync(T value, CancellationToken cancellationToken = default) =>
            IsConnected ? Connection.WriteAsync(value, cancellationToken) : Task.FromException(new InvalidOperationException("Client non connesso"));

        public void Dispose() => Connection?.Dispose();
    }
}
