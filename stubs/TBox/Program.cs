// Stand-in for a TBox appliance (the Linux box on the customer's network whose health the launcher watches). It is
// not the appliance's software: it speaks the protocol the launcher's client reads (CTBoxConnectionTCP) with this
// machine's real figures. A TCP server (default 127.0.0.1:8081): to every connected launcher it writes one JSON
// object per line, at once and then every --intervallo seconds (the launcher counts a link silent for 60 s as stale),
// and never reads. Each line:
//   {"ip":..,"up":..,"cpu":..,"temp":..,"iow":..,"iow_w":..,"mem":..,"disk":..,"ping":"ok|err",
//    "pools":{name:state},"disks":{name:health},"lxc":{"c101":{"r":..,"u":..,"m":..,"i":..}}}
// Figures: cpu % busy and the read/write I/O wait % (iow, iow_w) over the last interval (/proc/stat,
// /proc/diskstats), temp the hottest /sys/class/thermal zone, mem % used (/proc/meminfo), disk % used of the
// filesystem of / and disks one per device filesystem of `df` (health 2 = sound, 1 = over 95% full), ping the answer
// of --ping-host, pools from `zpool list` when present, lxc c101 (Postgres) when PostgreSQL answers on 127.0.0.1:5432.
// Options: --host 127.0.0.1  --port 8081  --intervallo 10  --ping-host 127.0.0.1
//          --disco-guasto [name]      report that disk (default: the first) as failed (health 0): the launcher raises
//                                     a Critical alert "disk.smart.<name>"
//          --disco-degradato [name]   report it as degrading (health 1): a Warning alert
// Commands on standard input, one a line: guasto [name] | degradato [name] | sano (all disks back to their figure) |
// stato (prints the last line).
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

string Opzione(string nome, string predefinito)
{
    int i = Array.IndexOf(args, nome);
    return i >= 0 && i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[i + 1] : predefinito;
}

var host = IPAddress.Parse(Opzione("--host", "127.0.0.1"));
int porta = int.Parse(Opzione("--port", "8081"));
int intervalloSecondi = Math.Clamp(int.Parse(Opzione("--intervallo", "10")), 1, 50);
var misuratore = new Misuratore(host.ToString(), Opzione("--ping-host", "127.0.0.1"));
if (args.Contains("--disco-guasto")) misuratore.ImpostaGuasto(Opzione("--disco-guasto", ""), 0);
if (args.Contains("--disco-degradato")) misuratore.ImpostaGuasto(Opzione("--disco-degradato", ""), 1);

string ultimaRiga = misuratore.Campiona();
var clients = new List<(TcpClient Client, StreamWriter Writer)>();
object lockClients = new object();

var server = new TcpListener(host, porta);
server.Start();
Console.WriteLine($"TBox sostitutiva in ascolto su {host}:{porta}, un report ogni {intervalloSecondi} s");
Console.WriteLine(ultimaRiga);

void Invia(string riga)
{
    lock (lockClients)
    {
        foreach (var c in clients.ToList())
        {
            try
            {
                c.Writer.Write(riga + "\n");
                c.Writer.Flush();
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                Console.WriteLine($"Client {c.Client.Client.RemoteEndPoint} disconnesso");
                c.Client.Dispose();
                clients.Remove(c);
            }
        }
    }
}

_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await server.AcceptTcpClientAsync();
        client.NoDelay = true;
        var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
        Console.WriteLine($"Client connesso: {client.Client.RemoteEndPoint}");
        lock (lockClients)
        {
            clients.Add((client, writer));
            try
            {
                writer.Write(ultimaRiga + "\n");
                writer.Flush();
            }
            catch (IOException) { }
        }
    }
});

_ = Task.Run(async () =>
{
    while (true)
    {
        await Task.Delay(TimeSpan.FromSeconds(intervalloSecondi));
        ultimaRiga = misuratore.Campiona();
        Invia(ultimaRiga);
    }
});

string comando;
while ((comando = Console.ReadLine()) != null)
{
    var parti = comando.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parti.Length == 0) continue;
    switch (parti[0].ToLowerInvariant())
    {
        case "guasto": misuratore.ImpostaGuasto(parti.Length > 1 ? parti[1] : "", 0); break;
        case "degradato": misuratore.ImpostaGuasto(parti.Length > 1 ? parti[1] : "", 1); break;
        case "sano": misuratore.ImpostaGuasto(null, 2); break;
        case "stato": Console.WriteLine(ultimaRiga); continue;
        default: Console.WriteLine("Comandi: guasto [disco] | degradato [disco] | sano | stato"); continue;
    }
    ultimaRiga = misuratore.Campiona();
    Console.WriteLine(ultimaRiga);
    Invia(ultimaRiga);
}
// Standard input closed (run in the background): keep serving.
await Task.Delay(Timeout.Infinite);

