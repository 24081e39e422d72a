// Stand-in for the distributor's servers (not their code; written from the launcher's REST clients).
// Updates (data/aggiornamenti/), DURC (data/durc/), e-invoicing (data/fatturazione/), fiscal files
// (fiscali.php) and PagoPA payment flows. Each works on the files under data/: what is uploaded is
// stored and later listed, what is asked for is looked up there.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandInServer;

public static class Aggiornamenti
{
    public class Versione
    {
        public string brand { get; set; } = "";       // "dalrinix" or "gartevia"
        public int software_id { get; set; }
        public string versione { get; set; } = "";
        public string tipo_versione { get; set; } = "";
        public string data { get; set; } = "";
        public List<string> note { get; set; } = new();
        public List<FileDaEliminare> da_eliminare { get; set; } = new();
        public Version V => Version.TryParse(versione, out var v) ? v : new Version(0, 0);
        public string Cartella => Path.Combine(Dati.Radice, "aggiornamenti", brand, software_id.ToString(), versione);
    }
    public class FileDaEliminare { public string name { get; set; } = ""; public string type { get; set; } = "file"; }

    private static List<Versione> Versioni(string brand, int software)
        => Dati.Leggi<List<Versione>>("aggiornamenti/versioni.json")
            .Where(v => v.brand.Equals(brand, StringComparison.OrdinalIgnoreCase) && v.software_id == software)
            .OrderBy(v => v.V).ToList();

    private static IResult ZipVersione(Versione v)
    {
        if (!Directory.Exists(v.Cartella)) return Risposte.Errore(404, $"File della versione {v.versione} non presenti sul server");
        var voci = Directory.GetFiles(v.Cartella, "*", SearchOption.AllDirectories)
            .Select(f => (Path.GetRelativePath(v.Cartella, f).Replace('\\', '/'), File.ReadAllBytes(f)));
        return Results.File(Util.Zip(voci), "application/zip", $"aggiornamento_{v.software_id}_{v.versione}.zip");
    }

    public static void Mappa(WebApplication app)
    {
        app.MapPost("/v1/{brand}/versione/{azione}", Accesso.H(r =>
        {
            var brand = r.Rotta("brand");
            var azione = r.Rotta("azione");
            if (!Config.ChiaveValida(r, "aggiornamenti", "X-API-KEY-CLIENT")) return Risposte.Errore(401, "API key mancante o non valida");
            var b = r.Json;
            int.TryParse(Accesso.Str(b, "software_id"), out var sw);
            var versioni = Versioni(brand, sw);
            if (versioni.Count == 0) return Risposte.Errore(404, $"Nessuna versione pubblicata per il software {sw} ({brand})");
            var ultima = versioni[^1];
            Versione? Richiesta()
            {
                var vr = Accesso.Str(b, "versione_richiesta");
                return vr.Length == 0 ? ultima : versioni.FirstOrDefault(v => v.versione == vr || v.V.ToString() == vr);
            }
            switch (azione)
            {
                case "versione-cliente":
                {
                    Version.TryParse(Accesso.Str(b, "versione_attuale"), out var attuale);
                    var stessaMinor = attuale == null ? null : versioni.LastOrDefault(v => v.V.Major == attuale.Major && v.V.Minor == attuale.Minor);
                    var setup = $"{r.Ctx.Request.Scheme}://{r.Ctx.Request.Host}/v1/{brand}/versione/setup/{sw}/{ultima.versione}";
                    return Risposte.Json(new { versione = ultima.versione, ultima.tipo_versione, max_major_minor_release = stessaMinor?.versione ?? "", SetupUrl = setup });
                }
                case "download-last":
                    return ZipVersione(ultima);
                case "download":
                {
                    var v = Richiesta();
                    return v == null ? Risposte.Errore(404, $"Versione {Accesso.Str(b, "versione_richiesta")} non trovata") : ZipVersione(v);
                }
                case "files-to-delete":
                {
                    Version.TryParse(Accesso.Str(b, "versione_attuale"), out var da);
                    var a = Richiesta();
                    if (a == null) return Risposte.Errore(404, $"Versione {Accesso.Str(b, "versione_richiesta")} non trovata");
                    var l = versioni.Where(v => (da == null || v.V > da) && v.V <= a.V).SelectMany(v => v.da_eliminare)
                        .GroupBy(f => f.name).Select(g => g.First()).ToList();
                    return Risposte.Json(l);
                }
                case "pdf":
                {
                    var v = Richiesta();
                    if (v == null) return Risposte.Errore(404, $"Versione {Accesso.Str(b, "versione_richiesta")} non trovata");
                    var pdf = Path.Combine(v.Cartella + ".pdf");
                    var dati = File.Exists(pdf) ? File.ReadAllBytes(pdf)
                        : Util.Pdf($"Note di rilascio {v.versione}", new[] { $"Data: {v.data}", $"Tipo: {v.tipo_versione}", "" }.Concat(v.note));
                    return Results.File(dati, "application/pdf", $"note_{v.versione}.pdf");
                }
                default:
                    return Risposte.Errore(404, $"Azione '{azione}' non gestita");
            }
        }));

        // SetupUrl of versione-cliente.
        app.MapGet("/v1/{brand}/versione/setup/{sw:int}/{versione}", (string brand, int sw, string versione) =>
        {
            var v = Versioni(brand, sw).FirstOrDefault(x => x.versione == versione);
            return v == null ? Risposte.Errore(404, "Versione non trovata") : ZipVersione(v);
        });
    }
}

public static class Durc
{
    public class Certificato
    {
        public string cf { get; set; } = "";
        public string denominazione { get; set; } = "";
        public string data_richiesta { get; set; } = "";
        public string data_scadenza { get; set; } = "";
        public bool regolare { get; set; } = true;
    }
    public class RichiestaDurc
    {
        public string cf { get; set; } = "";
        public string cliente { get; set; } = "";
        public string applicativo { get; set; } = "";
        public DateTime data_richiesta { get; set; }
    }

