/*
 * Collects an OS description, the processor IDs and the serial number of the system volume once
 * per process, and keeps them in static fields guarded by a double-checked lock. Those cached
 * values make up the machine key and the OS string used to register the workstation.
 * CreaFileDiagnosticaTicket puts these values, the environment settings as JSON and the latest
 * in-memory log lines into a text file in the temp folder. Every value in that report goes through
 * SafeInfo, so a failing or blank value prints as "non rilevata" and does not stop the report.
 */
using System.Runtime.InteropServices;
using System.Text;
using TLauncher.GestioneUtenti;
using System.Text.Json;
using TLauncher.Varie.Logging;
using System.IO;
using TLauncher.varie;

namespace TLauncher.Varie
{
    /// <summary>
    /// Utility per ottenere informazioni sul SO e sull'HW della macchina.
    /// </summary>
    public static class CUtilityOsHwInfo
    {
        // PInvoke for GetVolumeInformation
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            uint nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            uint nFileSystemNameSize);

        /// <summary>
        /// Shared cache filled by Inizializza. _inizializzato becomes true only after the three
        /// values are stored.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _inizializzato = false;
        private static string _osInfo;
        private static string _cpuId;
        private static string _volumeSerialNumber;

        /// <summary>
        /// Ottiene informazioni sul sistema operativo.
        /// </summary>
        public static string GetOsInfoPerRegistraPostazione()
        {
            // The first call runs the WMI query and the volume P/Invoke. Later calls return the
            // cached string.
            Inizializza();
            return _osInfo;
        }

        /// <summary>
        /// Ottiene la chiave univoca della macchina.
        /// </summary>
        public static string GetChiaveUnivocaMacchina()
        {
            try
            {
                Inizializza();
                // The key is the volume serial, plus " - " and the CPU IDs when they are known.
                // For example, serial "00001A2B" and CPU "ABC" give "00001A2B - ABC". The machine
                // name is used only when the serial field is empty.
                string result = _volumeSerialNumber;
                if (string.IsNullOrEmpty(result)) result = Environment.MachineName.ToUpperInvariant();
                if (!string.IsNullOrEmpty(_cpuId)) result += " - " + _cpuId;
                return result;
            }
            catch (System.Exception ex)
            {
                // Any exception here gives "n.d." instead of a key, so callers always receive a
                // non-empty string.
                CUtility.GetLogger()?.LogError($"Errore imprevisto in funzione che ottiene la chiave univoca del PC. {ex}");
                return "n.d.";
            }
        }

        public static string GetNomePC()
        {
            try
            {
                return Environment.MachineName.ToUpperInvariant();
            }
            catch (System.Exception ex)
            {
                CUtility.GetLogger()?.LogError($"Errore imprevisto in funzione che ottiene il nome del PC. {ex}");
                return "n.d.";
            }
        }

        private static void Inizializza()
        {
            // This fast path skips the lock once the cache is filled.
            if (_inizializzato) return;

            lock (_lock)
            {
                // The second check stops a thread that waited on the lock from running the probes
                // again after another thread already filled the cache.
                if (_inizializzato) return;

                // Each probe catches its own errors and returns a fallback ("n.d.", "" or
                // "FFFFFFFF"). Initialization therefore always completes, and a fallback stays
                // cached for the life of the process.
                _osInfo = GetOsInfo();
                _cpuId = GetCpuId();
                // The bare letter is turned into the root path "C:\" inside GetVolumeSerialNumber.
                _volumeSerialNumber = GetVolumeSerialNumber("C");

                _inizializzato = true;
            }
        }

        private static string GetOsInfo()
        {
            string osInfo = "";

            try
            {
                var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

                // The version-based name from RtlGetVersion is preferred. ComputerInfo.OSFullName
                // is used only when that name is empty.
                string resolvedOsName = CWindowsVersionHelper.GetFriendlyWindowsName();

                string osDisplayName = !string.IsNullOrEmpty(resolvedOsName)
                    ? resolvedOsName
                    : computerInfo.OSFullName;

                // The result is the display name, OSVersion and OSPlatform joined by " - ".
                osInfo =
                    osDisplayName + " - " +
                    computerInfo.OSVersion + " - " +
                    computerInfo.OSPlatform;
            }
            catch (System.Exception ex)
            {
                // On any failure the whole OS string becomes "n.d." and only the exception message
                // is logged.
                osInfo = "n.d.";
                CUtility.GetLogger()?.LogError("Errore durante il recupero delle informazioni del sistema operativo: " + ex.Message);
            }

            return osInfo;
        }

