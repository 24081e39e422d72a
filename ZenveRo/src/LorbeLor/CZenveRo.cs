/*
 * Registers one SIP extension with a server and turns SIP activity into events for callers:
 * OnRicezioneChiamata, OnFineChiamata and OnCambioStatoConnessione. EffettuaRegistrazione tears
 * down any earlier transport, builds a new SIPTransportManager and SIPClient and attaches the
 * handlers. It optionally resolves an outbound proxy, then starts a SIPRegistrationUserAgent and
 * awaits the first registration outcome through a TaskCompletionSource. Registration callbacks
 * that fire after that first result still update IsConnected and raise state changes.
 * ChiudiRegistrazione and Dispose share the same shutdown order: stop the registration agent,
 * pause one second, then shut the transport down.
 */
using Serilog;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using SIPSorcery.SoftPhone;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TLauncher.Comunicazioni;
using ZenveRo.varie;

namespace LorbeLor
{
    /// <summary>
    /// Outcome categories written by the registration callbacks; None is set only by the success
    /// callback.
    /// </summary>
    public enum ErrorCode
    {
        None,
        RegistrationFailed,
        TemporaryFailure,
        RegistrationRemoved
    }

    /// <summary>
    /// Filled in by the callbacks in EffettuaRegistrazione; the instance returned to the caller is
    /// the same object those callbacks keep changing.
    /// </summary>
    public class CEsitoRegistrazioneVoip
    {
        public bool Success
        {
            get; set;
        }

        public ErrorCode ErrorCode
        {
            get; set;
        }
        public string Description
        {
            get; set;
        }
    }

    public class CZenveRo : IDisposable
    {
        private ILogger _logger;
        private SIPTransportManager _sipTransportManager;
        private SIPClient _sipClient;
        /// <summary>
        /// Null until the first EffettuaRegistrazione; every later use goes through ?. for that
        /// reason.
        /// </summary>
        private SIPRegistrationUserAgent? _sipRegistrationClient;
        private string? _interno;
        private string? _ip;
        private string? _port;
        private string? _login;
        private string? _password;

        private bool _useOutBoundProxy;
        private string _outBoundProxy = "";
        private string _outBoundProxyPort = "";
        private bool _disposed = false;
        private string _fromName = "";
        /// <summary>
        /// Requested registration lifetime handed to the registration agent; the constructor
        /// default is 180.
        /// </summary>
        private int _registrationExpiry;

        public override string ToString()
        {
            // The password is not part of this text.
            return $"Numero interno: {_interno}, IP: {_ip}, Port: {_port}, Login: {_login}";
        }

        public event Action<CChiamante, CChiamato> OnRicezioneChiamata;
        public event Action OnFineChiamata;
        /// <summary>
        /// Raised by the registration callbacks, by ConnectionLost, when a call is answered or
        /// ends, and on an incoming call.
        /// </summary>
        public event Action<EnumStatoVoip> OnCambioStatoConnessione;

        /// <summary>
        /// Set true only by RegistrationSuccessful; any other registration event, connection loss,
        /// ChiudiRegistrazione or Dispose sets it false.
        /// </summary>
        public bool IsConnected
        {
            get; private set;
        }

        /// <summary>
        /// Only stores the settings and opens no network resources; ports stay strings until the
        /// outbound proxy port is parsed during registration.
        /// </summary>
        public CZenveRo(string pNumeroInterno, string pServerIP, string pServerPort, string pLogin, string pPassword, ILogger logger, bool pUseOutboundProxy = false, string pOutboundProxy = "", string pOutboundProxyPort = "", int pRegistrationExpiry = 180)
        {
            _interno = pNumeroInterno;
            _ip = pServerIP;
            _port = pServerPort;
            _login = pLogin;
            _password = pPassword;
            _logger = logger;
            _useOutBoundProxy = pUseOutboundProxy;
            _outBoundProxy = pOutboundProxy;
            _outBoundProxyPort = pOutboundProxyPort;
            _registrationExpiry = pRegistrationExpiry;
        }

