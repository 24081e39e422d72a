// Stand-in for the distributor's servers (not their code; written from the launcher's REST clients).
// CRM services on base UrlServerApiCrm: notices (avvisi), MrDoc price list, wrong tax codes, customer
// record, condominiums (DalriNixLab XML upload and list, Gartevia JSON), V-Box state, support tickets
// (data/ticket/), backups (data/backup/), privacy uploads; plus the caller lookup by phone number.
// All of it reads and writes the files under data/.
using System.Xml.Linq;

namespace StandInServer;

/// <summary>
/// Serves CRM-style HTTP routes by reading and rewriting JSON data through Dati. Mappa registers
/// every route, including those added by MappaTicket, MappaBackup and MappaPrivacy. Most handlers
/// first find the customer, either from a code and password (Legacy) or from a bearer token
/// (DaBearer), and then reply in pipe-separated text, JSON or HTML. A customer's condominiums come
/// from stato/condomini.json when that file has an entry for them, and otherwise from
/// crm/condomini.json. Aggiorna writes the merged list back to stato/condomini.json only. XML and
/// JSON uploads both pass through DaCampi, so the same field names fill a Condominio whatever the
/// format. Tickets, backups and privacy data each have their own JSON file, with uploaded files
/// saved beside them. The backup route trims each customer's entries to max_backup_conservati and
/// always keeps at least one.
/// </summary>
public class Condominio
{
    public int idcondominio { get; set; }
    public int licenza_id { get; set; }
    public string codice_condominio { get; set; } = "";
    public string cf { get; set; } = "";
    public string piva { get; set; } = "";
    public string nome { get; set; } = "";
    public string presso { get; set; } = "";
    public string indirizzo { get; set; } = "";
    public string civico { get; set; } = "";
    public string cap { get; set; } = "";
    public string localita { get; set; } = "";
    public string comune { get; set; } = "";
    public string provincia { get; set; } = "";
    public string nazione { get; set; } = "IT";
    public string codice_catastale { get; set; } = "";
    public string lat { get; set; } = "";
    public string lng { get; set; } = "";
    public int attivo { get; set; } = 1;
    public int archiviato { get; set; }
    public string iban { get; set; } = "";
    public string tipo { get; set; } = "";
    public string rappresentante_fiscale { get; set; } = "";
}

public class Avviso
{
    public int id_web { get; set; }
    public DateTime data { get; set; }
    public DateTime data_fine { get; set; }
    public string titolo { get; set; } = "";
    public string tipo { get; set; } = "";
    public bool in_evidenza { get; set; }
    public string testo { get; set; } = "";
}

public class Ticket
{
    public int idticket { get; set; }
    public string numero_ticket { get; set; } = "";
    public string cod_cliente { get; set; } = "";
    public string whois { get; set; } = "";
    public string oggetto { get; set; } = "";
    public string codice_gruppo { get; set; } = "";
    public int priorita { get; set; }
    public bool visibile { get; set; }
    public string stato { get; set; } = "APERTO";
    public DateTime data { get; set; }
    public List<TicketMessaggio> messaggi { get; set; } = new();
}

public class TicketMessaggio
{
    public DateTime data { get; set; }
    public string testo { get; set; } = "";
    public List<string> allegati { get; set; } = new();
}

public class Backup
{
    public string cod_cliente { get; set; } = "";
    public string file { get; set; } = "";
    public long dimensione { get; set; }
    public DateTime data { get; set; }
    public string pcname { get; set; } = "";
    public string utentegeco { get; set; } = "";
}

public static class Crm
{
    private const string Nl = Risposte.CrLf;

    /// <summary>Customer of a legacy script call: cod_cliente with pwd or password (query or form).</summary>
    public static Cliente? Legacy(Richiesta r)
        => Utenti.Cliente(r.Par("cod_cliente"), r.Par("pwd") ?? r.Par("password") ?? "\0")?.c;

    /// <summary>The customer of a Gartevia bearer token (the account's first customer for an account token).</summary>
    public static Cliente? DaBearer(Richiesta r)
    {
        var s = Token.DaBearer(r);
        var u = s == null ? null : Utenti.Trova(s.brand, s.login);
        if (u == null) return null;
        return u.clienti.FirstOrDefault(c => c.id == s!.cliente_id) ?? u.clienti.FirstOrDefault();
    }

