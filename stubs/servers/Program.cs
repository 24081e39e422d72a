// Stand-in for the distributor's servers: one ASP.NET Core minimal API that answers every REST call
// the launcher's clients make (sign-in, CRM, updates, DURC, e-invoicing, fiscal files, PagoPA, privacy,
// tickets, backups, caller lookup). It is not the distributor's code: it is written from the callers.
// Start: dotnet run -- --urls http://127.0.0.1:5080/ [--dati <data folder>]   (see run.sh)
using StandInServer;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null); // backups can be large
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole(o => { o.SingleLine = true; o.TimestampFormat = "HH:mm:ss "; });
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);

var app = builder.Build();
Dati.Radice = Path.GetFullPath(app.Configuration["dati"] ?? Path.Combine(Directory.GetCurrentDirectory(), "data"));
var log = app.Logger;
log.LogInformation("Dati: {Radice}", Dati.Radice);

app.Use(async (ctx, next) =>
{
    await next();
    log.LogInformation("{Metodo} {Percorso}{Query} -> {Stato}", ctx.Request.Method, ctx.Request.Path, ctx.Request.QueryString, ctx.Response.StatusCode);
});

app.MapGet("/", () => Risposte.Testo("Server sostitutivo dei servizi del distributore: attivo."));
Accesso.Mappa(app);
Crm.Mappa(app);
Aggiornamenti.Mappa(app);
Durc.Mappa(app);
Fatturazione.Mappa(app);
Fiscali.Mappa(app);
PagoPA.Mappa(app);
Vpn.Mappa(app);
Download.Mappa(app);

// Anything else: a JSON 404 that names the path, so a missing endpoint shows up in the log.
app.MapFallback((HttpContext ctx) => Risposte.Errore(404, $"Endpoint non gestito dal server sostitutivo: {ctx.Request.Method} {ctx.Request.Path}"));

app.Run();
