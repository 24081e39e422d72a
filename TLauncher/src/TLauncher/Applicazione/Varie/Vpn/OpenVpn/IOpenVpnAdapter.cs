/*
 * Per-client OpenVPN contract: client type and name, candidate executable paths and profile
 * folders, process names to terminate, and a registry installation check.
 */
using System.Collections.Generic;

namespace TLauncher.Applicazione.Varie.Vpn.OpenVpn {
    internal interface IOpenVpnAdapter {

        COpenVpnManager.VpnClientTypeEnum ClientType { get; }

        string NomeClient { get; }

        IEnumerable<string> GetPossibiliPercorsiExe();

        IEnumerable<string> GetPossibiliCartelleProfili();

        IEnumerable<string> GetNomiProcessiDaTerminare();

        bool IsInstallatoInRegistry();
    }
}