    // ---------------- condominiums: seed data/crm/condomini.json, changes in stato/condomini.json ----------------
    public static List<Condominio> Condomini(string cliente)
    {
        var stato = Dati.Leggi<Dictionary<string, List<Condominio>>>("stato/condomini.json");
        if (stato.TryGetValue(cliente, out var l)) return l;
        return Dati.Leggi<Dictionary<string, List<Condominio>>>("crm/condomini.json").GetValueOrDefault(cliente) ?? new();
    }

    /// <summary>Inserts new condominiums (by tax code, else by code) and, when aggiorna, updates the known ones.</summary>
    public static (int inseriti, int aggiornati, int saltati) Aggiorna(string cliente, int licenzaId, bool aggiorna, List<Condominio> arrivati)
    {
        var lista = Condomini(cliente).ToList();
        int ins = 0, agg = 0, salt = 0;
        foreach (var n in arrivati)
        {
            var esistente = lista.FirstOrDefault(c => (n.cf.Length > 0 && c.cf.Equals(n.cf, StringComparison.OrdinalIgnoreCase))
                || (n.cf.Length == 0 && n.codice_condominio.Length > 0 && c.codice_condominio == n.codice_condominio));
            n.licenza_id = licenzaId != 0 ? licenzaId : esistente?.licenza_id ?? 0;
            if (esistente == null)
            {
                n.idcondominio = lista.Count == 0 ? 1 : lista.Max(c => c.idcondominio) + 1;
                lista.Add(n); ins++;
            }
            else if (aggiorna)
            {
                n.idcondominio = esistente.idcondominio;
                lista[lista.IndexOf(esistente)] = n; agg++;
            }
            else salt++;
        }
        Dati.Modifica<Dictionary<string, List<Condominio>>, bool>("stato/condomini.json", d => { d[cliente] = lista; return true; });
        return (ins, agg, salt);
    }

    private static Condominio DaXml(XElement e)
    {
        string V(XElement? x, string n) => x?.Elements().FirstOrDefault(q => q.Name.LocalName == n)?.Value?.Trim() ?? "";
        var ind = e.Elements().FirstOrDefault(q => q.Name.LocalName == "indirizzo");
        return DaCampi(n => V(e, n), n => V(ind, n));
    }

    private static Condominio DaJson(System.Text.Json.Nodes.JsonNode? n)
    {
        var ind = n?["indirizzo"];
        return DaCampi(k => Accesso.Str(n, k), k => Accesso.Str(ind, k));
    }

    /// <summary>A condominium from its fields and those of its address, whatever format they were read from.</summary>
    private static Condominio DaCampi(Func<string, string> campo, Func<string, string> campoIndirizzo) => new Condominio
    {
        codice_condominio = campo("codice_condominio"), cf = campo("codice_fiscale"), nome = campo("nome_condominio"),
        attivo = campo("attivo").Equals("false", StringComparison.OrdinalIgnoreCase) ? 0 : 1,
        archiviato = campo("archiviato").Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0,
        presso = campoIndirizzo("presso"), indirizzo = campoIndirizzo("via"), civico = campoIndirizzo("civico"), cap = campoIndirizzo("cap"),
        comune = campoIndirizzo("comune"), codice_catastale = campoIndirizzo("codice_catastale_comune"), localita = campoIndirizzo("localita"),
        provincia = campoIndirizzo("provincia"), nazione = campoIndirizzo("nazione") is { Length: > 0 } naz ? naz : "IT",
        lat = campoIndirizzo("lat"), lng = campoIndirizzo("lng"),
    };

    private static object CondominioGartevia(Condominio c) => new
    {
        id = c.idcondominio, c.licenza_id, codice_fiscale = c.cf, c.nome, attivo = c.attivo == 1, modificabile = true,
        indirizzo = new { c.cap, via = c.indirizzo, c.civico, c.comune, c.nazione, c.localita, c.provincia },
        info = new { Iban = c.iban, c.tipo, Edifici = Array.Empty<object>(), codice_catastale = c.codice_catastale, RappresentanteFiscale = c.rappresentante_fiscale },
    };

    private static string NormalizzaTelefono(string t)
    {
        var d = new string((t ?? "").Where(char.IsDigit).ToArray());
        if (d.StartsWith("00")) d = d[2..];
        if (d.StartsWith("39") && d.Length >= 11) d = d[2..];
        return d;
    }

