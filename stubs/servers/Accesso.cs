// Stand-in for the distributor's servers (not their code; written from the launcher's REST clients).
// Sign-in and accounts, checked against data/utenti.json: the DalriNixLab OAuth server (base UrlOAuth:
// login, token, password_reset, invito) and the Gartevia CRM (base UrlServerApiCrm: oauth/loginV2,
// oauth/refreshV2, oauth/password_reset, utenti/utente). Every licence endpoint of both brands is here
// too, and it always refuses.
using System.Text.Json.Nodes;

namespace StandInServer;

public static class Accesso
{
    private const string DalriNix = "DalriNixLab";
    private const string Gartevia = "Gartevia";

    public class Reimpostazione
    {
        public string token { get; set; } = "";
        public string brand { get; set; } = "";
        public string login { get; set; } = "";
        public DateTime scadenza { get; set; }
    }

    public static void Mappa(WebApplication app)
    {
        // ---------------- DalriNixLab OAuth server (X-API-KEY) ----------------
        app.MapPost("/login", H(r =>
        {
            if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
            var b = r.Json;
            var u = Verifica(DalriNix, Str(b, "username"), Str(b, "password"));
            if (u == null) return Risposte.Errore(409, "Nome utente o password non validi");
            var (a, rf) = Token.Emetti(DalriNix, u.login, "", Str(b, "postazione"));
            return Risposte.Json(new { access = a, refresh = rf });
        }));

        app.MapPost("/token", H(r =>
        {
            if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
            var grant = Str(r.Json, "grant_type");
            if (grant.Length > 0 && grant != "refresh_token") return Risposte.Errore(409, $"grant_type '{grant}' non supportato");
            var s = Token.Valida(Str(r.Json, "refresh_token"), "refresh");
            if (s == null || s.brand != DalriNix) return Risposte.Errore(409, "Refresh token non valido o scaduto");
            var u = Utenti.Trova(DalriNix, s.login);
            if (u == null || !u.attivo) return Risposte.Errore(409, "Utente non più attivo");
            var (a, rf) = Token.Emetti(DalriNix, u.login, "", s.postazione);
            return Risposte.Json(new { access = a, refresh = rf });
        }));

        app.MapPost("/password_reset", H(r =>
        {
            if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
            return RichiediReimpostazione(r, DalriNix, Str(r.Json, "email"), 409);
        }));

        app.MapPost("/invito", H(r =>
        {
            if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
            var email = Str(r.Json, "email").Trim();
            if (!email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
                return Risposte.Errore(409, "Indirizzo email non valido");
            if (Utenti.Trova(DalriNix, email) != null) return Risposte.Errore(409, "Utente già registrato con questo indirizzo email");
            var u = new Utente { brand = DalriNix, login = email, password = Utenti.NuovaPassword(), nome = email, ragione_sociale = email };
            Utenti.Salva(u);
            var mail = Dati.Posta(email, "Invito al servizio",
                $"È stato creato il tuo account.\nUtente: {email}\nPassword: {u.password}\n");
            return Risposte.Json(new { messaggio = $"Utente creato; credenziali inviate a {email} (data/posta/{mail})" }, 201);
        }));

        // Licences of the account: bearer checked, then always refused.
        // The licence list grants nothing: a signed-in user is told that no licence is his.
        app.MapGet("/licenze", H(r =>
        {
            if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
            var s = Token.DaBearer(r);
            if (s == null || s.brand != DalriNix) return Risposte.Errore(401, "Token scaduto o non valido");
            return Risposte.Json(Array.Empty<object>());
        }));
        app.MapMethods("/licenza", new[] { "POST", "DELETE" }, H(r => RifiutaOAuth(r, 422)));

        // ---------------- Gartevia CRM ----------------
        app.MapPost("/oauth/loginV2", H(r =>
        {
            var b = r.Json;
            var segreta = Config.Carica().chiavi.GetValueOrDefault("gartevia_chiave_segreta", "");
            if (segreta.Length > 0 && Str(b, "chiave_segreta") != segreta) return Risposte.Errore(401, "Chiave applicazione non valida");
            var u = Verifica(Gartevia, Str(b, "mail"), Str(b, "password"));
            if (u == null) return Risposte.Errore(401, "Credenziali non valide");
            return Risposte.Json(RispostaLoginGartevia(u, Str(b, "postazione")));
        }));

        app.MapPost("/oauth/refreshV2", H(r =>
        {
            var s = Token.Valida(Str(r.Json, "refresh_token"), "refresh");
            if (s == null || s.brand != Gartevia) return Risposte.Errore(401, "Refresh token scaduto o non valido");
            var u = Utenti.Trova(Gartevia, s.login);
            if (u == null || !u.attivo) return Risposte.Errore(401, "Utente non più attivo");
            return Risposte.Json(RispostaLoginGartevia(u, s.postazione));
        }));

        app.MapPost("/oauth/password_reset", H(r => RichiediReimpostazione(r, Gartevia, Str(r.Json, "mail"), 404)));

        app.MapGet("/utenti/utente", H(UtenteCorrente));
        app.MapGet("/utente/utente_corrente", H(UtenteCorrente));
        app.MapGet("/account", H(UtenteCorrente));

        app.MapGet("/v2/licenze/mie_licenze", H(RifiutaGartevia));
        app.MapPost("/quicondominio/postazione", H(RifiutaGartevia));
        app.MapGet("/quicondominio/postazioni", H(RifiutaGartevia));

        // ---------------- DalriNixLab legacy licence scripts (base UrlServerApiCrm) ----------------
        foreach (var p in new[] { "/script/verifica_servizio.php", "/servizi/geco2010/script/postazioni.php", "/servizi/geco2010/script/dati.php" })
            app.MapMethods(p, new[] { "GET", "POST" }, H(r =>
            {
                var codice = r.Par("cod_cliente");
                var pwd = r.Par("pwd") ?? r.Par("password");
                if (Utenti.Cliente(codice, pwd) == null) return Risposte.Errore(409, "Codice cliente o password non validi");
                return Risposte.Errore(409, Risposte.LicenzaRifiutata, "LICENZA_RIFIUTATA");
            }));

        // Link written into the password-reset mail.
        app.MapGet("/reimposta_password", (string? token) =>
        {
            var rich = Dati.Modifica<List<Reimpostazione>, Reimpostazione?>("stato/reimpostazioni.json", l =>
            {
                var x = l.FirstOrDefault(q => q.token == token && q.scadenza >= DateTime.Now);
                l.RemoveAll(q => q.token == token || q.scadenza < DateTime.Now);
                return x;
            });
            var u = rich == null ? null : Utenti.Trova(rich.brand, rich.login);
            if (u == null) return Risposte.Testo("Collegamento non valido o scaduto.", 404);
            u.password = Utenti.NuovaPassword();
            Utenti.Salva(u);
            Dati.Posta(u.login, "Nuova password", $"La nuova password per {u.login} è: {u.password}\n");
            return Risposte.Testo($"Password reimpostata. Nuova password per {u.login}: {u.password}");
        });
    }

    /// <summary>A route handler that reads the request (any body shape), runs the handler and writes its result.</summary>
    public static RequestDelegate H(Func<Richiesta, IResult> gestore)
        => async ctx => await gestore(await Richiesta.Leggi(ctx)).ExecuteAsync(ctx);

    public static string Str(JsonNode? n, string nome)
    {
        if (n is not JsonObject o) return "";
        foreach (var kv in o)
            if (kv.Key.Equals(nome, StringComparison.OrdinalIgnoreCase))
                return kv.Value is JsonValue v ? v.ToString() : kv.Value?.ToJsonString() ?? "";
        return "";
    }

    private static Utente? Verifica(string brand, string login, string password)
    {
        var u = Utenti.Trova(brand, login);
        return u != null && u.attivo && u.password.Length > 0 && u.password == password ? u : null;
    }

    private static object RispostaLoginGartevia(Utente u, string postazione)
    {
        var (a, rf) = Token.Emetti(Gartevia, u.login, "", postazione);
        var clienti = u.clienti.Select(c =>
        {
            var (ca, cr) = Token.Emetti(Gartevia, u.login, c.id, postazione);
            return new
            {
                c.id, c.reseller_id, mail = string.IsNullOrEmpty(c.mail) ? u.login : c.mail, c.nome, c.attivo,
                brand = Gartevia, access_token = ca, refresh_token = cr,
                codice_licenza = c.Codice, password_licenza = c.password_licenza,
            };
        }).ToList();
        return new { access_token = a, refresh_token = rf, clienti };
    }

    private static IResult UtenteCorrente(Richiesta r)
    {
        var s = Token.DaBearer(r);
        var u = s == null ? null : Utenti.Trova(s.brand, s.login);
        if (u == null) return Risposte.Errore(401, "Token scaduto o non valido");
        return Risposte.Json(new
        {
            id = u.login, mail = u.login, email = u.login, username = u.login, u.nome, u.cognome, u.ragione_sociale,
            u.cf, u.p_iva, u.presso, u.indirizzo, u.civico, u.comune, u.cap, u.provincia, u.telefono, u.cellulare,
            u.attivo, u.ruolo, info = new { brand = u.brand, clienti = u.clienti.Count },
        });
    }

    private static IResult RifiutaOAuth(Richiesta r, int stato)
    {
        if (!Config.ChiaveValida(r, "oauth", "X-API-KEY")) return Risposte.Errore(401, "API key mancante o non valida");
        var s = Token.DaBearer(r);
        if (s == null || s.brand != DalriNix) return Risposte.Errore(401, "Token scaduto o non valido");
        return Risposte.Errore(stato, Risposte.LicenzaRifiutata, "LICENZA_RIFIUTATA");
    }

    private static IResult RifiutaGartevia(Richiesta r)
    {
        var s = Token.DaBearer(r);
        if (s == null || s.brand != Gartevia) return Risposte.Errore(401, "Token scaduto o non valido");
        return Risposte.Errore(403, Risposte.LicenzaRifiutata, "LICENZA_RIFIUTATA");
    }

    private static IResult RichiediReimpostazione(Richiesta r, string brand, string email, int statoSconosciuto)
    {
        var u = Utenti.Trova(brand, email);
        if (u == null) return Risposte.Errore(statoSconosciuto, "Indirizzo email non registrato");
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        Dati.Modifica<List<Reimpostazione>, bool>("stato/reimpostazioni.json", l =>
        {
            l.Add(new Reimpostazione { token = token, brand = brand, login = u.login, scadenza = DateTime.Now.AddDays(1) });
            return true;
        });
        var link = $"{r.Ctx.Request.Scheme}://{r.Ctx.Request.Host}/reimposta_password?token={token}";
        var mail = Dati.Posta(u.login, "Recupero password", $"Per scegliere una nuova password apri:\n{link}\n");
        return Risposte.Json(new { messaggio = $"Istruzioni inviate a {u.login} (data/posta/{mail})" });
    }
}
