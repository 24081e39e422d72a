// Stand-in for the SIPSorcery library (not served by any registry): the INVITE server transaction of
// RFC 3261 §17.2.1 over UDP (Proceeding -> Completed -> Confirmed -> Terminated).
namespace SIPSorcery.SIP
{
    public enum SIPTransactionStatesEnum { Proceeding, Completed, Confirmed, Terminated }

    public class UASInviteTransaction
    {
        private const int T1 = 500, T2 = 4000, T4 = 5000;
        private readonly SIPTransport _transport;
        private SIPResponse _lastResponse;
        internal SIPRequest Request { get; }
        /// <summary>The To tag of every response of this transaction.</summary>
        internal string LocalTag { get; } = SIPMessage.NewId();

        public SIPTransactionStatesEnum TransactionState { get; private set; } = SIPTransactionStatesEnum.Proceeding;

        /// <summary>Raised when a CANCEL for this INVITE arrives while no final response has been sent.</summary>
        public event Action<UASInviteTransaction, SIPRequest> UASInviteTransactionCancelled;

        public UASInviteTransaction(SIPTransport sipTransport, SIPRequest sipRequest, SIPEndPoint outboundProxy, bool noCDR = false)
        {
            _transport = sipTransport;
            Request = sipRequest;
            sipTransport.ServerTransactions[Key(sipRequest)] = this;
        }

        /// <summary>Transactions are matched by the top Via branch, or by Call-ID for a request without one.</summary>
        internal static string Key(SIPRequest request) => request.Header.TopBranch ?? request.Header.CallId ?? "";

        public void SendProvisionalResponse(SIPResponse sipResponse)
        {
            if (TransactionState == SIPTransactionStatesEnum.Proceeding) Send(sipResponse);
        }

        /// <summary>
        /// The final response always answers this transaction's INVITE, whatever request it was built from (e.g. the
        /// CANCEL): its status, reason, extra headers and body are kept. A non-2xx response is sent again until the
        /// ACK comes (timers G and H).
        /// </summary>
        public void SendFinalResponse(SIPResponse sipResponse)
        {
            if (TransactionState != SIPTransactionStatesEnum.Proceeding) return;
            var response = SIPResponse.GetResponse(Request, (SIPResponseStatusCodesEnum)sipResponse.StatusCode, sipResponse.ReasonPhrase);
            response.Header.UnknownHeaders.AddRange(sipResponse.Header.UnknownHeaders);
            response.Body = sipResponse.Body;
            TransactionState = sipResponse.StatusCode < 300 ? SIPTransactionStatesEnum.Terminated : SIPTransactionStatesEnum.Completed;
            Send(response);
            _ = Task.Run(RetransmitUntilAck);
        }

        private void Send(SIPResponse response)
        {
            if (Request.Header.To?.ToTag == null && response.StatusCode > 100) response.Header.To.ToTag = LocalTag;
            _lastResponse = response;
            _ = _transport.SendResponseAsync(response);
        }

        private async Task RetransmitUntilAck()
        {
            for (int wait = T1, waited = 0; waited < 64 * T1 && TransactionState == SIPTransactionStatesEnum.Completed; waited += wait, wait = Math.Min(wait * 2, T2))
            {
                await Task.Delay(wait);
                if (TransactionState == SIPTransactionStatesEnum.Completed) await _transport.SendResponseAsync(_lastResponse);
            }
            if (TransactionState == SIPTransactionStatesEnum.Confirmed) await Task.Delay(T4);
            TransactionState = SIPTransactionStatesEnum.Terminated;
            _transport.ServerTransactions.TryRemove(Key(Request), out _);
        }

        internal Task Retransmit() => _lastResponse == null ? Task.CompletedTask : _transport.SendResponseAsync(_lastResponse);

        internal void Acknowledged()
        {
            if (TransactionState == SIPTransactionStatesEnum.Completed) TransactionState = SIPTransactionStatesEnum.Confirmed;
        }

        internal void Cancelled(SIPRequest cancelRequest)
        {
            if (TransactionState == SIPTransactionStatesEnum.Proceeding) UASInviteTransactionCancelled?.Invoke(this, cancelRequest);
        }
    }
}