        private static string GetWindowsEditionFromRegistry()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (key != null)
                    {
                        // Returns ProductName followed by the OS bitness in parentheses, or ""
                        // when the key cannot be opened or reading it throws.
                        var edition = key.GetValue("ProductName")?.ToString();
                        var is64Bit = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                        return edition + " (" + is64Bit + ")";
                    }
                }
            }
            catch (System.Exception ex)
            {
                CUtility.GetLogger()?.LogError("Errore durante il recupero dell'edizione di Windows: " + ex.Message);
            }

            return "";
        }

        private static string GetVolumeSerialNumber(string driveLetter)
        {
            try
            {
                // Ensure driveLetter has trailing ':' and root "C:\"
                if (!driveLetter.EndsWith(':')) driveLetter += ":";
                // The volume API expects a root path with a trailing backslash, for example "C:\".
                var rootPath = driveLetter + "\\";

                uint serialNumber = 0;
                uint maxComponentLen = 0;
                uint fileSystemFlags = 0;
                // Both buffers hold 256 characters, and their Capacity is passed as the buffer
                // size.
                var volumeLabel = new StringBuilder(256);
                var fileSystemName = new StringBuilder(256);

                bool ok = GetVolumeInformation(rootPath,
                    volumeLabel,
                    (uint)volumeLabel.Capacity,
                    out serialNumber,
                    out maxComponentLen,
                    out fileSystemFlags,
                    fileSystemName,
                    (uint)fileSystemName.Capacity);

                // If drive C cannot be queried, the root of the drive the application runs from is
                // tried with the same buffers.
                if (!ok)
                {
                    // Fallback: try using path root of base directory
                    ok = GetVolumeInformation(System.IO.Path.GetPathRoot(AppContext.BaseDirectory),
                        volumeLabel, (uint)volumeLabel.Capacity, out serialNumber, out maxComponentLen,
                        out fileSystemFlags, fileSystemName, (uint)fileSystemName.Capacity);
                }

                // When both calls fail, the serial becomes uint.MaxValue. That formats as
                // "FFFFFFFF", the same value the catch block returns.
                if (!ok) serialNumber = uint.MaxValue;

                // "X2" gives uppercase hex with no leading zeros, and PadLeft brings it to 8
                // characters. For example, 0x1A2B becomes "1A2B" and then "00001A2B".
                return serialNumber.ToString("X2").PadLeft(8, '0');
            }
            catch (System.Exception ex)
            {
                CUtility.GetLogger()?.LogError("Errore durante il recupero del numero di serie del volume: " + ex.Message);
                return "FFFFFFFF";
            }
        }

        private static string GetCpuId()
        {
            string cpuId = "";
            try
            {
                // The query returns one row per processor, so a machine with two sockets produces
                // two IDs.
                var mos = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                foreach (System.Management.ManagementObject mo in mos.Get())
                {
                    // Each ID is followed by " - ". For example, IDs A and B build "A - B - ", and
                    // the TrimEnd below turns that into "A - B".
                    cpuId += ((System.Management.ManagementObject)mo)["ProcessorId"].ToString() + " - ";
                }

                // Remove trailing " - "
                if (!string.IsNullOrEmpty(cpuId))
                    cpuId = cpuId.TrimEnd(new char[] { '-', ' ' });
            }
            catch (System.Exception ex)
            {
                CUtility.GetLogger()?.LogError("Errore durante il recupero dell'ID della CPU: " + ex.Message);
                // On failure the CPU part is empty, so the machine key falls back to the serial
                // alone.
                return "";
            }
            return cpuId;
        }

        /// <summary>
        /// Returns the full path of the written file, or string.Empty if building or writing it
        /// fails. Callers should check for the empty string before using the path.
        /// </summary>
        public static string CreaFileDiagnosticaTicket(CContestoApplicazione App, CUtente utente, CCliente cliente)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("=== DIAGNOSTICA TLAUNCHER ===");
                sb.AppendLine($"Generato il: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine();
                // Each getter is wrapped in SafeInfo, so a null App, user or client prints "non
                // rilevata" rather than throwing.
                sb.AppendLine($"Postazione: {SafeInfo(() => GetNomePC())}");
                sb.AppendLine($"Codice macchina: {SafeInfo(() => GetChiaveUnivocaMacchina())}");
                sb.AppendLine($"Sistema operativo: {SafeInfo(() => GetOsInfoPerRegistraPostazione())}");
                sb.AppendLine($"Versione launcher: {SafeInfo(() => CUtility.GetVersioneLauncherString())}");
                sb.AppendLine();
                sb.AppendLine($"Brand: {SafeInfo(() => App.Configurazione?.TemaDistributore?.Brand.ToString())}");
                sb.AppendLine($"Ambiente: {SafeInfo(() => App.Configurazione?.Ambiente?.TipoAmbiente.ToString())}");
                sb.AppendLine("Ambiente JSON:");
                sb.AppendLine(GetAmbienteJsonDiagnostico(App));

                sb.AppendLine();
                sb.AppendLine($"Utente: {SafeInfo(() => utente?.NomeDaStampare)}");
                sb.AppendLine($"Utente ID: {SafeInfo(() => utente?.id)}");
                sb.AppendLine($"Cliente: {SafeInfo(() => cliente?.nome)}");
                sb.AppendLine($"Cliente ID: {SafeInfo(() => cliente?.id)}");

                sb.AppendLine();
                sb.AppendLine("=== ULTIMI LOG ===");
                // Asks for 80 lines. The helper clamps that request to the range 1 to 200.
                sb.AppendLine(GetUltimiLogFormattati(App, 80));

                // The timestamp has one-second resolution. The GUID in "N" format (32 hex digits,
                // no dashes) keeps two files created in the same second from sharing a name.
                string filePath = Path.Combine(
                    Path.GetTempPath(),
                    $"TLauncher_Diagnostica_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}.txt");

                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                return filePath;
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"Errore creazione file diagnostica ticket: {ex}");
                return string.Empty;
            }
        }

        private static string GetAmbienteJsonDiagnostico(CContestoApplicazione app)
        {
            try
            {
                var ambiente = app?.Configurazione?.Ambiente;
                // The same placeholder text is used for a missing configuration and for a
                // serialization failure.
                if (ambiente == null) return "non rilevata";

                var diag = new
                {
                    TipoAmbiente = SafeInfo(() => ambiente.TipoAmbiente.ToString()),
                    UrlServerApiCrm = SafeInfo(() => ambiente.UrlServerApiCrm),
                    UrlServerApiPagoPA = SafeInfo(() => ambiente.UrlServerApiPagoPA),
                    UrlServerApiFatturazione = SafeInfo(() => ambiente.UrlServerApiFatturazione),
                    UrlServerApiDurc = SafeInfo(() => ambiente.UrlServerApiDurc),
                    UrlServerApiAggiornamenti = SafeInfo(() => ambiente.UrlServerApiAggiornamenti),
                    UrlDownloadInstallazioni = SafeInfo(() => ambiente.UrlDownloadInstallazioni),
                    UrlServerApiFiscali = SafeInfo(() => ambiente.UrlServerApiFiscali),
                    UrlOAuth = SafeInfo(() => ambiente.UrlOAuth),
                    Versione = SafeInfo(() => ambiente.Versione)
                };

                // The anonymous object holds only strings already passed through SafeInfo, so
                // every property is serialized as text.
                return JsonSerializer.Serialize(diag, new JsonSerializerOptions { WriteIndented = true });
            }
            catch
            {
                return "non rilevata";
            }
        }

        private static string GetUltimiLogFormattati(CContestoApplicazione App, int maxRighe)
        {
            try
            {
                var eventi = App.LogService?.GetLog();
                if (eventi == null || eventi.Count == 0) return "non rilevata";

                // The line count is clamped, for example 0 becomes 1 and 500 becomes 200.
                int n = Math.Clamp(maxRighe, 1, 200);
                List<CEventoLog> ultimi;
                // The lock on the list instance is held only while the last n entries are copied.
                // Formatting runs on the copy, outside the lock.
                lock (eventi) ultimi = eventi.TakeLast(n).ToList();

                var righe = ultimi.Select(l =>
                    $"[{l.Timestamp:yyyy-MM-dd HH:mm:ss}] [{SafeInfo(() => l.Level)}] {SafeInfo(() => l.ShortMessage)} {SafeInfo(() => l.Message)}");

                return string.Join(Environment.NewLine, righe);
            }
            catch
            {
                return "non rilevata";
            }
        }

        /// <summary>
        /// A null getter, a null or whitespace result, or an exception all return the fallback.
        /// </summary>
        private static string SafeInfo(Func<string> getter, string fallback = "non rilevata")
        {
            try
            {
                var value = getter?.Invoke();
                return string.IsNullOrWhiteSpace(value) ? fallback : value;
            }
            catch
            {
                return fallback;
            }
        }


    }

    /// <summary>
    /// Reads the Windows version through RtlGetVersion and turns it into a readable name with the
    /// OS bitness.
    /// </summary>
    internal static class CWindowsVersionHelper
    {
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        [System.Runtime.InteropServices.DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX info);

        public static (int Major, int Minor, int Build) GetWindowsVersion()
        {
            var info = new OSVERSIONINFOEX();
            // The structure size is set before the call, and the native function reads it from the
            // structure.
            info.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            RtlGetVersion(ref info);

            return (info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber);
        }

        public static string GetFriendlyWindowsName()
        {
            var version = GetWindowsVersion();

            var arch = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

            // Windows 11 still reports major version 10, so builds from 22000 upward are labelled
            // 11. Build 19045 gives "Windows 10 (build 19045, 64-bit)".
            if (version.Major == 10 && version.Build >= 22000)
                return $"Windows 11 (build {version.Build}, {arch})";

            if (version.Major == 10)
                return $"Windows 10 (build {version.Build}, {arch})";

            // Any other major version is printed numerically, for example "Windows 6.1 (build
            // 7601, 64-bit)".
            return $"Windows {version.Major}.{version.Minor} (build {version.Build}, {arch})";
        }
    }
}
