using System.Collections.Concurrent;
using Serilog;
using SIPSorcery.SIP;

namespace SIPSorcery.SoftPhone
{
    /// <summary>
    /// The user agent of the incoming calls that SIPTransportManager lets ring. It takes the in-dialog BYE of such a
    /// call (a request carrying both tags, which SIPTransportManager only logs), answers it and raises CallEnded.
    /// ZenveRo neither answers nor places calls, so nothing raises CallAnswer or the hold events here.
    /// </summary>
    public class SIPClient
    {
        private readonly SIPTransport _sipTransport;
        private readonly ILogger _logger;
        /// <summary>Call-IDs of the incoming INVITEs that have not ended with a BYE.</summary>
        private readonly ConcurrentDictionary<string, bool> _chiamate = new ConcurrentDictionary<string, bool>();

        public event Action<SIPClient> CallAnswer;
        public event Action<SIPClient> CallEnded;
        public event Action<SIPClient> RemotePutOnHold;
        public event Action<SIPClient> RemoteTookOffHold;
        public event Action<SIPClient, string> StatusMessage;

        /// <summary>Login, password, server and fromName would serve outgoing calls, which ZenveRo does not make.</summary>
        public SIPClient(SIPTransport sipTransport, string login, string password, string server, string fromName, ILogger logger)
        {
            _sipTransport = sipTransport;
            _logger = logger;
            _sipTransport.SIPTransportRequestReceived += RichiestaRicevuta;
        }

        private Task RichiestaRicevuta(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest)
        {
            bool inDialogo = sipRequest.Header.From?.FromTag != null && sipRequest.Header.To?.ToTag != null;
            if (sipRequest.Method == SIPMethodsEnum.INVITE && !inDialogo)
            {
                _chiamate[sipRequest.Header.CallId] = true;
            }
            else if (sipRequest.Method == SIPMethodsEnum.BYE && inDialogo)
            {
                // 481 Call/Transaction Does Not Exist for a BYE of no call of ours.
                bool nostra = _chiamate.TryRemove(sipRequest.Header.CallId, out _);
                var risposta = SIPResponse.GetResponse(sipRequest, nostra ? SIPResponseStatusCodesEnum.Ok : SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist, null);
                var invio = _sipTransport.SendResponseAsync(risposta);
                if (nostra)
                {
                    StatusMessage?.Invoke(this, $"Call {sipRequest.Header.CallId} ended by the remote party.");
                    CallEnded?.Invoke(this);
                }
                return invio;
            }
            return Task.CompletedTask;
        }
    }
}
