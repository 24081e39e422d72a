// Stand-in for the H.Pipes library (not served): one open pipe between a client and a server, with framed messages.
using System.IO;
using System.IO.Pipes;
using H.Formatters;
using H.Pipes.Args;

namespace H.Pipes
{
    /// <summary>
    /// One end of an open pipe. Every frame is a 4-byte little-endian length followed by that many bytes; the first frame
    /// a client writes holds its process id (4 bytes), every later frame one message made by the formatter.
    /// </summary>
    public sealed class PipeConnection<T> : IDisposable
    {
        private readonly PipeStream _stream;
        private readonly IFormatter _formatter;
        private readonly SemaphoreSlim _scrittura = new SemaphoreSlim(1, 1);
        private int _chiusa;

        internal PipeConnection(int id, string pipeName, PipeStream stream, IFormatter formatter, int processId)
        {
            Id = id;
            PipeName = pipeName;
            Name = $"{pipeName}_{id}";
            ProcessId = processId;
            _stream = stream;
            _formatter = formatter;
        }

        public int Id { get; }
        public string PipeName { get; }
        /// <summary>Name of this connection, unique within its server: the pipe's name and the connection's number.</summary>
        public string Name { get; }
        /// <summary>Process id that the client declared when it connected (0 on the client's side).</summary>
        public int ProcessId { get; }
        public DateTime ConnectedAt { get; } = DateTime.Now;
        public bool IsConnected => _chiusa == 0 && _stream.IsConnected;

        public event EventHandler<ConnectionMessageEventArgs<T>> MessageReceived;
        public event EventHandler<ConnectionEventArgs<T>> Disconnected;
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        public async Task WriteAsync(T value, CancellationToken cancellationToken = default)
        {
            if (!IsConnected) throw new InvalidOperationException($"Connessione '{Name}' chiusa");
            var dati = _formatter.Serialize(value);
            await _scrittura.WaitAsync(cancellationToken).ConfigureAwait(false);
            try { await ScriviFrameAsync(_stream, dati, cancellationToken).ConfigureAwait(false); }
            finally { _scrittura.Release(); }
        }

        public Task DisconnectAsync()
        {
            Chiudi();
            return Task.CompletedTask;
        }

        public void Dispose() => Chiudi();

        public override string ToString() => Name;

        internal void AvviaLettura() => Task.Run(LeggiMessaggiAsync);

        private async Task LeggiMessaggiAsync()
        {
            try
            {
                byte[] dati;
                while ((dati = await LeggiFrameAsync(_stream).ConfigureAwait(false)) != null)
                {
                    T messaggio;
                    try { messaggio = _formatter.Deserialize<T>(dati); }
                    catch (Exception ex) { Segnala(ex); continue; }
                    try { MessageReceived?.Invoke(this, new ConnectionMessageEventArgs<T>(this, messaggio)); }
                    catch (Exception ex) { Segnala(ex); }
                }
            }
            catch (Exception ex) when (_chiusa == 0 && !(ex is IOException || ex is ObjectDisposedException)) { Segnala(ex); }
            catch { }
            finally { Chiudi(); }
        }

        private void Segnala(Exception ex) => ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(ex));

        private void Chiudi()
        {
            if (Interlocked.Exchange(ref _chiusa, 1) == 1) return;
            try { _stream.Dispose(); } catch { }
            Disconnected?.Invoke(this, new ConnectionEventArgs<T>(this));
        }

        internal static async Task ScriviFrameAsync(Stream stream, byte[] dati, CancellationToken cancellationToken = default)
        {
            var frame = new byte[4 + dati.Length];
            BitConverter.GetBytes(dati.Length).CopyTo(frame, 0);
            dati.CopyTo(frame, 4);
            await stream.WriteAsync(frame, 0, frame.Length, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Reads one frame; null when the other end has closed the pipe.</summary>
        internal static async Task<byte[]> LeggiFrameAsync(Stream stream)
        {
            var testa = await LeggiEsattiAsync(stream, 4).ConfigureAwait(false);
            if (testa == null) return null;
            int lunghezza = BitConverter.ToInt32(testa, 0);
            if (lunghezza < 0 || lunghezza > 256 * 1024 * 1024) throw new InvalidDataException($"Frame di {lunghezza} byte non valido");
            return lunghezza == 0 ? new byte[0] : await LeggiEsattiAsync(stream, lunghezza).ConfigureAwait(false);
        }

        private static async Task<byte[]> LeggiEsattiAsync(Stream stream, int quanti)
        {
            var buffer = new byte[quanti];
            for (int letti = 0, n; letti < quanti; letti += n)
                if ((n = await stream.ReadAsync(buffer, letti, quanti - letti).ConfigureAwait(false)) == 0) return null;
            return buffer;
        }
    }
}
