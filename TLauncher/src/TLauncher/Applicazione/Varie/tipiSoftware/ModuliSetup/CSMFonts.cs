/*
 * Describes the barcode font package: a zip that is checked against two font file names in the
 * Windows Fonts folder. Its setup extracts the zip to a unique temp folder and writes a PowerShell
 * script that copies each .ttf/.otf file there and registers it. The script then runs elevated.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

public class CSMFonts : CModuloSoftware
{
    /// <summary>
    /// Only these two files decide whether the module counts as installed, whatever else the zip
    /// contains.
    /// </summary>
    private readonly string[] _fontNames = new[] { "FRE3OF9X.TTF", "FREE3OF9.TTF" };

    public CSMFonts()
    {
        Codice = "FONT";
        Descrizione = "Font per gestionale";
        VersioneRichiesta = "";
        UrlDownload = "https://download.example/PacchettoFont.zip";
    }

    public override async Task<CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken)
    {
        var esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, "Tutti i font richiesti sono installati");

        try
        {
            string fontsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");

            // Collects every missing name, so the error message lists all of them rather than only
            // the first.
            var fontMancanti = _fontNames
                .Where(f => !File.Exists(Path.Combine(fontsFolder, f)))
                .ToList();

            if (fontMancanti.Count > 0)
            {
                esito.esito = EsitoOperazioneEnum.ER_ERRORE;
                esito.descrizione = "Font mancanti: " + string.Join(", ", fontMancanti);
            }
        }
        catch (Exception ex)
        {
            esito.AssegnaEsitoDaEccezione(ex);
        }

        await Task.CompletedTask;
        return esito;
    }

    /// <summary>
    /// Overrides the base launch, because a zip cannot be executed. This override always elevates,
    /// whatever NecessitaInstallazioneAdmin says.
    /// </summary>
    public override async Task<CEsitoAvvioProcesso> AvviaSetup(string pPathSetup, CancellationToken pCancellationToken)
    {
        var esito = new CEsitoAvvioProcesso(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, $"Installazione font da {pPathSetup}");

        try
        {
            if (!File.Exists(pPathSetup))
            {
                esito.esito = EsitoOperazioneEnum.ER_ERRORE;
                esito.descrizione = "File non trovato: " + pPathSetup;
                return esito;
            }

            // A GUID-named folder keeps earlier extractions from clashing with this one during
            // ExtractToDirectory.
            string extractFolder = Path.Combine(Path.GetTempPath(), $"VelreVio_Fonts_{Guid.NewGuid()}");
            Directory.CreateDirectory(extractFolder);
            ZipFile.ExtractToDirectory(pPathSetup, extractFolder);

            string[] fontFiles = Directory.GetFiles(extractFolder, "*.ttf", SearchOption.AllDirectories)
                          .Concat(Directory.GetFiles(extractFolder, "*.otf", SearchOption.AllDirectories))
                          .ToArray();

            string scriptPath = Path.Combine(extractFolder, "installa_fonts.ps1");
            var sb = new StringBuilder();

            // With 'Stop', the first failing copy or registry write ends the script with an error
            // instead of continuing past it.
            sb.AppendLine("$ErrorActionPreference = 'Stop'");
            sb.AppendLine("$fontsFolder = \"$env:WINDIR\\Fonts\"");
            sb.AppendLine("function Registra-Font($fontName) {");
            sb.AppendLine(@"  $regPath = 'HKLM:\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts'");
            // The registry value under the Fonts key is named after the file and holds the bare
            // file name, which Windows resolves against the Fonts folder.
            sb.AppendLine("  Set-ItemProperty -Path $regPath -Name $fontName -Value $fontName -Type String");
            sb.AppendLine("}");

            foreach (var font in fontFiles)
            {
                var fileNameWithExt = Path.GetFileName(font);
                sb.AppendLine($"Copy-Item -Path '{font.Replace("'", "''")}' -Destination $fontsFolder -Force");
                sb.AppendLine($"Registra-Font '{fileNameWithExt.Replace("'", "''")}'");
            }

            await File.WriteAllTextAsync(scriptPath, sb.ToString(), pCancellationToken);

            // The script window is hidden and non-interactive. Elevation comes from the "runas"
            // verb passed below.
            string psArgs = $"-NoLogo -NoProfile -NonInteractive -WindowStyle Hidden -ExecutionPolicy Bypass -File \"{scriptPath}\"";

            var ph = new CProcessHelper();
            esito = await ph.EseguiAsync(
                fileName: "powershell.exe",
                arguments: psArgs,
                wrkDir: "",
                waitEnd: true,
                useShellExecute: true,
                timeOutMilliseconds: -1,
                environmentVariables: new Dictionary<string, string>(),
                outputHandler: null,
                errorHandler: null,
                pCancellationToken: pCancellationToken,
                createnowindow: true,
                pverb: "runas",
                pAggiungiComando: true);
        }
        catch (Exception ex)
        {
            esito.AssegnaEsitoDaEccezione(ex);
        }

        return esito;
    }
}