    public static void Mappa(WebApplication app)
    {
        string[] getPost = { "GET", "POST" };

        // ---------------- notices, price list, wrong tax codes (DalriNixLab scripts) ----------------
        app.MapMethods("/script/avvisi_elencosw.php", getPost, Accesso.H(r =>
        {
            if (Legacy(r) == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            var dal = Util.Data(r.Par("data")) ?? DateTime.Today;
            var parola = r.ParO("parola");
            var soloEvidenza = r.Par("evidenza") == "1";
            var avvisi = Dati.Leggi<List<Avviso>>("crm/avvisi.json")
                .Where(a => a.data_fine.Date >= dal.Date)
                .Where(a => parola.Length == 0 || a.titolo.Contains(parola, StringComparison.OrdinalIgnoreCase) || a.testo.Contains(parola, StringComparison.OrdinalIgnoreCase))
                .Where(a => !soloEvidenza || a.in_evidenza)
                .OrderByDescending(a => a.data);
            var sb = new System.Text.StringBuilder("OK" + Nl);
            foreach (var a in avvisi)
                sb.Append($"{a.id_web}|{a.data:dd-MM-yyyy HH:mm}|{a.titolo}||{a.tipo}|{(a.in_evidenza ? 1 : 0)}|{a.data_fine:dd-MM-yyyy}{Nl}");
            return Risposte.Testo(sb.ToString());
        }));

        app.MapGet("/script/avvisi_dettaglio.php", (int? id) =>
        {
            var a = Dati.Leggi<List<Avviso>>("crm/avvisi.json").FirstOrDefault(x => x.id_web == id);
            if (a == null) return Results.Content("<html><body><p>Avviso non trovato.</p></body></html>", "text/html; charset=utf-8", System.Text.Encoding.UTF8, 404);
            Func<string?, string?> h = System.Net.WebUtility.HtmlEncode;
            return Results.Content($"<html><body><h1>{h(a.titolo)}</h1><p>{a.data:dd/MM/yyyy}</p><p>{h(a.testo).Replace("\n", "<br>")}</p></body></html>", "text/html; charset=utf-8", System.Text.Encoding.UTF8);
        });

        app.MapPost("/avvisi_inviafile.php", Accesso.H(r =>
        {
            var f = r.File.FirstOrDefault();
            if (f == null) return Risposte.Testo("KO|Nessun file ricevuto", 400);
            var nome = $"{DateTime.Now:yyyyMMdd-HHmmss}-{Dati.NomeSicuro(f.NomeFile)}";
            f.SalvaIn(Dati.Percorso("stato", "richieste_info", nome));
            return Risposte.Testo($"OK|{nome}");
        }));

        app.MapMethods("/servizi/mrdoc/script/listino.php", getPost, Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            var sb = new System.Text.StringBuilder("00|OK" + Nl);
            foreach (var v in Dati.Leggi<List<VoceListino>>("crm/listino.json").Where(v => v.reseller_id == 0 || v.reseller_id == c.reseller_id))
                sb.Append($"01|{v.codice_servizio}|{v.importo}{Nl}");
            return Risposte.Testo(sb.ToString());
        }));

