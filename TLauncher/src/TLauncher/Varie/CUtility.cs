/*
 * Shared helpers for errors, files, folders, zip archives, downloads, paths, versions, network
 * addresses, texts, initials colours and DPI scaling. Most helpers that touch the disk or the
 * network catch every exception and pass it to CreaErroreDaEccezione. That method builds the text
 * with CostruisceErrorePerEccezione, logs it through GetLogger and returns a failed CResult, so
 * callers test Failure instead of catching. GetLogger reads the application context, so before the
 * context exists nothing is logged, but the error result is still returned.
 * MoveDirectoryWithMerge, GetLastPartOfPath and the DPI helpers catch nothing, so their exceptions
 * reach the caller.
 */
using System.Net.Http;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using TLauncher.Varie;
using TLauncher.Varie.Logging;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.varie
{
    /// <summary>File, path, version, text and error helpers shared by the whole launcher.</summary>
    public static partial class CUtility
    {
        /// <summary>Colours given to the users' initials badges.</summary>
        public static readonly List<Color> ColoriUtenti = new List<Color>
        {
            Color.FromArgb(0x1E, 0x88, 0xE5), Color.FromArgb(0x43, 0xA0, 0x47), Color.FromArgb(0xF4, 0x51, 0x1E),
            Color.FromArgb(0x8E, 0x24, 0xAA), Color.FromArgb(0x00, 0x89, 0x7B), Color.FromArgb(0x6D, 0x4C, 0x41),
        };

        /// <summary>"Class.Method" of the caller, or the given member name.</summary>
        public static string GetFunzioneChiamante([CallerMemberName] string pNomeMembro = "")
        {
            // Frame 1 is the method that called this one; only its declaring type is taken from
            // it, while the member name comes from CallerMemberName, so a caller in class CDb
            // named Apri gives "CDb.Apri".
            var metodo = new StackFrame(1).GetMethod();
            return metodo?.DeclaringType != null ? $"{metodo.DeclaringType.Name}.{pNomeMembro}" : pNomeMembro;
        }

        public static string CostruisceErrorePerEccezione(Exception ex, string pMessaggio = "", string pCategoria = "", string pChiamante = "")
        {
            // Example: category "Db", caller "Apri", message "x.db" and exception text "denied"
            // give "Errore imprevisto in 'Db.Apri': x.db - denied"; the caller is written only
            // when a category is given.
            var testo = new StringBuilder("Errore imprevisto");
            if (!string.IsNullOrEmpty(pCategoria)) testo.Append(" in '").Append(pCategoria).Append(string.IsNullOrEmpty(pChiamante) ? "" : "." + pChiamante).Append('\'');
            if (!string.IsNullOrEmpty(pMessaggio)) testo.Append(": ").Append(pMessaggio);
            return testo.Append(" - ").Append(ex.Message).ToString();
        }

        public static CResult<T> CreaErroreDaEccezione<T>(Exception ex, string pMessaggio = "", string pCategoria = "", [CallerMemberName] string pChiamante = "")
        {
            string testo = CostruisceErrorePerEccezione(ex, pMessaggio, pCategoria, pChiamante);
            // The full exception goes to the log, while the returned result keeps only the text.
            GetLogger()?.LogError(testo, ex: ex);
            return new CErrorResult<T>(testo);
        }

        public static CResult CreaErroreDaEccezione(Exception ex, string pMessaggio = "", string pCategoria = "", [CallerMemberName] string pChiamante = "")
        {
            string testo = CostruisceErrorePerEccezione(ex, pMessaggio, pCategoria, pChiamante);
            GetLogger()?.LogError(testo, ex: ex);
            return new CErrorResult(testo);
        }

        public static CLogService GetLogger() => CContestoApplicazione.GetInstance()?.LogService;

        /// <summary>Joins URL parts with single slashes.</summary>
        public static string ComponiUrl(params string[] pParti) =>
            string.Join("/", pParti.Where(p => !string.IsNullOrEmpty(p)).Select((p, i) => i == 0 ? p.TrimEnd('/') : p.Trim('/')));

        /// <summary>The launcher's folder in the user's application data, created when missing.</summary>
        public static string GetPercorsoCartellaUtenteLauncher()
        {
            // CreateDirectory does nothing when the folder exists, so every call can return a
            // folder that is ready to be written, as the log path at start-up needs.
            string percorso = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CContestoApplicazione.NomeCartellaUtente);
            Directory.CreateDirectory(percorso);
            return percorso;
        }

        public static string GetPercorsoProgrammi() => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        public static Version GetVersioneLauncher() => Assembly.GetExecutingAssembly().GetName().Version;

        public static string GetVersioneLauncherString() => GetVersioneLauncher().ToString();

        public static CResult<Version> GetExeVersion(string pPercorsoExe)
        {
            try
            {
                if (!File.Exists(pPercorsoExe)) return new CErrorResult<Version>($"File '{pPercorsoExe}' non trovato");
                var info = FileVersionInfo.GetVersionInfo(pPercorsoExe);
                // A FileVersion that is missing or does not parse falls back to the assembly
                // version; a file that is not a .NET assembly makes that call throw, and the catch
                // turns it into an error result.
                return Version.TryParse(info.FileVersion, out Version versione)
                    ? new CSuccessResult<Version>(versione)
                    : new CSuccessResult<Version>(AssemblyName.GetAssemblyName(pPercorsoExe).Version);
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione<Version>(ex, pPercorsoExe);
            }
        }

        public static CResult<DateTime> GetDataUltimaModifica(string pPercorsoFile) =>
            File.Exists(pPercorsoFile) ? new CSuccessResult<DateTime>(File.GetLastWriteTime(pPercorsoFile)) : new CErrorResult<DateTime>($"File '{pPercorsoFile}' non trovato");

        public static CResult EliminaFile(string pPercorso, bool pErroreSeMancante = true)
        {
            try
            {
                // With pErroreSeMancante false, a file that is already gone counts as deleted.
                if (!File.Exists(pPercorso))
                    return pErroreSeMancante ? new CErrorResult($"File '{pPercorso}' non trovato") : new CSuccessResult();
                File.Delete(pPercorso);
                return new CSuccessResult();
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione(ex, pPercorso);
            }
        }

        public static CResult EliminaCartella(string pPercorso, bool pRicorsiva)
        {
            try
            {
                // A missing folder is a success; a non-recursive delete of a folder that is not
                // empty throws and becomes an error result.
                if (Directory.Exists(pPercorso)) Directory.Delete(pPercorso, pRicorsiva);
                return new CSuccessResult();
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione(ex, pPercorso);
            }
        }

        /// <summary>
        /// Trailing separators are trimmed so that "C:\A\B\" gives "B" and not an empty name.
        /// </summary>
        public static string GetLastPartOfPath(string pPercorso) => new DirectoryInfo(pPercorso.TrimEnd('\\', '/')).Name;

        public static string GetUpdateTemporaryFolderName(CSoftware pSoftware, string pDa, string pA) =>
            Path.Combine(Path.GetTempPath(), $"{pSoftware.TipoSoftware}_{pDa}_{pA}");

        /// <summary>Folders under pPercorsoBase (searched to any depth) named pCartella that hold pEseguibile.</summary>
        public static CResult<List<string>> CercaInstallazioneGestionaleInCartelle(string pPercorsoBase, string pCartella, string pEseguibile)
        {
            try
            {
                var trovate = new List<string>();
                // A missing base folder gives an empty list, not an error; a subfolder that cannot
                // be read during the deep search fails the whole search.
                if (!Directory.Exists(pPercorsoBase)) return new CSuccessResult<List<string>>(trovate);
                foreach (string cartella in Directory.EnumerateDirectories(pPercorsoBase, pCartella, SearchOption.AllDirectories))
                    if (File.Exists(Path.Combine(cartella, pEseguibile))) trovate.Add(cartella);
                return new CSuccessResult<List<string>>(trovate);
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione<List<string>>(ex, pPercorsoBase);
            }
        }

        public static bool ImpostaPermessiScrittura(string pCartella, string pUtente)
        {
            try
            {
                var sicurezza = Directory.GetAccessControl(pCartella);
                // Modify is inherited by subfolders and files; any failure is logged and reported
                // as false, not thrown.
                sicurezza.AddAccessRule(new FileSystemAccessRule(pUtente, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(pCartella, sicurezza);
                return true;
            }
            catch (Exception ex)
            {
                GetLogger()?.LogError($"Impossibile impostare i permessi di scrittura su '{pCartella}': {ex.Message}");
                return false;
            }
        }

        public static void MoveDirectoryWithMerge(string pOrigine, string pDestinazione)
        {
            Directory.CreateDirectory(pDestinazione);
            foreach (string file in Directory.GetFiles(pOrigine))
            {
                string destinazione = Path.Combine(pDestinazione, Path.GetFileName(file));
                // File.Move does not overwrite here, so an existing destination file is deleted
                // first; moved files replace the ones already there.
                if (File.Exists(destinazione)) File.Delete(destinazione);
                File.Move(file, destinazione);
            }
            foreach (string cartella in Directory.GetDirectories(pOrigine))
                MoveDirectoryWithMerge(cartella, Path.Combine(pDestinazione, Path.GetFileName(cartella)));
            // Only emptied folders are left after the moves and the recursion, so the source tree
            // is removed last.
            Directory.Delete(pOrigine, true);
        }

        public static CResult<bool> DecomprimiFilesInCartella(string pFileZip, string pCartella, bool pSovrascrivi)
        {
            try
            {
                Directory.CreateDirectory(pCartella);
                using var zip = ZipFile.OpenRead(pFileZip);
                foreach (var voce in zip.Entries)
                {
                    // Entries that end with "/" are folders in the archive.
                    string destinazione = Path.GetFullPath(Path.Combine(pCartella, voce.FullName));
                    if (voce.FullName.EndsWith("/")) { Directory.CreateDirectory(destinazione); continue; }
                    // The parent folder is created for every file because an archive may list
                    // files without their folder entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                    // With pSovrascrivi false, an existing file throws and the extraction stops
                    // with an error, keeping the files already written.
                    voce.ExtractToFile(destinazione, pSovrascrivi);
                }
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione<bool>(ex, pFileZip);
            }
        }

        /// <summary>
        /// The extraction runs on the thread pool; the token only stops it if it is cancelled
        /// before the work starts.
        /// </summary>
        public static Task<CResult<bool>> DecomprimiFilesAggiornamentoInCartellaAsync(string pFileZip, string pCartella, bool pSovrascrivi,
            IProgress<CProgressDataFileCopy> pProgresso, CancellationToken pCancellationToken) =>
            Task.Run(() => DecomprimiFilesInCartella(pFileZip, pCartella, pSovrascrivi), pCancellationToken);

        public static async Task<CResult<bool>> DownloadFileHttpAsync(string pUrl, string pPercorsoFile, IProgress<int> progress = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using var client = new HttpClient();
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is read
                // in chunks instead of being held in memory.
                using var risposta = await client.GetAsync(pUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (!risposta.IsSuccessStatusCode) return new CErrorResult<bool>($"Download di '{pUrl}' fallito: {(int)risposta.StatusCode} {risposta.ReasonPhrase}");
                // -1 means the server sent no length; then no progress is reported.
                long totale = risposta.Content.Headers.ContentLength ?? -1;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pPercorsoFile)));
                using var origine = await risposta.Content.ReadAsStreamAsync();
                using var file = File.Create(pPercorsoFile);
                var buffer = new byte[81920];
                long letti = 0;
                int n;
                while ((n = await origine.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    await file.WriteAsync(buffer, 0, n, cancellationToken);
                    letti += n;
                    // Example: 40960 bytes read of 163840 reports 25; a cancellation throws inside
                    // the loop and becomes an error result.
                    if (totale > 0) progress?.Report((int)(letti * 100 / totale));
                }
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErroreDaEccezione<bool>(ex, pUrl);
            }
        }

        public static async Task ApriFileConApplicazionePredefinitaAsync(string pPercorsoFile) =>
            await Task.Run(() => Process.Start(new ProcessStartInfo(pPercorsoFile) { UseShellExecute = true }));

        public static string GetNomeComputer() => Environment.MachineName;

        public static string GetUtenteWindowsCorrente() => Environment.UserDomainName + "\\" + Environment.UserName;

        /// <summary>The local address used to reach the LAN (the loopback when there is none).</summary>
        public static IPEndPoint GetLanEndpoint()
        {
            try
            {
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Connecting a UDP socket sends nothing; it only makes the system choose the local
                // address routed toward that address, which LocalEndPoint then reports.
                socket.Connect(IPAddress.Parse("10.255.255.255"), 1);
                return (IPEndPoint)socket.LocalEndPoint;
            }
            catch (SocketException)
            {
                return new IPEndPoint(IPAddress.Loopback, 0);
            }
        }

        /// <summary>
        /// Four dotted parts are required because IPAddress.TryParse also accepts short forms such
        /// as "10.1"; IPv6 texts are rejected too.
        /// </summary>
        public static bool IsValidIpAddress(string pIp) =>
            !string.IsNullOrWhiteSpace(pIp) && pIp.Split('.').Length == 4 && IPAddress.TryParse(pIp, out _);

        /// <summary>Removes line breaks, tabs and other control characters.</summary>
        public static string TogliCaratteriSpeciali(this string pTesto) =>
            pTesto == null ? "" : Regex.Replace(pTesto, @"[\r\n\t\p{Cc}]+", " ").Trim();

        /// <summary>Splits a text into lines of at most pLunghezza characters, at spaces where possible.</summary>
        public static string[] DividiStringa(this string pTesto, int pLunghezza)
        {
            var righe = new List<string>();
            var riga = new StringBuilder();
            foreach (string parola in (pTesto ?? "").Split(' '))
            {
                // Example with pLunghezza 10: "aa bbb cccc dd" gives "aa bbb" and "cccc dd",
                // because adding "cccc" would make 11; a word longer than the limit stays whole on
                // its own line.
                if (riga.Length > 0 && riga.Length + 1 + parola.Length > pLunghezza) { righe.Add(riga.ToString()); riga.Clear(); }
                if (riga.Length > 0) riga.Append(' ');
                riga.Append(parola);
            }
            if (riga.Length > 0) righe.Add(riga.ToString());
            return righe.ToArray();
        }

        /// <summary>A value that the settings file keeps encrypted (JsonEncrypt), decrypted with pChiave.</summary>
        public static string DecryptString(string pTestoCifrato, string pChiave)
        {
            // The text is wrapped in a JSON object and read back into CValoreCifrato, whose
            // JsonEncrypt property makes the resolver built with pChiave decrypt it while
            // deserializing.
            var impostazioni = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new CComportamentoCustomJsonSerializzatore(pChiave) };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { Valore = pTestoCifrato });
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CValoreCifrato>(json, impostazioni).Valore;
        }

        private class CValoreCifrato
        {
            [JsonEncrypt] public string Valore { get; set; }
        }

        /// <summary>Initials of a name: the first letters of its first two words.</summary>
        public static string GeneraInizialiDaNome(string pNome)
        {
            // Example: "mario.rossi@x" gives "MR", a single word gives one letter and an empty
            // name gives "".
            var parole = (pNome ?? "").Split(new[] { ' ', '.', '@' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(parole.Take(2).Select(p => char.ToUpperInvariant(p[0])));
        }

        /// <summary>An index in [0, pNumeroColori) that stays the same for the same text on every run.</summary>
        public static int CalcolaIndiceColoreStabile(string pTesto, int pNumeroColori)
        {
            int somma = 0;
            // unchecked lets the sum wrap on overflow instead of throwing; unlike
            // string.GetHashCode, this sum does not change from one run to the next.
            foreach (char c in pTesto ?? "") somma = unchecked(somma * 31 + c);
            // The remainder of a negative sum is negative, hence Abs. Example: "ab" gives 97*31+98
            // = 3105, and 3105 % 6 = 3; a count of 0 throws DivideByZeroException.
            return Math.Abs(somma % pNumeroColori);
        }

        public static Size GetDpiScaledSize(Control pControllo, int pLarghezza, int pAltezza)
        {
            // 96 DPI is a scale of 1; at 144 DPI a size of 200x100 becomes 300x150.
            float scala = GetDpi(pControllo) / 96f;
            return new Size((int)(pLarghezza * scala), (int)(pAltezza * scala));
        }

        /// <summary>
        /// At 144 DPI a size of 12 becomes 8.
        /// </summary>
        public static float GetDpiScaledFontSize(Control pControllo, float pDimensione) => pDimensione * 96f / GetDpi(pControllo);

        /// <summary>The DPI of the screen the control is drawn on (Control.DeviceDpi, which not every WinForms runtime has).</summary>
        public static int GetDpi(Control pControllo)
        {
            using var grafica = pControllo.CreateGraphics();
            // A DpiX that is not positive falls back to 96, the scale of 1.
            return grafica.DpiX > 0 ? (int)grafica.DpiX : 96;
        }

        /// <summary>A message box whose text is shown without wrapping long lines.</summary>
        public static void MostraMessaggioSenzaAndareACapo(string pTitolo, string pMessaggio) =>
            MessageBox.Show(pMessaggio, pTitolo, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