        public SIPURI getServerUri()
        {
            return SIPURI.ParseSIPURIRelaxed(_interno + "@" + _ip); // ParseSIPURIRelaxed
        }

        public SIPURI getContactUri()
        {
            return new SIPURI(_interno, IPAddress.Any.ToString(), null);
        }



        /// <summary>
        /// Completes with the first registration outcome only, and only when one of the four
        /// registration events fires; failures in transport setup or proxy resolution fault the
        /// returned task instead.
        /// </summary>
        public async Task<CEsitoRegistrazioneVoip> EffettuaRegistrazione()
        {
            CEsitoRegistrazioneVoip esito = new CEsitoRegistrazioneVoip();
            TaskCompletionSource<CEsitoRegistrazioneVoip> tcs = new TaskCompletionSource<CEsitoRegistrazioneVoip>();

            // Re-registration path: old handlers are detached before Shutdown so the discarded
            // manager and client can no longer call into this object.
            if (_sipTransportManager != null)
            {
                _sipRegistrationClient?.Stop(false);
                if (_sipClient != null)
                {
                    _sipClient.CallAnswer -= SIPCallAnswered;
                    _sipClient.CallEnded -= CallEndedHandler;
                    _sipClient.RemotePutOnHold -= RemotePutOnHold;
                    _sipClient.RemoteTookOffHold -= RemoteTookOffHold;
                }
                _sipTransportManager.IncomingCall -= SIPCallIncoming;
                _sipTransportManager.CallEnded -= SIPCallEnded;
                _sipTransportManager.Shutdown();
            }

            _sipTransportManager = new SIPTransportManager(_logger, this);

            // Removing before adding keeps exactly one subscription per handler even if this
            // wiring runs twice on one instance.
            _sipTransportManager.IncomingCall -= SIPCallIncoming;
            _sipTransportManager.IncomingCall += SIPCallIncoming;
            _sipTransportManager.CallEnded -= SIPCallEnded;
            _sipTransportManager.CallEnded += SIPCallEnded;

            // This is a lambda, so the detach block above cannot remove it when the manager is
            // replaced.
            _sipTransportManager.ConnectionLost += () =>
            {
                IsConnected = false;
                OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipDisconnesso);
                _logger.Warning("Connection lost detected.");
            };

            _logger.Debug("_sipTransportManager.InitialiseSIP()");
            // Must finish before sipTransportInstance is read below, because the client, the
            // logging hooks and the registration agent all use it.
            await _sipTransportManager.InitialiseSIP();


            _sipClient = new SIPClient(_sipTransportManager.sipTransportInstance, _login, _password, _ip, _fromName, _logger);

            _sipClient.CallAnswer -= SIPCallAnswered;
            _sipClient.CallAnswer += SIPCallAnswered;
            _sipClient.CallEnded -= CallEndedHandler;
            _sipClient.CallEnded += CallEndedHandler;
            _sipClient.StatusMessage += (client, message) => { _logger.Debug(message); };

            _sipClient.RemotePutOnHold -= RemotePutOnHold;
            _sipClient.RemotePutOnHold += RemotePutOnHold;
            _sipClient.RemoteTookOffHold -= RemoteTookOffHold;
            _sipClient.RemoteTookOffHold += RemoteTookOffHold;

            // Logging only: every SIP request, response and STUN request on the transport is
            // written at Debug level.
            _sipTransportManager.sipTransportInstance.SIPTransportRequestReceived -= SIPTransport_SIPTransportRequestReceived;
            _sipTransportManager.sipTransportInstance.SIPTransportRequestReceived += SIPTransport_SIPTransportRequestReceived;
            _sipTransportManager.sipTransportInstance.SIPTransportResponseReceived -= SIPTransport_SIPTransportResponseReceived;
            _sipTransportManager.sipTransportInstance.SIPTransportResponseReceived += SIPTransport_SIPTransportResponseReceived;
            _sipTransportManager.sipTransportInstance.STUNRequestReceived -= SIPTransport_STUNRequestReceived;
            _sipTransportManager.sipTransportInstance.STUNRequestReceived += SIPTransport_STUNRequestReceived;

