// Stand-in for the VoIP switchboard (SIP PBX) the launcher registers its extensions on. A registrar on UDP
// 127.0.0.1:5060 that challenges REGISTER with MD5 digest authentication and checks the password against
// interni.json; on command it places a call to a registered extension (INVITE) and ends it (BYE or CANCEL).
// Commands come from standard input or from TCP 127.0.0.1:5069, one a line:
//   call <caller-number> <extension> [trunk]   bye   cancel   list
// Options: --port 5060  --control 5069  --interni <file> (default: interni.json beside the program).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

string Opzione(string nome, string predefinito) => Array.IndexOf(args, nome) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : predefinito;

string fileInterni = Opzione("--interni", Path.Combine(AppContext.BaseDirectory, "interni.json"));
var interni = JsonSerializer.Deserialize<List<Estensione>>(File.ReadAllText(fileInterni), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var centralino = new Centralino(new IPEndPoint(IPAddress.Loopback, int.Parse(Opzione("--port", "5060"))), interni);
int portaControllo = int.Parse(Opzione("--control", "5069"));
var controllo = new TcpListener(IPAddress.Loopback, portaControllo);
controllo.Start();
_ = centralino.Ascolta();
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await controllo.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            using (client)
            using (var lettore = new StreamReader(client.GetStream()))
            using (var scrittore = new StreamWriter(client.GetStream()) { AutoFlush = true })
                for (string riga; (riga = await lettore.ReadLineAsync()) != null;)
                    await scrittore.WriteLineAsync(centralino.Comando(riga));
        });
    }
});
Console.WriteLine($"SIP switchboard stand-in: udp {centralino.Locale}, control tcp 127.0.0.1:{portaControllo}, {interni.Count} extensions from {fileInterni}");
for (string riga; (riga = Console.ReadLine()) != null;) Console.WriteLine(centralino.Comando(riga));
await Task.Delay(Timeout.Infinite); // standard input closed (run in the background): the control port goes on

sealed class Estensione
{
    public string Interno { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
}

/// <summary>A SIP message as text: start line, headers (compact names made long), body.</summary>
sealed class Messaggio
{
    static readonly Dictionary<string, string> Compatti = new() { ["v"] = "Via", ["f"] = "From", ["t"] = "To", ["i"] = "Call-ID", ["m"] = "Contact", ["l"] = "Content-Length" };
    public string Riga;
    public readonly List<(string Nome, string Valore)> Intestazioni = new();

    public static Messaggio Leggi(string testo)
    {
        var righe = Regex.Split(testo.Split("\r\n\r\n")[0], "\r?\n");
        var m = new Messaggio { Riga = righe[0] };
        foreach (var riga in righe.Skip(1).Where(r => r.Contains(':')))
        {
            string nome = riga[..riga.IndexOf(':')].Trim();
            m.Intestazioni.Add((Compatti.GetValueOrDefault(nome.ToLowerInvariant(), nome), riga[(riga.IndexOf(':') + 1)..].Trim()));
        }
        return m;
    }

    public string H(string nome) => Intestazioni.FirstOrDefault(h => h.Nome.Equals(nome, StringComparison.OrdinalIgnoreCase)).Valore;
    public bool Risposta => Riga.StartsWith("SIP/2.0 ");
    public int Codice => int.Parse(Riga.Split(' ')[1]);
    public string Metodo => Riga.Split(' ')[0];
}

sealed class Centralino
{
    const string Realm = "centralino";
    readonly UdpClient _udp;
    readonly List<Estensione> _interni;
    readonly ConcurrentDictionary<string, (IPEndPoint Contatto, string Uri, DateTime Scadenza)> _registrati = new();
    readonly ConcurrentDictionary<string, bool> _nonce = new();
    readonly object _blocco = new();
    Chiamata _chiamata;

    sealed class Chiamata
    {
        public string Numero, Interno, Uri, CallId, Branch, FromTag, ToTag;
        public IPEndPoint Destinazione;
        public int CSeq = 1;
        public bool Finita;
    }

    public Centralino(IPEndPoint locale, List<Estensione> interni)
    {
        _udp = new UdpClient(locale);
        _interni = interni;
    }

    public IPEndPoint Locale => (IPEndPoint)_udp.Client.LocalEndPoint;

    public async Task Ascolta()
    {
        while (true)
        {
            UdpReceiveResult r;
            try { r = await _udp.ReceiveAsync(); }
            catch (SocketException) { continue; }
            try { lock (_blocco) Gestisci(Messaggio.Leggi(Encoding.UTF8.GetString(r.Buffer)), r.RemoteEndPoint); }
            catch (Exception e) { Log($"message from {r.RemoteEndPoint} dropped: {e.Message}"); }
        }
    }