    /// <summary>esito: 1 regular and valid, 2 expired or irregular, 0 request registered and pending, -1 invalid tax code.</summary>
    private static object Cerca(string cliente, string applicativo, IEnumerable<string> codici)
    {
        var certificati = Dati.Leggi<List<Certificato>>("durc/durc.json");
        var richiedenti = new List<object>();
        foreach (var cf in codici.Select(c => c.Trim().ToUpperInvariant()).Where(c => c.Length > 0).Distinct())
        {
            if (!Util.CodiceFiscaleValido(cf))
            {
                richiedenti.Add(new { cf, richiesta = new { esito = -1, data_richiesta = "", durc = new { file = "", data_scadenza = "", nome_file = "" } } });
                continue;
            }
            var c = certificati.FirstOrDefault(x => x.cf.Equals(cf, StringComparison.OrdinalIgnoreCase));
            if (c != null)
            {
                var scad = Util.Data(c.data_scadenza) ?? DateTime.MinValue;
                var esito = c.regolare && scad.Date >= DateTime.Today ? 1 : 2;
                var pdfSalvato = Path.Combine(Dati.Radice, "durc", $"{cf}.pdf");
                var pdf = File.Exists(pdfSalvato) ? File.ReadAllBytes(pdfSalvato) : Util.Pdf("Documento Unico di Regolarità Contributiva", new[]
                {
                    $"Impresa: {c.denominazione}", $"Codice fiscale: {c.cf}", $"Data richiesta: {c.data_richiesta}",
                    $"Scadenza validità: {c.data_scadenza}", c.regolare ? "Esito: RISULTA REGOLARE" : "Esito: NON RISULTA REGOLARE",
                });
                richiedenti.Add(new { cf, richiesta = new { esito, c.data_richiesta, durc = new { file = Convert.ToBase64String(pdf), data_scadenza = (Util.Data(c.data_scadenza) ?? DateTime.MinValue).ToString("yyyy-MM-dd"), nome_file = $"DURC_{cf}.pdf" } } });
                continue;
            }
            // Unknown company: the request is recorded and stays pending until a certificate is added to durc.json.
            var rich = Dati.Modifica<List<RichiestaDurc>, RichiestaDurc>("stato/durc_richieste.json", l =>
            {
                var x = l.FirstOrDefault(q => q.cf == cf && q.cliente == cliente);
                if (x == null) l.Add(x = new RichiestaDurc { cf = cf, cliente = cliente, applicativo = applicativo, data_richiesta = DateTime.Now });
                return x;
            });
            richiedenti.Add(new { cf, richiesta = new { esito = 0, data_richiesta = rich.data_richiesta.ToString("yyyy-MM-dd"), durc = new { file = "", data_scadenza = "", nome_file = "" } } });
        }
        return new { richiedenti };
    }

    private static List<string> Lista(JsonNode? n, string nome)
        => (n is JsonObject o ? o.FirstOrDefault(kv => kv.Key.Equals(nome, StringComparison.OrdinalIgnoreCase)).Value as JsonArray : null)?
            .Select(x => x?.ToString() ?? "").ToList() ?? new List<string>();

    public static void Mappa(WebApplication app)
    {
        app.MapPost("/servizi/get_durc", Accesso.H(r =>
        {
            var c = Crm.DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            return Risposte.Json(Cerca(c.Codice, Accesso.Str(r.Json, "applicativo"), Lista(r.Json, "cod_fiscale_fornitori")));
        }));
        app.MapPost("/v1/geco", Accesso.H(r =>
        {
            var c = Utenti.Cliente(Accesso.Str(r.Json, "cod_cliente"), Accesso.Str(r.Json, "password"))?.c;
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            return Risposte.Json(Cerca(c.Codice, Accesso.Str(r.Json, "applicativo"), Lista(r.Json, "cod_fiscale")));
        }));
    }
}

public static class Fatturazione
{
    public class Tipo { public string idtipo { get; set; } = ""; public string codice { get; set; } = ""; public string descr { get; set; } = ""; }
    public class Ricevuta
    {
        public string cliente { get; set; } = "";
        public string idfattura { get; set; } = "";
        public string idflusso { get; set; } = "";
        public string data_ricezione { get; set; } = "";
        public string cf_prestatore { get; set; } = "";
        public string piva_prestatore { get; set; } = "";
        public string ragsoc_prestatore { get; set; } = "";
        public string cf_committente { get; set; } = "";
        public string piva_committente { get; set; } = "";
        public string ragsoc_committente { get; set; } = "";
        public string data_fattura { get; set; } = "";
        public string numero_fattura { get; set; } = "";
        public Tipo tipo { get; set; } = new();
        public string filename { get; set; } = "";
    }
    public class Inviata
    {
        public int idfattura { get; set; }
        public string cliente { get; set; } = "";
        public string cod_sinc { get; set; } = "";
        public string codice { get; set; } = "";
        public string data_fattura { get; set; } = "";
        public string numero { get; set; } = "";
        public string cf_prestatore { get; set; } = "";
        public string piva_prestatore { get; set; } = "";
        public string cf_committente { get; set; } = "";
        public string piva_committente { get; set; } = "";
        public string tipo { get; set; } = "";
        public string importo { get; set; } = "";
        public string stato { get; set; } = "";
        public string data_ingresso_stato { get; set; } = "";
        public string note { get; set; } = "";
        public string filename { get; set; } = "";
    }

    private const string Nl = Risposte.CrLf;

    private static List<string> ListaTonda(string? s)
        => (s ?? "").Trim().TrimStart('(').TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static List<(Ricevuta f, bool letta)> Ricevute(string cliente, DateTime? dal, DateTime? al, List<string> committenti, List<string> prestatori)
    {
        var lette = Dati.Leggi<List<string>>("stato/fatture_lette.json");
        bool In(List<string> l, string a, string b) => l.Count == 0 || l.Any(x => x.Equals(a, StringComparison.OrdinalIgnoreCase) || x.Equals(b, StringComparison.OrdinalIgnoreCase));
        return Dati.Leggi<List<Ricevuta>>("fatturazione/ricevute.json")
            .Where(f => f.cliente.Equals(cliente, StringComparison.OrdinalIgnoreCase))
            .Where(f => { var d = Util.Data(f.data_ricezione); return d == null || ((dal == null || d >= dal) && (al == null || d <= al)); })
            .Where(f => In(committenti, f.cf_committente, f.piva_committente) && In(prestatori, f.cf_prestatore, f.piva_prestatore))
            .Select(f => (f, lette.Contains($"{cliente}|{f.idfattura}"))).ToList();
    }

