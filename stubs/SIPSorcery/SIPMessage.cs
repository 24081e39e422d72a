// Stand-in for the SIPSorcery library (not served by any registry): SIP URIs, end points, headers, requests and
// responses, read from and written as RFC 3261 text. Only the members ZenveRo uses are public.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// Turns the text of one SIP datagram into a request or a response with typed headers, and
    /// writes such messages back as RFC 3261 text. It also builds a response from a request by
    /// copying the request's Via, From, To, Call-ID and CSeq. SIPHeader.Add fills the header line
    /// by line, using the URI and name-address parsers, and SIPHeader.Write emits the headers in a
    /// fixed order with a recomputed Content-Length. The transport enum here has only udp, whereas
    /// SIPSorcery also lists tcp, tls, ws and wss.
    /// </summary>
    public enum SIPProtocolsEnum { udp }

    /// <summary>UNKNOWN stands for any method not listed; SIPRequest keeps its name.</summary>
    public enum SIPMethodsEnum { UNKNOWN, REGISTER, INVITE, ACK, CANCEL, BYE, OPTIONS, INFO, NOTIFY }

    /// <summary>
    /// Only six status codes are listed here, whereas SIPSorcery's enum names the full range of SIP
    /// response codes.
    /// </summary>
    public enum SIPResponseStatusCodesEnum { Trying = 100, Ringing = 180, Ok = 200, MethodNotAllowed = 405, CallLegTransactionDoesNotExist = 481, RequestTerminated = 487 }

    public class SIPURI
    {
        public string User { get; }
        /// <summary>host[:port] as written.</summary>
        public string Host { get; }
        internal string Params { get; }

        public SIPURI(string user, string host, string paramsAndHeaders)
        {
            User = user; Host = host; Params = paramsAndHeaders ?? "";
        }

        /// <summary>Accepts the URI with or without its "sip:" scheme, e.g. "100@10.0.0.1".</summary>
        public static SIPURI ParseSIPURIRelaxed(string text)
        {
            text = text.Trim();
            return Parse(Regex.IsMatch(text, "^sips?:", RegexOptions.IgnoreCase) ? text : "sip:" + text);
        }

        internal static SIPURI Parse(string text)
        {
            var m = Regex.Match(text.Trim(), @"^sips?:(?:([^@]*)@)?([^;?]+)(.*)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new FormatException("Invalid SIP URI: " + text);
            return new SIPURI(m.Groups[1].Success ? m.Groups[1].Value : null, m.Groups[2].Value, m.Groups[3].Value);
        }

        /// <summary>IPv4 end point of a host[:port] text, resolving a host name.</summary>
        internal static IPEndPoint Resolve(string hostPort, int defaultPort = 5060)
        {
            int i = hostPort.LastIndexOf(':');
            string host = i > 0 ? hostPort.Substring(0, i) : hostPort;
            int port = i > 0 ? int.Parse(hostPort.Substring(i + 1)) : defaultPort;
            var address = IPAddress.TryParse(host, out var a) ? a
                : Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork);
            return new IPEndPoint(address, port);
        }

        public override string ToString() => "sip:" + (string.IsNullOrEmpty(User) ? "" : User + "@") + Host + Params;
    }

    public class SIPEndPoint
    {
        internal SIPProtocolsEnum Protocol { get; }
        internal IPEndPoint EndPoint { get; }
        public string ChannelID { get; set; }

        public SIPEndPoint(SIPProtocolsEnum protocol, IPEndPoint endPoint)
        {
            Protocol = protocol; EndPoint = endPoint;
        }

        public SIPEndPoint CopyOf() => new SIPEndPoint(Protocol, EndPoint) { ChannelID = ChannelID };
        public override string ToString() => $"{Protocol}:{EndPoint}";
    }

    /// <summary>Parts of a From or To value: "Name" &lt;uri&gt;;tag=x;other.</summary>
    internal static class NameAddr
    {
        internal static (string name, SIPURI uri, string tag, string other) Parse(string value)
        {
            var m = Regex.Match(value, @"^\s*(?:""((?:[^""\\]|\\.)*)""|([^<""]*?))\s*<([^>]*)>(.*)$");
            if (!m.Success) m = Regex.Match(value, @"^\s*()()([^;]+)(.*)$");
            string name = m.Groups[1].Success && m.Groups[1].Length > 0 ? m.Groups[1].Value.Replace("\\\"", "\"") : m.Groups[2].Value.Trim();
            string pars = m.Groups[4].Value;
            var tag = Regex.Match(pars, @";\s*tag=([^;\s]+)", RegexOptions.IgnoreCase);
            return (name.Length == 0 ? null : name, SIPURI.Parse(m.Groups[3].Value), tag.Success ? tag.Groups[1].Value : null,
                tag.Success ? pars.Remove(tag.Index, tag.Length) : pars);
        }

        internal static string Write(string name, SIPURI uri, string tag, string other) =>
            (string.IsNullOrEmpty(name) ? "" : "\"" + name.Replace("\"", "\\\"") + "\" ") + $"<{uri}>{other}" + (tag == null ? "" : ";tag=" + tag);
    }

    public class SIPFromHeader
    {
        public string FromName { get; internal set; }
        public SIPURI FromURI { get; internal set; }
        public string FromTag { get; internal set; }
        internal string Other = "";

        internal static SIPFromHeader Parse(string value)
        {
            var (name, uri, tag, other) = NameAddr.Parse(value);
            return new SIPFromHeader { FromName = name, FromURI = uri, FromTag = tag, Other = other };
        }

        public string FriendlyDescription() => string.IsNullOrEmpty(FromName) ? FromURI.ToString() : $"{FromName} <{FromURI}>";
        public override string ToString() => NameAddr.Write(FromName, FromURI, FromTag, Other);
    }

    public class SIPToHeader
    {
        internal string ToName;
        public SIPURI ToURI { get; internal set; }
        public string ToTag { get; internal set; }
        internal string Other = "";

        internal static SIPToHeader Parse(string value)
        {
            var (name, uri, tag, other) = NameAddr.Parse(value);
            return new SIPToHeader { ToName = name, ToURI = uri, ToTag = tag, Other = other };
        }

        internal SIPToHeader Copy() => (SIPToHeader)MemberwiseClone();
        public override string ToString() => NameAddr.Write(ToName, ToURI, ToTag, Other);
    }

    /// <summary>The headers SIP needs are typed; every other header is kept as "Name: value" in UnknownHeaders.</summary>
    public class SIPHeader
    {
        internal readonly List<string> Vias = new List<string>();
        public SIPFromHeader From { get; internal set; }
        public SIPToHeader To { get; internal set; }
        public string CallId { get; internal set; }
        internal int CSeq;
        internal string CSeqMethod;
        internal string Contact;
        internal int Expires = -1;
        internal string ContentType;
        public string AllowEvents { get; set; }
        public List<string> UnknownHeaders { get; } = new List<string>();

        internal string TopBranch => Vias.Count == 0 ? null
            : Regex.Match(Vias[0], @";\s*branch=([^;,\s]+)", RegexOptions.IgnoreCase) is { Success: true } m ? m.Groups[1].Value : null;

        /// <summary>Value of the first header of that name among UnknownHeaders.</summary>
        internal string Get(string name) => UnknownHeaders.Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
            .Select(h => h.Substring(name.Length + 1).Trim()).FirstOrDefault();

        internal void Add(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "via": case "v": Vias.AddRange(value.Split(',').Select(v => v.Trim())); break;
                case "from": case "f": From = SIPFromHeader.Parse(value); break;
                case "to": case "t": To = SIPToHeader.Parse(value); break;
                case "call-id": case "i": CallId = value; break;
                case "cseq":
                    var p = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    CSeq = int.Parse(p[0]); CSeqMethod = p.Length > 1 ? p[1] : null; break;
                case "contact": case "m": Contact = Contact == null ? value : Contact + ", " + value; break;
                case "expires": Expires = int.Parse(value); break;
                case "content-type": case "c": ContentType = value; break;
                case "allow-events": case "u": AllowEvents = value; break;
                // Content-Length and Max-Forwards are dropped on reading. Write recomputes the
                // length from the body and always sends requests with Max-Forwards 70, unlike
                // SIPSorcery, which keeps the received Max-Forwards value in its header.
                case "content-length": case "l": case "max-forwards": break;
                default: UnknownHeaders.Add(name + ": " + value); break;
            }
        }

        internal void Write(StringBuilder sb, bool request, string body)
        {
            foreach (var via in Vias) sb.Append("Via: ").Append(via).Append("\r\n");
            if (request) sb.Append("Max-Forwards: 70\r\n");
            if (From != null) sb.Append("From: ").Append(From).Append("\r\n");
            if (To != null) sb.Append("To: ").Append(To).Append("\r\n");
            sb.Append("Call-ID: ").Append(CallId).Append("\r\n");
            sb.Append("CSeq: ").Append(CSeq).Append(' ').Append(CSeqMethod).Append("\r\n");
            if (Contact != null) sb.Append("Contact: ").Append(Contact).Append("\r\n");
            if (Expires >= 0) sb.Append("Expires: ").Append(Expires).Append("\r\n");
            if (AllowEvents != null) sb.Append("Allow-Events: ").Append(AllowEvents).Append("\r\n");
            foreach (var h in UnknownHeaders) sb.Append(h).Append("\r\n");
            if (!string.IsNullOrEmpty(body)) sb.Append("Content-Type: ").Append(ContentType ?? "application/sdp").Append("\r\n");
            sb.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(body ?? "")).Append("\r\n\r\n").Append(body);
        }
    }

    public class SIPRequest
    {
        public SIPMethodsEnum Method { get; }
        internal string MethodName { get; }
        public SIPURI URI { get; }
        public SIPHeader Header { get; internal set; } = new SIPHeader();
        public string Body { get; internal set; }
        internal SIPEndPoint LocalSIPEndPoint, RemoteSIPEndPoint;

        internal SIPRequest(string method, SIPURI uri)
        {
            MethodName = method.ToUpperInvariant(); URI = uri;
            Method = Enum.TryParse(MethodName, out SIPMethodsEnum m) ? m : SIPMethodsEnum.UNKNOWN;
        }

        public string StatusLine => $"{MethodName} {URI} SIP/2.0";
        public override string ToString() => SIPMessage.Write(StatusLine, Header, Body, true);
    }

    public class SIPResponse
    {
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public SIPHeader Header { get; internal set; } = new SIPHeader();
        public string Body { get; internal set; }
        internal SIPEndPoint LocalSIPEndPoint, RemoteSIPEndPoint;

        internal SIPResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode; ReasonPhrase = reasonPhrase;
        }

        public string ShortDescription => $"{StatusCode} {ReasonPhrase}";

        /// <summary>
        /// The response to a request, sent back to where the request came from. Its To gets a new tag when
        /// the request's has none (except for 100 Trying, RFC 3261 §8.2.6.2).
        /// </summary>
        public static SIPResponse GetResponse(SIPRequest request, SIPResponseStatusCodesEnum status, string reasonPhrase)
        {
            int code = (int)status;
            var r = new SIPResponse(code, reasonPhrase ?? SIPMessage.Reason(code))
            { LocalSIPEndPoint = request.LocalSIPEndPoint, RemoteSIPEndPoint = request.RemoteSIPEndPoint };
            r.Header.Vias.AddRange(request.Header.Vias);
            r.Header.From = request.Header.From;
            r.Header.To = request.Header.To?.Copy();
            if (r.Header.To != null && r.Header.To.ToTag == null && code > 100) r.Header.To.ToTag = SIPMessage.NewId();
            r.Header.CallId = request.Header.CallId;
            r.Header.CSeq = request.Header.CSeq;
            r.Header.CSeqMethod = request.Header.CSeqMethod ?? request.MethodName;
            return r;
        }

        public override string ToString() => SIPMessage.Write($"SIP/2.0 {StatusCode} {ReasonPhrase}", Header, Body, false);
    }

    internal static class SIPMessage
    {
        private static readonly Random _random = new Random();

        internal static string NewId()
        {
            lock (_random) return _random.Next().ToString("x8") + _random.Next().ToString("x8");
        }

        internal static string Reason(int code) => code switch
        {
            100 => "Trying", 180 => "Ringing", 200 => "OK", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found",
            405 => "Method Not Allowed", 407 => "Proxy Authentication Required", 481 => "Call/Transaction Does Not Exist",
            487 => "Request Terminated", _ => "Status " + code,
        };

        internal static string Write(string firstLine, SIPHeader header, string body, bool request)
        {
            var sb = new StringBuilder(firstLine).Append("\r\n");
            header.Write(sb, request, body);
            return sb.ToString();
        }

        /// <summary>A SIPRequest or SIPResponse from the text of one datagram (headers may be folded).</summary>
        internal static object Parse(string text)
        {
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int bodyStart = end < 0 ? text.Length : end + 4;
            if (end < 0 && (end = text.IndexOf("\n\n", StringComparison.Ordinal)) >= 0) bodyStart = end + 2;
            var lines = new List<string>();
            foreach (var line in Regex.Split(end < 0 ? text : text.Substring(0, end), "\r?\n"))
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 1) lines[lines.Count - 1] += " " + line.Trim();
                else if (line.Length > 0) lines.Add(line);
            var first = lines[0].Split(new[] { ' ' }, 3);
            if (first.Length < 3) throw new FormatException("Invalid SIP start line: " + lines[0]);
            var header = new SIPHeader();
            foreach (var line in lines.Skip(1))
            {
                int c = line.IndexOf(':');
                if (c > 0) header.Add(line.Substring(0, c).Trim(), line.Substring(c + 1).Trim());
            }
            string body = bodyStart < text.Length ? text.Substring(bodyStart) : null;
            if (first[0].StartsWith("SIP/", StringComparison.OrdinalIgnoreCase))
                return new SIPResponse(int.Parse(first[1]), first[2]) { Header = header, Body = body };
            return new SIPRequest(first[0], SIPURI.Parse(first[1])) { Header = header, Body = body };
        }
    }
}
