/*
 * Owns one SIP transport for the softphone. InitialiseSIP builds it once with a single UDP channel
 * on a system-chosen port and attaches the request handler and trace loggers, and Shutdown closes
 * it. Incoming requests go through SIPTransportRequestReceived, which answers each method directly
 * or passes new INVITEs to IncomingCall subscribers while replying Trying and Ringing. The INVITE,
 * CANCEL and BYE paths share a set of active call keys built from Call-ID, From and To, so a
 * repeated INVITE is not offered twice. CallEnded fires when a call is cancelled or hung up.
 */
using System.Collections.Concurrent;
using System.Net;
using Serilog;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using LorbeLor;

namespace SIPSorcery.SoftPhone
{
    public class SIPTransportManager
    {
        private static int SIP_DEFAULT_PORT = 5060;

        private CZenveRo _zenveRo;
        private bool _isInitialised = false;
        /// <summary>
        /// Used as a set: the value is always true and only the presence of a key matters. An
        /// INVITE adds a "CallId-From-To" key, and a CANCEL on its transaction or a BYE with the
        /// same key removes it.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _activeCalls = new ConcurrentDictionary<string, bool>();


        /// <summary>
        /// Null until InitialiseSIP has run, so Shutdown checks it before use.
        /// </summary>
        public SIPTransport sipTransportInstance { get; private set; }

        /// <summary>
        /// Raised once for each new INVITE key, before Trying and Ringing are sent. If there are
        /// several subscribers, the Func yields only the last one's result.
        /// </summary>
        public event Func<SIPRequest, bool> IncomingCall;

        /// <summary>
        /// Raised with the cancelled INVITE request or with the BYE request.
        /// </summary>
        public event Action<SIPRequest> CallEnded;

        public event Action ConnectionLost;

        private Serilog.ILogger _logger;

        public SIPTransportManager(Serilog.ILogger logger, CZenveRo pZenveRo)
        {
            _logger = logger;
            _zenveRo = pZenveRo;
        }

        /// <summary>
        /// Closes the transport only if one was created. _isInitialised stays true, so a later
        /// InitialiseSIP call will not build a new transport.
        /// </summary>
        public void Shutdown()
        {
            if (sipTransportInstance != null)
            {
                sipTransportInstance.Shutdown();
            }
        }

        /// <summary>
        /// Does its work only on the first call. The transport and its UDP channel are built on a
        /// pool thread, and the event handlers are attached after the await, once
        /// sipTransportInstance has been set.
        /// </summary>
        public async Task InitialiseSIP()
        {
            if (!_isInitialised)
            {
                await Task.Run(() =>
                {
                    _isInitialised = true;
                    _logger.Debug("SIPTransportManager: InitialiseSIP()");
                    sipTransportInstance = new SIPTransport();
                    bool bForceIPv4 = false;
                    if (!bForceIPv4)
                    {
                        // Add a UDP channel to the transport.
                        SIPUDPChannel udpChannel = null;
                        try
                        {
                            _logger.Debug("SIPTransportManager: before udpChannel creation");

                            // try udp 0, that is any available port
                            udpChannel = new SIPUDPChannel(new IPEndPoint(IPAddress.Any, 0), false);
                            _logger.Debug($"SIPTransportManager: after udpChannel creation {udpChannel}");
                        }
                        catch (ApplicationException aex)
                        {
                            // A bind failure raised as ApplicationException is logged, and the
                            // code carries on with udpChannel still null.
                            _logger.Warning($"Socket exception attempting to bind UDP channel to port {SIP_DEFAULT_PORT}, will use random port. {aex.Message}.");
                        } 
                        sipTransportInstance.AddSIPChannel(new List<SIPChannel> { udpChannel });
                    }
                });
                // Removing the handler before adding it keeps a single subscription on this
                // transport, even if these lines run again for the same instance.
                sipTransportInstance.SIPTransportRequestReceived -= SIPTransportRequestReceived;
                sipTransportInstance.SIPTransportRequestReceived += SIPTransportRequestReceived;

                sipTransportInstance.SIPRequestInTraceEvent += SIPRequestInTraceEvent;
                sipTransportInstance.SIPRequestOutTraceEvent += SIPRequestOutTraceEvent;

                sipTransportInstance.SIPResponseInTraceEvent += SIPResponseInTraceEvent;
                sipTransportInstance.SIPResponseOutTraceEvent += SIPResponseOutTraceEvent;

            }
        }