    private static IResult ZipRicevute(string cliente, IEnumerable<string> ids)
    {
        var richiesti = ids.SelectMany(i => i.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToHashSet();
        var fatture = Ricevute(cliente, null, null, new(), new()).Where(x => richiesti.Contains(x.f.idfattura)).ToList();
        var voci = fatture.Select(x => Path.Combine(Dati.Radice, "fatturazione", "ricevute", x.f.filename))
            .Where(File.Exists).Select(p => (Path.GetFileName(p), File.ReadAllBytes(p))).ToList();
        if (voci.Count == 0) return Risposte.Errore(404, "Nessuna delle fatture richieste è disponibile");
        Dati.Modifica<List<string>, bool>("stato/fatture_lette.json", l =>
        {
            foreach (var x in fatture) if (!l.Contains($"{cliente}|{x.f.idfattura}")) l.Add($"{cliente}|{x.f.idfattura}");
            return true;
        });
        return Results.File(Util.Zip(voci), "application/zip", "fatture.zip");
    }

    private static string TestoElenco(List<(Ricevuta f, bool letta)> l)
    {
        var sb = new StringBuilder($"00|efatt{Nl}01|0|{l.Count} documenti{Nl}");
        foreach (var (f, letta) in l)
            sb.Append($"02|{f.idfattura}|{f.cf_prestatore}|{f.piva_prestatore}|{f.data_fattura}|{f.numero_fattura}|{f.tipo.codice}|{f.idflusso}|{f.filename}|{(letta ? 1 : 0)}|{f.data_ricezione}|{f.cf_committente}|{f.piva_committente}{Nl}");
        return sb.ToString();
    }

    /// <summary>Reads the FatturaPA XML, stores one record per body, returns the reply lines.</summary>
    private static string Salva(string cliente, Richiesta r)
    {
        var f = r.File.FirstOrDefault();
        if (f == null) return $"00|efatt{Nl}01|1|Nessun file XML ricevuto{Nl}";
        XDocument doc;
        try { doc = XDocument.Parse(f.Testo()); }
        catch (System.Xml.XmlException ex) { return $"00|efatt{Nl}01|1|File XML non valido: {ex.Message}{Nl}"; }
        XElement? E(XElement? x, string n) => x?.Descendants().FirstOrDefault(d => d.Name.LocalName == n);
        string V(XElement? x, string n) => E(x, n)?.Value.Trim() ?? "";
        var ced = E(doc.Root, "CedentePrestatore");
        var ces = E(doc.Root, "CessionarioCommittente");
        var corpi = doc.Descendants().Where(d => d.Name.LocalName == "FatturaElettronicaBody").ToList();
        bool controllo = r.Par("check_schema") == "1";
        bool test = r.Par("istest") == "1";
        var errori = new List<string>();
        if (doc.Root?.Name.LocalName != "FatturaElettronica") errori.Add("l'elemento radice non è FatturaElettronica");
        if (ced == null) errori.Add("manca CedentePrestatore");
        if (ces == null) errori.Add("manca CessionarioCommittente");
        if (corpi.Count == 0) errori.Add("manca FatturaElettronicaBody");
        var pivaCed = V(E(ced, "IdFiscaleIVA"), "IdCodice");
        if (controllo && pivaCed.Length > 0 && V(E(ced, "IdFiscaleIVA"), "IdPaese") == "IT" && !Util.CodiceFiscaleValido(pivaCed)) errori.Add($"partita IVA del cedente {pivaCed} non valida");
        foreach (var b in corpi)
        {
            if (V(b, "TipoDocumento").Length == 0) errori.Add("manca TipoDocumento");
            if (V(b, "Numero").Length == 0) errori.Add("manca Numero");
            if (Util.Data(V(b, "Data")) == null) errori.Add("Data del documento mancante o non valida");
        }
        if (errori.Count > 0 && (controllo || ced == null || corpi.Count == 0))
            return $"00|efatt{Nl}01|1|Fattura scartata: {string.Join("; ", errori.Distinct())}{Nl}";

        var sb = new StringBuilder($"00|efatt{Nl}01|0|Fattura acquisita{Nl}");
        var ora = DateTime.Now;
        foreach (var b in corpi)
        {
            var id = Dati.Prossimo("fattura_inviata");
            var nome = $"{id}_{Dati.NomeSicuro(f.NomeFile)}";
            f.SalvaIn(Dati.Percorso("stato", "fatture_inviate", Dati.NomeSicuro(cliente), nome));
            var rec = new Inviata
            {
                idfattura = id, cliente = cliente, cod_sinc = r.ParO("cod_sinc"), codice = $"SDI{ora:yyMMdd}{id:D6}",
                data_fattura = V(b, "Data"), numero = V(b, "Numero"), tipo = V(b, "TipoDocumento"), importo = V(b, "ImportoTotaleDocumento"),
                cf_prestatore = V(ced, "CodiceFiscale"), piva_prestatore = pivaCed,
                cf_committente = V(ces, "CodiceFiscale"), piva_committente = V(E(ces, "IdFiscaleIVA"), "IdCodice"),
                stato = test ? "TEST" : "INVIATA", data_ingresso_stato = ora.ToString("yyyy-MM-dd HH:mm:ss"),
                note = test ? "Invio di prova: non trasmessa" : "Presa in carico", filename = nome,
            };
            Dati.Modifica<List<Inviata>, bool>("stato/fatture_inviate.json", l => { l.Add(rec); return true; });
            sb.Append($"02|{rec.idfattura}|{rec.codice}|{rec.numero}|{rec.data_fattura}|{rec.stato}{Nl}");
        }
        return sb.ToString();
    }

    public record Trovata(string codice, string data_fattura, string numero, string cf_prestatore, string stato, string data_ingresso_stato, string note, string idfattura);

    /// <summary>Looks the requested invoices up among those the customer sent.</summary>
    private static List<Trovata> Cerca(string cliente, IEnumerable<(string cf, string data, string numero, string tipo)> richieste)
    {
        var inviate = Dati.Leggi<List<Inviata>>("stato/fatture_inviate.json").Where(x => x.cliente == cliente).ToList();
        var res = new List<Trovata>();
        foreach (var q in richieste)
        {
            var d = Util.Data(q.data)?.Date;
            var t = inviate.LastOrDefault(x => (x.cf_prestatore.Equals(q.cf, StringComparison.OrdinalIgnoreCase) || x.piva_prestatore.Equals(q.cf, StringComparison.OrdinalIgnoreCase))
                && x.numero == q.numero && (d == null || Util.Data(x.data_fattura)?.Date == d) && (q.tipo.Length == 0 || x.tipo == q.tipo));
            res.Add(t == null
                ? new Trovata("", q.data, q.numero, q.cf, "NON_TROVATA", "", "Fattura non presente tra quelle inviate", "")
                : new Trovata(t.codice, t.data_fattura, t.numero, q.cf, t.stato, t.data_ingresso_stato, t.note, t.idfattura.ToString()));
        }
        return res;
    }

    private static IEnumerable<(string, string, string, string)> DaXmlRicerca(FileCaricato? f)
    {
        if (f == null) return Enumerable.Empty<(string, string, string, string)>();
        var doc = XDocument.Parse(f.Testo());
        string V(XElement e, string n) => e.Elements().FirstOrDefault(x => x.Name.LocalName == n)?.Value.Trim() ?? "";
        return doc.Descendants().Where(e => e.Name.LocalName == "fattura").Select(e => (V(e, "cf_prestatore"), V(e, "data_fattura"), V(e, "numero"), V(e, "tipo"))).ToList();
    }

    private static string TestoRicerca(List<Trovata> l)
    {
        var sb = new StringBuilder($"00|efatt{Nl}01|0|{l.Count} fatture cercate{Nl}");
        foreach (var x in l) sb.Append($"02|{x.codice}|{x.data_fattura}|{x.numero}|{x.cf_prestatore}|{x.stato}|{x.data_ingresso_stato}|{x.note}|{x.idfattura}{Nl}");
        return sb.ToString();
    }

    public static void Mappa(WebApplication app)
    {
        // ---------------- Gartevia ----------------
        app.MapPost("/ricerca_documenti_ricevuti", Accesso.H(r =>
        {
            var c = Crm.DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            var b = r.Json;
            List<string> L(string n) => (b?[n] as JsonArray)?.Select(x => x?.ToString() ?? "").ToList() ?? new();
            var l = Ricevute(c.Codice, Util.Data(Accesso.Str(b, "data_inizio")), Util.Data(Accesso.Str(b, "data_fine")), L("committenti"), L("prestatori"));
            return Risposte.Json(new
            {
                error = 0, contents = $"{l.Count} documenti",
                risultati_ricerca = l.Select(x => new
                {
                    x.f.idfattura, x.f.idflusso, x.f.data_ricezione, x.f.cf_prestatore, x.f.piva_prestatore, x.f.ragsoc_prestatore,
                    x.f.cf_committente, x.f.piva_committente, x.f.ragsoc_committente, x.f.data_fattura, x.f.numero_fattura,
                    idtipo = x.f.tipo.idtipo, x.f.filename, x.f.tipo, letta = x.letta ? 1 : 0,
                }),
            });
        }));
        app.MapGet("/download_documenti_ricevuti", Accesso.H(r =>
        {
            var c = Crm.DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            return ZipRicevute(c.Codice, r.Pars("lista_fatture[]").Concat(r.Pars("lista_fatture")));
        }));
        app.MapPost("/invio", Accesso.H(r =>
        {
            var c = Utenti.Cliente(r.Par("licenza_id"))?.c;
            if (c == null) return Risposte.Testo($"00|efatt{Nl}01|1|Licenza {r.Par("licenza_id")} sconosciuta{Nl}");
            return Risposte.Testo(Salva(c.Codice, r));
        }));
        app.MapPost("/ricerca_documenti_inviati", Accesso.H(r =>
        {
            var c = Crm.Legacy(r) ?? Crm.DaBearer(r);
            if (c == null) return Risposte.Json(new { error = 1, contents = "Codice cliente o password non validi", risultati_ricerca = Array.Empty<object>() });
            var q = (r.Json?["fatture"] as JsonArray ?? new()).Select(x => (Accesso.Str(x, "cf_prestatore"), Accesso.Str(x, "data_fattura"), Accesso.Str(x, "numero"), Accesso.Str(x, "tipo")));
            var l = Cerca(c.Codice, q);
            return Risposte.Json(new { error = 0, contents = $"{l.Count} fatture cercate", risultati_ricerca = l });
        }));

        // ---------------- DalriNixLab ----------------
        app.MapMethods("/download_dati_fatture.php", new[] { "GET", "POST" }, Accesso.H(r =>
        {
            var c = Crm.Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            var l = Ricevute(c.Codice, Util.Data(r.Par("data_inizio")), Util.Data(r.Par("data_fine")), ListaTonda(r.Par("committenti")), ListaTonda(r.Par("prestatori")));
            return Risposte.Testo(TestoElenco(l));
        }));
        app.MapPost("/savefattura.php", Accesso.H(r =>
        {
            var c = Crm.Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            return Risposte.Testo(Salva(c.Codice, r));
        }));
        app.MapPost("/search.php", Accesso.H(r =>
        {
            var c = Crm.Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            try { return Risposte.Testo(TestoRicerca(Cerca(c.Codice, DaXmlRicerca(r.File.FirstOrDefault())))); }
            catch (System.Xml.XmlException ex) { return Risposte.Testo($"00|efatt{Nl}01|1|File XML di ricerca non valido: {ex.Message}{Nl}"); }
        }));
        app.MapMethods("/download_lista_fatture.php", new[] { "GET", "POST" }, Accesso.H(r =>
        {
            var c = Crm.Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            return ZipRicevute(c.Codice, r.Pars("lista_fatture"));
        }));
    }
}

public static class Fiscali
{
    public class Riga
    {
        public string cf_condominio { get; set; } = "";
        public string cf_soggetto { get; set; } = "";
        public string causale { get; set; } = "";
        public int esito { get; set; }
        public string errore { get; set; } = "";
        public double lordo { get; set; }
        public double imponibile { get; set; }
        public double ritenute { get; set; }
        public double non_soggetto { get; set; }
        public double convenzione { get; set; }
    }
    public class Invio
    {
        public string protocollo { get; set; } = "";
        public string cliente { get; set; } = "";
        public string tipo { get; set; } = "";
        public string sorgente { get; set; } = "";
        public DateTime data { get; set; }
        public string file { get; set; } = "";
        public List<Riga> righe { get; set; } = new();
    }

