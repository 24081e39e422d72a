// Stand-in for the distributor's download site (not their code; written from the launcher's callers): the
// launcher's own update feed, which AutoUpdater.NET reads at {UrlDownloadInstallazioni}/{NomeProdotto}/autoupdater.xml,
// and the installer that feed names. Both are plain files of data/download/<product>/ (e.g. data/download/TLauncher/:
// autoupdater.xml = <item><version/><url/><mandatory/></item>, its url relative to the feed, and SetupTLauncher.msi;
// data/download/MonitorTBoxGeco/MonitorTBoxGeco.zip is the package of the T-Box monitor that the launcher installs).
// Edit the feed's version to offer a newer or an older launcher. The Caronte-type products read their feed the
// same way ({UrlAutoUpdaterNet}/autoupdater.xml): a folder data/download/<folder of their url> serves them too.
namespace StandInServer;

public static class Download
{
    public static void Mappa(WebApplication app)
    {
        app.MapGet("/{prodotto}/{file}", (string prodotto, string file) =>
        {
            bool nomeValido(string n) => n.Length > 0 && n != "." && n != ".." && n == Path.GetFileName(n);
            var percorso = nomeValido(prodotto) && nomeValido(file) ? Path.Combine(Dati.Radice, "download", prodotto, file) : "";
            if (percorso.Length == 0 || !File.Exists(percorso))
                return Risposte.Errore(404, $"Endpoint non gestito dal server sostitutivo: GET /{prodotto}/{file}");
            var tipo = file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "application/xml" : "application/octet-stream";
            return Results.File(File.ReadAllBytes(percorso), tipo, file);
        });
    }
}
