using System.Collections.Generic;

namespace TLauncher.Applicazione.Varie.Vpn.OpenVpn
{
    /// <summary>
    /// OpenVPN Community (OpenVPN GUI): its programs are "OpenVPN\bin\openvpn-gui.exe" and "openvpn.exe" under the
    /// program folders, its profiles the *.ovpn files of "%USERPROFILE%\OpenVPN\config" and of the install's
    /// config and config-auto folders, its processes openvpn-gui and openvpn.
    /// </summary>
    internal sealed class COpenVpnCommunityAdapter : IOpenVpnAdapter
    {
        public COpenVpnManager.VpnClientTypeEnum ClientType => COpenVpnManager.VpnClientTypeEnum.OpenVpnCommunity;

        public string NomeClient => "OpenVPN Community";

        public IEnumerable<string> GetPossibiliPercorsiExe() =>
            COpenVpnConnectAdapter.GetCartelleProgrammi().SelectMany(c => new[]
            {
                Path.Combine(c, "OpenVPN", "bin", "openvpn-gui.exe"),
                Path.Combine(c, "OpenVPN", "bin", "openvpn.exe"),
            });

        public IEnumerable<string> GetPossibiliCartelleProfili()
        {
            string profiloUtente = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrWhiteSpace(profiloUtente)) yield return Path.Combine(profiloUtente, "OpenVPN", "config");
            foreach (var cartella in COpenVpnConnectAdapter.GetCartelleProgrammi())
            {
                yield return Path.Combine(cartella, "OpenVPN", "config");
                yield return Path.Combine(cartella, "OpenVPN", "config-auto");
            }
        }

        public IEnumerable<string> GetNomiProcessiDaTerminare() => new[] { "openvpn-gui.exe", "openvpn.exe" };

        public bool IsInstallatoInRegistry() => COpenVpnConnectAdapter.EsisteChiaveRegistro(@"SOFTWARE\OpenVPN");
    }
}
