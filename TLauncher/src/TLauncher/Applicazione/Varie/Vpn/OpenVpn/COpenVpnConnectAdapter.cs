using System.Collections.Generic;
using Microsoft.Win32;

namespace TLauncher.Applicazione.Varie.Vpn.OpenVpn
{
    /// <summary>
    /// OpenVPN Connect (the client the V-Box VPN is made with): its program is the OpenVpnConnectPath setting or
    /// "OpenVPN Connect\OpenVPNConnect.exe" under the program folders, its profiles are the *.ovpn files of
    /// "%APPDATA%\OpenVPN Connect\profiles", its process is OpenVPNConnect.
    /// </summary>
    internal sealed class COpenVpnConnectAdapter : IOpenVpnAdapter
    {
        public COpenVpnManager.VpnClientTypeEnum ClientType => COpenVpnManager.VpnClientTypeEnum.OpenVpnConnect;

        public string NomeClient => "OpenVPN Connect";

        public IEnumerable<string> GetPossibiliPercorsiExe()
        {
            yield return CContestoApplicazione.GetInstance()?.Configurazione?.Ambiente?.OpenVpnConnectPath;
            foreach (var cartella in GetCartelleProgrammi())
            {
                yield return Path.Combine(cartella, "OpenVPN Connect", "OpenVPNConnect.exe");
            }
        }

        public IEnumerable<string> GetPossibiliCartelleProfili()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OpenVPN Connect", "profiles");
        }

        public IEnumerable<string> GetNomiProcessiDaTerminare() => new[] { "OpenVPNConnect.exe" };

        public bool IsInstallatoInRegistry() => EsisteChiaveRegistro(@"SOFTWARE\OpenVPN Connect");

        /// <summary>The program folders of this PC (64 and 32 bit), without empty or repeated ones.</summary>
        internal static IEnumerable<string> GetCartelleProgrammi() =>
            new[]
            {
                Environment.GetEnvironmentVariable("ProgramW6432"),
                Environment.GetEnvironmentVariable("ProgramFiles"),
                Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            }
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        /// <summary>True when the key exists under HKEY_LOCAL_MACHINE (64-bit view first, then 32-bit).</summary>
        internal static bool EsisteChiaveRegistro(string pChiave)
        {
            foreach (var vista in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using var radice = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, vista);
                    using var chiave = radice.OpenSubKey(pChiave);
                    if (chiave != null) return true;
                }
                catch (Exception)
                {
                    // registry not readable here: not installed for this view
                }
            }
            return false;
        }
    }
}