        /// <summary>
        /// Checks the method in a fixed order. INFO gets 405 before the in-dialog test. Any request
        /// carrying both a From tag and a To tag is left to a user agent and gets no reply here.
        /// Then INVITE, BYE, NOTIFY and OPTIONS are handled, and every other method gets 405.
        /// Branches that send a response return that send task; the others end with a completed
        /// task.
        /// </summary>
        private Task SIPTransportRequestReceived(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest)
        {
            _logger.Debug($"SIP {sipRequest.Method} request received.");

            if (sipRequest.Method == SIPMethodsEnum.INFO)
            {
                SIPResponse notAllowededResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.MethodNotAllowed, null);
                return sipTransportInstance.SendResponseAsync(notAllowededResponse);
            }
            else if (sipRequest.Header.From != null && sipRequest.Header.From.FromTag != null &&
                sipRequest.Header.To != null && sipRequest.Header.To.ToTag != null)
            {
                // This is an in-dialog request that will be handled directly by a user agent instance.
                _logger.Debug($"SIP {sipRequest.Method} request received This is an in-dialog request that will " +
                    $"be handled directly by a user agent instance..");
            }
            else if (sipRequest.Method == SIPMethodsEnum.INVITE)
            {
                _logger.Debug($"SIP {sipRequest.Method} INVITE request received {sipRequest}");

                // The key joins the Call-ID with the full From and To header text, e.g. Call-ID
                // "c1" gives "c1-<From>-<To>". A retransmitted INVITE produces the same key.
                var uniqueCallId = $"{sipRequest.Header.CallId}-{sipRequest.Header.From}-{sipRequest.Header.To}";

                // Only the first INVITE for a key is offered to IncomingCall and answered. Repeats
                // fall to the else branch and get no response from this method.
                if (!_activeCalls.ContainsKey(uniqueCallId))
                {
                    _activeCalls[uniqueCallId] = true;
                    var _callInProgress = this.IncomingCall?.Invoke(sipRequest);

                    // The transaction sends 100 Trying and then 180 Ringing. This method sends no
                    // success response for the call.
                    UASInviteTransaction uasTransaction = new UASInviteTransaction(sipTransportInstance, sipRequest, null, false);
                    SIPResponse ringingResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Trying, null);
                    uasTransaction.SendProvisionalResponse(ringingResponse);

                    ringingResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ringing, null);
                    uasTransaction.SendProvisionalResponse(ringingResponse);


                    // On CANCEL the key is removed and CallEnded is raised before the state check,
                    // so subscribers are told even when the transaction has already completed.
                    // Otherwise the INVITE is closed with 487 Request Terminated.
                    uasTransaction.UASInviteTransactionCancelled += (sipTransaction, sipCancelRequest) =>
                    {
                        _logger.Debug("Ricevuto CANCEL, terminazione chiamata.");

                        uniqueCallId = $"{sipRequest.Header.CallId}-{sipRequest.Header.From}-{sipRequest.Header.To}";
                        _activeCalls.TryRemove(uniqueCallId, out _);

                        CallEnded?.Invoke(sipRequest);

                        if (sipTransaction.TransactionState == SIPTransactionStatesEnum.Completed)
                        {
                            _logger.Debug("La transazione è già completata, ignorando il CANCEL.");
                            return;
                        }

                        SIPResponse okResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.RequestTerminated, null);
                        uasTransaction.SendFinalResponse(okResponse);
                    };
                }
                else
                {

                    _logger.Debug($"SIP {sipRequest.Method} INVITE request already processed for Call-ID {uniqueCallId}");
                }

            }
            else if (sipRequest.Method == SIPMethodsEnum.BYE)
            {
                // TryRemove does nothing when the key is absent. CallEnded is raised either way,
                // before the 200 OK is sent.
                var uniqueCallId = $"{sipRequest.Header.CallId}-{sipRequest.Header.From}-{sipRequest.Header.To}";
                _activeCalls.TryRemove(uniqueCallId, out _);

                CallEnded?.Invoke(sipRequest);

                SIPResponse okResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
                return sipTransportInstance.SendResponseAsync(okResponse);
            }
            else if (sipRequest.Method == SIPMethodsEnum.NOTIFY)
            {
                // NOTIFY gets 200 OK, and its body is not examined.
                var okResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
                return sipTransportInstance.SendResponseAsync(okResponse);
            }
            else if (sipRequest.Method == SIPMethodsEnum.OPTIONS)
            {
                _logger.Debug($"SIP {sipRequest.Method} Risposta a OPTIONS (keep alive)");

                var okResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
                // The OPTIONS reply lists method names in its AllowEvents header.
                okResponse.Header.AllowEvents = "ACK, BYE, CANCEL, INFO, INVITE, NOTIFY, OPTIONS, PRACK, REFER, REGISTER, SUBSCRIBE";
                return sipTransportInstance.SendResponseAsync(okResponse);
            }
            else
            {
                SIPResponse notAllowededResponse = SIPResponse.GetResponse(sipRequest, SIPResponseStatusCodesEnum.MethodNotAllowed, null);
                return sipTransportInstance.SendResponseAsync(notAllowededResponse);
            }
            // Reached only from the in-dialog and INVITE branches, which send their own responses
            // or none.
            return Task.FromResult(0);
        }


        /// <summary>
        /// These four handlers only log traffic at Debug level, with the local and remote
        /// endpoints. Requests are shown by status line and responses by short description.
        /// </summary>
        private void SIPRequestInTraceEvent(SIPEndPoint localEP, SIPEndPoint remoteEP, SIPRequest sipRequest)
        {
            _logger.Debug($"Request Received {localEP}<-{remoteEP}: {sipRequest.StatusLine}.");
        }

        private void SIPRequestOutTraceEvent(SIPEndPoint localEP, SIPEndPoint remoteEP, SIPRequest sipRequest)
        {
            _logger.Debug($"Request Sent {localEP}<-{remoteEP}: {sipRequest.StatusLine}.");
        }

        private void SIPResponseInTraceEvent(SIPEndPoint localEP, SIPEndPoint remoteEP, SIPResponse sipResponse)
        {
            _logger.Debug($"Response Received {localEP}<-{remoteEP}: {sipResponse.ShortDescription}.");
        }

        private void SIPResponseOutTraceEvent(SIPEndPoint localEP, SIPEndPoint remoteEP, SIPResponse sipResponse)
        {
            _logger.Debug($"Response Sent {localEP}<-{remoteEP}: {sipResponse.ShortDescription}.");
        }
    }
}
