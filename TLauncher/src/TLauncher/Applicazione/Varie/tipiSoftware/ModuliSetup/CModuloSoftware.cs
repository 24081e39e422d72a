/*
 * Handles an external software prerequisite from check to install. Each subclass decides whether
 * the software is present. The base class downloads the setup file into a temp folder and launches
 * it, elevating it through a generated PowerShell script when required. InstallaModuliMancanti
 * runs DownloadSetup and then AvviaSetup for each module, each step inside a cancellable progress
 * form, and passes the downloaded path from the first result's datoAggiuntivo into the second.
 * When a single module fails, its messages are collected and the loop moves on; only cancellation
 * ends it early.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using DalriNixCommon;
using TLauncher;
using TLauncher.varie;
using TLauncher.Varie.Logging;
using forms = TLauncher.forms;

namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

public abstract class CModuloSoftware
{
    /// <summary>
    /// Set only during construction. Subclasses assign it in their constructors, and it also
    /// appears in log lines and in the fallback setup file name.
    /// </summary>
    public string Codice { get; init; }
    public string? Descrizione { get; set; }
    public string? Arguments { get; set; }
    public string? VersioneRichiesta { get; set; }
    public string? UrlDownload { get; set; }
    public bool NecessitaInstallazioneAdmin { get; set; }

    protected CLoggerHelper _logger { get; init; }
    protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    protected CModuloSoftware()
    {
        // GetType() returns the runtime type, so log entries carry the concrete subclass name (for
        // example CSMOdbc) rather than the base class name.
        _logger = new CLoggerHelper(App, GetType().Name);
    }

    /// <summary>
    /// Joins the trimmed non-blank parts with single spaces. For example, Codice " ODBC " and
    /// Descrizione "Driver" give "ODBC Driver"; if both are blank, the result is "".
    /// </summary>
    public string GetDescrizioneCompleta()
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(Codice))
        {
            sb.Append(Codice.Trim());
            sb.Append(' ');
        }
        if (!string.IsNullOrWhiteSpace(Descrizione))
        {
            sb.Append(Descrizione.Trim());
            sb.Append(' ');
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// In the subclasses shown, success leaves the status at ER_IN_ELABORAZIONE and a missing
    /// module sets ER_ERRORE.
    /// </summary>
    public abstract Task<CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken);

    /// <summary>
    /// Runs the setup file and waits without a timeout for the launched process to end. Any failure
    /// comes back inside the returned result instead of being thrown.
    /// </summary>
    public virtual async Task<CEsitoAvvioProcesso> AvviaSetup(string pPathSetup, CancellationToken pCancellationToken)
    {
        var esito = new CEsitoAvvioProcesso(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, "Avvia setup di " + GetDescrizioneCompleta());

        try
        {
            var path = pPathSetup;
            if (!File.Exists(path))
            {
                return new CEsitoAvvioProcesso(EsitoOperazioneEnum.ER_ERRORE, "Impossibile trovare il file di setup di " + GetDescrizioneCompleta() + ": " + path);
            }

            CProcessHelper ph = new CProcessHelper();
            // For "C:\t\a.msi" with Arguments "upgrade=1 /passive" this gives exe msiexec.exe and
            // args /i "C:\t\a.msi" upgrade=1 /passive. A non-MSI file is run directly with
            // Arguments as given.
            var isMsi = string.Equals(Path.GetExtension(path), ".msi", StringComparison.OrdinalIgnoreCase);
            var exe = isMsi ? "msiexec.exe" : path;
            var args = isMsi ? $"/i \"{path}\"{(string.IsNullOrWhiteSpace(Arguments) ? "" : " " + Arguments)}" : Arguments ?? string.Empty;

            // Elevation uses the "runas" verb, which needs useShellExecute. The actual setup is
            // started from inside a PowerShell script so that the script can wait for it and
            // return its exit code.
            if (NecessitaInstallazioneAdmin)
            {
                var argListPs = "";
                if (!string.IsNullOrEmpty(args))
                    argListPs = " -ArgumentList '" + args.Replace("'", "''") + "'";

                var workDir = Path.GetDirectoryName(path) ?? "";

                // Start-Process with -Wait -PassThru blocks until the setup ends. "exit
                // $p.ExitCode" then makes PowerShell's own exit code equal the setup's.
                var script = $@"
$p = Start-Process -FilePath '{exe.Replace("'", "''")}'{argListPs} -WorkingDirectory '{workDir.Replace("'", "''")}' -Wait -PassThru
exit $p.ExitCode
";

                // A GUID in the name keeps concurrent or repeated runs from overwriting each
                // other's script.
                var tempScriptPath = Path.Combine(Path.GetTempPath(), $"setup_{Guid.NewGuid():N}.ps1");
                await File.WriteAllTextAsync(tempScriptPath, script, pCancellationToken);

                try
                {
                    esito = await ph.EseguiAsync(
                        fileName: @"powershell.exe",
                        arguments: "-ExecutionPolicy Bypass -File \"" + tempScriptPath + "\"",
                        wrkDir: "",
                        waitEnd: true,
                        useShellExecute: true,
                        timeOutMilliseconds: -1,
                        environmentVariables: new Dictionary<string, string>(),
                        outputHandler: null,
                        errorHandler: null,
                        pCancellationToken: pCancellationToken,
                        createnowindow: false,
                        pverb: "runas",
                        pAggiungiComando: true);
                }
                finally
                {
                    // In developer mode the generated script is left in the temp folder.
                    if (!CContestoApplicazione.IsDeveloperMode)
                        CUtility.EliminaFile(tempScriptPath, false);
                }
            }
            else
            {
                esito = await ph.EseguiAsync(
                    fileName: exe,
                    arguments: args,
                    wrkDir: "",
                    waitEnd: true,
                    useShellExecute: true,
                    timeOutMilliseconds: -1,
                    environmentVariables: new Dictionary<string, string>(),
                    outputHandler: null,
                    errorHandler: null,
                    pCancellationToken: pCancellationToken,
                    createnowindow: false,
                    pverb: string.Empty,
                    pAggiungiComando: true);
            }
        }
        catch (Exception ex)
        {
            // Turns any exception, including cancellation during launch, into the returned result.
            esito.AssegnaEsitoDaEccezione(ex);
        }

        return esito;
    }

    /// <summary>
    /// Streams the file at UrlDownload into a temp file. On success the status stays
    /// ER_IN_ELABORAZIONE and datoAggiuntivo holds the saved path.
    /// </summary>
    public virtual async Task<CEsitoOperazione<string>> DownloadSetup(CancellationToken pCancellationToken,
        IProgress<forms.CProgressoElaborazione>? progress = null)
    {
        var esito = new CEsitoOperazione<string>(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, TipoErroreEnum.NORMALE,
            "Download setup modulo " + Descrizione);
        try
        {
            if (string.IsNullOrWhiteSpace(UrlDownload))
            {
                esito.esito = EsitoOperazioneEnum.ER_ERRORE;
                esito.descrizione = "Url di download non specificato";
                return esito;
            }

            _logger.LogMessage($"Avvio download modulo '{Codice}' da '{UrlDownload}'");

            string tempFolder = Path.Combine(Path.GetTempPath(), App.NomeProdotto + "_ModuliSoftware");
            Directory.CreateDirectory(tempFolder);
            // Uses the last segment of the URL path. An invalid URL throws and is caught below. A
            // URL ending in "/" yields an empty name, so a generated setup_{Codice}_{guid}.exe is
            // used instead.
            var fileName = Path.GetFileName(new Uri(UrlDownload!).LocalPath);
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = $"setup_{Codice}_{Guid.NewGuid()}.exe";
            var tempFilePath = Path.Combine(tempFolder, fileName);

            using var httpClient = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is read in chunks
            // below instead of being buffered in memory.
            using var response = await httpClient.GetAsync(UrlDownload!, HttpCompletionOption.ResponseHeadersRead, pCancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                esito.esito = EsitoOperazioneEnum.ER_ERRORE;
                esito.descrizione = $"Errore HTTP durante il download: {UrlDownload} {response.StatusCode}";
                return esito;
            }

            var contentLength = response.Content.Headers.ContentLength ?? -1L;
            // If the server sends no Content-Length, the value is -1 and no progress is reported.
            var canReportProgress = progress != null && contentLength > 0L;

            using (var stream = await response.Content.ReadAsStreamAsync(pCancellationToken))
            using (var fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[81920];
                long totalRead = 0L;
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, pCancellationToken)) > 0)
                {
                    await fs.WriteAsync(buffer, 0, read, pCancellationToken);
                    totalRead += read;

                    if (canReportProgress)
                    {
                        // With contentLength 200000, the first 81920-byte chunk gives 40.96%. That
                        // is reported as PercentualeAvanzamento 40 and shown as "40.96%" in the
                        // message.
                        var percent = (double)totalRead / contentLength * 100.0;
                        progress!.Report(new forms.CProgressoElaborazione
                        {
                            PercentualeAvanzamento = (int)(percent),
                            MessaggioPersonalizzato = $"Download '{fileName}' ({percent:F2}%)"
                        });
                    }
                }
            }

            _logger.LogMessage($"Download completato. File salvato in '{tempFilePath}'");
            esito.esito = EsitoOperazioneEnum.ER_IN_ELABORAZIONE;
            esito.descrizione = "Download completato";
            esito.datoAggiuntivo = tempFilePath;
        }
        catch (OperationCanceledException)
        {
            esito.esito = EsitoOperazioneEnum.ER_INTERROTTO_UTENTE;
            esito.descrizione = "Download annullato dall'utente";
        }
        catch (Exception ex)
        {
            esito.AssegnaEsitoDaEccezione(ex);
        }

        return esito;
    }

    /// <summary>
    /// Processes modules in list order. The final result is ER_ERRORE listing every collected
    /// message if any step failed, ER_INTERROTTO_UTENTE on cancellation, and otherwise
    /// ER_IN_ELABORAZIONE.
    /// </summary>
    public static async Task<CEsitoOperazione> InstallaModuliMancanti(List<CModuloSoftware> moduliMancanti, CancellationToken ct)
    {
        var esitoFinale = new CEsitoOperazione(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, TipoErroreEnum.NORMALE,
            "Installazione moduli completata.");
        var errori = new List<string>();
        CContestoApplicazione App = CContestoApplicazione.GetInstance();

        try
        {
            foreach (CModuloSoftware modulo in moduliMancanti)
            {
                // ct is checked only between steps. The download and the setup themselves run with
                // the token supplied by the progress form.
                ct.ThrowIfCancellationRequested();

                var esitoDownload = await forms.FrmProgress.MostraFormCancellable("Download setup",
                    "Scaricamento setup di " + modulo.Descrizione,
                    App.FormPrincipale,
                    async (c, progress) => { return await modulo.DownloadSetup(c, progress); });

                if (!esitoDownload.IsOk)
                {
                    errori.Add("Errore download: " + esitoDownload.descrizione);
                    // If the download failed, there is no file to install, so the setup step is
                    // skipped for this module.
                    continue;
                }

                ct.ThrowIfCancellationRequested();

                var esitoInstall = await forms.FrmProgress.MostraFormCancellable("Installazione",
                    "Installazione " + modulo.Descrizione,
                    App.FormPrincipale,
                    async (f, progress) => { return await modulo.AvviaSetup(esitoDownload.GetdatoAggiuntivoTipizzato()!, f); });

                // Both the main description and each sub-result's description are recorded, so the
                // final message shows the process-level details.
                if (!esitoInstall.IsOk)
                {
                    errori.Add(esitoInstall.descrizione ?? "");
                    foreach (var esitoSottoEsito in esitoInstall.listaSottoEsiti)
                    {
                        errori.Add(esitoSottoEsito.descrizione ?? "");
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            esitoFinale.esito = EsitoOperazioneEnum.ER_INTERROTTO_UTENTE;
            esitoFinale.descrizione = "Installazione moduli annullata dall'utente.";
            return esitoFinale;
        }

        // Building the message only after the loop lets one failed module leave the remaining ones
        // still attempted.
        if (errori.Count > 0)
        {
            esitoFinale.esito = EsitoOperazioneEnum.ER_ERRORE;
            esitoFinale.descrizione = "Alcuni moduli non sono stati installati correttamente:\n\n" + string.Join("\n", errori);
        }

        return esitoFinale;
    }
}
