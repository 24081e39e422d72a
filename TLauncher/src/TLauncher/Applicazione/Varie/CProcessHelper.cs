using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie;

/// <summary>
/// Starts an external program (setup, PowerShell script, uninstaller) and, when asked, waits for it. The outcome is a
/// CEsitoAvvioProcesso: Ok for exit code 0, Errore otherwise (with the program's error output when it was read), and
/// the exit code in its CAvvioComandoEsternoResult.
/// </summary>
public class CProcessHelper
{
    /// <summary>Exit code of the program; -1 while unknown (not awaited, or timed out).</summary>
    public class CAvvioComandoEsternoResult
    {
        public int ExitCode { get; set; } = -1;
    }

    /// <summary>Win32 error of a start refused at the elevation prompt (verb "runas").</summary>
    internal const int ERROR_CANCELLED = 1223;

    private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    /// <summary>
    /// Runs <paramref name="file"/> for at most <paramref name="timeoutMs"/> (-1: no limit).
    /// <paramref name="useSystemIdentity"/>: the Windows shell starts the program under the user's own identity, which a
    /// verb such as "runas" needs; otherwise it is started directly and its output is read.
    /// <paramref name="attendiComplete"/>: after the exit, also wait until the program's output has been read to the end.
    /// </summary>
    public Task<CEsitoAvvioProcesso> EseguiAsync(string file, string args, string workingDirectory, bool mostraFinestra, bool attendiComplete,
        int timeoutMs, string verbo, bool useSystemIdentity)
    {
        return EseguiCoreAsync(file, args, workingDirectory, true, useSystemIdentity || !string.IsNullOrEmpty(verbo), timeoutMs, null, null, null,
            CancellationToken.None, !mostraFinestra, verbo, false, attendiComplete);
    }

    /// <summary>
    /// Runs <paramref name="fileName"/>. <paramref name="waitEnd"/>: wait for its exit (for at most
    /// <paramref name="timeOutMilliseconds"/>, -1 no limit), otherwise return once started. With
    /// <paramref name="useShellExecute"/> the Windows shell starts it (verb <paramref name="pverb"/> applies, output
    /// cannot be read, environment variables cannot be set); otherwise output and errors go to the handlers.
    /// <paramref name="pAggiungiComando"/> puts the command line in the outcome's description. Cancelling the token ends
    /// the program.
    /// </summary>
    public Task<CEsitoAvvioProcesso> EseguiAsync(string fileName, string arguments, string wrkDir = "", bool waitEnd = true, bool useShellExecute = false,
        int timeOutMilliseconds = -1, Dictionary<string, string>? environmentVariables = null, Action<string>? outputHandler = null,
        Action<string>? errorHandler = null, CancellationToken pCancellationToken = default, bool createnowindow = true, string pverb = "",
        bool pAggiungiComando = false)
    {
        return EseguiCoreAsync(fileName, arguments, wrkDir, waitEnd, useShellExecute, timeOutMilliseconds, environmentVariables, outputHandler,
            errorHandler, pCancellationToken, createnowindow, pverb, pAggiungiComando, true);
    }