    private static readonly Regex Cf = new(@"[A-Z]{6}[0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{3}[A-Z]|(?<![0-9])[0-9]{11}(?![0-9])", RegexOptions.Compiled);
    private static readonly Regex CampoAu = new(@"AU001(\d{3})(.{16})", RegexOptions.Compiled);

    /// <summary>"1.234,56", "1234,56" and "1234.56" all read as 1234.56.</summary>
    private static double Num(string s)
    {
        s = s.Trim();
        if (s.Contains(',')) s = s.Replace(".", "").Replace(',', '.');
        return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
    }

    /// <summary>
    /// Lines "cf_condominio|cf_soggetto[|causale|lordo|imponibile|ritenute|non_soggetto|convenzione]", or fixed-width
    /// records (tax code of the withholding agent in columns 2-17 of B/D/H records, the recipient's code
    /// after it, CU amounts from the AU001 fields of D records).
    /// </summary>
    private static List<Riga> Leggi(string testo)
    {
        var righe = new List<Riga>();
        foreach (var l in testo.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (l.Contains('|'))
            {
                var c = l.Split('|');
                if (c[0].Trim().Length < 11) continue;
                double N(int i) => c.Length > i ? Num(c[i]) : 0;
                righe.Add(new Riga { cf_condominio = c[0].Trim().ToUpperInvariant(), cf_soggetto = c.Length > 1 ? c[1].Trim().ToUpperInvariant() : "", causale = c.Length > 2 ? c[2].Trim() : "", lordo = N(3), imponibile = N(4), ritenute = N(5), non_soggetto = N(6), convenzione = N(7) });
            }
            else if (l.Length >= 100 && "BDH".Contains(l[0]))
            {
                var sostituto = l.Substring(1, 16).Trim().ToUpperInvariant();
                if (l[0] == 'B') { if (!righe.Any(x => x.cf_condominio == sostituto)) righe.Add(new Riga { cf_condominio = sostituto }); continue; }
                var m = Cf.Match(l, 17);
                var r = new Riga { cf_condominio = sostituto, cf_soggetto = m.Success ? m.Value : "" };
                foreach (Match a in CampoAu.Matches(l))
                    switch (a.Groups[1].Value)
                    {
                        case "001": r.causale = a.Groups[2].Value.Trim(); break;
                        case "004": r.lordo += Num(a.Groups[2].Value); break;
                        case "005": r.convenzione += Num(a.Groups[2].Value); break;
                        case "006": case "007": r.non_soggetto += Num(a.Groups[2].Value); break;
                        case "008": r.imponibile += Num(a.Groups[2].Value); break;
                        case "009": r.ritenute += Num(a.Groups[2].Value); break;
                    }
                righe.RemoveAll(x => x.cf_condominio == sostituto && x.cf_soggetto == "");
                righe.Add(r);
            }
        }
        return righe;
    }

