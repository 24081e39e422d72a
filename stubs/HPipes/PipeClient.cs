// Stand-in for the H.Pipes library (not served): the client end of a named pipe.
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
        public PipeConnection<T> Connection { get; private set; }
        public bool IsConnected => Connection?.IsConnected == true;

        public event EventHandler<ConnectionMessageEventArgs<T>> MessageReceived;
        public event EventHandler<ConnectionEventArgs<T>> Connected;
        public event EventHandler<ConnectionEventArgs<T>> Disconnected;
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            if (IsConnected) return;
            // As H.Pipes does, the connect waits until a server listens, or until it is cancelled.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                while (!ServerInAscolto()) await Task.Delay(200, cancellationToken).ConfigureAwait(false);
            var stream = new NamedPipeClientStream(ServerName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await stream.ConnectAsync(cancellationToken).ConfigureAwait(false);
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

        /// <summary>
        /// On Unix a pipe is a socket file (/tmp/CoreFxPipe_name), which a server that ended leaves behind: whether a
        /// server listens there is probed with one socket, closed here.
        /// </summary>
        private bool ServerInAscolto()
        {
            using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            try
            {
                socket.Connect(new PercorsoSocket(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName)));
                return true;
            }
            catch (SocketException) { return false; }
        }

        /// <summary>The address of a Unix socket file.</summary>
        private sealed class PercorsoSocket : EndPoint
        {
            private readonly string _percorso;
            public PercorsoSocket(string pPercorso) { _percorso = pPercorso; }
            public override AddressFamily AddressFamily => AddressFamily.Unix;
            public override EndPoint Create(SocketAddress pIndirizzo) => this;
            public override SocketAddress Serialize()
            {
                byte[] percorso = Encoding.UTF8.GetBytes(_percorso);
                var indirizzo = new SocketAddress(AddressFamily.Unix, 2 + percorso.Length + 1);
                for (int i = 0; i < percorso.Length; i++) indirizzo[2 + i] = percorso[i];
                return indirizzo;
            }
        }

        public Task DisconnectAsync() => Connection?.DisconnectAsync() ?? Task.CompletedTask;

        public Task WriteAsync(T value, CancellationToken cancellationToken = default) =>
            IsConnected ? Connection.WriteAsync(value, cancellationToken) : Task.FromException(new InvalidOperationException("Client non connesso"));

        public void Dispose() => Connection?.Dispose();
    }
}