/// <summary>Reads this machine's figures and builds the report line.</summary>
class Misuratore
{
    private readonly string _ip;
    private readonly string _pingHost;
    private long[] _cpuPrecedente;
    private (long Letture, long Scritture, DateTime Istante)? _ioPrecedente;
    private string _discoForzato;
    private int _saluteForzata = 2;

    public Misuratore(string pIp, string pPingHost)
    {
        _ip = pIp;
        _pingHost = pPingHost;
        _cpuPrecedente = LeggiCpu();
        _ioPrecedente = LeggiIo();
        Thread.Sleep(500);
    }

    /// <summary>pDisco reported with pSalute (0 failed, 1 degrading); pSalute 2 clears it. An empty name means the first disk.</summary>
    public void ImpostaGuasto(string pDisco, int pSalute)
    {
        lock (this)
        {
            _saluteForzata = pSalute;
            _discoForzato = pSalute == 2 ? null : (string.IsNullOrEmpty(pDisco) ? LeggiDf().Select(d => d.Nome).FirstOrDefault() ?? "vda" : pDisco);
            Console.WriteLine(_discoForzato == null ? "Tutti i dischi secondo le misure" : $"Disco {_discoForzato}: salute {pSalute}");
        }
    }

    public string Campiona()
    {
        lock (this)
        {
            var df = LeggiDf();
            var dischi = new Dictionary<string, int>();
            foreach (var d in df)
                dischi[d.Nome] = d.Percentuale > 95 ? 1 : 2;
            if (_discoForzato != null) dischi[_discoForzato] = _saluteForzata;

            var (iowR, iowW) = IoWait();
            var report = new Dictionary<string, object>
            {
                ["ip"] = _ip,
                ["up"] = Uptime(),
                ["cpu"] = Cpu(),
                ["temp"] = Temperatura(),
                ["iow"] = iowR,
                ["iow_w"] = iowW,
                ["mem"] = Memoria(),
                ["disk"] = df.FirstOrDefault(d => d.Montaggio == "/")?.Percentuale ?? df.FirstOrDefault()?.Percentuale ?? 0,
                ["ping"] = Ping() ? "ok" : "err",
                ["pools"] = Pools(),
                ["disks"] = dischi,
                ["lxc"] = Contenitori(),
            };
            return JsonSerializer.Serialize(report);
        }
    }

    private static long[] LeggiCpu()
    {
        var riga = File.ReadLines("/proc/stat").First(l => l.StartsWith("cpu "));
        return riga.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
    }

    /// <summary>Busy share of all CPUs since the last reading: 100 - idle - iowait.</summary>
    private int Cpu()
    {
        var attuale = LeggiCpu();
        var delta = attuale.Zip(_cpuPrecedente, (a, b) => a - b).ToArray();
        _cpuPrecedente = attuale;
        long totale = delta.Sum();
        if (totale <= 0) return 0;
        long inattivo = delta[3] + (delta.Length > 4 ? delta[4] : 0);
        return (int)Math.Round(100.0 * (totale - inattivo) / totale);
    }

