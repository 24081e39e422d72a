namespace TLauncher.varie.tools
{
    /// <summary>
    /// The settings of the T-Box monitor of this PC (the MonitorTBoxGeco program run by the scheduled task): the NAT
    /// server it reports to ("address:code" in the dialog), the tenant, the user's e-mail and the customer code. Kept in
    /// info_monitor_tbox.json beside the monitor, so the dialog shows the last values.
    /// </summary>
    public class CInfoMonitorTBoxFile
    {
        public string HumanReadableNatServer { get; set; } = "";
        public int CodiceNatServer { get; set; }
        public string Tenant { get; set; } = "";
        public string EmailUtente { get; set; } = "";
        public string CodiceCliente { get; set; } = "";

        /// <summary>The NAT server as the dialog shows it: "address:code", or "" when no address is set.</summary>
        public string GetIndirizzoNatServerCompleto() =>
            string.IsNullOrWhiteSpace(HumanReadableNatServer) ? "" : $"{HumanReadableNatServer}:{CodiceNatServer}";

        public override string ToString() =>
            $"NAT server {GetIndirizzoNatServerCompleto()}, tenant '{Tenant}', e-mail '{EmailUtente}', cliente '{CodiceCliente}'";
    }
}
