// Stand-in for the distributor's download of the WireGuard programs (not their code; written from the launcher's
// CWireGuardManager, which sends HEAD then GET to its UrlStrumentiWireGuard setting and unzips the answer into its
// WireGuard folder, then runs wireguard.exe from there). Served: /T-Launcher/WireGuard/WireGuardTools.zip, made on
// each request from the stand-in wireguard.exe and its shared module (stubs/ProgrammiVpn).
using System.IO.Compression;

namespace StandInServer;

public static class Vpn
{
    public static void Mappa(WebApplication app)
    {
        string cartella = Path.GetFullPath(Path.Combine(app.Environment.ContentRootPath, "..", "ProgrammiVpn"));
        app.MapMethods("/T-Launcher/WireGuard/WireGuardTools.zip", new[] { "GET", "HEAD" }, () =>
        {
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var nome in new[] { "wireguard.exe", "standin_comune.py" })
                    zip.CreateEntryFromFile(Path.Combine(cartella, nome), nome);
            }
            return Results.File(ms.ToArray(), "application/zip", "WireGuardTools.zip", lastModified: DateTimeOffset.UtcNow);
        });
    }
}