    private async Task<CEsitoAvvioProcesso> EseguiCoreAsync(string fileName, string arguments, string wrkDir, bool waitEnd, bool useShellExecute,
        int timeOutMilliseconds, Dictionary<string, string>? environmentVariables, Action<string>? outputHandler, Action<string>? errorHandler,
        CancellationToken pCancellationToken, bool createnowindow, string pverb, bool pAggiungiComando, bool attendiOutput)
    {
        string comando = $"{fileName} {arguments}".Trim();
        string prefisso = pAggiungiComando ? $"Comando '{comando}': " : "";
        var dati = new CAvvioComandoEsternoResult();
        var esito = new CEsitoAvvioProcesso(EsitoOperazioneEnum.Ok, prefisso + "avviato") { datoAggiuntivo = dati };
        var output = new StringBuilder();
        var errori = new StringBuilder();

        try
        {
            var psi = new ProcessStartInfo(fileName, arguments ?? "")
            {
                UseShellExecute = useShellExecute,
                CreateNoWindow = createnowindow,
                WindowStyle = createnowindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
            };
            if (!string.IsNullOrEmpty(wrkDir)) psi.WorkingDirectory = wrkDir;
            if (useShellExecute)
            {
                if (!string.IsNullOrEmpty(pverb)) psi.Verb = pverb;
                if (environmentVariables?.Count > 0)
                    App?.LogService.LogWarning($"{prefisso}variabili d'ambiente ignorate: il programma è avviato dalla shell");
            }
            else
            {
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                foreach (var variabile in environmentVariables ?? new Dictionary<string, string>())
                    psi.EnvironmentVariables[variabile.Key] = variabile.Value;
            }

            using var processo = new Process { StartInfo = psi, EnableRaisingEvents = true };
            var uscita = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            processo.Exited += (s, e) => uscita.TrySetResult(true);
            if (!useShellExecute)
            {
                processo.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (output) output.AppendLine(e.Data); outputHandler?.Invoke(e.Data); };
                processo.ErrorDataReceived += (s, e) => { if (e.Data == null) return; lock (errori) errori.AppendLine(e.Data); errorHandler?.Invoke(e.Data); };
            }

            App?.LogService.LogMessage($"Avvio processo: {comando}", TLauncher.Varie.Logging.EnumGravita.OK);
            if (!processo.Start())
            {
                // The shell handed the file to a program already running: there is no process to follow.
                esito.descrizione = prefisso + "avviato tramite un processo già in esecuzione";
                return esito;
            }
            if (!useShellExecute)
            {
                processo.BeginOutputReadLine();
                processo.BeginErrorReadLine();
            }
            if (!waitEnd)
            {
                return esito;
            }

            var attese = new List<Task> { uscita.Task };
            if (processo.HasExited) uscita.TrySetResult(true);
            Task limite = timeOutMilliseconds >= 0 ? Task.Delay(timeOutMilliseconds, pCancellationToken) : Task.Delay(Timeout.Infinite, pCancellationToken);
            attese.Add(limite);
            await Task.WhenAny(attese);

            if (!uscita.Task.IsCompleted)
            {
                if (pCancellationToken.IsCancellationRequested)
                {
                    try { processo.Kill(); } catch (InvalidOperationException) { }
                    esito.AssegnaEsito(EsitoOperazioneEnum.ER_INTERROTTO_UTENTE, TipoErroreEnum.AnnullaOperazione, prefisso + "interrotto dall'utente");
                }
                else
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Generico, $"{prefisso}non terminato entro {timeOutMilliseconds} ms");
                }
                return esito;
            }

            // WaitForExit() without a limit also waits for the redirected output to be read to the end.
            if (!useShellExecute && attendiOutput) await Task.Run(() => processo.WaitForExit());
            dati.ExitCode = processo.ExitCode;

            if (dati.ExitCode == 0)
            {
                esito.descrizione = prefisso + "completato";
            }
            else
            {
                string dettaglio;
                lock (errori) dettaglio = errori.ToString().Trim();
                if (dettaglio.Length == 0) lock (output) dettaglio = output.ToString().Trim();
                if (dettaglio.Length > 2000) dettaglio = dettaglio.Substring(dettaglio.Length - 2000);
                esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Generico,
                    $"{prefisso}terminato con codice {dati.ExitCode}" + (dettaglio.Length > 0 ? $"\n{dettaglio}" : ""));
            }
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ERROR_CANCELLED)
        {
            esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.AnnullaOperazione, $"{prefisso}avvio con privilegi elevati non consentito dall'utente");
        }
        catch (Exception ex)
        {
            esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Generico, $"{prefisso}impossibile eseguire '{fileName}': {ex.Message}");
        }
        return esito;
    }
}
