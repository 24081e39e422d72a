/*
 * Installs PostgreSQL as a launcher module and then configures it for network access. The
 * constructor sets the module's code, required version, download source and unattended installer
 * arguments. VerificaInstallazione scans the service names under the machine's Services registry
 * key to decide whether a suitable major version is present. AvviaSetup awaits the base class
 * setup (skipped in developer mode), then picks a local IPv4 address, turns it into a /16 subnet,
 * finds the data folder from the service's ImagePath, appends a marked rule block to pg_hba.conf,
 * restarts the service and opens TCP port 5432 in the firewall. The restart and the firewall work
 * each go through a temporary self-elevating PowerShell script run by CProcessHelper.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using TLauncher;
using TLauncher.varie;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TLauncher;
using System.Text.Json;
using TLauncher.Applicazione.Varie.tipiSoftware;

namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup
{
    /// <summary>
    /// Setup module for the PostgreSQL database that plugs into the CModuloSoftware flow by
    /// overriding VerificaInstallazione and AvviaSetup.
    /// </summary>
    public class CSMPostgreSQL : CModuloSoftware
    {
        public CSMPostgreSQL()
        {
            // These inherited properties are assigned once here; nothing else in this class
            // changes them.
            Codice = "POSTGRESQL";
            Descrizione = "Database PostgreSQL";
            // VerificaInstallazione does not read this string: it reports OK for any detected
            // major version from 15 upward.
            VersioneRichiesta = "16.0";
            UrlDownload = $"https://download.vendor.example/postgresql.exe";
            NecessitaInstallazioneAdmin = true;
            // Runs the installer unattended with minimal UI, passes the superuser password on the
            // command line and disables the two listed components.
            Arguments = "--mode unattended --unattendedmodeui minimal --superpassword SUPERPASSWORD_PLACEHOLDER --disable-components stackbuilder,pgAdmin";

        }

        /// <summary>
        /// Verifica se PostgreSQL è installato nel sistema cercando il servizio registrato
        /// </summary>
        public override Task<DalriNixCommon.CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken)
        {
            // The result is filled in only on the paths below; when a service with major 10 to 14
            // is found, neither field is assigned and the result is returned as constructed.
            var esito = new DalriNixCommon.CEsitoOperazione();

            try
            {
                // Holds the best major version found so far, as text, and is re-parsed on each
                // comparison; null means no matching service yet.
                string? versione = null;

                // Cerca servizi PostgreSQL nel registro Windows.
                // Il servizio ufficiale EnterpriseDB usa il pattern: postgresql-x64-{major} (es. postgresql-x64-15)
                using (var machineKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    using (var servicesKey = machineKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services"))
                    {
                        if (servicesKey != null)
                        {
                            // Every service name is examined, because subkey order says nothing
                            // about the version.
                            var subKeys = servicesKey.GetSubKeyNames();

                            // Scan all per-version services and keep the highest major version to ensure we pick the most recent installed
                            foreach (var serviceName in subKeys)
                            {
                                // A name qualifies only if it has the prefix (case-insensitive),
                                // an integer suffix of at least 10, and is higher than the current
                                // best; e.g. postgresql-x64-14 and postgresql-x64-16 give "16",
                                // while postgresql-x64-9.6 fails TryParse and is ignored.
                                if (serviceName.StartsWith("postgresql-x64-", StringComparison.OrdinalIgnoreCase)
                                    && int.TryParse(serviceName.Substring("postgresql-x64-".Length), out var v)
                                    && v >= 10 && (versione == null || v > int.Parse(versione)))
                                {
                                    versione = v.ToString();
                                }
                            }
                        }
                    }
                }

                if (versione != null)
                {
                    // Majors 15 and above count as installed.
                    if (int.Parse(versione) >= 15)
                    {
                        esito.esito = DalriNixCommon.EsitoOperazioneEnum.OK;
                        esito.descrizione = $"PostgreSQL versione {versione} è già installato.";
                    }
                    return Task.FromResult<DalriNixCommon.CEsitoOperazione>(esito);
                }

                // Reached only when no service name matched at all.
                esito.esito = DalriNixCommon.EsitoOperazioneEnum.ERROR;
                esito.descrizione = "PostgreSQL non è installato.";
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}'. {ex}");
                // Registry access errors end up in the result instead of propagating, so the
                // returned task always completes normally.
                esito.AssegnaEsitoDaEccezione(ex);
            }

            return Task.FromResult<DalriNixCommon.CEsitoOperazione>(esito);
        }
        /// <summary>
        /// Steps run in a fixed order because each needs the previous one: an IP address for the
        /// subnet, the service's data folder for the pg_hba.conf path, then the firewall rules. Any
        /// IP, data folder or pg_hba failure is attached as a sub-result and returns at once, while
        /// a firewall failure is attached but the flow still reaches the final return.
        /// </summary>
        public override async Task<CEsitoAvvioProcesso> AvviaSetup(string pPathSetup, CancellationToken pCancellationToken)
        {
            var esito = new CEsitoAvvioProcesso(DalriNixCommon.EsitoOperazioneEnum.OK, $"Avvia setup modulo {Descrizione}");

            // In developer mode the installer is skipped but the post-install configuration below
            // still runs against whatever PostgreSQL is already present.
            if (!CContestoApplicazione.IsDeveloperMode)
            {
                // Step 1: Installa il pacchetto di setup tramite l'implementazione di base.
                esito = await base.AvviaSetup(pPathSetup, pCancellationToken);
                // A failed base setup is returned untouched, so no configuration is attempted on a
                // missing installation.
                if (esito.IsErrore)
                    return esito;
            }

            // Se il lancio del setup è andato a buon fine, procedi con le post-installazioni.

            // Step 2: Dopo l'installazione, configura pg_hba.conf per consentire connessioni dalla subnet locale.
            string localip = GetLocalIpAddress(); if (string.IsNullOrEmpty(localip) || localip == "127.0.0.1")
            {
                var msg = "Impossibile determinare un indirizzo IP di rete locale valido per configurare PostgreSQL.";
                _logger?.LogWarning(msg);
                esito.AggiungiSottoEsito(new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.ERROR, msg));
                return esito;
            }

            // Null when the service cannot be found, its ImagePath cannot be read, or no -D flag
            // can be parsed from it.
            var dataPath = TrovaCartellaDatiPostgres();
            if (string.IsNullOrEmpty(dataPath))
            {
                var msg = "Impossibile determinare la cartella 'data' di PostgreSQL per configurare pg_hba.conf.";
                _logger?.LogWarning(msg);
                esito.AggiungiSottoEsito(new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.ERROR, msg));
                return esito;
            }

            var pgHbaPath = Path.Combine(dataPath, "pg_hba.conf");
            // The file is only appended to if its marker block is absent, so rerunning setup does
            // not duplicate the rule.
            var ret = await AggiornaPgHbaERebootAsync(pgHbaPath, GetSubnetFromIP(localip));
            if (ret.IsErrore)
            {
                esito.AggiungiSottoEsito(ret);
                return esito;
            }

            // Step 3: Configura le regole del firewall per consentire il traffico di ingresso/uscita sulla porta 5432.
            var firewallEsito = await AggiungiRegoleFirewallAsync();
            // Firewall problems do not abort setup; they are logged as needing manual action and
            // attached to the returned result.
            if (firewallEsito.IsErrore)
            {
                esito.AggiungiSottoEsito(firewallEsito);
                _logger?.LogWarning($"Configurazione del firewall per PostgreSQL fallita, potrebbe essere necessario un intervento manuale. Dettagli: {firewallEsito.descrizione}");
            }

            return esito;
        }

        /// <summary>
        /// Finds the dynamic postgres service name by checking the registry.
        /// </summary>
        /// <returns>The service name if found, otherwise null.</returns>
        private string? TrovaServicePostgres()
        {
            // Probes exact service names from major 20 down to 9 and returns the first one
            // present, so the highest installed major in that range wins; names outside the range
            // are never found. Registry errors are logged and give null.
            try
            {
                using (var machineKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    using (var servicesKey = machineKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services"))
                    {
                        if (servicesKey != null)
                        {
                            var subKeys = servicesKey.GetSubKeyNames();

                            // Prefer probing explicitly for postgresql-x64-{version} services in descending order
                            for (int v = 20; v >= 9; v--)
                            {
                                string serviceNameTry = $"postgresql-x64-{v}";
                                // Case-insensitive exact match against every subkey name, repeated
                                // for each of the twelve probed versions.
                                if (subKeys.Any(n => string.Equals(n, serviceNameTry, StringComparison.OrdinalIgnoreCase)))
                                    return serviceNameTry;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore durante la ricerca del servizio PostgreSQL nel registro: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Riavvia il servizio PostgreSQL utilizzando Restart-Service di PowerShell.
        /// </summary>
        private async Task<DalriNixCommon.CEsitoOperazione> RiavviaServizioPostgresAsync(string serviceName)
        {
            // Restarts the named service through a temporary PowerShell script and returns the
            // process result; callers treat any non-OK result as a failed restart.
            var processHelper = new CProcessHelper();

            // In this interpolated verbatim string, {{ and }} produce literal braces and ""
            // produces a quote; only serviceName is interpolated. When not elevated, the script
            // relaunches its own file through Start-Process -Verb RunAs, waits, and passes on the
            // child's exit code; the elevated copy exits 0 on success or 1 on any error.
            var psScriptContent = $@"
# 1. Script di auto-elevazione
if (-not ([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) {{
    # Non siamo admin, riavviamo lo script corrente con privilegi elevati.
    $arguments = @(
        '-ExecutionPolicy',
        'Bypass',
        '-File',
        ""$($myinvocation.MyCommand.Path)""
    )
    $p = Start-Process powershell.exe -Verb RunAs -ArgumentList $arguments -PassThru -Wait -ErrorAction Stop
    exit $p.ExitCode
}}

# 2. Logica effettiva (eseguita solo con privilegi di amministratore)
$ErrorActionPreference = 'Stop'
$serviceNameToRestart = ""{serviceName}""

try {{
    Write-Host ""Riavvio del servizio: $serviceNameToRestart""
    Restart-Service -Name $serviceNameToRestart -Force
    Write-Host ""Servizio '$serviceNameToRestart' riavviato con successo.""
    exit 0
}}
catch {{
    Write-Error ""Errore durante il riavvio del servizio '$serviceNameToRestart': $_""
    exit 1
}}
";
            var tempDir = Path.GetTempPath();
            // The GUID in "N" format makes the file name unique, so parallel or repeated runs do
            // not overwrite each other's script.
            var scriptPath = Path.Combine(tempDir, $"restart_pg_{Guid.NewGuid():N}.ps1");

            try
            {
                await File.WriteAllTextAsync(scriptPath, psScriptContent);

                _logger?.LogMessage($"Esecuzione script riavvio servizio: {scriptPath}");

                // The script's exit code reaches the caller through this result; the timeout is 60
                // * 1000 = 60000 ms.
                var esitoRiavvio = await processHelper.EseguiAsync(
                    "powershell.exe",
                    $"-ExecutionPolicy Bypass -File \"{scriptPath}\"",
                    "",
                    true,
                    true,
                    timeOutMilliseconds: 60 * 1000
                );

                // Only logged here; the error result itself is returned, and
                // AggiornaPgHbaERebootAsync passes it back up.
                if (esitoRiavvio.IsErrore)
                {
                    // Se fallisce, registriamo l'avviso: l'utente può riavviare manualmente
                    _logger?.LogWarning($"L'esecuzione dello script di riavvio ha prodotto un output/errore: {esitoRiavvio.descrizione}");
                }

                return esitoRiavvio;
            }
            catch (Exception ex)
            {
                // Failures writing the script or launching the process become an ERROR result
                // instead of an exception.
                var esitoErr = new CEsitoAvvioProcesso();
                esitoErr.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ERROR, DalriNixCommon.TipoErroreEnum.Generico, $"Fallito riavvio del servizio PostgreSQL. Dettagli: {ex.Message}");
                return esitoErr;
            }
            finally
            {
                // Outside developer mode the script is removed even after a failure; in developer
                // mode it stays in the temp folder.
                if (!CContestoApplicazione.IsDeveloperMode)
                    CUtility.EliminaFile(scriptPath);
            }
        }

        /// <summary>
        /// Picks the IPv4 address used to build the pg_hba subnet. Interfaces must be up, not
        /// loopback or tunnel, and have no "Virtual" or "VPN" in their description. Each must also
        /// have a gateway and answer one outbound ping sent from that address. The first interface
        /// that passes wins, otherwise loopback is returned.
        /// </summary>
        private static string GetLocalIpAddress()
{
    // Preferisci attivamente le interfacce fisiche su cui girano i servizi web (non loopback e non virtuali)
    var validInterfaces = new List<(string Ip, string Desc)>();

    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().Where(nic => 
             nic.OperationalStatus == OperationalStatus.Up && 
             nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
             nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
             !nic.Description.Contains("Virtual", StringComparison.OrdinalIgnoreCase) &&
             !nic.Description.Contains("VPN", StringComparison.OrdinalIgnoreCase)))
    {
        IPInterfaceProperties ipProps = nic.GetIPProperties();
        // Interfaces without a default gateway are skipped before any ping is spent on them.
        if (ipProps.GatewayAddresses.FirstOrDefault() != null)
        {
            // Only the first IPv4 unicast address of the interface is tried; IPv6 addresses are
            // ignored.
            string? potentialIp = ipProps.UnicastAddresses
                .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(ua => ua.Address.ToString())
                .FirstOrDefault();
            
            if (!string.IsNullOrEmpty(potentialIp))
            {
                // Verifica a runtime tramite pingback su Google DNS (8.8.8.8)
                Process p = new Process();
                p.StartInfo.FileName = "ping";
                // -S sets the source address and -n 1 sends a single echo request, so the check
                // proves that this specific address can reach the network.
                p.StartInfo.Arguments = $"8.8.8.8 -S {potentialIp} -n 1";
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                try 
                {
                    // If the ping process cannot start or read, the interface is simply not added.
                    p.Start();
                    // ReadToEnd blocks until ping closes its output, so the 3000 ms wait that
                    // follows mostly applies after the output has arrived.
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(3000);
                    // A reply line contains "TTL="; timeouts and unreachable messages do not, so
                    // those interfaces are rejected.
                    if (output.Contains("TTL=") || output.Contains("TTL="))
                    {
                        validInterfaces.Add((potentialIp, nic.Description));
                    }
                }
                catch { }
            }
        }
    }

    // Both branches return the first interface that passed, in the order GetAllNetworkInterfaces
    // reported them.
    if (validInterfaces.Count == 1) return validInterfaces[0].Ip;
    if (validInterfaces.Count > 1) 
    {
        // Se ci sono più interfacce (es. Wi-Fi + Ethernet), scegli quella su cui giri e sei connesso col cavo o Wifi
        // Qui puntiamo tendenzialmente alla prima valida (molto spesso Ethernet ha una metrica migliore)
        return validInterfaces[0].Ip;
    }

    // AvviaSetup treats this loopback value as "no usable address" and stops.
    return "127.0.0.1"; // fallback
}

private static string GetSubnetFromIP(string ipAddress)
{
    var parts = ipAddress.Split('.').Select(int.Parse).ToArray();
    if (parts.Length != 4)
        throw new FormatException("Indirizzo IP non valido.");
    
    return $"{parts[0]}.{parts[1]}.0.0/16";
}

        /// <summary>
        /// Appends an allow rule for the subnet to pg_hba.conf inside marker lines, then restarts
        /// the service so PostgreSQL reloads the file. A missing file returns the result as
        /// constructed, an existing marker block returns OK without changes, and exceptions,
        /// including a failed backup copy, become the returned result.
        /// </summary>
        private async Task<DalriNixCommon.CEsitoOperazione> AggiornaPgHbaERebootAsync(string pgHbaPath, string subnet)
        {
            var esito = new DalriNixCommon.CEsitoOperazione();

            try
            {
                if (!File.Exists(pgHbaPath))
                    return esito; // Se non c'è nessuna istanza pg predisposta, supera ignorando silenziosamente

                // The timestamp has one-second resolution; because overwrite is false, a second
                // run within the same second makes File.Copy throw, and the catch turns that into
                // an error result.
                var bakPath = pgHbaPath + $".bak.{DateTime.Now:yyyyMMddHHmmss}";
                File.Copy(pgHbaPath, bakPath, false);

                // The whole file is held in memory so that it can be rewritten with the block
                // appended after the original lines, in their original order.
                var lines = (await File.ReadAllLinesAsync(pgHbaPath).ConfigureAwait(false)).ToList();

                // Chiave per idempotenza: verifica se una regola simile è già stata aggiunta
                var startTag = "# -- PER CONFIGURAZIONE GECO (START)--";
                    var endTag = "# -- PER CONFIGURAZIONE GECO (END)--";
                
                    // Standard pg_hba.conf format: connection type host (TCP/IP), all databases,
                    // all users, the given address range, and scram-sha-256 password
                    // authentication.
                    var newrule1 = $"host    all             all             {subnet}            scram-sha-256";
                
                    // Only the start marker is checked, trimmed, so a block from an earlier run is
                    // recognised even if it sits elsewhere in the file with different indentation.
                    if (!lines.Any(l => l.Trim() == startTag))
                    {
                        lines.Add("");
                        lines.Add(startTag);
                        lines.Add(newrule1);
                        lines.Add(endTag);
                        var utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false); // niente BOM, come quello originale
                        // The file is rewritten in full before the restart, so the service only
                        // starts again after the new rule is on disk.
                        await File.WriteAllLinesAsync(pgHbaPath, lines, utf8NoBom).ConfigureAwait(false);
                            _logger?.LogMessage("Regola aggiunta a pg_hba.conf con successo.");
                
                            // 3. Reboot servizio Windows associato a PostgreSQL
                            var serviceName = TrovaServicePostgres();
                            // When no service is found, the rule is still written and OK is
                            // returned without a restart.
                            if (!string.IsNullOrEmpty(serviceName))
                            {
                                var rebootEsito = await RiavviaServizioPostgresAsync(serviceName);
                                // A failed restart is returned in place of this method's own
                                // result, so the caller sees the restart's description.
                                if (rebootEsito.esito != DalriNixCommon.EsitoOperazioneEnum.OK)
                                    return rebootEsito;
                            }
                
                            esito.esito = DalriNixCommon.EsitoOperazioneEnum.OK;
                    }
                    else
                    {
                        esito.esito = DalriNixCommon.EsitoOperazioneEnum.OK;
                        esito.descrizione = "La regola GECO esiste già.";
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex);
            }

            return esito;
        }

        /// <summary>
        /// Cerca dinamicamente il servizio e analizza il valore ImagePath (flag -D) 
        /// per trovare la cartella dati che contiene pg_hba.conf, anche se personalizzata. 
        /// </summary>
        private string? TrovaCartellaDatiPostgres()
        {
            // Uses the same probed service name as the restart, so the data folder and the
            // restarted service belong to the same installation.
            var serviceName = TrovaServicePostgres();
            if (string.IsNullOrEmpty(serviceName))
            {
                _logger?.LogError("Servizio PostgreSQL non trovato, impossibile determinare la cartella dati.");
                return null;
            }

            try
            {
                // Usiamo RegistryView.Registry64 per leggere correttamente il path su sistemi a 64-bit
                using (var machineKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    // This lookup uses the 64-bit registry view, while the service scans use
                    // RegistryView.Default.
                    using (var serviceKey = machineKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
                    {
                        if (serviceKey == null)
                        {
                            _logger?.LogError($"Impossibile trovare la chiave di registro per il servizio '{serviceName}'.");
                            return null;
                        }

                        var imagePath = serviceKey.GetValue("ImagePath") as string;
                        if (string.IsNullOrEmpty(imagePath))
                        {
                            _logger?.LogError($"Valore 'ImagePath' non trovato per il servizio '{serviceName}'.");
                            return null;
                        }

                        // Il formato tipico di ImagePath e': "C:\path\to\pg_ctl.exe" runservice -D C:\my\data -N ...
                        // Cerchiamo il flag "-D" seguito eventualmente da quotazione e dalla cartella path
                        var dIndex = imagePath.IndexOf("-D ", StringComparison.OrdinalIgnoreCase);
                        // The search is case-insensitive, so a "-d " in ImagePath also matches,
                        // and only the first occurrence is used.
                        if (dIndex != -1)
                        {
                                string? dataPath;
                                // afterD is everything after the flag and its single following
                                // space.
                                var afterD = imagePath.Substring(dIndex + "-D ".Length);
                                // For a quoted path the text between the quotes is taken, so
                                // spaces inside it are kept; e.g. -D "C:\Program
                                // Files\PostgreSQL\16\data" -w yields C:\Program
                                // Files\PostgreSQL\16\data.
                                if (afterD.StartsWith("\""))
                                {
                                    var endQuote = afterD.IndexOf("\"", 1);
                                    // An opening quote with no closing quote gives null.
                                    if (endQuote > 0) dataPath = afterD.Substring(1, endQuote - 1);
                                    else return null;
                                }
                                else
                                {
                                    var endSpace = afterD.IndexOf(" ");
                                    // An unquoted path ends at the first space, or runs to the end
                                    // of ImagePath when no space follows.
                                    dataPath = endSpace > 0 ? afterD.Substring(0, endSpace) : afterD;
                                }
                                return dataPath;
                        }
                        else
                        {
                            // Falls through to the final return, so a missing flag also yields
                            // null.
                            _logger?.LogError($"Flag '-D' non trovato in ImagePath per il servizio '{serviceName}'. ImagePath: {imagePath}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore durante la ricerca della cartella dati di PostgreSQL: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Configura le regole di ingresso e uscita TCP nel firewall per permettere l'esposizione della porta 5432 remotamente.
        /// </summary>
        private async Task<DalriNixCommon.CEsitoOperazione> AggiungiRegoleFirewallAsync()
        {
            // Starts as OK and is switched to ERROR only if the script fails or cannot be run.
            var esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.OK, "Regole firewall per PostgreSQL create/aggiornate.");
            var processHelper = new CProcessHelper();

            // Same self-elevating pattern as the restart script, but here a cancelled UAC prompt
            // is caught and turned into exit code 1. The elevated copy deletes any rules with the
            // same display names before creating new inbound and outbound TCP rules for local port
            // 5432, so repeated runs do not pile up duplicates. It then reads both rules back with
            // -ErrorAction Stop, so a missing rule ends in the catch with exit 1.
            var psScriptContent = $@"
# 1. Script di auto-elevazione
if (-not ([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) {{
    try {{
        # Non siamo admin, riavviamo lo script corrente con privilegi elevati e attendiamo la fine.
        $arguments = @(
            '-ExecutionPolicy',
            'Bypass',
            '-File',
            ""$($myinvocation.MyCommand.Path)"",
            '-Elevated'
        )

        $p = Start-Process powershell.exe -Verb RunAs -ArgumentList $arguments -PassThru -Wait
        exit $p.ExitCode
    }}
    catch {{
        Write-Error ""Elevazione annullata o fallita: $_""
        exit 1
    }}
}}

# 2. Logica effettiva (eseguita solo con privilegi di amministratore)
$ErrorActionPreference = 'Stop'

try {{
    # --- Regola in entrata ---
    $ruleInName = ""PostgreSQL Geco In""
    Write-Host ""Configuring inbound rule: $ruleInName""
    if (Get-NetFirewallRule -DisplayName $ruleInName -ErrorAction SilentlyContinue) {{
        Write-Host ""Rule '$ruleInName' already exists. Removing it.""
        Remove-NetFirewallRule -DisplayName $ruleInName
    }}
    New-NetFirewallRule -DisplayName $ruleInName -Direction Inbound -Action Allow -Protocol TCP -LocalPort 5432
    Write-Host ""Inbound rule '$ruleInName' created successfully.""

    # --- Regola in uscita ---
    $ruleOutName = ""PostgreSQL Geco Out""
    Write-Host ""Configuring outbound rule: $ruleOutName""
    if (Get-NetFirewallRule -DisplayName $ruleOutName -ErrorAction SilentlyContinue) {{
        Write-Host ""Rule '$ruleOutName' already exists. Removing it.""
        Remove-NetFirewallRule -DisplayName $ruleOutName
    }}
    New-NetFirewallRule -DisplayName $ruleOutName -Direction Outbound -Action Allow -Protocol TCP -LocalPort 5432
    Write-Host ""Outbound rule '$ruleOutName' created successfully.""

    # Verifica finale: le regole devono esistere davvero
    $inRule = Get-NetFirewallRule -DisplayName $ruleInName -ErrorAction Stop
    $outRule = Get-NetFirewallRule -DisplayName $ruleOutName -ErrorAction Stop

    if (-not $inRule -or -not $outRule) {{
        throw ""Verifica finale fallita: regole firewall non trovate dopo la creazione.""
    }}

    Write-Host ""Firewall rules configured successfully.""
    exit 0
}}
catch {{
    Write-Error ""An error occurred during firewall configuration: $_""
    exit 1
}}
";

            var tempDir = Path.GetTempPath();
            // A unique GUID-based name, as in the restart script, so runs cannot overwrite each
            // other's script file.
            var scriptPath = Path.Combine(tempDir, $"firewall_rules_{Guid.NewGuid():N}.ps1");

            try
            {
                await File.WriteAllTextAsync(scriptPath, psScriptContent);
                _logger?.LogMessage($"Esecuzione script configurazione firewall: {scriptPath}");

                // Unlike the 60-second restart, this call passes -1 as the timeout.
                var esitoProregola = await processHelper.EseguiAsync(
                    "powershell.exe",
                    $"-ExecutionPolicy Bypass -File \"{scriptPath}\"",
                    "",
                    true,
                    true,
                    timeOutMilliseconds: -1
                );

                // The process error text is wrapped into this method's own ERROR result, which
                // AvviaSetup attaches without stopping.
                if (esitoProregola.IsErrore)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ERROR, DalriNixCommon.TipoErroreEnum.Generico, $"Configurazione firewall PostgreSQL fallita: {esitoProregola.descrizione}");
                    _logger?.LogWarning($"Configurazione firewall PostgreSQL fallita. Dettagli: {esitoProregola.descrizione}");
                }
                else
                {
                    _logger?.LogMessage($"Configurazione firewall PostgreSQL completata con successo.");
                }
            }
            catch (Exception ex)
            {
                // Errors writing or launching the script are reported the same way as a failing
                // script.
                esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ERROR, DalriNixCommon.TipoErroreEnum.Generico, $"Fallita configurazione delle regole firewall per PostgreSQL. Dettagli: {ex.Message}");
            }
            finally
            {
                // Outside developer mode the script file is handed to CUtility.EliminaFile whether
                // or not the configuration succeeded.
                if (!CContestoApplicazione.IsDeveloperMode)
                    CUtility.EliminaFile(scriptPath);
            }

            return esito;
        }
    }
}