    private static IResult Esito(int error, string contents, object? dati = null) => Risposte.Json(new { error, contents, dati });

    public static void Mappa(WebApplication app)
    {
        app.MapPost("/fiscali.php", Accesso.H(r =>
        {
            var c = Utenti.Cliente(r.Header("cod_cliente") ?? r.Par("cod_cliente"), r.Header("password") ?? r.Par("password") ?? "\0")?.c;
            if (c == null) return Esito(1, "Codice cliente o password non validi");
            var tipo = r.ParO("tipo_fiscale");
            switch (r.ParO("op"))
            {
                case "invio":
                {
                    if (tipo is not ("CU" or "CS" or "770" or "CIR")) return Esito(1, $"Tipo fiscale '{tipo}' non gestito");
                    var f = r.File.FirstOrDefault();
                    if (f == null) return Esito(1, "Nessun file ricevuto");
                    var righe = Leggi(f.Testo());
                    if (righe.Count == 0) return Esito(1, "Nessun record riconosciuto nel file");
                    var protocollo = $"{DateTime.Now:yyMMddHHmmss}{Dati.Prossimo("protocollo_fiscale") % 100000:D5}";
                    var nome = $"{protocollo}_{Dati.NomeSicuro(f.NomeFile)}";
                    f.SalvaIn(Dati.Percorso("stato", "fiscali", Dati.NomeSicuro(c.Codice), nome));
                    var errati = new List<Crm.CfErrato>();
                    foreach (var x in righe)
                    {
                        if (!Util.CodiceFiscaleValido(x.cf_condominio)) { x.esito = 1; x.errore = "Codice fiscale del condominio non valido"; }
                        else if (x.cf_soggetto.Length > 0 && !Util.CodiceFiscaleValido(x.cf_soggetto)) { x.esito = 1; x.errore = "Codice fiscale del soggetto non valido"; }
                        if (x.esito == 1) errati.Add(new Crm.CfErrato { cliente = c.Codice, cf_errato = x.esito == 1 && x.errore.Contains("soggetto") ? x.cf_soggetto : x.cf_condominio, errore = $"{tipo} {protocollo}: {x.errore}" });
                    }
                    Dati.Modifica<List<Invio>, bool>("stato/fiscali.json", l => { l.Add(new Invio { protocollo = protocollo, cliente = c.Codice, tipo = tipo, sorgente = r.ParO("sorgente_file"), data = DateTime.Now, file = nome, righe = righe }); return true; });
                    if (errati.Count > 0) Dati.Modifica<List<Crm.CfErrato>, bool>("stato/cf_errati.json", l => { l.AddRange(errati); return true; });
                    var dati = righe.GroupBy(x => x.cf_condominio).Select(g => new
                    {
                        cf = g.Key, error = g.Any(x => x.esito != 0) ? 1 : 0, contents = g.Any(x => x.esito != 0) ? "Alcuni record sono stati scartati" : "Acquisito",
                        soggetti = g.Where(x => x.cf_soggetto.Length > 0 || x.esito != 0).Select(x => new { cf_soggetto = x.cf_soggetto.Length > 0 ? x.cf_soggetto : x.cf_condominio, error = x.esito, contents = x.esito == 0 ? $"Acquisito, protocollo {protocollo}" : x.errore }).ToList(),
                    }).ToList();
                    var scartati = righe.Count(x => x.esito != 0);
                    return Esito(scartati == 0 ? 0 : scartati == righe.Count ? 1 : 2,
                        scartati == 0 ? $"File acquisito con protocollo {protocollo}" : $"Protocollo {protocollo}: {scartati} record scartati su {righe.Count}", dati);
                }
                case "stato_invii_precedenti":
                {
                    int.TryParse(r.Par("anno"), out var anno);
                    var valori = JsonNode.Parse(string.IsNullOrWhiteSpace(r.Par("lista_valori")) ? "[]" : r.Par("lista_valori")!) as JsonArray ?? new();
                    var invii = Dati.Leggi<List<Invio>>("stato/fiscali.json")
                        .Where(i => i.cliente == c.Codice && i.tipo == tipo && (anno == 0 || i.data.Year == anno || i.data.Year == anno + 1)).ToList();
                    var dati = new List<object>();
                    foreach (var v in valori)
                    {
                        var cfCond = (v is JsonObject ? Accesso.Str(v, "cf_condominio") : v?.ToString() ?? "").ToUpperInvariant();
                        var forn = v is JsonObject ? Accesso.Str(v, "cf_fornitore").ToUpperInvariant() : "";
                        var caus = v is JsonObject ? Accesso.Str(v, "causale") : "";
                        var dettagli = invii.SelectMany(i => i.righe.Select((x, n) => (i, x, n)))
                            .Where(t => t.x.cf_condominio == cfCond && (forn.Length == 0 || t.x.cf_soggetto == forn) && (caus.Length == 0 || t.x.causale == caus))
                            .Select(t => new
                            {
                                t.i.protocollo, progressivo = (t.n + 1).ToString(), cf_fornitore = t.x.cf_soggetto, t.x.causale, idtipocomunicazione = "ORDINARIA",
                                data_ricevuta = t.i.data.ToString("dd/MM/yyyy HH:mm"), esito = t.x.esito == 0 ? "ACCOLTO" : "SCARTATO", ricevuta_errore = t.x.errore,
                            }).ToList();
                        dati.Add(new { codice_fiscale_condominio = cfCond, lista_dettagli = dettagli });
                    }
                    return Esito(0, "", dati);
                }
                case "importi_cu":
                {
                    int.TryParse(r.Par("anno"), out var anno);
                    var cf = r.ParO("cf").ToUpperInvariant();
                    var righe = Dati.Leggi<List<Invio>>("stato/fiscali.json")
                        .Where(i => i.cliente == c.Codice && i.tipo == "CU" && (anno == 0 || i.data.Year == anno || i.data.Year == anno + 1))
                        .SelectMany(i => i.righe).Where(x => x.cf_condominio == cf && x.esito == 0 && x.cf_soggetto.Length > 0).ToList();
                    if (righe.Count == 0) return Esito(0, "Nessuna certificazione CU trasmessa per il condominio");
                    return Esito(0, "", new
                    {
                        importo_ra = righe.Sum(x => x.ritenute), importo_lordo = righe.Sum(x => x.lordo), importo_convenzione = righe.Sum(x => x.convenzione),
                        importo_non_soggetto_ra = righe.Sum(x => x.non_soggetto), importo_imponibile = righe.Sum(x => x.imponibile),
                        ra_percipienti = righe.GroupBy(x => x.cf_soggetto).Select(g => new { cf = g.Key, importo_ra = g.Sum(x => x.ritenute) }).ToList(),
                    });
                }
                default:
                    return Esito(1, $"Operazione '{r.ParO("op")}' non gestita");
            }
        }));
    }
}

public static class PagoPA
{
    public class Flusso
    {
        public int id { get; set; }
        public string chiave { get; set; } = "";
        public string codiceFlusso { get; set; } = "";
        public string codiceFiscaleCondominio { get; set; } = "";
        public string descrizione { get; set; } = "";
        public bool doppiaConferma { get; set; }
        public string stato { get; set; } = "";
        public DateTime data { get; set; }
    }
    public class Posizione
    {
        public string chiave { get; set; } = "";
        public int idFlusso { get; set; }
        public string identificativoPd { get; set; } = "";
        public string codicePosizioneDebitoria { get; set; } = "";
        public string iuv { get; set; } = "";
        public int importo { get; set; }
        public DateTime dataScadenza { get; set; }
        public string descrizione { get; set; } = "";
        public string codiceFiscale { get; set; } = "";
        public string nome { get; set; } = "";
        public string indirizzo { get; set; } = "";
        public bool personaGiuridica { get; set; }
        public bool bloccaAScadenza { get; set; }
        public string categoria { get; set; } = "";
        public string iban { get; set; } = "";
        public string codicePdf { get; set; } = "";
        public string stato { get; set; } = "";
        public string dataPagamento { get; set; } = "";
        public string ricevutaPagamento { get; set; } = "";
        public string dataRiversamento { get; set; } = "";
        public string codiceRiversamento { get; set; } = "";
        public string dataCancellazione { get; set; } = "";
        public DateTime dataAggiornamento { get; set; }
        public string StatoAttuale => stato == "VALID" && bloccaAScadenza && dataScadenza.Date < DateTime.Today ? "EXPIRED" : stato;
    }
    public class Archivio { public List<Flusso> flussi { get; set; } = new(); public List<Posizione> posizioni { get; set; } = new(); }

