/*
 * Manages a WireGuard tunnel running as a Windows service for a singleton launcher component. It
 * downloads and unpacks the WireGuard tools into a per-user folder, builds the text of a `.conf`
 * file from a validated config object, and installs the tunnel service from that file. It also
 * starts, stops and queries the service and pings a host. Install, start and stop each write a
 * throwaway PowerShell script that runs elevated through UAC; the script reports through its exit
 * code, and the code maps that code onto the returned result tree. `CheckWireguardVpnVbox` ties
 * these steps together for the VBOX tunnel: it installs the tunnel if absent, starts it if
 * stopped, and flags when database access should be checked again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie.WireGuard
{
    /// <summary>
    /// 
    /// Wireguard Sito : https://www.wireguard.com/
    /// 
    /// GitHub : https://github.com/WireGuard/wireguard-windows
    /// 
    /// </summary>
    internal sealed class CWireGuardManager
    {
        #region " PUBLIC METHODS "

        /// <summary>The V-Box address: the IpServerVBox setting, else the built-in one.</summary>
        public static string IPVBOX => CUtility.GetIndirizzoVBox(CContestoApplicazione.GetInstance(), "172.19.0.11");
        /// <summary>
        /// Tunnel name used for the `.conf` file written by `CheckWireguardVpnVbox` and for the
        /// service lookups built as `WireGuardTunnel$` plus this name. For example, `VBOX` gives
        /// `VBOX.conf` and `WireGuardTunnel$VBOX`.
        /// </summary>
        public static string TUNNEL_NAME_VBOX = "VBOX";

        /// <summary>
        /// `Lazy&lt;T&gt;` with the default constructor is thread-safe. The instance is therefore
        /// built at most once, on the first read of `Instance`, and the private constructor blocks
        /// any other creation.
        /// </summary>
        private static readonly Lazy<CWireGuardManager> _instance = new Lazy<CWireGuardManager>(() => new CWireGuardManager());
        public static CWireGuardManager Instance => _instance.Value;

        /// <summary>
        /// Read on each use, so the current application context and its configuration are always
        /// the ones consulted.
        /// </summary>
        private CContestoApplicazione App => CContestoApplicazione.GetInstance();

        private CWireGuardManager()
        {
        }

        /// <summary>
        /// Every read rebuilds the path under the user's launcher folder and creates the directory
        /// when it is missing. Callers can therefore combine file names with it and write into it
        /// straight away.
        /// </summary>
        public string FolderWireGuardLauncher
        {
            get
            {
                string folderWgLauncher = Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "WireGuard");
                if (!Directory.Exists(folderWgLauncher))
                {
                    Directory.CreateDirectory(folderWgLauncher);
                }
                return folderWgLauncher;
            }
        }

        /// <summary>
        /// Downloads the tools, checks that `wireguard.exe` is present, then runs it elevated with
        /// `/installtunnelservice` on the given `.conf` file. The result stays Ok unless a
        /// sub-result is added. A declined UAC prompt becomes a warning rather than a failure, and
        /// the temporary script is always removed in the `finally` block.
        /// </summary>
        public async Task<CEsitoOperazione> InstallService(string configPath)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Installazione servizio WireGuard");
            string scriptPath = null;
            try
            {
                if (string.IsNullOrWhiteSpace(configPath))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "configPath non valorizzato"));
                    return esito;
                }
                if (!File.Exists(configPath))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"File .conf non trovato: '{configPath}'"));
                    return esito;
                }
                if (string.IsNullOrWhiteSpace(FolderWireGuardLauncher))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Non esiste la cartella: '{FolderWireGuardLauncher}'"));
                    return esito;
                }

                // The tools are downloaded and merged into the launcher folder on every install.
                // If the download or extraction fails, the install stops here and carries that
                // sub-result.
                CEsitoOperazione esitoScaricaTools = await ScaricaToolsNecessari();
                if(!esitoScaricaTools.IsOk)
                {
                    esito.AggiungiSottoEsito(esitoScaricaTools);
                    return esito;
                }

                // Checked after the download because `wireguard.exe` is expected to come out of
                // the downloaded archive.
                string wireguardExePath = Path.Combine(FolderWireGuardLauncher, "wireguard.exe");
                if (!File.Exists(wireguardExePath))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"wireguard.exe non trovato: '{wireguardExePath}'"));
                    return esito;
                }
                // The GUID in `N` format adds 32 hex digits without dashes. Each call therefore
                // gets its own script file, and two concurrent operations do not overwrite each
                // other's script.
                scriptPath = Path.Combine(FolderWireGuardLauncher, $"dalrinix_wireguard_install_{Guid.NewGuid():N}.ps1");
                StringBuilder psScript = new StringBuilder();
                // With `Stop`, any PowerShell error ends the script with a nonzero exit code. The
                // caller then sees that failure through `ExitCode`.
                psScript.AppendLine("$ErrorActionPreference = 'Stop'");
                // Both paths go inside single-quoted PowerShell literals, so embedded quotes are
                // doubled first. The call operator `&` is needed to run an executable whose path
                // is a quoted string.
                psScript.AppendLine($"& '{EscapeForSingleQuotedPs(wireguardExePath)}' /installtunnelservice '{EscapeForSingleQuotedPs(configPath)}'");
                // Passes the exit code of `wireguard.exe` out of the script, so the `ExitCode`
                // check below reflects the installer's own result.
                psScript.AppendLine("exit $LASTEXITCODE");
                // Written as UTF-8 without a byte-order mark.
                await File.WriteAllTextAsync(scriptPath, psScript.ToString(), new UTF8Encoding(false));
                // The `runas` verb asks for elevation through UAC and only works with
                // `UseShellExecute = true`. That mode cannot redirect output, so the script
                // communicates only through its exit code.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\"",
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(psi))
                {
                    if (process == null)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Impossibile avviare powershell.exe"));
                        return esito;
                    }
                    // Waits asynchronously, so the caller's thread is not blocked while the UAC
                    // prompt and the install are pending.
                    await process.WaitForExitAsync();
                    // Any nonzero code adds a KO sub-result. A zero code leaves the result as Ok.
                    if (process.ExitCode != 0)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Installazione tunnel WireGuard fallita. ExitCode={process.ExitCode}"));
                    }
                }
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == CProcessHelper.ERROR_CANCELLED)
            {
                // Reached when the elevated start throws a `Win32Exception` whose native code
                // equals `CProcessHelper.ERROR_CANCELLED`, as when the UAC prompt is declined. The
                // outcome is then a warning instead of an exception result.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, "Operazione annullata dall'utente (prompt UAC)."));
            }
            catch (Exception ex)
            {
                // Any other failure, such as a file write or process start error, is recorded on
                // the result instead of being thrown to the caller.
                esito.AssegnaEsitoDaEccezione(ex);
            }
            finally
            {
                // Runs on every exit path, including the early returns above. A `null`
                // `scriptPath` means no script was created yet, so nothing is deleted.
                try
                {
                    if (!string.IsNullOrWhiteSpace(scriptPath) && File.Exists(scriptPath))
                    {
                        File.Delete(scriptPath);
                    }
                }
                catch
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"Impossibile eliminare script temporaneo: '{scriptPath}'");
                    // A failed delete is only logged and does not change the result. The debugger
                    // break only fires when a debugger is attached.
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }
            }
            return esito;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted PowerShell string.
        /// For example, `C:\a'b\x.conf` becomes `C:\a''b\x.conf`. A `null` value yields an empty
        /// string.
        /// </summary>
        private static string EscapeForSingleQuotedPs(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Starts the tunnel service elevated through a temporary PowerShell script and waits
        /// synchronously for it to finish. Script exit code 0 means running or already running, 2
        /// means still not running after the start, and 3 means no such service; any other code is
        /// a generic failure. A declined UAC prompt becomes a warning.
        /// </summary>
        public CEsitoOperazione StartService(string pNomeTunnel)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Avvio tunnel WireGuard");
            string scriptPath = null;
            try
            {
                if (string.IsNullOrWhiteSpace(pNomeTunnel))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Nome tunnel non valorizzato"));
                    return esito;
                }
                // The name is trimmed, so ` VBOX ` and `VBOX` both resolve to
                // `WireGuardTunnel$VBOX`. The `$` is literal text in this C# interpolated string.
                string serviceName = $"WireGuardTunnel${pNomeTunnel.Trim()}";
                // The script lives in the launcher folder. Reading `FolderWireGuardLauncher`
                // creates that folder if needed.
                scriptPath = Path.Combine(FolderWireGuardLauncher, $"dalrinix_wireguard_start_{Guid.NewGuid():N}.ps1");
                StringBuilder psScript = new StringBuilder();
                psScript.AppendLine("$ErrorActionPreference = 'Stop'");
                // `SilentlyContinue` overrides the `Stop` preference for this call only, so a
                // missing service yields `$null` instead of an error. The next line turns that
                // into exit code 3.
                psScript.AppendLine($"$svc = Get-Service -Name '{EscapeForSingleQuotedPs(serviceName)}' -ErrorAction SilentlyContinue");
                psScript.AppendLine($"if ($null -eq $svc) {{ exit 3 }}");
                // A service that is already running exits 0 without calling `Start-Service`. This
                // makes repeated starts harmless.
                psScript.AppendLine($"if ($svc.Status -eq 'Running') {{ exit 0 }}");
                psScript.AppendLine($"Start-Service -Name '{EscapeForSingleQuotedPs(serviceName)}'");
                // Waits one second before reading the status again, so a service still starting up
                // is reported as 2.
                psScript.AppendLine($"Start-Sleep -Seconds 1");
                psScript.AppendLine($"$svc = Get-Service -Name '{EscapeForSingleQuotedPs(serviceName)}'");
                psScript.AppendLine($"if ($svc.Status -ne 'Running') {{ exit 2 }}");
                psScript.AppendLine("exit 0");
                File.WriteAllText(scriptPath, psScript.ToString(), new UTF8Encoding(false));
                // Elevation is needed to control the service, which is why `runas` and shell
                // execution are used. As in `InstallService`, the script reports only through its
                // exit code.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\"",
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(psi))
                {
                    if (process == null)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Impossibile avviare powershell.exe"));
                        return esito;
                    }
                    process.WaitForExit();
                    // Exit code 0 leaves the result as Ok. Codes 2 and 3 get specific messages.
                    // Anything else, including a nonzero code raised by the `Stop` preference on a
                    // PowerShell error, becomes a generic KO.
                    switch (process.ExitCode)
                    {
                        case 0:
                            break;
                        case 2:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Il servizio '{serviceName}' non risulta in esecuzione dopo il comando di avvio"));
                            break;
                        case 3:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Servizio '{serviceName}' non trovato"));
                            break;
                        default:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Avvio tunnel WireGuard fallito. ExitCode={process.ExitCode}"));
                            break;
                    }
                }
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == CProcessHelper.ERROR_CANCELLED)
            {
                // Same handling as in `InstallService`: declining the UAC prompt gives a warning,
                // not an error.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, "Operazione annullata dall'utente (prompt UAC)."));
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
            }
            finally
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(scriptPath) && File.Exists(scriptPath))
                    {
                        File.Delete(scriptPath);
                    }
                }
                catch
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"Impossibile eliminare script temporaneo: '{scriptPath}'");
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }
            }
            return esito;
        }

        /// <summary>
        /// Mirrors `StartService`, but stops the service with `-Force` and checks for the `Stopped`
        /// status. Exit code 0 means stopped or already stopped, 2 means still not stopped after
        /// one second, and 3 means the service was not found.
        /// </summary>
        public CEsitoOperazione StopService(string pNomeTunnel)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Arresto tunnel WireGuard");
            string scriptPath = null;
            try
            {
                if (string.IsNullOrWhiteSpace(pNomeTunnel))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Nome tunnel non valorizzato"));
                    return esito;
                }
                // Builds the same service name as `StartService`, so both methods act on the same
                // service for a given tunnel name.
                string serviceName = $"WireGuardTunnel${pNomeTunnel.Trim()}";
                scriptPath = Path.Combine(FolderWireGuardLauncher, $"dalrinix_wireguard_stop_{Guid.NewGuid():N}.ps1");
                StringBuilder psScript = new StringBuilder();
                psScript.AppendLine("$ErrorActionPreference = 'Stop'");
                psScript.AppendLine($"$svc = Get-Service -Name '{EscapeForSingleQuotedPs(serviceName)}' -ErrorAction SilentlyContinue");
                psScript.AppendLine($"if ($null -eq $svc) {{ exit 3 }}");
                // An already-stopped service exits 0 immediately, so stopping twice is not an
                // error.
                psScript.AppendLine("if ($svc.Status -eq 'Stopped') { exit 0 }");
                // `-Force` lets `Stop-Service` also stop a service that has dependent services.
                psScript.AppendLine($"Stop-Service -Name '{EscapeForSingleQuotedPs(serviceName)}' -Force");
                psScript.AppendLine("Start-Sleep -Seconds 1");
                psScript.AppendLine($"$svc = Get-Service -Name '{EscapeForSingleQuotedPs(serviceName)}'");
                psScript.AppendLine("if ($svc.Status -ne 'Stopped') { exit 2 }");
                psScript.AppendLine("exit 0");
                File.WriteAllText(scriptPath, psScript.ToString(), new UTF8Encoding(false));
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\"",
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(psi))
                {
                    if (process == null)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Impossibile avviare powershell.exe"));
                        return esito;
                    }
                    process.WaitForExit();
                    // Maps the exit codes the same way as `StartService`, with stop-specific
                    // wording for code 2.
                    switch (process.ExitCode)
                    {
                        case 0:
                            break;
                        case 2:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Il servizio '{serviceName}' non risulta arrestato dopo il comando di stop"));
                            break;
                        case 3:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Servizio '{serviceName}' non trovato"));
                            break;
                        default:
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Arresto tunnel WireGuard fallito. ExitCode={process.ExitCode}"));
                            break;
                    }
                }
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == CProcessHelper.ERROR_CANCELLED)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, "Operazione annullata dall'utente (prompt UAC)."));
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
            }
            finally
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(scriptPath) && File.Exists(scriptPath))
                    {
                        File.Delete(scriptPath);
                    }
                }
                catch
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"Impossibile eliminare script temporaneo: '{scriptPath}'");
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }
            }
            return esito;
        }

        /// <summary>
        /// Produces the `.conf` text in `datoAggiuntivo` only when `Valida` passes. On a `null`
        /// config or a validation failure, the result carries the KO sub-results and
        /// `datoAggiuntivo` stays unset.
        /// </summary>
        public CEsitoOperazione<string> CreaTestoFileConf(CWireGuardConfig pConfig)
        {
            CEsitoOperazione<string> esito = new CEsitoOperazione<string>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Configurazione WireGuard creata");
            try
            {
                if (pConfig == null)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Configurazione WireGuard nulla"));
                    return esito;
                }
                CEsitoOperazione esitoValidazione = pConfig.Valida();
                if (!esitoValidazione.IsOk)
                {
                    esito.AggiungiSottoEsito(esitoValidazione);
                    return esito;
                }
                // The output has an `[Interface]` section with the private key and address, a
                // blank line, and a `[Peer]` section with the public key, allowed IPs, endpoint
                // and optional keepalive. Every value is trimmed.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("[Interface]");
                sb.AppendLine($"PrivateKey = {pConfig.PrivateKey.Trim()}");
                sb.AppendLine($"Address = {pConfig.Address.Trim()}");
                sb.AppendLine();
                sb.AppendLine("[Peer]");
                sb.AppendLine($"PublicKey = {pConfig.PeerPublicKey.Trim()}");
                sb.AppendLine($"AllowedIPs = {pConfig.AllowedIPs.Trim()}");
                sb.AppendLine($"Endpoint = {pConfig.Endpoint.Trim()}");
                // A `null` keepalive leaves the line out entirely. With the default of 25, the
                // line written is `PersistentKeepalive = 25`.
                if (pConfig.PersistentKeepalive.HasValue)
                {
                    sb.AppendLine($"PersistentKeepalive = {pConfig.PersistentKeepalive.Value}");
                }
                // This text is what `CheckWireguardVpnVbox` writes to `VBOX.conf`.
                esito.datoAggiuntivo = sb.ToString();
                return esito;
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
                return esito;
            }
        }

        /// <summary>
        /// Uses `sc.exe query` without elevation and reports through the result. A warning
        /// sub-result means the service was not found, while an Ok result with no sub-results means
        /// it exists.
        /// </summary>
        public CEsitoOperazione ServizioEsiste(string pNomeTunnel)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica presenza servizio WireGuard");
            try
            {
                if (string.IsNullOrWhiteSpace(pNomeTunnel))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Nome tunnel non valorizzato"));
                    // `datoAggiuntivo` is set to false on the blank-name path and the exception
                    // path.
                    esito.datoAggiuntivo = false;
                    return esito;
                }
                string serviceName = $"WireGuardTunnel${pNomeTunnel.Trim()}";
                // "sc.exe query" exits with 0 for an installed service (1060 when it does not exist); the service
                // list of ServiceController is not available under Mono.
                bool serviziovbox;
                using (Process process = Process.Start(new ProcessStartInfo("sc.exe", $"query \"{serviceName}\"") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }))
                {
                    // Reading the redirected output to the end before `WaitForExit` keeps the pipe
                    // drained, so a full output buffer cannot make the child process wait.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    serviziovbox = process.ExitCode == 0;
                }
                if (!serviziovbox)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, $"Servizio '{serviceName}' non trovato"));
                }
                return esito;
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
                esito.datoAggiuntivo = false;
                return esito;
            }
        }

        /// <summary>
        /// Queries the service status without elevation and puts the answer in `datoAggiuntivo` as
        /// a bool. Running gives true with no sub-result. Present but not running, or missing,
        /// gives false with a warning. An unknown exit code or an exception gives false with a KO.
        /// </summary>
        public CEsitoOperazione ServizioInEsecuzione(string pNomeTunnel)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica stato servizio WireGuard");
            try
            {
                if (string.IsNullOrWhiteSpace(pNomeTunnel))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Nome tunnel non valorizzato"));
                    esito.datoAggiuntivo = false;
                    return esito;
                }
                string serviceName = $"WireGuardTunnel${pNomeTunnel.Trim()}";
                // The inline command uses the same exit codes as the start and stop scripts: 0 for
                // running, 2 for present but not running, and 3 for not found. `{{` and `}}`
                // produce literal braces in the interpolated string.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"$svc = Get-Service -Name '{EscapeForSingleQuotedPs(serviceName)}' -ErrorAction SilentlyContinue; if ($null -eq $svc) {{ exit 3 }}; if ($svc.Status -eq 'Running') {{ exit 0 }} else {{ exit 2 }}\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // Hidden and non-elevated, because reading a service's status does not need
                // administrator rights.
                using (Process process = Process.Start(psi))
                {
                    if (process == null)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Impossibile avviare powershell.exe"));
                        esito.datoAggiuntivo = false;
                        return esito;
                    }
                    process.WaitForExit();
                    // Each branch sets `datoAggiuntivo` explicitly, so callers always get a bool
                    // once the process has started.
                    switch (process.ExitCode)
                    {
                        case 0:
                            esito.datoAggiuntivo = true;
                            break;
                        case 2:
                            esito.datoAggiuntivo = false;
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, $"Il servizio '{serviceName}' è presente ma non in esecuzione"));
                            break;
                        case 3:
                            esito.datoAggiuntivo = false;
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, $"Servizio '{serviceName}' non trovato"));
                            break;
                        default:
                            esito.datoAggiuntivo = false;
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, $"Verifica stato servizio fallita. ExitCode={process.ExitCode}"));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
                esito.datoAggiuntivo = false;
            }
            return esito;
        }

        /// <summary>
        /// Pings the host up to `pTentativi` times, each time waiting up to `pTimeoutMs`, and stops
        /// at the first success. With the defaults, an unreachable host costs about two pings of
        /// 2000 ms each, roughly 4 s, before the warning.
        /// </summary>
        public CEsitoOperazione VerificaRaggiungibilitaHost(string pIp, int pTimeoutMs = 2000, int pTentativi = 2)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Verifica raggiungibilità host");
            // Starts as false, so every early return for invalid input already reports the host as
            // not reachable.
            esito.datoAggiuntivo = false;

            try
            {
                if (string.IsNullOrWhiteSpace(pIp))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "IP non valorizzato"));
                    return esito;
                }
                if (pTimeoutMs <= 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Timeout non valido"));
                    return esito;
                }
                if (pTentativi <= 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Numero tentativi non valido"));
                    return esito;
                }

                // Keeps the status of the last attempt for the warning message. It stays `null` if
                // no reply object was returned, and the message then shows `N/A`.
                IPStatus? ultimoStato = null;
                using (Ping ping = new Ping())
                {
                    // A zero or negative count was rejected above, so at least one ping is sent.
                    for (int i = 0; i < pTentativi; i++)
                    {
                        // The address is trimmed before sending. The original untrimmed value is
                        // the one shown in the warning.
                        PingReply reply = ping.Send(pIp.Trim(), pTimeoutMs);
                        ultimoStato = reply?.Status;
                        if (reply != null && reply.Status == IPStatus.Success)
                        {
                            esito.datoAggiuntivo = true;
                            return esito;
                        }
                    }
                }

                // Reached only when every attempt failed. An unreachable host is a warning, not a
                // KO.
                esito.datoAggiuntivo = false;
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, $"Host '{pIp}' non raggiungibile via ping. Stato={ultimoStato?.ToString() ?? "N/A"}"));
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
                esito.datoAggiuntivo = false;
            }

            return esito;
        }

        /// <summary>
        /// Pings the address from `IPVBOX`, which comes from the `IpServerVBox` setting or the
        /// built-in default.
        /// </summary>
        public CEsitoOperazione VerificaRaggiungibilitaServerVbox(int pTimeoutMs = 2000, int pTentativi = 2)
        {
            return VerificaRaggiungibilitaHost( IPVBOX, pTimeoutMs, pTentativi);
        }

        /// <summary>
        /// Downloads the WireGuard tools archive from the environment's configured URL and merges
        /// it into the launcher folder. Errors are logged inside the helper, which only returns
        /// true or false, so on failure the result holds a generic KO naming the URL.
        /// </summary>
        public async Task<CEsitoOperazione> ScaricaToolsNecessari()
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Tools scaricati correttamente.");
            try
            {                
                string url = App.Configurazione.Ambiente.UrlStrumentiWireGuard;
                // `FolderWireGuardLauncher` creates the destination folder if needed before the
                // helper receives it.
                bool esitoOk = await ScaricaEDecomprimiZipAsync(url, FolderWireGuardLauncher);
                if (!esitoOk)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.KO, TipoErroreEnum.Nessuno, $"Errore nel download o nell'estrazione dei tools WireGuard dalla url {url}");
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex, "ScaricaToolsNecessari");
            }
            return esito;
        }

        /// <summary>
        /// A HEAD request first checks that the URL answers with success. A GET then streams the
        /// archive to a temporary file, which is checked for size and extracted into a fresh
        /// temporary folder. The extracted files are merged into the destination. Every failure is
        /// logged and returns false instead of throwing.
        /// </summary>
        private async Task<bool> ScaricaEDecomprimiZipAsync(string urlZip, string cartellaDestinazione)
        {
            string tempFile = string.Empty;

            // Configurazione del client senza Auto-Decompression per vedere i veri byte
            using HttpClient client = new HttpClient();
            // A long timeout of 500 s, so that slow downloads of a large archive are not cut off
            // by the default 100 s limit.
            client.Timeout = TimeSpan.FromSeconds(500);

            // --- STEP DI VERIFICA: Solo Metadati ---
            try
            {
                // Richiesta HEAD per non caricare il file
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, urlZip);
                using HttpResponseMessage response = await client.SendAsync(request);

                // A non-success status on HEAD ends the process before any file is created.
                if (!response.IsSuccessStatusCode)
                {
                    CContestoApplicazione.GetInstance().LogService?.LogWarning($"HEAD request per {urlZip} fallita con codice: {response.StatusCode}");
                    return false;
                }

                if (response.Content.Headers.LastModified.HasValue)
                {
                    DateTime remoteDate = response.Content.Headers.LastModified.Value.UtcDateTime;
                }
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance().LogService?.LogError($"Errore durante la HEAD request per {urlZip}: {ex.Message}");
                return false;
            }

            // --- STEP DI ESTRAZIONE ---
            tempFile = Path.GetTempFileName();

            try
            {
                // Ora inviamo la GET per il contenuto
                using HttpResponseMessage response = await client.GetAsync(urlZip, HttpCompletionOption.ResponseHeadersRead);
                // Throws on a non-success GET status. The outer catch logs it and returns false.
                response.EnsureSuccessStatusCode();

                // Recuperiamo la dimensione attesa per verifica integrità
                long? expectedLength = response.Content.Headers.ContentLength;

                // Scrittura su disco
                using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Copiamo lo stream diretto (senza decompressione automatica di .NET)
                    await response.Content.CopyToAsync(fs);
                    // Flush obbligatorio per svuotare il buffer su disco prima di passare il file allo ZipFile
                    await fs.FlushAsync();
                }

                // Verifica dimensione file scaricato (Sanity Check)
                FileInfo fileInfo = new FileInfo(tempFile);
                // When the server sends `Content-Length`, the written size must match it exactly.
                // For example, 1048576 expected but 1000000 written returns false. Without the
                // header, this check is skipped.
                if (expectedLength.HasValue && fileInfo.Length != expectedLength.Value)
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"Download incompleto per {urlZip}. Previsti: {expectedLength.Value} bytes, scaricati: {fileInfo.Length} bytes.");
                    return false;
                }

                // Catches an empty body even when no length header was available to compare
                // against.
                if (fileInfo.Length == 0)
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"File scaricato da {urlZip} risulta vuoto (0 bytes).");
                    return false;
                }

                // Estrazione
                // Creiamo una cartella temporanea dedicata per evitare conflitti
                string tempExtractPath = Path.Combine(Path.GetTempPath(), "velrevio_extract_" + Guid.NewGuid().ToString());
                // A GUID in the folder name makes each extraction use its own directory, so
                // leftovers from earlier runs cannot interfere.
                Directory.CreateDirectory(tempExtractPath);
                try
                {
                    // Extraction fails if the archive is not a valid zip. The catch below then
                    // cleans up the temporary folder and returns false.
                    ZipFile.ExtractToDirectory(tempFile, tempExtractPath);
                    // Sposta i file con merge (aggiunge dove manca, aggiorna se vecchio)
                    CUtility.MoveDirectoryWithMerge(tempExtractPath, cartellaDestinazione);                    
                }
                catch (Exception ex)
                {
                    CContestoApplicazione.GetInstance().LogService?.LogError($"Errore durante l'estrazione di {urlZip} in {cartellaDestinazione}: {ex.Message}");
                    // Pulizia di emergenza
                    if (Directory.Exists(tempExtractPath))
                    {
                        // A failed cleanup is only logged, so that the original extraction error
                        // remains the reason reported.
                        try { Directory.Delete(tempExtractPath, true); } catch (Exception delEx) { CContestoApplicazione.GetInstance().LogService?.LogError($"Fallita pulizia cartella temporanea {tempExtractPath}: {delEx.Message}"); }
                    }
                    return false;
                }                
                // True only after the download, both size checks, the extraction and the merge
                // have all succeeded.
                return true;
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance().LogService?.LogError($"Fallito download o estrazione di {urlZip}: {ex.Message}");
                return false;
            }
            finally
            {
                // Pulizia file temporaneo
                if (File.Exists(tempFile))
                {
                    // Runs on every path after the temporary file was created, so the downloaded
                    // archive never stays in the temp folder. A failed delete is only logged.
                    try { File.Delete(tempFile); } catch (Exception ex) { CContestoApplicazione.GetInstance().LogService?.LogWarning($"Impossibile eliminare il file temporaneo {tempFile}: {ex.Message}"); }
                }
            }
        }

        /// <summary>
        /// Acts only when auto-install is enabled and the database server equals `IPVBOX`;
        /// otherwise it returns Ok and leaves the flag false. If the service exists but the status
        /// check fails, it starts the service. If the service is missing and the user confirms, it
        /// builds a config, asks for both keys, writes `VBOX.conf` and installs it.
        /// `MustRecheckDbAccess` is set only after a successful start or install.
        /// </summary>
        public async Task<CEsitoOperazione<CEsitoCheckWireguardVpn>> CheckWireguardVpnVbox(CConfigurazioneGestionale gestionale, Func<DialogResult> pMostraAvvisoUtente, Form pForm)
        {
            CEsitoOperazione<CEsitoCheckWireguardVpn> esito = new CEsitoOperazione<CEsitoCheckWireguardVpn>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica Wireguard VPN Vbox");
            // The payload is created up front, so callers can read `MustRecheckDbAccess` on every
            // return path.
            esito.datoAggiuntivo = new CEsitoCheckWireguardVpn {  MustRecheckDbAccess = false };
            try
            {
                if (!App.Configurazione.AutoInstallWireGuard) return esito;
                // The comparison ignores case. A server configured as anything other than `IPVBOX`
                // skips all VPN handling.
                if (!gestionale.ParametriDB.Server.EqualsIgnoreCase(IPVBOX)) return esito;

                CWireGuardManager wgMngr = CWireGuardManager.Instance;
                // The existence check counts as passing when `IsOk` holds.
                if (wgMngr.ServizioEsiste(CWireGuardManager.TUNNEL_NAME_VBOX).IsOk)
                {
                    CEsitoOperazione esitoInEseguzione = wgMngr.ServizioInEsecuzione(CWireGuardManager.TUNNEL_NAME_VBOX);
                    esito.AggiungiSottoEsito(esitoInEseguzione);
                    // Checks the parent result after the status sub-result has been added. The
                    // start is therefore attempted when that sub-result made the parent fail.
                    if (!esito.IsOk)
                    {
                        // Runs elevated and may show a UAC prompt.
                        CEsitoOperazione esitoStart = wgMngr.StartService(CWireGuardManager.TUNNEL_NAME_VBOX);
                        esito.AggiungiSottoEsito(esitoStart);
                        // A successful start means the tunnel was just brought up, so the caller
                        // is told to test database access again.
                        if (esitoStart.IsOk) esito.GetdatoAggiuntivoTipizzato().MustRecheckDbAccess = true;
                    }
                }
                else
                {
                    // The caller supplies the prompt, so this method needs no UI of its own for
                    // the confirmation. Any answer other than Yes returns a warning without
                    // installing.
                    DialogResult dr = pMostraAvvisoUtente();
                    if (dr != DialogResult.Yes)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Avviso, "Installazione servizio WireGuard annullata dall'utente"));
                        return esito;
                    }
                    // Builds a complete config from fixed values and the environment's VBOX
                    // endpoint. The two key prompts below can then replace the keys.
                    CWireGuardManager.CWireGuardConfig esitoLettura = new CWireGuardManager.CWireGuardConfig();
                    esitoLettura.PrivateKey = "<WIREGUARD_PRIVATE_KEY>";
                    esitoLettura.PeerPublicKey= "GIlysG0QiCbdWKacThVimdcwoSXlwkEQ0+74fgvvtBk=";
                    esitoLettura.PersistentKeepalive = 25;
                    esitoLettura.Address = "10.100.0.4/32";
                    esitoLettura.AllowedIPs= "172.19.0.0/24";
                    esitoLettura.Endpoint = App.Configurazione.Ambiente.EndpointWireGuardVBox;

                    // Both prompts use a validator returning a tuple of (valid, value, error). It
                    // accepts only non-blank input and passes on the trimmed text, so a returned
                    // value has no surrounding spaces.
                    var privKeyVbox = frmChiediValore.MostraForm(
                        pTitolo   : "Private key",
                        pMessaggio: "Inserisci la private key",
                        pValoreIniziale: "",
                        validazione: input =>
                            !string.IsNullOrWhiteSpace(input)
                            ? (true, (object)input.Trim(), (string)null)
                            : (false, null, "Il campo non può essere vuoto."),
                        pPadre: pForm
                    );

                    var publicKeyVbox = frmChiediValore.MostraForm(
                        pTitolo   : "Public key",
                        pMessaggio: "Inserisci la public key",
                        pValoreIniziale: "",
                        validazione: input =>
                            !string.IsNullOrWhiteSpace(input)
                            ? (true, (object)input.Trim(), (string)null)
                            : (false, null, "Il campo non può essere vuoto."),
                        pPadre: pForm
                    );

                    // A `null` prompt result keeps the value already set in the config. Otherwise
                    // the entered value replaces it.
                    esitoLettura.PrivateKey = privKeyVbox != null ? privKeyVbox as string : esitoLettura.PrivateKey;
                    esitoLettura.PeerPublicKey = publicKeyVbox != null ? publicKeyVbox as string : esitoLettura.PeerPublicKey;
                    CEsitoOperazione<string> esitoTestoFileConf = wgMngr.CreaTestoFileConf(esitoLettura);
                    esito.AggiungiSottoEsito(esitoTestoFileConf);
                    // The parent result accumulates every sub-result added so far, so this also
                    // requires that `CreaTestoFileConf` succeeded.
                    if (esito.IsOk)
                    {
                        // The file name matches `TUNNEL_NAME_VBOX`. This keeps the tunnel name for
                        // the installed service the same as the one passed to `ServizioEsiste`,
                        // `StartService` and `StopService`.
                        string pathConfigFile = Path.Combine(wgMngr.FolderWireGuardLauncher, $"{CWireGuardManager.TUNNEL_NAME_VBOX}.conf");
                        await File.WriteAllTextAsync(pathConfigFile, esitoTestoFileConf.GetdatoAggiuntivoTipizzato());
                        CEsitoOperazione esitoInstallazione = await wgMngr.InstallService(pathConfigFile);
                        esito.AggiungiSottoEsito(esitoInstallazione);
                        // Checked after the install sub-result has been added, so the flag is set
                        // only when the install succeeded as well.
                        if(esito.IsOk) esito.GetdatoAggiuntivoTipizzato().MustRecheckDbAccess= true;
                    }
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
            }
            return esito;
        }
        #endregion

        #region " METODI INTERNI "

        /// <summary>
        /// Holds the values needed for a one-interface, one-peer `.conf` file. `Valida` must pass
        /// before `CreaTestoFileConf` writes any text from it.
        /// </summary>
        internal sealed class CWireGuardConfig
        {
            public string PrivateKey { get; set; }
            public string Address { get; set; }
            public string PeerPublicKey { get; set; }
            public string AllowedIPs { get; set; }
            public string Endpoint { get; set; }
            /// <summary>
            /// Defaults to 25, so a new config includes a keepalive unless it is set to `null`.
            /// </summary>
            public int? PersistentKeepalive { get; set; } = 25;

            /// <summary>
            /// Checks every field instead of stopping at the first problem, adding one KO
            /// sub-result per missing or invalid value. All problems are therefore reported
            /// together. Only the keepalive may be absent, and when present it must be greater than
            /// 0.
            /// </summary>
            public CEsitoOperazione Valida()
            {
                CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Validazione configurazione WireGuard");
                if (string.IsNullOrWhiteSpace(PrivateKey))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "PrivateKey mancante"));
                }
                if (string.IsNullOrWhiteSpace(Address))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Address mancante"));
                }
                if (string.IsNullOrWhiteSpace(PeerPublicKey))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "PublicKey del peer mancante"));
                }
                if (string.IsNullOrWhiteSpace(AllowedIPs))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "AllowedIPs mancante"));
                }
                if (string.IsNullOrWhiteSpace(Endpoint))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "Endpoint mancante"));
                }
                // Zero or a negative number is rejected, but `null` is allowed and means the
                // keepalive line is omitted.
                if (PersistentKeepalive.HasValue && PersistentKeepalive.Value <= 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.KO, "PersistentKeepalive deve essere > 0"));
                }
                return esito;
            }
        } 

        /// <summary>
        /// Payload returned by `CheckWireguardVpnVbox`.
        /// </summary>
        public class CEsitoCheckWireguardVpn
        {
            /// <summary>
            /// Set to true only after the VBOX tunnel service was successfully started or installed
            /// during the call.
            /// </summary>
            public bool MustRecheckDbAccess { get; set; }
        }


        #endregion
    }
}
