// Stand-in for the SIPSorcery library (not served by any registry): keeps one SIP registration alive
// (RFC 3261 §10) and answers the registrar's challenge with MD5 digest authentication (RFC 2617).
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP.App
{
    /// <summary>
    /// Keeps one SIP binding alive in a background loop: Start runs the loop until it is cancelled,
    /// and each round sends REGISTER through Register and NewRegister, then waits before the next
    /// round. After a success it waits the granted expiry less min(10, half of it), so 3600 gives
    /// 3590 and 10 gives 5; after a failure it waits the retry interval. All rounds reuse one
    /// Call-ID and From tag with a rising CSeq, and a Digest challenge is answered with an MD5
    /// Authorization header built from its realm, nonce, qop and opaque. No response, 408, 480, 5xx
    /// and exceptions count as temporary and raise RegistrationTemporaryFailure until that many
    /// failures in a row reach the attempt limit; other failures raise RegistrationFailed. Stop
    /// cancels the loop and, while registered, sends Expires 0, raising RegistrationRemoved when
    /// that succeeds.
    /// </summary>
    public class SIPRegistrationUserAgent
    {
        private readonly SIPTransport _transport;
        private readonly SIPEndPoint _outboundProxy;
        private readonly SIPURI _aor, _contact;
        private readonly string _username, _password, _registrarHost;
        private readonly string[] _customHeaders;
        private readonly int _expiry, _retryInterval, _attemptTimeout, _maxAttempts;
        private readonly bool _exitOnUnequivocalFailure;
        private readonly string _callId = SIPMessage.NewId(), _fromTag = SIPMessage.NewId();
        private int _cseq, _nonceCount;
        private CancellationTokenSource _cts;
        private volatile bool _registered;

        public event Action<SIPURI, SIPResponse> RegistrationSuccessful;
        public event Action<SIPURI, SIPResponse, string> RegistrationFailed;
        public event Action<SIPURI, SIPResponse, string> RegistrationTemporaryFailure;
        public event Action<SIPURI, SIPResponse> RegistrationRemoved;

        /// <summary>
        /// Registers contactURI for sipAccountAOR at registrarHost (host[:port], 5060 by default), or through the
        /// outbound proxy when one is given. A contact host 0.0.0.0 stands for the local address and port the
        /// registrar is reached from. After a failure the next try comes after registerFailureRetryInterval seconds;
        /// each try waits at most min(maxRegistrationAttemptTimeout, 32) seconds for its response; after
        /// maxRegisterAttempts failed tries in a row, or a refusal (e.g. wrong password), RegistrationFailed is raised
        /// and, with exitOnUnequivocalFailure, the agent stops. The realm comes from the challenge; customHeaders are
        /// added to each REGISTER.
        /// </summary>
        public SIPRegistrationUserAgent(SIPTransport sipTransport, SIPEndPoint outboundProxy, SIPURI sipAccountAOR, string authUsername,
            string password, string realm, string registrarHost, SIPURI contactURI, int expiry, string[] customHeaders,
            int registerFailureRetryInterval, int maxRegistrationAttemptTimeout, int maxRegisterAttempts, bool exitOnUnequivocalFailure)
        {
            _transport = sipTransport; _outboundProxy = outboundProxy; _aor = sipAccountAOR; _username = authUsername; _password = password;
            _registrarHost = registrarHost; _contact = contactURI; _expiry = expiry; _customHeaders = customHeaders ?? new string[0];
            _retryInterval = registerFailureRetryInterval; _attemptTimeout = Math.Min(maxRegistrationAttemptTimeout, 32);
            _maxAttempts = Math.Max(1, maxRegisterAttempts); _exitOnUnequivocalFailure = exitOnUnequivocalFailure;
        }

        public void Start()
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Task.Run(() => Run(token));
        }

        /// <summary>Stops refreshing; with sendZeroExpiryRegister a registered binding is removed (REGISTER with Expires 0).</summary>
        public void Stop(bool sendZeroExpiryRegister = true)
        {
            _cts?.Cancel();
            if (!sendZeroExpiryRegister || !_registered) return;
            _registered = false;
            Task.Run(async () =>
            {
                try
                {
                    var (response, error, _) = await Register(0);
                    if (error == null) RegistrationRemoved?.Invoke(_aor, response);
                }
                catch (Exception e) { Trace.WriteLine("SIPRegistrationUserAgent: unregister failed: " + e.Message); }
            });
        }

        private async Task Run(CancellationToken token)
        {
            for (int failures = 0; !token.IsCancellationRequested;)
            {
                SIPResponse response = null;
                string error;
                bool temporary;
                int wait = _retryInterval;
                try { (response, error, temporary) = await Register(_expiry); }
                catch (Exception e) { (error, temporary) = (e.Message, true); } // e.g. the registrar's name does not resolve
                if (token.IsCancellationRequested) return;
                if (error == null)
                {
                    failures = 0;
                    _registered = true;
                    int granted = GrantedExpiry(response);
                    wait = Math.Max(1, granted - Math.Min(10, granted / 2));
                    RegistrationSuccessful?.Invoke(_aor, response);
                }
                else if (temporary && ++failures < _maxAttempts)
                {
                    _registered = false;
                    RegistrationTemporaryFailure?.Invoke(_aor, response, error);
                }
                else
                {
                    _registered = false;
                    RegistrationFailed?.Invoke(_aor, response, error);
                    if (_exitOnUnequivocalFailure) return;
                    failures = 0;
                }
                try { await Task.Delay(TimeSpan.FromSeconds(wait), token); }
                catch (OperationCanceledException) { return; }
            }
        }

        /// <summary>One registration: REGISTER, answering one challenge (two if the first nonce turns stale) and one 423.</summary>
        private async Task<(SIPResponse response, string error, bool temporary)> Register(int expiry)
        {
            IPEndPoint registrar = _outboundProxy?.EndPoint ?? SIPURI.Resolve(_registrarHost);
            SIPResponse challenge = null;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                var request = NewRegister(registrar, expiry, challenge);
                var response = await _transport.SendRequestAsync(registrar, request, _attemptTimeout * 1000);
                if (response == null) return (null, $"no response from {registrar}", true);
                int code = response.StatusCode;
                if (code >= 200 && code < 300) return (response, null, false);
                if ((code == 401 || code == 407) && (challenge == null || Regex.IsMatch(Challenge(response) ?? "", @"stale\s*=\s*""?true", RegexOptions.IgnoreCase)))
                {
                    if (Challenge(response) == null) return (response, "challenge without Digest", false);
                    challenge = response;
                    continue;
                }
                if (code == 423 && int.TryParse(response.Header.Get("Min-Expires"), out int minimum) && expiry < minimum)
                {
                    expiry = minimum;
                    continue;
                }
                string reason = code == 401 || code == 407 ? $"{code} {response.ReasonPhrase}: authentication refused" : $"{code} {response.ReasonPhrase}";
                return (response, reason, code == 408 || code == 480 || (code >= 500 && code < 600));
            }
            return (null, "registration not completed", true);
        }

        private SIPRequest NewRegister(IPEndPoint registrar, int expiry, SIPResponse challenge)
        {
            var local = _transport.LocalEndPointFor(registrar).EndPoint;
            var requestUri = new SIPURI(null, _registrarHost, null);
            var request = new SIPRequest("REGISTER", requestUri);
            var h = request.Header;
            h.From = new SIPFromHeader { FromURI = _aor, FromTag = _fromTag };
            h.To = new SIPToHeader { ToURI = _aor };
            h.CallId = _callId;
            h.CSeq = Interlocked.Increment(ref _cseq);
            h.CSeqMethod = "REGISTER";
            h.Contact = $"<{ContactFor(local)}>";
            h.Expires = expiry;
            h.UnknownHeaders.AddRange(_customHeaders);
            if (challenge != null) h.UnknownHeaders.Add(Authorization(challenge, requestUri.ToString()));
            return request;
        }

        private SIPURI ContactFor(IPEndPoint local) =>
            _contact.Host.StartsWith("0.0.0.0") ? new SIPURI(_contact.User, local.ToString(), _contact.Params) : _contact;

        private static string Challenge(SIPResponse response) =>
            response.Header.Get(response.StatusCode == 407 ? "Proxy-Authenticate" : "WWW-Authenticate") is string c
            && c.TrimStart().StartsWith("Digest", StringComparison.OrdinalIgnoreCase) ? c : null;

        /// <summary>The Authorization (or Proxy-Authorization) header answering the challenge, with qop=auth when offered.</summary>
        private string Authorization(SIPResponse challenge, string uri)
        {
            var p = Regex.Matches(Challenge(challenge), @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s,]+))").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Value);
            string P(string name) => p.TryGetValue(name, out var v) ? v : null;
            string realm = P("realm"), nonce = P("nonce");
            bool qop = (P("qop") ?? "").Split(',').Any(q => q.Trim() == "auth");
            string ha1 = Md5($"{_username}:{realm}:{_password}"), ha2 = Md5($"REGISTER:{uri}");
            string cnonce = SIPMessage.NewId(), nc = Interlocked.Increment(ref _nonceCount).ToString("x8");
            var header = new StringBuilder(challenge.StatusCode == 407 ? "Proxy-Authorization: " : "Authorization: ")
                .Append($"Digest username=\"{_username}\", realm=\"{realm}\", nonce=\"{nonce}\", uri=\"{uri}\", algorithm=MD5, response=\"")
                .Append(qop ? Md5($"{ha1}:{nonce}:{nc}:{cnonce}:auth:{ha2}") : Md5($"{ha1}:{nonce}:{ha2}")).Append('"');
            if (qop) header.Append($", cnonce=\"{cnonce}\", nc={nc}, qop=auth");
            if (P("opaque") is string opaque) header.Append($", opaque=\"{opaque}\"");
            return header.ToString();
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>The expiry the registrar granted our contact (its expires parameter), else Expires, else the one asked.</summary>
        private int GrantedExpiry(SIPResponse response)
        {
            string local = ContactFor(_transport.LocalEndPointFor(_outboundProxy?.EndPoint ?? SIPURI.Resolve(_registrarHost)).EndPoint).Host;
            foreach (Match m in Regex.Matches(response.Header.Contact ?? "", @"<([^>]*)>([^,]*)"))
                if (m.Groups[1].Value.Contains(local) && Regex.Match(m.Groups[2].Value, @"expires\s*=\s*(\d+)", RegexOptions.IgnoreCase) is { Success: true } e)
                    return int.Parse(e.Groups[1].Value);
            return response.Header.Expires >= 0 ? response.Header.Expires : _expiry;
        }
    }
}
