/*
 * Finds OpenVPN clients on this machine, reads their .ovpn profiles, and rewrites the profiles
 * that point at the servers in a fixed indicator list. It can also stop running OpenVPN processes.
 * Each client kind is reached through an IOpenVpnAdapter, which supplies executable paths, a
 * registry check, profile folders and process names; only adapters found installed take part in
 * any scan. A check is done in order: installation, then profile discovery, then indicator
 * matching. Migration rewrites each chosen file after taking a backup copy of it. Process shutdown
 * tries user-level closing first and falls back to an elevated PowerShell script only when access
 * was denied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TLauncher.varie;
using DalriNixCommon;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace TLauncher.Applicazione.Varie.Vpn.OpenVpn
{
    internal sealed class COpenVpnManager
    {
        /// <summary>
        /// Lazy with its default mode builds the single instance once, on first access, even when
        /// several threads ask for it at the same time.
        /// </summary>
        public static COpenVpnManager Instance => _instance.Value;
        private static TLauncher.CContestoApplicazione App => TLauncher.CContestoApplicazione.GetInstance();
        private static readonly Lazy<COpenVpnManager> _instance = new Lazy<COpenVpnManager>(() => new COpenVpnManager());

        /// <summary>
        /// The list order is fixed in the constructor: the Connect adapter, then the Community
        /// adapter. This order sets the order in which profile folders are scanned and process
        /// names are collected.
        /// </summary>
        private readonly List<IOpenVpnAdapter> _adapters;

        /// <summary>
        /// Holds what ParseProfiloDaFile reads from one .ovpn file. Every property defaults to an
        /// empty string, so a parsed profile never carries nulls.
        /// </summary>
        internal sealed class COpenVpnProfilo
        {
            public string NomeProfilo { get; set; } = string.Empty;
            public string PercorsoFile { get; set; } = string.Empty;
            public string RemoteHost { get; set; } = string.Empty;
            public string RemotePort { get; set; } = string.Empty;
            public string Protocollo { get; set; } = string.Empty;
            /// <summary>
            /// Holds the first active "remote" line exactly as written in the file, and is empty
            /// when there is none. The indicator match searches this text.
            /// </summary>
            public string RemoteLineRaw { get; set; } = string.Empty;
        }

        internal sealed class CEsitoCheckMigrazioneOpenVpn
        {
            public bool OpenVpnInstallato { get; set; }
            public bool EsisteProfiloNostriServer { get; set; }
            /// <summary>
            /// After a check that found matches, this holds only the matching profiles; otherwise
            /// it holds every profile read.
            /// </summary>
            public List<COpenVpnProfilo> ProfiliConfigurati { get; set; } = new List<COpenVpnProfilo>();
        }
        public enum VpnClientTypeEnum
		{
			NonRilevato,
			OpenVpnConnect,
			OpenVpnCommunity
		}

        private COpenVpnManager()
        {
            _adapters = new List<IOpenVpnAdapter>
            {
                new COpenVpnConnectAdapter(),
                new COpenVpnCommunityAdapter()
            };
        }

        /// <summary>
        /// An adapter counts as installed if any of its non-blank executable paths exists on disk,
        /// or, failing that, if its registry check succeeds. A null adapter counts as not
        /// installed.
        /// </summary>
        private bool IsAdapterInstallato(IOpenVpnAdapter adapter)
        {
            if (adapter == null) return false;
            return adapter.GetPossibiliPercorsiExe().Where(p => !string.IsNullOrWhiteSpace(p)).Any(File.Exists)
                   || adapter.IsInstallatoInRegistry();
        }

        private List<IOpenVpnAdapter> GetAdapterInstallati()
        {
            return _adapters.Where(IsAdapterInstallato).ToList();
        }

        /// <summary>
        /// Trims and lower-cases the fixed indicator strings and removes duplicates, so they can be
        /// matched as substrings against the lower-cased text from CreaTestoProfilo.
        /// </summary>
        private static List<string> GetIndicatoriServerDalriNixLab()
        {
            IEnumerable<string> rawIndicatori = new[] { "vpn.server.example", "203.0.113.32" };
            if (rawIndicatori == null)
            {
                return new List<string>();
            }
            return rawIndicatori
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim().ToLowerInvariant())
                .Distinct()
                .ToList();
        }

        private static string CreaTestoProfilo(COpenVpnProfilo profilo)
        {
            if (profilo == null) return string.Empty;
            // Joins the name, host, raw remote line and file path into one lower-cased string. An
            // indicator found in any of these counts as a match, including one that appears only
            // in the file path or name.
            return $"{profilo.NomeProfilo} {profilo.RemoteHost} {profilo.RemoteLineRaw} {profilo.PercorsoFile}".ToLowerInvariant();
        }

        private static bool IsProfiloDalriNixLab(COpenVpnProfilo profilo)
        {
            if (profilo == null || GetIndicatoriServerDalriNixLab() == null || GetIndicatoriServerDalriNixLab().Count == 0) return false;

            string testo = CreaTestoProfilo(profilo);
            // Matching is plain substring search: an indicator contained inside a longer host name
            // also matches.
            return GetIndicatoriServerDalriNixLab().Any(ind => testo.Contains(ind));
        }

        /// <summary>
        /// Returns a new list of the matching profiles and never returns null. A null input gives
        /// an empty list.
        /// </summary>
        internal static List<COpenVpnProfilo> FiltraProfiliDalriNixLab(IEnumerable<COpenVpnProfilo> profili)
        {
            if (GetIndicatoriServerDalriNixLab().Count == 0 || profili == null)
            {
                return new List<COpenVpnProfilo>();
            }

            return profili
                .Where(p => IsProfiloDalriNixLab(p))
                .ToList();
        }

        /// <summary>
        /// Runs the full pre-migration check. If any step returns a failed result, that result is
        /// attached as a sub-result and the method returns at once, leaving datoAggiuntivo
        /// unassigned. Callers therefore need to check IsOk before reading the data.
        /// </summary>
        public CEsitoOperazione<CEsitoCheckMigrazioneOpenVpn> EseguiCheckMigrazioneOpenVpn()
        {
            var esito = new CEsitoOperazione<CEsitoCheckMigrazioneOpenVpn>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Check migrazione OpenVPN");

            try
            {
                var risultato = new CEsitoCheckMigrazioneOpenVpn();

                var esitoInstallazione = VerificaInstallazioneOpenVpn();
                if (!esitoInstallazione.IsOk)
                {
                    esito.AggiungiSottoEsito(esitoInstallazione, true);
                    risultato.OpenVpnInstallato = false;
                    return esito;
                }

                // A successful check can still report false. In that case the result carries
                // OpenVpnInstallato = false, and no profile scan is done.
                risultato.OpenVpnInstallato = esitoInstallazione.GetdatoAggiuntivoTipizzato();
                if (!risultato.OpenVpnInstallato)
                {
                    esito.datoAggiuntivo = risultato;
                    return esito;
                }

                var esitoProfili = GetConnessioniConfigurate();
                if (!esitoProfili.IsOk)
                {
                    esito.AggiungiSottoEsito(esitoProfili, true);
                    return esito;
                }

                risultato.ProfiliConfigurati = esitoProfili.GetdatoAggiuntivoTipizzato() ?? new List<COpenVpnProfilo>();

                // The profiles already read are passed in, so EsisteConnessioneVersoNostriServer
                // does not scan the disk a second time.
                var esitoPresenzaNostriServer = EsisteConnessioneVersoNostriServer(risultato.ProfiliConfigurati);
                if (!esitoPresenzaNostriServer.IsOk)
                {
                    esito.AggiungiSottoEsito(esitoPresenzaNostriServer, true);
                    return esito;
                }

                risultato.EsisteProfiloNostriServer = esitoPresenzaNostriServer.GetdatoAggiuntivoTipizzato();
                // Only when at least one profile matches is the list narrowed to the matching
                // ones. With no match, the full list is kept, and the flag tells the caller which
                // case applies.
                if (risultato.EsisteProfiloNostriServer)
                {
                    risultato.ProfiliConfigurati = FiltraProfiliDalriNixLab(risultato.ProfiliConfigurati);
                }

                esito.datoAggiuntivo = risultato;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante()} - {ex}"), true);
            }

            return esito;
        }

        /// <summary>
        /// The data is true when at least one adapter is detected. An exception leaves the data at
        /// its default and attaches an error sub-result.
        /// </summary>
        public CEsitoOperazione<bool> VerificaInstallazioneOpenVpn()
        {
            var esito = new CEsitoOperazione<bool>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica installazione OpenVPN");

            try
            {
                esito.datoAggiuntivo = GetAdapterInstallati().Count > 0;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante()} - {ex}"), true);
            }

            return esito;
        }

        /// <summary>
        /// Gathers the profile folders of every installed adapter, drops blank entries, and removes
        /// duplicates ignoring case. It then reads each .ovpn file in those folders and all their
        /// subfolders. Folders that do not exist are skipped. Files that fail to parse come back as
        /// null and are left out. An exception while listing files is caught below, and the whole
        /// result becomes an error.
        /// </summary>
        public CEsitoOperazione<List<COpenVpnProfilo>> GetConnessioniConfigurate()
        {
            var esito = new CEsitoOperazione<List<COpenVpnProfilo>>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Recupero connessioni OpenVPN configurate");
            try
            {
                var installati = GetAdapterInstallati();
                var elenco = new List<COpenVpnProfilo>();
                if (installati.Count == 0)
                {
                    esito.datoAggiuntivo = elenco;
                    return esito;
                }

                var cartelleProfili = installati
                    .SelectMany(a => a.GetPossibiliCartelleProfili() ?? Enumerable.Empty<string>())
                    .Where(d => !string.IsNullOrWhiteSpace(d))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                foreach (var cartella in cartelleProfili)
                {
                    if (!Directory.Exists(cartella)) continue;
                    foreach (var file in Directory.EnumerateFiles(cartella, "*.ovpn", SearchOption.AllDirectories))
                    {
                        var profilo = ParseProfiloDaFile(file);
                        if (profilo != null)
                        {
                            elenco.Add(profilo);
                        }
                    }
                }

                esito.datoAggiuntivo = elenco;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante()} - {ex}"), true);
            }

            return esito;
        }

        /// <summary>
        /// With profiliGiaLetti left null, this method runs its own disk scan through
        /// GetConnessioniConfigurate. A non-null list, even an empty one, is used as given. An
        /// empty list therefore gives false without scanning.
        /// </summary>
        public CEsitoOperazione<bool> EsisteConnessioneVersoNostriServer(List<COpenVpnProfilo> profiliGiaLetti = null)
        {
            var esito = new CEsitoOperazione<bool>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica presenza connessioni verso server aziendali");
            try
            {
                var profili = profiliGiaLetti;
                if (profili == null)
                {
                    var esitoProfili = GetConnessioniConfigurate();
                    if (!esitoProfili.IsOk)
                    {
                        esito.AggiungiSottoEsito(esitoProfili, true);
                        return esito;
                    }
                    profili = esitoProfili.GetdatoAggiuntivoTipizzato() ?? new List<COpenVpnProfilo>();
                }

                var connessioni = FiltraProfiliDalriNixLab(profili);
                esito.datoAggiuntivo = connessioni.Count > 0;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante()} - {ex}"), true);
            }

            return esito;
        }

        /// <summary>
        /// Takes the first non-blank line whose trimmed start is "remote " and the first whose
        /// trimmed start is "proto ", ignoring lines that start with '#' or ';'. Any read error
        /// returns null, and callers skip or replace that profile.
        /// </summary>
        private static COpenVpnProfilo ParseProfiloDaFile(string pathFile)
        {
            try
            {
                var righe = File.ReadAllLines(pathFile);
                var remote = righe.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l) &&
                                                       !l.TrimStart().StartsWith('#') &&
                                                       !l.TrimStart().StartsWith(';') &&
                                                       l.TrimStart().StartsWith("remote ", StringComparison.OrdinalIgnoreCase));
                var proto = righe.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l) &&
                                                      !l.TrimStart().StartsWith('#') &&
                                                      !l.TrimStart().StartsWith(';') &&
                                                      l.TrimStart().StartsWith("proto ", StringComparison.OrdinalIgnoreCase));

                string host = string.Empty;
                string porta = string.Empty;
                if (!string.IsNullOrWhiteSpace(remote))
                {
                    // Splits on spaces and tabs with empty entries removed. For example, "remote H
                    // 1194 udp" gives ["remote", "H", "1194", "udp"], so the host is "H" and the
                    // port is "1194". A line with only "remote H" leaves the port empty.
                    var parti = remote.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parti.Length >= 2) host = parti[1];
                    if (parti.Length >= 3) porta = parti[2];
                }

                string protocollo = string.Empty;
                if (!string.IsNullOrWhiteSpace(proto))
                {
                    var parti = proto.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parti.Length >= 2) protocollo = parti[1];
                }

                return new COpenVpnProfilo
                {
                    NomeProfilo = Path.GetFileNameWithoutExtension(pathFile),
                    PercorsoFile = pathFile,
                    RemoteHost = host,
                    RemotePort = porta,
                    Protocollo = protocollo,
                    RemoteLineRaw = remote ?? string.Empty
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null entries are dropped first. An empty input returns an empty list together with a
        /// Warning sub-result.
        /// </summary>
        public CEsitoOperazione<List<COpenVpnProfilo>> MigraProfiliOpenVpn(IEnumerable<COpenVpnProfilo> profiliDaMigrare)
        {
            var esito = new CEsitoOperazione<List<COpenVpnProfilo>>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Migrazione profili OpenVPN");
            try
            {
                var elenco = (profiliDaMigrare ?? Enumerable.Empty<COpenVpnProfilo>())
                    .Where(p => p != null)
                    .ToList();

                var migrati = new List<COpenVpnProfilo>();
                if (elenco.Count == 0)
                {
                    esito.datoAggiuntivo = migrati;
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Warning, TipoErroreEnum.Nessuno, "Nessun profilo da migrare."), true);
                    return esito;
                }

                // Each profile has its own try block, so one failed file adds an Error sub-result
                // and the loop moves on to the next profile.
                foreach (var profilo in elenco)
                {
                    try
                    {
                        // A blank path only adds a Warning, but a path whose file is missing adds
                        // an Error. Either way the profile is left out of the returned list.
                        if (string.IsNullOrWhiteSpace(profilo.PercorsoFile))
                        {
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Warning, TipoErroreEnum.Nessuno, $"Profilo '{profilo.NomeProfilo}': percorso file non valorizzato."), true);
                            continue;
                        }

                        if (!File.Exists(profilo.PercorsoFile))
                        {
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, $"Profilo '{profilo.NomeProfilo}': file non trovato '{profilo.PercorsoFile}'."), true);
                            continue;
                        }

                        // The backup is made before the read and overwrite. If the copy throws,
                        // the original file is left untouched and the profile is reported as
                        // failed.
                        var backup = CreaBackupConTimestamp(profilo.PercorsoFile);
                        var contenutoOriginale = File.ReadAllText(profilo.PercorsoFile);
                        // The target port is fixed here at "1195". It is passed to
                        // MigraContenutoConfig, which also forces the protocol to udp.
                        var contenutoMigrato = MigraContenutoConfig(contenutoOriginale, "1195");
                        File.WriteAllText(profilo.PercorsoFile, contenutoMigrato);

                        // The rewritten file is parsed again, so the returned profile shows the
                        // new remote line. If that parse fails, the input profile is returned
                        // unchanged instead.
                        var profiloMigrato = ParseProfiloDaFile(profilo.PercorsoFile) ?? profilo;
                        migrati.Add(profiloMigrato);

                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, $"Profilo '{profilo.NomeProfilo}' migrato con successo. Backup: '{backup}'."), false);
                    }
                    catch (Exception exProfilo)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, "Errore migrazione profilo '" + profilo?.NomeProfilo + "': " + exProfilo.Message), true);
                    }
                }

                esito.datoAggiuntivo = migrati;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno,
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante()} - {ex}"), true);
            }

            return esito;
        }

        /// <summary>
        /// The backup goes in the same folder, named after the original file with the timestamp and
        /// ".bak" appended. If that name already exists, "_1", "_2" and so on are added before
        /// ".bak" until a free name is found. File.Copy is called with overwrite false, so an
        /// existing file is never replaced.
        /// </summary>
        private static string CreaBackupConTimestamp(string percorsoFileOriginale)
        {
            var cartella = Path.GetDirectoryName(percorsoFileOriginale) ?? string.Empty;
            var nomeFile = Path.GetFileName(percorsoFileOriginale);
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            var nomeBackup = nomeFile + "." + timestamp + ".bak";
            var percorsoBackup = Path.Combine(cartella, nomeBackup);
            var progressivo = 1;
            while (File.Exists(percorsoBackup))
            {
                nomeBackup = $"{nomeFile}.{timestamp}_{progressivo}.bak";
                percorsoBackup = Path.Combine(cartella, nomeBackup);
                progressivo++;
            }
            File.Copy(percorsoFileOriginale, percorsoBackup, false);
            return percorsoBackup;
        }

        /// <summary>
        /// Content that is empty or only whitespace is returned as is. Otherwise the method applies
        /// three rewrites in order: tls-auth tags become tls-crypt tags, remote lines are
        /// rewritten, and key-direction lines are removed. Trailing whitespace is trimmed at the
        /// end.
        /// </summary>
        private static string MigraContenutoConfig(string contenutoOriginale, string nuovaPorta)
        {
            if (string.IsNullOrWhiteSpace(contenutoOriginale)) return contenutoOriginale;

            var contenutoConTlsCrypt = contenutoOriginale
                .Replace("<tls-auth>", "<tls-crypt>")
                .Replace("</tls-auth>", "</tls-crypt>");

            // Matches only "remote" at the very start of a line, followed by a host, a numeric
            // port and udp or tcp. For example, "remote H 443 tcp" becomes "remote H 1195 udp". An
            // indented line, or a remote line without a port and protocol, is left unchanged.
            var remoteRegex = new Regex(@"^remote\s+(\S+)\s+\d+\s+(udp|tcp)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            var contenutoLineeMigrate = remoteRegex.Replace(
                contenutoConTlsCrypt,
                "remote $1 " + nuovaPorta + " udp");

            // Removes each key-direction line together with its line break, so no blank line is
            // left in its place.
            var keyDirectionRegex = new Regex(@"^key-direction\s+\d+\s*\r?\n?", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            var finale = keyDirectionRegex.Replace(contenutoLineeMigrate, "");
            return finale.TrimEnd();

        }


        /// <summary>
        /// Process names come from every installed adapter. Each is trimmed and stripped of its
        /// extension, so "openvpn.exe" becomes "openvpn", which is the form
        /// Process.GetProcessesByName expects. Duplicates are removed ignoring case.
        /// </summary>
        public CEsitoOperazione TerminaConnessioniOpenVpnAttiveConFallbackElevazione(int timeoutMs = 4000)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Termine connessioni OpenVPN attive");
            
            try
            {
                var processiDaTerminare = GetAdapterInstallati()
                    .SelectMany(a => a.GetNomiProcessiDaTerminare() ?? Enumerable.Empty<string>())
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => Path.GetFileNameWithoutExtension(n.Trim()))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                var risultatoNormale = TerminaProcessiOpenVpnNormale(processiDaTerminare, timeoutMs);
                esito.AggiungiSottoEsito(risultatoNormale, false);

                // The elevated script runs only when the user-level attempt returned a failed
                // result. TerminaProcessiOpenVpnNormale marks a failure only when access was
                // denied.
                if (risultatoNormale.IsOk)
                {
                    return esito;
                }

                var risultatoElevato = TerminaProcessiOpenVpnElevatoViaScript(processiDaTerminare);
                esito.AggiungiSottoEsito(risultatoElevato, true);
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno,
                    "Errore imprevisto in " + CUtility.GetFunzioneChiamante() + " - " + ex.Message), true);
            }

            return esito;
        }

        /// <summary>
        /// For each running process, the method first asks the main window to close and waits up to
        /// timeoutMs. If the process has not exited, it kills the process and all its child
        /// processes, then waits again. Other exceptions only add Warnings, and the overall result
        /// stays Ok.
        /// </summary>
        private CEsitoOperazione TerminaProcessiOpenVpnNormale(string[] processNames, int timeoutMs)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Tentativo chiusura OpenVPN (permessi utente)");
            bool accessoNegato = false;

            foreach (var processName in processNames)
            {
                foreach (var process in Process.GetProcessesByName(processName))
                {
                    try
                    {
                        if (process.HasExited) continue;

                        process.CloseMainWindow();
                        if (!process.WaitForExit(timeoutMs))
                        {
                            process.Kill(true);
                            process.WaitForExit(timeoutMs);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A Win32Exception or UnauthorizedAccessException is taken as a sign that
                        // access was denied. Setting the flag turns the result into an error,
                        // which makes the caller try elevation.
                        if (ex is Win32Exception || ex is UnauthorizedAccessException)
                            accessoNegato = true;

                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Warning, TipoErroreEnum.Nessuno,
                            $"Processo {process.ProcessName} ({process.Id}) non terminato in user-mode: {ex.Message}"), false);
                    }
                }
            }

            if (accessoNegato)
            {
                esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, "Permessi insufficienti in modalità utente. Richiesta elevazione.");
            }

            return esito;
            
        }



        /// <summary>
        /// Writes a PowerShell script into the launcher user folder, under Scripts, then runs it
        /// through the "runas" verb. This triggers the elevation prompt and blocks until the script
        /// exits. An empty name list returns Ok without starting anything.
        /// </summary>
        private static CEsitoOperazione TerminaProcessiOpenVpnElevatoViaScript(IEnumerable<string> processNames)
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Tentativo chiusura OpenVPN elevato (runas)");

            try
            {
                var nomiNormalizzati = (processNames ?? Enumerable.Empty<string>())
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => Path.GetFileNameWithoutExtension(n.Trim()))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                if (nomiNormalizzati.Length == 0)
                {
                    return esito;
                }

                var cartellaScript = Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "Scripts");
                Directory.CreateDirectory(cartellaScript);

                var percorsoScript = Path.Combine(cartellaScript, "StopOpenVpnProcesses.ps1");

                // Costruisco la lista in modo parametrico
                var elenco = string.Join(",", nomiNormalizzati.Select(n => "'" + n.Replace("'", "''") + "'"));

                // The script ignores errors for each process, force-stops every process with a
                // matching name, and ends with "exit 0".
                var contenutoScript = ($@"
$ErrorActionPreference = 'SilentlyContinue'
$names = @({elenco})
foreach ($n in $names) {{
    Get-Process -Name $n -ErrorAction SilentlyContinue | Stop-Process -Force -ErrorAction SilentlyContinue
}}
exit 0
").Trim();

                // The script file is overwritten on every call and is not deleted afterwards.
                File.WriteAllText(percorsoScript, contenutoScript);

                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -ExecutionPolicy Bypass -File \"" + percorsoScript + "\"",
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // If Process.Start returns null, a new error result is returned in place of esito,
                // so its description differs from the other outcomes.
                using (var p = Process.Start(psi))
                {
                    if (p == null)
                    {
                        return new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Impossibile avviare lo script elevato.");
                    }

                    // WaitForExit has no timeout here, so the call blocks until the elevated
                    // script ends.
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, $"Script elevato terminato con ExitCode={p.ExitCode}.");
                    }
                }
            }
            catch (Win32Exception wex) when (wex.NativeErrorCode == CProcessHelper.ERROR_CANCELLED) // UAC annullato
            {
                // When the user declines the elevation prompt, the launcher gets a Win32Exception
                // with the cancelled error code. It is reported with
                // TipoErroreEnum.AnnullaOperazione so callers can tell it apart from a real
                // failure.
                esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.AnnullaOperazione, "Elevazione annullata dall'utente.");

            }
            catch (Exception ex)
            {
                esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, "Errore fallback elevato: " + ex.Message);
            }

            return esito;
        }
    }
}