    private const string File = "stato/pagopa.json";

    private static object Esito(Posizione p, Flusso? f) => new
    {
        codiceFlusso = f?.codiceFlusso ?? "", p.identificativoPd, p.codicePosizioneDebitoria, p.iuv, stato = p.StatoAttuale,
        p.dataPagamento, p.ricevutaPagamento, p.dataRiversamento, p.codiceRiversamento, p.dataCancellazione,
        importo = p.importo, dataScadenza = p.dataScadenza.ToString("yyyy-MM-dd"),
    };

    private static object NonTrovata(string id, string codiceFlusso) => new
    {
        codiceFlusso, identificativoPd = id, errore = new { codice = "ERRORE_POSIZIONE_NON_TROVATA", descrizione = $"Posizione debitoria {id} non trovata" },
    };

    private static IResult? Verifica(Richiesta r, string chiave)
    {
        if (!Config.ChiaveValida(r, "pagopa", "X-API-KEY-BRAND")) return Risposte.ErroreCodice(401, "API_KEY_NON_VALIDA", "API key mancante o non valida");
        if (Utenti.Cliente(chiave) == null) return Risposte.ErroreCodice(404, "ERRORE_CHIAVE_NON_VALIDA", $"Chiave '{chiave}' non associata ad alcun cliente");
        return null;
    }

    private static List<string> L(JsonNode? n, string nome) => (n?[nome] as JsonArray)?.Select(x => x?.ToString() ?? "").Where(x => x.Length > 0).ToList() ?? new();

    /// <summary>Positions picked by flusso.identificativiPd (in flusso.codiceFlusso), iuv or codiciPosizioniDebitorie, else the whole flow.</summary>
    private static (List<Posizione> trovate, List<object> mancanti, Flusso? flusso) Seleziona(Archivio a, string chiave, JsonNode? b)
    {
        var codiceFlusso = Accesso.Str(b?["flusso"], "codiceFlusso");
        var f = a.flussi.FirstOrDefault(x => x.chiave == chiave && codiceFlusso.Length > 0 && x.codiceFlusso == codiceFlusso);
        // A flow code that matches nothing selects nothing (every requested id is then reported missing).
        var mie = a.posizioni.Where(p => p.chiave == chiave && (codiceFlusso.Length == 0 || p.idFlusso == f?.id)).ToList();
        var trovate = new List<Posizione>();
        var mancanti = new List<object>();
        void Per(List<string> ids, Func<Posizione, string> campo)
        {
            foreach (var id in ids)
            {
                var p = mie.LastOrDefault(x => campo(x) == id);
                if (p == null) mancanti.Add(NonTrovata(id, codiceFlusso)); else if (!trovate.Contains(p)) trovate.Add(p);
            }
        }
        Per(L(b?["flusso"], "identificativiPd"), p => p.identificativoPd);
        Per(L(b, "iuv"), p => p.iuv);
        Per(L(b, "codiciPosizioniDebitorie"), p => p.codicePosizioneDebitoria);
        if (trovate.Count == 0 && mancanti.Count == 0 && f != null) trovate = mie;
        return (trovate, mancanti, f);
    }

    private static List<object> Elimina(Archivio a, IEnumerable<Posizione> posizioni)
    {
        var res = new List<object>();
        foreach (var p in posizioni)
        {
            var f = a.flussi.FirstOrDefault(x => x.id == p.idFlusso);
            object? err = p.stato is "PAID" or "REPORTED" ? new { codice = "ERRORE_POSIZIONE_PAGATA", descrizione = $"Posizione {p.identificativoPd} già pagata: non annullabile" }
                : p.stato == "INVALID" ? new { codice = "ERRORE_POSIZIONE_GIA_ANNULLATA", descrizione = $"Posizione {p.identificativoPd} già annullata" } : null;
            if (err == null) { p.stato = "INVALID"; p.dataCancellazione = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); p.dataAggiornamento = DateTime.Now; }
            res.Add(new { codiceFlusso = f?.codiceFlusso ?? "", p.identificativoPd, p.codicePosizioneDebitoria, p.iuv, errore = err });
            if (f != null && a.posizioni.Where(x => x.idFlusso == f.id).All(x => x.stato == "INVALID")) f.stato = "ANNULLATO";
        }
        return res;
    }