    /// <summary>Milliseconds spent reading and writing by the whole disks (not partitions, not loop or ram devices).</summary>
    private static (long, long, DateTime)? LeggiIo()
    {
        try
        {
            long letture = 0, scritture = 0;
            foreach (var riga in File.ReadLines("/proc/diskstats"))
            {
                var c = riga.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (c.Length < 11) continue;
                string nome = c[2];
                if (nome.StartsWith("loop") || nome.StartsWith("ram") || !Directory.Exists($"/sys/block/{nome}")) continue;
                letture += long.Parse(c[6]);
                scritture += long.Parse(c[10]);
            }
            return (letture, scritture, DateTime.UtcNow);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Share of the last interval spent waiting on disk reads and writes, in percent (0-100 each).</summary>
    private (int, int) IoWait()
    {
        var attuale = LeggiIo();
        var precedente = _ioPrecedente;
        _ioPrecedente = attuale;
        if (attuale == null || precedente == null) return (0, 0);
        double ms = (attuale.Value.Item3 - precedente.Value.Istante).TotalMilliseconds;
        if (ms <= 0) return (0, 0);
        int R(long delta) => (int)Math.Clamp(Math.Round(100.0 * delta / ms), 0, 100);
        return (R(attuale.Value.Item1 - precedente.Value.Letture), R(attuale.Value.Item2 - precedente.Value.Scritture));
    }

    private static int Memoria()
    {
        var valori = File.ReadLines("/proc/meminfo")
            .Select(l => l.Split(':'))
            .Where(p => p.Length == 2)
            .ToDictionary(p => p[0].Trim(), p => long.Parse(p[1].Trim().Split(' ')[0]));
        long totale = valori["MemTotal"];
        long disponibile = valori.TryGetValue("MemAvailable", out var d) ? d : valori["MemFree"];
        return totale <= 0 ? 0 : (int)Math.Round(100.0 * (totale - disponibile) / totale);
    }

    private static long MemoriaTotaleKb() =>
        long.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(':')[1].Trim().Split(' ')[0]);

    private static int Temperatura()
    {
        try
        {
            var zone = Directory.Exists("/sys/class/thermal") ? Directory.GetDirectories("/sys/class/thermal", "thermal_zone*") : Array.Empty<string>();
            var valori = zone.Select(z => Path.Combine(z, "temp")).Where(File.Exists)
                .Select(f => long.TryParse(File.ReadAllText(f).Trim(), out var v) ? v : 0).ToList();
            return valori.Count == 0 ? 0 : (int)Math.Round(valori.Max() / 1000.0);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private static string Uptime()
    {
        double secondi = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
        var t = TimeSpan.FromSeconds(secondi);
        return t.Days > 0 ? $"{t.Days} days, {t.Hours}:{t.Minutes:00}" : $"{t.Hours}:{t.Minutes:00}";
    }

    private bool Ping()
    {
        try
        {
            using var ping = new Ping();
            return ping.Send(_pingHost, 1000).Status == IPStatus.Success;
        }
        catch (Exception)
        {
            // No ICMP allowed here: a TCP-free fallback is the address resolving at all.
            return Dns.GetHostAddresses(_pingHost).Length > 0;
        }
    }

    private record Filesystem(string Nome, int Percentuale, string Montaggio);

    /// <summary>The device filesystems of `df -P -k` (the filesystem of / when none is on a /dev device).</summary>
    private static List<Filesystem> LeggiDf()
    {
        var righe = Esegui("df", "-P -k").Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1)
            .Select(r => r.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length >= 6).ToList();
        var lista = righe.Where(c => c[0].StartsWith("/dev/") && !c[0].StartsWith("/dev/loop"))
            .Select(c => new Filesystem(Path.GetFileName(c[0]), int.Parse(c[4].TrimEnd('%')), c[5]))
            .GroupBy(f => f.Nome).Select(g => g.First()).ToList();
        if (lista.Count == 0)
        {
            var radice = righe.FirstOrDefault(c => c[5] == "/");
            if (radice != null) lista.Add(new Filesystem("root", int.Parse(radice[4].TrimEnd('%')), "/"));
        }
        return lista;
    }

    private static Dictionary<string, string> Pools()
    {
        var pools = new Dictionary<string, string>();
        foreach (var riga in Esegui("zpool", "list -H -o name,health").Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var c = riga.Split('\t');
            if (c.Length == 2) pools[c[0]] = c[1].Trim();
        }
        return pools;
    }

    /// <summary>c101 (Postgres) when PostgreSQL runs here: r 1 when it answers on 5432, u its resident memory in GB, m the machine's.</summary>
    private static Dictionary<string, object> Contenitori()
    {
        var contenitori = new Dictionary<string, object>();
        double rssGb = 0;
        bool processi = false;
        foreach (var cartella in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
        {
            try
            {
                var status = File.ReadAllLines(Path.Combine(cartella, "status"));
                if (status.FirstOrDefault(l => l.StartsWith("Name:"))?.Contains("postgres") != true) continue;
                processi = true;
                var rss = status.FirstOrDefault(l => l.StartsWith("VmRSS:"));
                if (rss != null) rssGb += long.Parse(rss.Split(':')[1].Trim().Split(' ')[0]) / 1048576.0;
            }
            catch (Exception) { }
        }
        bool risponde = false;
        try
        {
            using var tcp = new TcpClient();
            risponde = tcp.ConnectAsync("127.0.0.1", 5432).Wait(500) && tcp.Connected;
        }
        catch (Exception) { }
        if (processi || risponde)
            contenitori["c101"] = new Dictionary<string, object>
            {
                ["r"] = risponde ? 1 : 0,
                ["u"] = Math.Round(rssGb, 2),
                ["m"] = Math.Round(MemoriaTotaleKb() / 1048576.0, 2),
                ["i"] = "127.0.0.1",
            };
        return contenitori;
    }

    private static string Esegui(string pProgramma, string pArgomenti)
    {
        try
        {
            var psi = new ProcessStartInfo(pProgramma, pArgomenti) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            using var p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(5000);
            return output;
        }
        catch (Exception)
        {
            return "";
        }
    }
}