            // Builds a comma-separated list; two channels A and B give "A, B".
            string listenInterfaces = null;
            foreach (var channel in _sipTransportManager.sipTransportInstance.GetSIPChannels())
            {
                SIPEndPoint local = channel.ListeningSIPEndPoint.CopyOf();
                // Cleared on a copy, so the channel's own endpoint is left unchanged.
                local.ChannelID = null;
                listenInterfaces += listenInterfaces == null ? local.ToString() : $", {local}";
            }
            _logger.Debug($"Listening on {listenInterfaces}.");


            // Stays null when the proxy is disabled or its name is blank, and null is what reaches
            // the registration agent.
            SIPEndPoint outboundProxy = null;
            if (_useOutBoundProxy && !string.IsNullOrWhiteSpace(_outBoundProxy))
            {
                // risolvi se necessario (caso hostname)
                if (!IPAddress.TryParse(_outBoundProxy, out IPAddress resolved))
                {
                    // Blocking DNS lookup that takes the first returned address, which may be IPv4
                    // or IPv6; an empty result throws out of this method as a faulted task.
                    var addrs = Dns.GetHostAddresses(_outBoundProxy);
                    resolved = addrs.FirstOrDefault();
                    if (resolved == null)
                        throw new Exception($"Impossibile risolvere l'hostname outbound proxy: {_outBoundProxy}");
                }

                // The proxy is always reached over UDP. An empty port gives 5060, "5080" gives
                // 5080, and a non-numeric port makes Int32.Parse throw.
                outboundProxy = new SIPEndPoint(
                    SIPProtocolsEnum.udp,
                    new IPEndPoint(resolved, !String.IsNullOrEmpty(_outBoundProxyPort) ? Int32.Parse(_outBoundProxyPort) : 5060) // 5060
                );
            }


            SIPURI serverUri = getServerUri();
            SIPURI contactUri = getContactUri();
            // Arguments are positional and go to the shared transport, with the same credentials
            // and server IP that the SIPClient uses.
            _sipRegistrationClient = new SIPRegistrationUserAgent(
                    _sipTransportManager.sipTransportInstance,
                    outboundProxy,
                    serverUri,
                    _login,
                    _password,
                    null,
                    _ip,
                    contactUri,
                    _registrationExpiry,
                    null,
                    60,
                    300,
                    3,
                    true
                );

            // The same esito object is mutated by every callback, so a caller that kept the result
            // sees later changes too.
            _sipRegistrationClient.RegistrationSuccessful += (uri, resp) =>
            {
                IsConnected = true;
                esito.Success = true;
                esito.ErrorCode = ErrorCode.None;
                esito.Description = "Registrazione riuscita";
                OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipConnesso);
                // SetResult throws if the task has already completed, so only the first outcome
                // reaches the awaiting caller.
                if (tcs.Task.Status != TaskStatus.RanToCompletion)
                {
                    tcs.SetResult(esito);
                }
            };

