// Stand-in for the SIPSorcery library (not served by any registry): the SIP transport over UDP. It reads and
// writes the datagrams, matches responses to the requests it sent and lets the INVITE server transactions
// absorb retransmitted INVITEs, ACKs and CANCELs (RFC 3261 §17) before the rest reach the application.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SIPSorcery.SIP
{
    public delegate Task SIPTransportRequestAsyncDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest);
    public delegate Task SIPTransportResponseAsyncDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPResponse sipResponse);
    public delegate void SIPTransportRequestTraceDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest);
    public delegate void SIPTransportResponseTraceDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPResponse sipResponse);
    public delegate void STUNRequestReceivedDelegate(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, byte[] buffer, int bufferLength);

    public abstract class SIPChannel
    {
        public SIPEndPoint ListeningSIPEndPoint { get; protected set; }
        internal Func<SIPChannel, IPEndPoint, byte[], Task> Received;
        internal abstract void Start();
        internal abstract Task SendAsync(IPEndPoint destination, byte[] data);
        internal abstract void Close();
    }

    public class SIPUDPChannel : SIPChannel
    {
        private readonly UdpClient _udp;
        private volatile bool _closed;

        /// <summary>IPv4 only (useDualMode is not used). A port that cannot be bound gives an ApplicationException.</summary>
        public SIPUDPChannel(IPEndPoint endPoint, bool useDualMode)
        {
            try { _udp = new UdpClient(endPoint); }
            catch (SocketException e) { throw new ApplicationException($"Cannot bind UDP {endPoint}: {e.Message}", e); }
            ListeningSIPEndPoint = new SIPEndPoint(SIPProtocolsEnum.udp, (IPEndPoint)_udp.Client.LocalEndPoint)
            { ChannelID = SIPMessage.NewId() };
        }

        /// <summary>Datagrams are handled one at a time, in the order they arrive.</summary>
        internal override void Start() => Task.Run(async () =>
        {
            while (!_closed)
            {
                UdpReceiveResult r;
                try { r = await _udp.ReceiveAsync(); }
                catch (SocketException) when (!_closed) { continue; } // e.g. ICMP port unreachable, reported on Windows
                catch { return; }
                await Received(this, r.RemoteEndPoint, r.Buffer);
            }
        });

        internal override Task SendAsync(IPEndPoint destination, byte[] data) => _udp.SendAsync(data, data.Length, destination);

        internal override void Close()
        {
            _closed = true;
            _udp.Close();
        }

        public override string ToString() => ListeningSIPEndPoint.ToString();
    }

    public class SIPTransport
    {
        private const int T1 = 500, T2 = 4000;
        private readonly List<SIPChannel> _channels = new List<SIPChannel>();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<SIPResponse>> _clientTransactions = new ConcurrentDictionary<string, TaskCompletionSource<SIPResponse>>();
        internal readonly ConcurrentDictionary<string, UASInviteTransaction> ServerTransactions = new ConcurrentDictionary<string, UASInviteTransaction>();

        public event SIPTransportRequestAsyncDelegate SIPTransportRequestReceived;
        public event SIPTransportResponseAsyncDelegate SIPTransportResponseReceived;
        public event STUNRequestReceivedDelegate STUNRequestReceived;
        public event SIPTransportRequestTraceDelegate SIPRequestInTraceEvent;
        public event SIPTransportRequestTraceDelegate SIPRequestOutTraceEvent;
        public event SIPTransportResponseTraceDelegate SIPResponseInTraceEvent;
        public event SIPTransportResponseTraceDelegate SIPResponseOutTraceEvent;

        public void AddSIPChannel(List<SIPChannel> sipChannels)
        {
            foreach (var channel in sipChannels.Where(c => c != null))
            {
                channel.Received = OnReceived;
                _channels.Add(channel);
                channel.Start();
            }
        }

        public List<SIPChannel> GetSIPChannels() => _channels.ToList();

        /// <summary>Closes the channels; requests still waiting for a response get none.</summary>
        public void Shutdown()
        {
            foreach (var channel in _channels) channel.Close();
            foreach (var waiting in _clientTransactions.Values) waiting.TrySetResult(null);
        }

        /// <summary>Sends the response to the address and port the request came from (RFC 3581 symmetric response).</summary>
        public Task SendResponseAsync(SIPResponse sipResponse)
        {
            SIPResponseOutTraceEvent?.Invoke(sipResponse.LocalSIPEndPoint, sipResponse.RemoteSIPEndPoint, sipResponse);
            return Send(sipResponse.LocalSIPEndPoint, sipResponse.RemoteSIPEndPoint.EndPoint, sipResponse.ToString());
        }

        /// <summary>The channel's end point as seen from destination: a channel bound to any address takes the local address of the route to it.</summary>
        internal SIPEndPoint LocalEndPointFor(IPEndPoint destination)
        {
            var listening = _channels.First().ListeningSIPEndPoint;
            if (!listening.EndPoint.Address.Equals(IPAddress.Any)) return listening;
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(destination);
                var address = ((IPEndPoint)probe.LocalEndPoint).Address;
                return new SIPEndPoint(SIPProtocolsEnum.udp, new IPEndPoint(address, listening.EndPoint.Port)) { ChannelID = listening.ChannelID };
            }
        }

        /// <summary>
        /// A non-INVITE client transaction (RFC 3261 §17.1.2): puts a new Via on the request, sends it, retransmits
        /// it after T1, 2·T1 ... T2 and returns the final response, or null when none came within timeoutMs.
        /// </summary>
        internal async Task<SIPResponse> SendRequestAsync(IPEndPoint destination, SIPRequest request, int timeoutMs)
        {
            var local = LocalEndPointFor(destination);
            string branch = "z9hG4bK" + SIPMessage.NewId();
            request.Header.Vias.Clear();
            request.Header.Vias.Add($"SIP/2.0/UDP {local.EndPoint};branch={branch};rport");
            request.LocalSIPEndPoint = local;
            request.RemoteSIPEndPoint = new SIPEndPoint(SIPProtocolsEnum.udp, destination);
            var response = new TaskCompletionSource<SIPResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            _clientTransactions[branch] = response;
            try
            {
                var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                for (int wait = T1; !response.Task.IsCompleted && DateTime.UtcNow < end; wait = Math.Min(wait * 2, T2))
                {
                    SIPRequestOutTraceEvent?.Invoke(local, request.RemoteSIPEndPoint, request);
                    await Send(local, destination, request.ToString());
                    await Task.WhenAny(response.Task, Task.Delay(Math.Max(1, Math.Min(wait, (int)(end - DateTime.UtcNow).TotalMilliseconds))));
                }
                return response.Task.IsCompleted ? response.Task.Result : null;
            }
            finally { _clientTransactions.TryRemove(branch, out _); }
        }

        private async Task Send(SIPEndPoint local, IPEndPoint destination, string text)
        {
            var channel = _channels.FirstOrDefault(c => c.ListeningSIPEndPoint.ChannelID == local?.ChannelID) ?? _channels.FirstOrDefault();
            try { if (channel != null) await channel.SendAsync(destination, Encoding.UTF8.GetBytes(text)); }
            catch (Exception e) { Trace.WriteLine($"SIPTransport: sending to {destination} failed: {e.Message}"); }
        }

        private async Task OnReceived(SIPChannel channel, IPEndPoint from, byte[] buffer)
        {
            var local = channel.ListeningSIPEndPoint;
            var remote = new SIPEndPoint(SIPProtocolsEnum.udp, from);
            if (buffer.Length == 0 || buffer[0] < 'A')
            {
                // STUN messages start with 0x00 or 0x01; CRLF keep-alives are dropped.
                if (buffer.Length > 0 && buffer[0] <= 1) STUNRequestReceived?.Invoke(local.EndPoint, from, buffer, buffer.Length);
                return;
            }
            try
            {
                switch (SIPMessage.Parse(Encoding.UTF8.GetString(buffer)))
                {
                    case SIPResponse response:
                        response.LocalSIPEndPoint = local; response.RemoteSIPEndPoint = remote;
                        SIPResponseInTraceEvent?.Invoke(local, remote, response);
                        if (response.StatusCode >= 200 && response.Header.TopBranch is string branch && _clientTransactions.TryGetValue(branch, out var waiting))
                            waiting.TrySetResult(response);
                        foreach (SIPTransportResponseAsyncDelegate handler in SIPTransportResponseReceived?.GetInvocationList() ?? new Delegate[0])
                            await Guard(() => handler(local, remote, response));
                        break;
                    case SIPRequest request:
                        request.LocalSIPEndPoint = local; request.RemoteSIPEndPoint = remote;
                        SIPRequestInTraceEvent?.Invoke(local, remote, request);
                        if (await AbsorbedByTransaction(request)) break;
                        foreach (SIPTransportRequestAsyncDelegate handler in SIPTransportRequestReceived?.GetInvocationList() ?? new Delegate[0])
                            await Guard(() => handler(local, remote, request));
                        break;
                }
            }
            catch (Exception e) { Trace.WriteLine($"SIPTransport: message from {from} dropped: {e.Message}"); }
        }

        private static async Task Guard(Func<Task> handler)
        {
            try { await handler(); }
            catch (Exception e) { Trace.WriteLine("SIPTransport: handler failed: " + e); }
        }

        /// <summary>
        /// What the INVITE server transactions take: a retransmitted INVITE (the last response is sent again),
        /// ACK, and CANCEL (200 OK, then the transaction is told; 481 when it matches none). A BYE also ends a
        /// ringing INVITE of the same call with 487 (RFC 3261 §15.1.2) and then goes on to the application.
        /// </summary>
        private async Task<bool> AbsorbedByTransaction(SIPRequest request)
        {
            ServerTransactions.TryGetValue(UASInviteTransaction.Key(request), out var transaction);
            switch (request.Method)
            {
                case SIPMethodsEnum.INVITE when transaction != null:
                    await transaction.Retransmit();
                    return true;
                case SIPMethodsEnum.ACK:
                    transaction?.Acknowledged();
                    return true;
                case SIPMethodsEnum.CANCEL:
                    var ok = SIPResponse.GetResponse(request, transaction == null ? SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist : SIPResponseStatusCodesEnum.Ok, null);
                    if (transaction != null && request.Header.To.ToTag == null) ok.Header.To.ToTag = transaction.LocalTag;
                    await SendResponseAsync(ok);
                    transaction?.Cancelled(request);
                    return true;
                case SIPMethodsEnum.BYE:
                    foreach (var ringing in ServerTransactions.Values.Where(t => t.Request.Header.CallId == request.Header.CallId
                                 && t.TransactionState == SIPTransactionStatesEnum.Proceeding))
                        ringing.SendFinalResponse(SIPResponse.GetResponse(ringing.Request, SIPResponseStatusCodesEnum.RequestTerminated, null));
                    return false;
            }
            return false;
        }
    }
}