    public static void Mappa(WebApplication app)
    {
        app.MapPost("/v2/flusso", Accesso.H(r =>
        {
            var b = r.Json;
            var chiave = Accesso.Str(b, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var pos = b?["posizioniDebitorie"] as JsonArray ?? new();
            var dettagli = new List<object>();
            void Err(int i, string campo, string msg, string input) => dettagli.Add(new { type = "value_error", loc = new object[] { "body", "posizioniDebitorie", i, campo }, msg, input });
            if (pos.Count == 0) dettagli.Add(new { type = "missing", loc = new object[] { "body", "posizioniDebitorie" }, msg = "Almeno una posizione debitoria", input = "" });
            var esistenti = Dati.Leggi<Archivio>(File).posizioni.Where(p => p.chiave == chiave && p.stato != "INVALID").Select(p => p.identificativoPd).ToHashSet();
            var visti = new HashSet<string>();
            for (int i = 0; i < pos.Count; i++)
            {
                var p = pos[i];
                if (!int.TryParse(Accesso.Str(p, "importo"), out var imp) || imp <= 0) Err(i, "importo", "L'importo deve essere maggiore di zero (in centesimi)", Accesso.Str(p, "importo"));
                var cf = Accesso.Str(p, "codiceFiscale").Trim();
                if (!(cf.Length is 11 or 16) || !cf.All(char.IsLetterOrDigit)) Err(i, "codiceFiscale", "Codice fiscale o partita IVA non valido", cf);
                if (Util.Data(Accesso.Str(p, "dataScadenza")) == null) Err(i, "dataScadenza", "Data di scadenza non valida", Accesso.Str(p, "dataScadenza"));
                if (Accesso.Str(p, "nome").Trim().Length == 0) Err(i, "nome", "Nome del debitore obbligatorio", "");
                var id = Accesso.Str(p, "identificativoPd");
                if (id.Length == 0) Err(i, "identificativoPd", "Identificativo obbligatorio", "");
                else if (!visti.Add(id) || esistenti.Contains(id)) Err(i, "identificativoPd", "Identificativo già usato da un'altra posizione attiva", id);
            }
            if (dettagli.Count > 0) return Risposte.ErroreCodice(422, "ERRORE_VALIDAZIONE", "Flusso non valido", dettagli);
            var doppia = Accesso.Str(b, "doppiaConferma").Equals("true", StringComparison.OrdinalIgnoreCase);
            var f = Dati.Modifica<Archivio, Flusso>(File, a =>
            {
                var id = a.flussi.Count == 0 ? 1 : a.flussi.Max(x => x.id) + 1;
                var fl = new Flusso
                {
                    id = id, chiave = chiave, codiceFlusso = doppia ? "" : $"FL{id:D8}", codiceFiscaleCondominio = Accesso.Str(b, "codiceFiscaleCondominio"),
                    descrizione = Accesso.Str(b, "descrizione"), doppiaConferma = doppia, stato = doppia ? "IN_ATTESA_CONFERMA" : "CREATED", data = DateTime.Now,
                };
                a.flussi.Add(fl);
                foreach (var p in pos)
                {
                    var n = Dati.Prossimo("iuv");
                    var iuv = $"{DateTime.Now:yyMMdd}{n:D11}";
                    a.posizioni.Add(new Posizione
                    {
                        chiave = chiave, idFlusso = id, identificativoPd = Accesso.Str(p, "identificativoPd"), iuv = iuv, codicePosizioneDebitoria = "3" + iuv,
                        importo = int.Parse(Accesso.Str(p, "importo")), dataScadenza = Util.Data(Accesso.Str(p, "dataScadenza"))!.Value,
                        descrizione = Accesso.Str(p, "descrizione"), codiceFiscale = Accesso.Str(p, "codiceFiscale"), nome = Accesso.Str(p, "nome"),
                        indirizzo = Accesso.Str(p, "indirizzo"), personaGiuridica = Accesso.Str(p, "personaGiuridica") == "true",
                        bloccaAScadenza = Accesso.Str(p, "bloccaAScadenza") == "true", categoria = Accesso.Str(p, "categoria"),
                        iban = Accesso.Str(p, "iban"), codicePdf = Accesso.Str(p, "codicePdf"), stato = doppia ? "DRAFT" : "VALID", dataAggiornamento = DateTime.Now,
                    });
                }
                return fl;
            });
            return Risposte.Json(new { f.codiceFlusso, f.id });
        }));

        app.MapMethods("/v2/flusso/conferma", new[] { "PATCH" }, Accesso.H(r =>
        {
            var b = r.Json;
            var chiave = Accesso.Str(b, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var idTesto = r.Par("idFlusso") ?? Accesso.Str(b, "idFlusso");
            int.TryParse(idTesto, out var id);
            var conferma = !Accesso.Str(b, "conferma").Equals("false", StringComparison.OrdinalIgnoreCase);
            return Dati.Modifica<Archivio, IResult>(File, a =>
            {
                var f = a.flussi.FirstOrDefault(x => x.id == id && x.chiave == chiave);
                if (f == null || f.stato == "ANNULLATO") return Risposte.ErroreCodice(404, "ERRORE_FLUSSO_NON_TROVATO", $"Flusso {idTesto} non trovato");
                if (f.stato != "IN_ATTESA_CONFERMA") return Risposte.ErroreCodice(409, "ERRORE_FLUSSO_GIA_CONFERMATO", $"Il flusso {f.id} non è in attesa di conferma (stato {f.stato})");
                foreach (var p in a.posizioni.Where(x => x.idFlusso == f.id))
                {
                    p.stato = conferma ? "VALID" : "INVALID";
                    p.dataAggiornamento = DateTime.Now;
                    if (!conferma) p.dataCancellazione = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                }
                f.stato = conferma ? "CREATED" : "ANNULLATO";
                if (conferma) f.codiceFlusso = $"FL{f.id:D8}";
                return Risposte.Json(new { codice = "OK", descrizione = conferma ? $"Flusso {f.codiceFlusso} confermato" : $"Flusso {f.id} annullato" });
            });
        }));

        app.MapPost("/v2/flussi/stato", Accesso.H(r =>
        {
            var b = r.Json;
            var chiave = Accesso.Str(b, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var a = Dati.Leggi<Archivio>(File);
            var res = new List<object>();
            foreach (var idT in L(b, "idFlussi"))
            {
                var f = a.flussi.FirstOrDefault(x => x.chiave == chiave && x.id.ToString() == idT);
                res.Add(Stato(f, int.TryParse(idT, out var i) ? i : 0, ""));
            }
            foreach (var cod in L(b, "codiciFlussi"))
                res.Add(Stato(a.flussi.FirstOrDefault(x => x.chiave == chiave && x.codiceFlusso == cod), 0, cod));
            return Risposte.Json(res);

            static object Stato(Flusso? f, int id, string cod) => f == null || f.stato == "ANNULLATO"
                ? new { id = f?.id ?? id, codiceFlusso = f?.codiceFlusso ?? cod, stato = f?.stato ?? "", errore = (object)new { codice = "ERRORE_FLUSSO_NON_TROVATO", descrizione = "Flusso non trovato o annullato" } }
                : new { f.id, f.codiceFlusso, f.stato, errore = (object)null! };
        }));

        app.MapGet("/v2/flusso/esiti", Accesso.H(r =>
        {
            var chiave = r.ParO("chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var a = Dati.Leggi<Archivio>(File);
            var f = a.flussi.FirstOrDefault(x => x.chiave == chiave && x.codiceFlusso == r.ParO("codiceFlusso") && x.codiceFlusso.Length > 0);
            if (f == null) return Risposte.ErroreCodice(404, "ERRORE_FLUSSO_NON_TROVATO", $"Flusso {r.Par("codiceFlusso")} non trovato");
            return Risposte.Json(a.posizioni.Where(p => p.idFlusso == f.id).Select(p => Esito(p, f)).ToList());
        }));

        app.MapPost("/v2/posizioni-debitorie/esiti", Accesso.H(r =>
        {
            var chiave = Accesso.Str(r.Json, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var a = Dati.Leggi<Archivio>(File);
            var (trovate, mancanti, _) = Seleziona(a, chiave, r.Json);
            return Risposte.Json(trovate.Select(p => Esito(p, a.flussi.FirstOrDefault(x => x.id == p.idFlusso))).Concat(mancanti).ToList());
        }));

        app.MapGet("/v2/posizioni-debitorie/esiti-aggiornati", Accesso.H(r =>
        {
            var chiave = r.ParO("chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var dal = Util.Data(r.Par("dataUltimaRichiesta")) ?? DateTime.MinValue;
            var a = Dati.Leggi<Archivio>(File);
            return Risposte.Json(a.posizioni.Where(p => p.chiave == chiave && p.dataAggiornamento > dal)
                .Select(p => Esito(p, a.flussi.FirstOrDefault(x => x.id == p.idFlusso))).ToList());
        }));

        app.MapPost("/v2/posizioni-debitorie/pdf", Accesso.H(r =>
        {
            var chiave = Accesso.Str(r.Json, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            var a = Dati.Leggi<Archivio>(File);
            var (trovate, _, _) = Seleziona(a, chiave, r.Json);
            trovate = trovate.Where(p => p.stato != "INVALID" && p.stato != "DRAFT").ToList();
            if (trovate.Count == 0) return Risposte.ErroreCodice(404, "ERRORE_POSIZIONE_NON_TROVATA", "Nessuna posizione debitoria attiva tra quelle richieste");
            var cond = a.flussi.ToDictionary(f => f.id, f => f.codiceFiscaleCondominio);
            var voci = trovate.Select(p => ($"{(p.codicePdf.Length > 0 ? Dati.NomeSicuro(p.codicePdf) : p.identificativoPd)}.pdf", Util.Pdf("Avviso di pagamento pagoPA", new[]
            {
                $"Ente creditore (C.F.): {cond.GetValueOrDefault(p.idFlusso, "")}", $"Destinatario: {p.nome} - {p.codiceFiscale}", $"Indirizzo: {p.indirizzo}",
                $"Oggetto: {p.descrizione}", $"Importo: euro {Util.Importo(p.importo / 100.0)}", $"Scadenza: {p.dataScadenza:dd/MM/yyyy}",
                $"Codice avviso: {p.codicePosizioneDebitoria}", $"IUV: {p.iuv}", $"Stato: {p.StatoAttuale}",
            })));
            return Results.File(Util.Zip(voci), "application/zip", "avvisi.zip");
        }));

        app.MapDelete("/v2/posizioni-debitorie", Accesso.H(r =>
        {
            var chiave = Accesso.Str(r.Json, "chiave");
            if (Verifica(r, chiave) is { } e) return e;
            return Dati.Modifica<Archivio, IResult>(File, a =>
            {
                var (trovate, mancanti, _) = Seleziona(a, chiave, r.Json);
                return Risposte.Json(Elimina(a, trovate).Concat(mancanti).ToList());
            });
        }));

        app.MapDelete("/v2/flusso", Accesso.H(r =>
        {
            var chiave = r.ParO("chiave");
            if (Verifica(r, chiave) is { } e) return e;
            return Dati.Modifica<Archivio, IResult>(File, a =>
            {
                var f = a.flussi.FirstOrDefault(x => x.chiave == chiave && x.codiceFlusso.Length > 0 && x.codiceFlusso == r.ParO("codiceFlusso"));
                if (f == null) return Risposte.ErroreCodice(404, "ERRORE_FLUSSO_NON_TROVATO", $"Flusso {r.Par("codiceFlusso")} non trovato");
                return Risposte.Json(Elimina(a, a.posizioni.Where(p => p.idFlusso == f.id).ToList()));
            });
        }));

        // Not called by the launcher: records a payment (or its transfer to the creditor) the way the
        // payment network would, so that the launcher's status requests find it.
        app.MapPost("/standin/pagopa/{evento}", (string evento, string? iuv, string? codice) =>
            Dati.Modifica<Archivio, IResult>(File, a =>
            {
                var p = a.posizioni.FirstOrDefault(x => (iuv != null && x.iuv == iuv) || (codice != null && x.codicePosizioneDebitoria == codice));
                if (p == null) return Risposte.ErroreCodice(404, "ERRORE_POSIZIONE_NON_TROVATA", "Posizione non trovata");
                if (evento == "paga" && p.StatoAttuale == "VALID")
                {
                    p.stato = "PAID"; p.dataPagamento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); p.ricevutaPagamento = $"RT{p.iuv}";
                }
                else if (evento == "riversa" && p.stato == "PAID")
                {
                    p.stato = "REPORTED"; p.dataRiversamento = DateTime.Now.ToString("yyyy-MM-dd"); p.codiceRiversamento = $"RIV{DateTime.Now:yyyyMMdd}{p.idFlusso:D4}";
                }
                else return Risposte.ErroreCodice(409, "STATO_NON_COMPATIBILE", $"Posizione in stato {p.StatoAttuale}: '{evento}' non applicabile");
                p.dataAggiornamento = DateTime.Now;
                return Risposte.Json(Esito(p, a.flussi.FirstOrDefault(x => x.id == p.idFlusso)));
            }));
    }
}