        app.MapMethods("/servizi/fiscali_cu/script/cf_errati.php", getPost, Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Errore(409, "Codice cliente o password non validi");
            var righe = Dati.Leggi<List<CfErrato>>("crm/cf_errati.json").Concat(Dati.Leggi<List<CfErrato>>("stato/cf_errati.json"))
                .Where(x => x.cliente.Equals(c.Codice, StringComparison.OrdinalIgnoreCase));
            var sb = new System.Text.StringBuilder("CF Corretto;CF Errato;Errore" + Nl);
            foreach (var x in righe) sb.Append($"{x.cf_corretto};{x.cf_errato};{x.errore}{Nl}");
            return Risposte.Testo(sb.ToString());
        }));

        // ---------------- customer record (MD5 of code+password) ----------------
        app.MapPost("/api/dati_anagrafica.php", Accesso.H(r =>
        {
            var md5 = (r.Par("stringamd5") ?? r.Testo).Trim().ToLowerInvariant();
            var trovato = Utenti.Tutti().SelectMany(u => u.clienti).FirstOrDefault(c => Util.Md5(c.Codice + c.password_licenza) == md5);
            if (trovato == null) return Risposte.Errore(409, "Cliente non trovato");
            var c = trovato;
            return Risposte.Json(new
            {
                codice_licenza = c.Codice, c.password_licenza, c.id, ragione_sociale = c.nome, c.iva, c.cf, email = c.mail, c.pec, c.sdi,
                c.indirizzo, c.civico, c.cap, c.comune, c.provincia, c.telefono, c.cellulare, c.demo, c.profilo, c.data_inserimento,
                c.attivo, c.reseller_id,
            });
        }));

        // ---------------- condominiums ----------------
        app.MapPost("/api/lista_condomini.php", Accesso.H(r =>
        {
            var codice = r.Par("cod_cliente") ?? r.Testo.Trim();
            var c = Utenti.Cliente(codice)?.c;
            if (c == null) return Risposte.Json(new Dictionary<string, object> { ["return"] = 0, ["contents"] = "Codice cliente non trovato", ["condomini"] = Array.Empty<object>() });
            var l = Condomini(c.Codice).Select(x => new
            {
                x.idcondominio, x.cf, x.piva, x.nome, x.indirizzo, x.civico, x.cap, x.localita, x.comune, x.provincia, x.presso,
                x.lat, x.lng, x.attivo, x.archiviato, modificabile = true,
            });
            return Risposte.Json(new Dictionary<string, object> { ["return"] = 1, ["contents"] = "OK", ["condomini"] = l });
        }));

        app.MapPost("/script/filexml_condomini.php", Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Testo($"00|cond{Nl}01|-1|Codice cliente o password non validi{Nl}");
            var f = r.File.FirstOrDefault();
            if (f == null) return Risposte.Testo($"00|cond{Nl}01|20|Nessun file XML ricevuto{Nl}");
            XDocument doc;
            try { doc = XDocument.Parse(f.Testo()); }
            catch (System.Xml.XmlException ex) { return Risposte.Testo($"00|cond{Nl}01|20|File XML non valido: {ex.Message}{Nl}"); }
            var lista = doc.Descendants().Where(e => e.Name.LocalName == "condominio").Select(DaXml).ToList();
            int.TryParse(doc.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "licenza_id")?.Value, out var licenzaId);
            var (i, a, s) = Aggiorna(c.Codice, licenzaId, r.Par("aggiorna") == "1", lista);
            return Risposte.Testo($"00|cond{Nl}01|0|Condomini inseriti: {i}, aggiornati: {a}, già presenti non aggiornati: {s}{Nl}");
        }));

        foreach (var p in new[] { "/quicondominio/condomini", "/quicondominiohub/condomini" })
        {
            app.MapPost(p, Accesso.H(r =>
            {
                var c = DaBearer(r);
                if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
                var n = r.Json;
                var lista = (n?["condomini"] as System.Text.Json.Nodes.JsonArray ?? new()).Select(DaJson).ToList();
                int.TryParse(Accesso.Str(n, "licenza_id"), out var licenzaId);
                var (i, a, s) = Aggiorna(c.Codice, licenzaId, Accesso.Str(n, "aggiorna").Equals("true", StringComparison.OrdinalIgnoreCase), lista);
                return Risposte.Json(new { messaggio = $"Condomini inseriti: {i}, aggiornati: {a}, già presenti non aggiornati: {s}" });
            }));
        }
        app.MapGet("/quicondominiohub/condomini", Accesso.H(r =>
        {
            var c = DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            var lic = int.TryParse(r.Par("licenza_id"), out var l) ? l : (int?)null;
            return Risposte.Json(Condomini(c.Codice).Where(x => lic == null || x.licenza_id == lic).Select(CondominioGartevia).ToList());
        }));

        // ---------------- V-Box state (Gartevia) ----------------
        app.MapGet("/servizi/vbox/configurata", Accesso.H(r =>
        {
            var c = DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            var stato = Dati.Leggi<Dictionary<string, string>>("stato/vbox.json").GetValueOrDefault($"{c.Codice}|{r.ParO("id")}", "false");
            return Risposte.Json(new { configurata = stato });
        }));
        app.MapPut("/servizi/vbox/configurata", Accesso.H(r =>
        {
            var c = DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            var id = Accesso.Str(r.Json, "id");
            var val = Accesso.Str(r.Json, "configurata");
            if (id.Length == 0) return Risposte.Errore(400, "id mancante");
            Dati.Modifica<Dictionary<string, string>, bool>("stato/vbox.json", d => { d[$"{c.Codice}|{id}"] = val; return true; });
            return Risposte.Json(new { messaggio = $"V-Box {id}: configurata = {val}" });
        }));

        // ---------------- phone-number lookup (VoIP) ----------------
        app.MapGet("/anagrafiche/telefono/{numero}", (string numero) =>
        {
            var n = NormalizzaTelefono(numero);
            var trovate = Dati.Leggi<List<AnagraficaTel>>("anagrafiche.json")
                .Where(a => n.Length > 0 && a.telefoni.Any(t => NormalizzaTelefono(t) == n))
                .Select(a => new { a.id, a.nome, a.cognome, a.ragione_sociale, a.condomini });
            return Risposte.Json(trovate.ToList());
        });

        MappaTicket(app);
        MappaBackup(app);
        MappaPrivacy(app);
    }

    public class VoceListino { public string codice_servizio { get; set; } = ""; public int importo { get; set; } public int reseller_id { get; set; } }
    public class CfErrato { public string cliente { get; set; } = ""; public string cf_corretto { get; set; } = ""; public string cf_errato { get; set; } = ""; public string errore { get; set; } = ""; }
    public class AnagraficaTel
    {
        public int id { get; set; }
        public string nome { get; set; } = "";
        public string cognome { get; set; } = "";
        public string ragione_sociale { get; set; } = "";
        public List<string> telefoni { get; set; } = new();
        public List<CondominioTel> condomini { get; set; } = new();
    }
    public class CondominioTel { public int id { get; set; } public string nome { get; set; } = ""; }

    // ---------------- support tickets: data/ticket/ticket.json and data/ticket/<id>/ ----------------
    private static void MappaTicket(WebApplication app)
    {
        static IResult Esito(int ret, string contents, Ticket? t = null) => Risposte.Json(new Dictionary<string, object>
        {
            ["return"] = ret, ["contents"] = contents, ["idticket"] = t?.idticket ?? 0, ["numero_ticket"] = t?.numero_ticket ?? "",
        });

        app.MapPost("/api/crea_ticket.php", Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Esito(0, "Codice cliente o password non validi");
            var oggetto = r.ParO("oggetto").Trim();
            var testo = r.ParO("messaggio");
            if (oggetto.Length == 0 || testo.Trim().Length == 0) return Esito(0, "Oggetto e messaggio sono obbligatori");
            var ora = DateTime.Now;
            return Dati.Modifica<List<Ticket>, IResult>("ticket/ticket.json", elenco =>
            {
                // With ticket_presente=1 an open ticket with the same subject (and text, with verifica_testo=1)
                // gets the new message instead of a new ticket.
                Ticket? t = null;
                if (r.Par("ticket_presente") == "1")
                    t = elenco.FirstOrDefault(x => x.cod_cliente == c.Codice && x.stato == "APERTO"
                        && x.oggetto.Equals(oggetto, StringComparison.OrdinalIgnoreCase)
                        && (r.Par("verifica_testo") != "1" || x.messaggi.Any(m => m.testo.Trim() == testo.Trim())));
                var nuovo = t == null;
                if (nuovo)
                {
                    var id = elenco.Count == 0 ? 1 : elenco.Max(x => x.idticket) + 1;
                    t = new Ticket
                    {
                        idticket = id, numero_ticket = $"TCK-{ora:yyyy}-{id:D6}", cod_cliente = c.Codice, whois = r.ParO("whois"),
                        oggetto = oggetto, codice_gruppo = r.ParO("codice_gruppo"), priorita = int.TryParse(r.Par("priorita"), out var p) ? p : 1,
                        visibile = r.Par("visibile") == "1", data = ora,
                    };
                    elenco.Add(t);
                }
                var msg = new TicketMessaggio { data = ora, testo = testo };
                foreach (var f in r.File)
                {
                    var nome = $"{ora:yyyyMMdd-HHmmss}-{msg.allegati.Count + 1}-{Dati.NomeSicuro(f.NomeFile)}";
                    f.SalvaIn(Dati.Percorso("ticket", t!.idticket.ToString(), nome));
                    msg.allegati.Add(nome);
                }
                t!.messaggi.Add(msg);
                return Esito(1, nuovo ? $"Ticket {t.numero_ticket} creato" : $"Messaggio aggiunto al ticket già presente {t.numero_ticket}", t);
            });
        }));

        // Not called by the launcher: lets a person (or a test) see the stored tickets of a customer.
        app.MapMethods("/api/elenco_ticket.php", new[] { "GET", "POST" }, Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Json(new Dictionary<string, object> { ["return"] = 0, ["contents"] = "Codice cliente o password non validi" });
            var l = Dati.Leggi<List<Ticket>>("ticket/ticket.json").Where(t => t.cod_cliente == c.Codice).ToList();
            return Risposte.Json(new Dictionary<string, object> { ["return"] = 1, ["contents"] = "OK", ["ticket"] = l });
        }));
    }

    // ---------------- backups: data/backup/<cod_cliente>/ and data/backup/indice.json ----------------
    private static void MappaBackup(WebApplication app)
    {
        app.MapPost("/servizi/backup/script/managebck.php", Accesso.H(r =>
        {
            var c = Legacy(r);
            var f = r.File.FirstOrDefault();
            if (c == null) return Risposte.Testo("99|0|Codice cliente o password non validi", f == null ? 409 : 200);
            var cartella = Path.Combine(Dati.Radice, "backup", Dati.NomeSicuro(c.Codice));
            Directory.CreateDirectory(cartella);
            var daEliminare = r.Par("file_da_eliminare");
            return Dati.Modifica<List<Backup>, IResult>("backup/indice.json", indice =>
            {
                string? salvato = null;
                if (f != null)
                {
                    var nome = Dati.NomeSicuro(f.NomeFile);
                    if (File.Exists(Path.Combine(cartella, nome)))
                        nome = $"{Path.GetFileNameWithoutExtension(nome)}_{DateTime.Now:yyyyMMddHHmmss}{Path.GetExtension(nome)}";
                    f.SalvaIn(Path.Combine(cartella, nome));
                    indice.Add(new Backup { cod_cliente = c.Codice, file = nome, dimensione = f.Lunghezza, data = DateTime.Now, pcname = r.ParO("pcname"), utentegeco = r.ParO("utentegeco") });
                    salvato = nome;
                }
                if (!string.IsNullOrEmpty(daEliminare))
                {
                    var nome = Dati.NomeSicuro(daEliminare);
                    var voce = indice.FirstOrDefault(b => b.cod_cliente == c.Codice && b.file == nome);
                    if (voce == null && salvato == null) return Risposte.Testo($"99|0|File {nome} non trovato", 404);
                    if (voce != null) { indice.Remove(voce); File.Delete(Path.Combine(cartella, nome)); }
                }
                // Keeps at most max_backup_conservati files per customer; the oldest go first.
                var max = Config.Carica().max_backup_conservati;
                foreach (var vecchio in indice.Where(b => b.cod_cliente == c.Codice).OrderByDescending(b => b.data).Skip(Math.Max(1, max)).ToList())
                {
                    indice.Remove(vecchio);
                    File.Delete(Path.Combine(cartella, vecchio.file));
                }
                if (salvato != null) return Risposte.Testo($"00|{salvato}|File di backup ricevuto ({salvato})");
                if (string.IsNullOrEmpty(daEliminare)) return Risposte.Testo("99|0|Nessun file inviato e nessun file da eliminare", 400);
                return Risposte.Testo($"00|0|File {Dati.NomeSicuro(daEliminare)} eliminato");
            });
        }));

        app.MapMethods("/servizi/backup/script/elenco_file.php", new[] { "GET", "POST" }, Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Testo("99|0|Codice cliente o password non validi", 409);
            var files = Dati.Leggi<List<Backup>>("backup/indice.json").Where(b => b.cod_cliente == c.Codice).OrderByDescending(b => b.data).Select(b => b.file).ToList();
            return Risposte.Testo($"00|{Config.Carica().max_backup_conservati}|{files.Count}|{string.Join("|", files)}");
        }));
    }

    // ---------------- privacy: stato/privacy.json ----------------
    private static void MappaPrivacy(WebApplication app)
    {
        const string A = "\n\r"; // the old CRM's line end for this reply

        static void Salva(string chiave, object dati) => Dati.Modifica<Dictionary<string, object>, bool>("stato/privacy.json", d =>
        {
            d[chiave] = new { ricevuto = DateTime.Now, dati };
            return true;
        });

        // DalriNixLab: the gestionale's 010/020 file.
        app.MapPost("/servizi/privacy/script/parser.php", Accesso.H(r =>
        {
            var c = Legacy(r);
            if (c == null) return Risposte.Testo($"00|pri{A}01|-1|Codice cliente o password non validi{A}");
            var f = r.File.FirstOrDefault();
            if (f == null) return Risposte.Testo($"00|pri{A}01|-1|Nessun file ricevuto{A}");
            var righe = f.Testo().Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            var condomini = new List<Dictionary<string, object>>();
            for (int i = 0; i < righe.Length; i++)
            {
                var campi = righe[i].Split('|');
                if (i == 0 && campi[0] != "010") return Risposte.Testo($"00|pri{A}01|20|La prima riga non inizia per '010'{A}");
                if (campi[0] == "010")
                {
                    if (campi.Length != 28) return Risposte.Testo($"00|pri{A}01|20|Riga {i + 1}: il record 010 deve avere 28 campi{A}");
                    condomini.Add(new Dictionary<string, object>
                    {
                        ["codice_fiscale_condominio"] = campi[9], ["campi"] = campi,
                        ["responsabile_trattamento"] = new { titolo = campi[15], nominativo = campi[16], presso = campi[17], indirizzo = campi[18], cap = campi[19], comune = campi[20], provincia = campi[21], codice_fiscale = campi[22], piva = campi[23], email = campi[24], tel = campi[25], cell = campi[26], fax = campi[27] },
                        ["altri_incaricati"] = new List<object>(),
                    });
                }
                else if (campi[0] == "020")
                {
                    if (campi.Length != 5 || !int.TryParse(campi[4], out var ordine)) return Risposte.Testo($"00|pri{A}01|20|Riga {i + 1}: record 020 non valido{A}");
                    ((List<object>)condomini[^1]["altri_incaricati"]).Add(new { nominativo = campi[1], ruolo = campi[2], note = campi[3], ordine });
                }
            }
            foreach (var cd in condomini) Salva($"{c.Codice}|{cd["codice_fiscale_condominio"]}", cd);
            return Risposte.Testo($"00|pri{A}01|0|Condomini elaborati: {condomini.Count}{A}");
        }));

        // Gartevia: one condominium per call (bearer).
        app.MapPost("/servizi/privacy", Accesso.H(r =>
        {
            var c = DaBearer(r);
            if (c == null) return Risposte.Errore(401, "Token scaduto o non valido");
            var cf = Accesso.Str(r.Json, "codice_fiscale_condominio");
            if (cf.Length == 0) return Risposte.Errore(400, "codice_fiscale_condominio mancante");
            Salva($"{c.Codice}|{cf}", r.Json!);
            return Risposte.Json(new { messaggio = $"Dati privacy del condominio {cf} registrati" });
        }));

        // Newer privacy service (hard-coded base https://apiprivacy.example/v2 in the client).
        app.MapPut("/v2/condomini/{cf}", Accesso.H(r =>
        {
            var cf = r.Rotta("cf");
            if (!Config.ChiaveValida(r, "privacy", "X-API-KEY-BRAND")) return Risposte.ErroreCodice(401, "API_KEY_NON_VALIDA", "API key mancante o non valida");
            if (r.Json == null) return Risposte.ErroreCodice(422, "ERRORE_VALIDAZIONE", "Corpo della richiesta mancante", new[] { new { type = "missing", loc = new[] { "body" }, msg = "Campo obbligatorio", input = (string?)null } });
            var nelCorpo = Accesso.Str(r.Json, "codiceFiscale");
            if (!nelCorpo.Equals(cf, StringComparison.OrdinalIgnoreCase) || !Util.CodiceFiscaleValido(cf))
                return Risposte.ErroreCodice(422, "ERRORE_VALIDAZIONE", $"Codice fiscale {cf} non valido o diverso da quello del corpo",
                    new[] { new { type = "value_error", loc = new[] { "body", "codiceFiscale" }, msg = "Codice fiscale non valido", input = nelCorpo } });
            Salva($"*|{cf.ToUpperInvariant()}", r.Json);
            return Risposte.Json(new { codice = "OK", descrizione = $"Dati privacy del condominio {cf} aggiornati" });
        }));
    }
}