            _sipRegistrationClient.RegistrationFailed += (uri, resp, err) =>
            {
                IsConnected = false;
                // Example: uri "sip:201@h", reason "Forbidden" and err "x" give Description
                // "Registrazione fallita sip:201@h Forbidden x"; any part that is null or empty is
                // skipped.
                string message = "";
                if (uri != null) message = uri.ToString();
                if (resp != null) message += " " + resp.ReasonPhrase;
                if (!String.IsNullOrEmpty(err)) message += " " + err;

                esito.Success = false;
                esito.ErrorCode = ErrorCode.RegistrationFailed;
                esito.Description = "Registrazione fallita " + message;

                OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipDisconnesso);
                if (tcs.Task.Status != TaskStatus.RanToCompletion)
                {
                    tcs.SetResult(esito);
                }
            };

            _sipRegistrationClient.RegistrationTemporaryFailure += (uri, resp, err) =>
            {
                IsConnected = false;
                esito.Success = false;
                esito.ErrorCode = ErrorCode.TemporaryFailure;
                esito.Description = $"Errore temporaneo ({uri} , {resp}, {err})";

                // Success was set false just above, so this raises VoipDisconnesso.
                OnCambioStatoConnessione?.Invoke(esito.Success ? EnumStatoVoip.VoipConnesso : EnumStatoVoip.VoipDisconnesso);
                if (tcs.Task.Status != TaskStatus.RanToCompletion)
                {
                    tcs.SetResult(esito);
                }
            };

            _sipRegistrationClient.RegistrationRemoved += (uri, resp) =>
            {
                IsConnected = false;
                esito.Success = false;
                esito.ErrorCode = ErrorCode.RegistrationRemoved;
                esito.Description = "Registrazione rimossa";
                OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipDisconnesso);
                if (tcs.Task.Status != TaskStatus.RanToCompletion)
                {
                    tcs.SetResult(esito);
                }
            };

            // Handlers are attached before Start, so an immediate outcome is not missed.
            _sipRegistrationClient.Start();
            esito = await tcs.Task;
            return esito;
        }








        /// <summary>
        /// Call end reported by the transport manager; end is signalled before the state change,
        /// the reverse of CallEndedHandler.
        /// </summary>
        private void SIPCallEnded(SIPSorcery.SIP.SIPRequest obj)
        {
            OnFineChiamata?.Invoke();
            OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipNonSquilla);
        }

        private void SIPTransport_STUNRequestReceived(IPEndPoint localEndPoint,
           IPEndPoint remoteEndPoint,
           byte[] buffer,
           int bufferLength)
        {
            _logger.Debug($"STUN request received {localEndPoint}<-{remoteEndPoint}: Buffer: {buffer}");
        }

        /// <summary>
        /// Logs and returns an already completed task, so the transport is never held up.
        /// </summary>
        private Task SIPTransport_SIPTransportResponseReceived(SIPSorcery.SIP.SIPEndPoint localSIPEndPoint,
                                                               SIPSorcery.SIP.SIPEndPoint remoteEndPoint,
                                                               SIPSorcery.SIP.SIPResponse sipResponse)
        {
            _logger.Debug($"Response received {localSIPEndPoint}<-{remoteEndPoint}: " +
                $"Response status:{sipResponse.StatusCode} " +
                $"Body:{sipResponse.Body}");

            return Task.CompletedTask;
        }

        private Task SIPTransport_SIPTransportRequestReceived(SIPSorcery.SIP.SIPEndPoint localSIPEndPoint,
                                                              SIPSorcery.SIP.SIPEndPoint remoteEndPoint,
                                                              SIPSorcery.SIP.SIPRequest sipRequest)
        {
            _logger.Debug($"Request received {localSIPEndPoint}<-{remoteEndPoint}: " +
                $"Request status:{sipRequest.StatusLine} " +
                $"Body:{sipRequest.Body}");

            return Task.CompletedTask;
        }







        /// <summary>
        /// Async void: the caller regains control at the delay, and Shutdown runs about one second
        /// later with no task to await or observe failures from.
        /// </summary>
        public async void ChiudiRegistrazione()
        {
            _sipRegistrationClient?.Stop(true);
            await Task.Delay(1000);
            _sipTransportManager?.Shutdown();
            IsConnected = false;
        }

        /// <summary>
        /// Destructor - called by garbage collector during object cleanup
        /// </summary>
        ~CZenveRo()
        {
            // The finalizer path only marks the object disposed; no SIP cleanup runs from the
            // garbage collector.
            Dispose(false);
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    // Runs only on the Dispose path and completes before Dispose returns.
                    _sipRegistrationClient?.Stop(true);
                    // Blocks the disposing thread for one second between stopping registration and
                    // shutting down the transport.
                    Task.Delay(1000).Wait();
                    _sipTransportManager?.Shutdown();
                    IsConnected = false;
                }
                // Note disposing has been done.
                _disposed = true;
            }
        }

        private void SIPCallAnswered(SIPClient client)
        {
            _logger.Debug("sip call answered.");

            // An answered call moves the state from ringing to VoipNonSquilla.
            OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipNonSquilla);
        }

        private void CallEndedHandler(SIPClient sipClient)
        {
            _logger.Debug("call ended.");

            // The state change is raised before OnFineChiamata, the opposite order to
            // SIPCallEnded.
            OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipNonSquilla);
            OnFineChiamata?.Invoke();
        }

        private void RemotePutOnHold(SIPClient sipClient)
        {
            _logger.Debug("Put on hold by remote party.");
        }

        private void RemoteTookOffHold(SIPClient sipClient)
        {
            _logger.Debug("Remote party took us off hold.");
        }

        /// <summary>
        /// Returns the trunk identifier from the Trunk-Info header if present, otherwise from a
        /// "trunk:number" FromName, and null if neither matches.
        /// </summary>
        private string RilevaTrunkChiamante(SIPSorcery.SIP.SIPRequest sipRequest)
        {
            try
            {
                // 1) Prima prova sull'header custom Trunk-Info:
                // Esempio possibile: Trunk-Info: trunkinfo=848,entrata=2
                var trunkHeader = sipRequest.Header.UnknownHeaders?
                    .FirstOrDefault(h => h.StartsWith("Trunk-Info:", StringComparison.OrdinalIgnoreCase));

                // A header whose text does not match falls through to the FromName check rather
                // than returning.
                if (!string.IsNullOrEmpty(trunkHeader))
                {
                    // Cerchiamo pattern tipo trunkinfo=848
                    var matchHeader = Regex.Match(
                        trunkHeader,
                        @"trunkinfo=([^\s,;]+)"
                    );
                    if (matchHeader.Success)
                    {
                        return matchHeader.Groups[1].Value; // "848"
                    }
                }

                // 2) Fallback: cerchiamo nel FromName
                // Esempio: "848:<numero chiamante>"
                var rawFromName = sipRequest.Header.From.FromName;

                if (!string.IsNullOrWhiteSpace(rawFromName))
                {
                    // Splits at the first colon: "A:B:C" gives trunk "A", while a name with no
                    // colon or nothing after it does not match.
                    var matchFrom = Regex.Match(
                        rawFromName,
                        @"^([^:]+):(.+)$"
                    );

                    if (matchFrom.Success)
                    {
                        var trunkFromFromName = matchFrom.Groups[1].Value; // "848"
                        // Escludo "sip" per evitare di prendere quel falso positivo
                        if (!string.Equals(trunkFromFromName, "sip", StringComparison.OrdinalIgnoreCase))
                        {
                            return trunkFromFromName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parsing error gives null instead of propagating into SIPCallIncoming.
                _logger.Error($"Errore in RilevaTrunkChiamante: {ex}");
            }

            return null;
        }



        /// <summary>
        /// Fills caller and callee data, raises OnRicezioneChiamata and then VoipSquilla, and
        /// returns true in every case that gets this far.
        /// </summary>
        private bool SIPCallIncoming(SIPSorcery.SIP.SIPRequest sipRequest)
        {
            _logger.Debug("Incoming call from " + sipRequest.Header.From.FriendlyDescription() + ".");

            // The From header and its URI are used without null checks, unlike the To header and
            // the request URI below, which fall back to "Sconosciuto".
            string numeroChiamante = sipRequest.Header.From.FromURI.User;
            string hostChiamante = sipRequest.Header.From.FromURI.Host;
            string nomeChiamante = sipRequest.Header.From.FromName;

            var chiamanteObj = new ZenveRo.varie.CChiamante();
            chiamanteObj.Nome = nomeChiamante;
            chiamanteObj.Numero = numeroChiamante;

            var chiamatoObj = new ZenveRo.varie.CChiamato();
            // The callee name comes from the To URI user and the callee number from the request
            // URI user.
            chiamatoObj.Nome = sipRequest.Header.To?.ToURI?.User ?? "Sconosciuto";
            chiamatoObj.Numero = sipRequest.URI?.User ?? "Sconosciuto";
            chiamatoObj.Tag = RilevaTrunkChiamante(sipRequest); // <-- Qui estrai il TRUNK

            OnRicezioneChiamata?.Invoke(chiamanteObj, chiamatoObj);

            OnCambioStatoConnessione?.Invoke(EnumStatoVoip.VoipSquilla);


            return true;
        }
    }
}