    public string Comando(string riga)
    {
        var p = riga.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        lock (_blocco)
            return p.FirstOrDefault()?.ToLowerInvariant() switch
            {
                null => "",
                "call" when p.Length >= 3 => Chiama(p[1], p[2], p.ElementAtOrDefault(3)),
                "bye" => Termina("BYE"),
                "cancel" => Termina("CANCEL"),
                "list" => _registrati.IsEmpty ? "no extension registered"
                    : string.Join(Environment.NewLine, _registrati.Select(r => $"{r.Key} {r.Value.Uri} until {r.Value.Scadenza:HH:mm:ss}")),
                _ => "commands: call <caller-number> <extension> [trunk] | bye | cancel | list",
            };
    }

    void Gestisci(Messaggio m, IPEndPoint da)
    {
        Log($"<- {da} {m.Riga}");
        if (m.Risposta) { RispostaAllaChiamata(m); return; }
        switch (m.Metodo)
        {
            case "REGISTER": Registra(m, da); break;
            case "ACK": break;
            case "BYE": case "CANCEL": case "OPTIONS": case "NOTIFY":
                if (m.Metodo == "BYE" && _chiamata?.CallId == m.H("Call-ID")) _chiamata.Finita = true;
                Rispondi(m, da, "200 OK"); break;
            default: Rispondi(m, da, "405 Method Not Allowed"); break;
        }
    }

