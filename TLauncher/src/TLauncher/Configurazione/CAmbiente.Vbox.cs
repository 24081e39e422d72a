namespace TLauncher.Configurazione
{
    /// <summary>
    /// Addresses of the V-Box (the hosted server of the archive and of its shared folder) and of the VPN that reaches
    /// it. Empty values keep the built-in ones: the fixed V-Box address and those the CRM gives with the service.
    /// </summary>
    public partial class CAmbiente
    {
        /// <summary>
        /// Address of the V-Box. When set, it replaces the built-in one (CWireGuardManager.IPVBOX) and the archive and
        /// share addresses that the CRM gives with the V-Box service.
        /// </summary>
        public string IpServerVBox { get; set; }

        /// <summary>Shared folder of the V-Box. When set, it replaces the service's \\ip_samba\samba.</summary>
        public string CartellaSambaVBox { get; set; }

        /// <summary>Endpoint (host:port) of the WireGuard tunnel to the V-Box.</summary>
        public string EndpointWireGuardVBox { get; set; } = "vpn.vendor.example:51822";

        /// <summary>Zip of the WireGuard programs that install the tunnel.</summary>
        public string UrlStrumentiWireGuard { get; set; } = "https://download.vendor.example/T-Launcher/WireGuard/WireGuardTools.zip";
    }
}
