/*
 * Wraps the Windows cmdkey.exe tool to add, look up and delete saved credentials, running one
 * synchronous child process per call with its output redirected. Each method starts from an Ok
 * report titled for its operation and attaches an error sub-outcome on a nonzero exit code or on
 * any exception, so callers check the returned CEsitoOperazione instead of catching. Reading
 * parses the plain-text listing of all entries and yields only a user name; the password out
 * parameter always stays null. The methods share no state and need no particular call order.
 */
using System;
using System.Diagnostics;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie
{
    internal static class CWinCredentialsManager
    {
        /// <summary>
        /// Adds or overwrites the saved credential for the target. The returned report stays
        /// Ok unless a sub-outcome marks an error.
        /// </summary>
        public static CEsitoOperazione WriteCredential(string target, string username, string password)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Scrittura credenziali");
            try
            {
                // ArgumentList passes each value as its own argument, so a target, user or
                // password containing spaces stays a single token. The console window is shown
                // only when advanced operations are enabled.
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmdkey.exe",
                    ArgumentList = { $"/add:{target}", $"/user:{username}", $"/pass:{password}" },
                    CreateNoWindow = !TLauncher.CContestoApplicazione.AbilitaOperazioniAvanzate,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }))
                {
                    // Both streams are read to the end before WaitForExit, so the exit code is
                    // checked only after the tool has finished writing.
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        // The message carries the tool's output and error text as well as the exit
                        // code.
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Errore durante scrittura credenziali: ExitCode={process.ExitCode}, Output='{output}', Error='{error}'"), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept here, unlike the read and delete methods,
                // which log the whole exception.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, "Errore: " + ex.Message), true);
            }

            return esito;
        }

        public static CEsitoOperazione ReadCredential(string target, out string username, out string password)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Lettura credenziali");
            // Both out values are set before anything else so they are defined on every return
            // path, including the early error return and the catch.
            username = null;
            password = null;

            try
            {
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmdkey.exe",
                    Arguments = "/list",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Errore durante lettura credenziali: ExitCode={process.ExitCode}, Error='{error}'"), true);
                        // A failed listing returns at once, with username still null.
                        return esito;
                    }

                    // Empty lines are dropped, so the offset i + 2 below counts only non-empty
                    // lines. For example, "Target: X", "Type: Generic", "User: bob" sit at i, i +
                    // 1 and i + 2.
                    string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    bool targetFound = false;

                    for (int i = 0; i < lines.Length; i++)
                    {
                        string line = lines[i];
                        // This is a substring match and the loop stops at the first hit, so target
                        // "app" also matches a line naming "myapp".
                        if (line.Contains(target))
                        {
                            targetFound = true;
                            // The user line follows the target and type lines of the same entry.
                            // Takes the text between its first and second colon; a missing user
                            // line or one without a colon throws here and is reported by the
                            // catch block below.
                            username = lines[i + 2].Split(':')[1].Trim();
                            break;
                        }
                    }

                    // With no match, username stays null and the report turns into an error.
                    if (!targetFound)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Credenziali per il target '{target}' non trovate."), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes into the report.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante(nameof(ReadCredential))}' dettagli errore '{ex}'"), true);
            }

            return esito;
        }

        public static CEsitoOperazione DeleteCredential(string target)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Eliminazione credenziali");
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmdkey.exe",
                    ArgumentList = { "/delete:" + target },
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    // Any nonzero exit code from the delete is reported as an error, with the
                    // tool's error text attached.
                    if (process.ExitCode != 0)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Errore durante eliminazione credenziali: ExitCode={process.ExitCode}, Error='{error}'"), true);
                    }
                }
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante(nameof(DeleteCredential))}' dettagli errore '{ex}'"), true);
            }

            return esito;
        }
    }
}