    void Registra(Messaggio m, IPEndPoint da)
    {
        string interno = Regex.Match(m.H("To") ?? "", @"sips?:([^@;>]+)@").Groups[1].Value;
        var estensione = _interni.FirstOrDefault(e => e.Interno == interno);
        string auth = m.H("Authorization");
        if (estensione == null) { Rispondi(m, da, "404 Not Found"); return; }
        if (auth == null)
        {
            string nonce = Guid.NewGuid().ToString("N");
            _nonce[nonce] = true;
            Rispondi(m, da, "401 Unauthorized", $"WWW-Authenticate: Digest realm=\"{Realm}\", nonce=\"{nonce}\", qop=\"auth\", algorithm=MD5");
            return;
        }
        var p = Regex.Matches(auth, @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s,]+))").GroupBy(x => x.Groups[1].Value.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Value);
        string P(string nome) => p.GetValueOrDefault(nome) ?? "";
        string ha1 = Md5($"{estensione.Login}:{Realm}:{estensione.Password}"), ha2 = Md5($"REGISTER:{P("uri")}");
        string attesa = p.ContainsKey("qop") ? Md5($"{ha1}:{P("nonce")}:{P("nc")}:{P("cnonce")}:{P("qop")}:{ha2}") : Md5($"{ha1}:{P("nonce")}:{ha2}");
        bool nonceNostro = _nonce.TryRemove(P("nonce"), out _);
        if (!nonceNostro || P("username") != estensione.Login || P("response") != attesa)
        {
            Log($"   extension {interno}: wrong credentials");
            Rispondi(m, da, "403 Forbidden");
            return;
        }
        string contatto = m.H("Contact") ?? "";
        string uri = Regex.Match(contatto, "<([^>]+)>").Groups[1].Value;
        var scadenzaContatto = Regex.Match(contatto, @"expires\s*=\s*(\d+)");
        int scadenza = Math.Min(3600, int.Parse(scadenzaContatto.Success ? scadenzaContatto.Groups[1].Value : m.H("Expires") ?? "3600"));
        if (scadenza == 0)
        {
            _registrati.TryRemove(interno, out _);
            Log($"   extension {interno} unregistered");
            Rispondi(m, da, "200 OK");
            return;
        }
        // The contact's address, or where the REGISTER came from when the contact names none.
        var indirizzo = Regex.Match(uri, @"@([\d.]+):(\d+)");
        var destinazione = indirizzo.Success && indirizzo.Groups[1].Value != "0.0.0.0"
            ? new IPEndPoint(IPAddress.Parse(indirizzo.Groups[1].Value), int.Parse(indirizzo.Groups[2].Value)) : da;
        _registrati[interno] = (destinazione, uri, DateTime.Now.AddSeconds(scadenza));
        Log($"   extension {interno} registered at {uri} for {scadenza} s");
        Rispondi(m, da, "200 OK", $"Contact: <{uri}>;expires={scadenza}");
    }

    string Chiama(string numero, string interno, string trunk)
    {
        if (!_registrati.TryGetValue(interno, out var r) || r.Scadenza < DateTime.Now) return $"extension {interno} is not registered";
        // _chiamata holds only the call placed last. A new call command replaces it, so responses
        // to an earlier call no longer match in RispostaAllaChiamata, and bye and cancel can no
        // longer reach that call. A real switchboard keeps many calls at once.
        var c = _chiamata = new Chiamata
        {
            Numero = numero, Interno = interno, Uri = r.Uri, Destinazione = r.Contatto, CallId = Guid.NewGuid().ToString("N") + "@centralino",
            Branch = "z9hG4bK" + Guid.NewGuid().ToString("N"), FromTag = Guid.NewGuid().ToString("N")[..10],
        };
        // The SDP offers audio on port 40000, but nothing in this program opens that port or sends
        // RTP. An answered call therefore carries no audio here, unlike a real switchboard, which
        // switches the media between the parties.
        string sdp = $"v=0\r\no=centralino 1 1 IN IP4 {Locale.Address}\r\ns=-\r\nc=IN IP4 {Locale.Address}\r\nt=0 0\r\nm=audio 40000 RTP/AVP 0 8\r\n";
        // The INVITE datagram is sent only once. An RFC 3261 client transaction over UDP would
        // resend it with timer A until a response arrives. Here a lost datagram leaves the call
        // without an answer, and the call is never marked ended unless someone enters bye or
        // cancel.
        Invia(c.Destinazione, Richiesta("INVITE", c, c.Branch, null, trunk == null ? "" : $"Trunk-Info: trunkinfo={trunk}\r\n", sdp));
        return $"INVITE {numero} -> {interno} ({c.Destinazione})";
    }

    /// <summary>BYE (in the early dialog when the phone's ringing gave a To tag) or CANCEL of the call placed last.</summary>
    string Termina(string metodo)
    {
        var c = _chiamata;
        if (c == null || c.Finita) return "no call in progress";
        c.Finita = true;
        if (metodo == "BYE") Invia(c.Destinazione, Richiesta("BYE", c, "z9hG4bK" + Guid.NewGuid().ToString("N"), c.ToTag, "", "", ++c.CSeq));
        else Invia(c.Destinazione, Richiesta("CANCEL", c, c.Branch, null, ""));
        return $"{metodo} {c.Numero} -> {c.Interno}";
    }

    void RispostaAllaChiamata(Messaggio m)
    {
        var c = _chiamata;
        if (c == null || m.H("Call-ID") != c.CallId || !(m.H("CSeq") ?? "").EndsWith("INVITE")) return;
        string tag = Regex.Match(m.H("To") ?? "", @";\s*tag=([^;\s]+)").Groups[1].Value;
        if (tag.Length > 0) c.ToTag = tag;
        if (m.Codice < 200) return;
        // ACK: same branch for a refusal (RFC 3261 §17.1.1.3), a new one for 2xx.
        Invia(c.Destinazione, Richiesta("ACK", c, m.Codice < 300 ? "z9hG4bK" + Guid.NewGuid().ToString("N") : c.Branch, c.ToTag, ""));
        if (m.Codice >= 300) c.Finita = true;
        Log(m.Codice < 300 ? "   call answered" : $"   call ended ({m.Codice})");
    }

    string Richiesta(string metodo, Chiamata c, string branch, string toTag, string altre, string corpo = "", int cseq = 0) =>
        $"{metodo} {c.Uri} SIP/2.0\r\nVia: SIP/2.0/UDP {Locale};branch={branch}\r\nMax-Forwards: 70\r\n" +
        $"From: \"{c.Numero}\" <sip:{c.Numero}@{Locale.Address}>;tag={c.FromTag}\r\n" +
        $"To: <sip:{c.Interno}@{Locale.Address}>{(toTag == null ? "" : ";tag=" + toTag)}\r\nCall-ID: {c.CallId}\r\n" +
        $"CSeq: {(cseq == 0 ? c.CSeq : cseq)} {metodo}\r\nContact: <sip:{c.Numero}@{Locale}>\r\n{altre}" +
        (corpo.Length > 0 ? "Content-Type: application/sdp\r\n" : "") + $"Content-Length: {Encoding.UTF8.GetByteCount(corpo)}\r\n\r\n{corpo}";

    void Rispondi(Messaggio m, IPEndPoint a, string stato, string altre = null)
    {
        var testo = new StringBuilder($"SIP/2.0 {stato}\r\n");
        foreach (var (nome, valore) in m.Intestazioni.Where(h => h.Nome is "Via" or "From" or "Call-ID" or "CSeq"))
            testo.Append($"{nome}: {valore}\r\n");
        string to = m.H("To") ?? "";
        testo.Append($"To: {to}{(to.Contains("tag=") ? "" : ";tag=" + Guid.NewGuid().ToString("N")[..10])}\r\n");
        if (altre != null) testo.Append(altre).Append("\r\n");
        Invia(a, testo.Append("Content-Length: 0\r\n\r\n").ToString());
    }

    void Invia(IPEndPoint a, string testo)
    {
        Log($"-> {a} {testo[..testo.IndexOf('\r')]}");
        var dati = Encoding.UTF8.GetBytes(testo);
        _udp.Send(dati, dati.Length, a);
    }

    static void Log(string testo) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {testo}");

    static string Md5(string testo) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(testo))).ToLowerInvariant();
}
