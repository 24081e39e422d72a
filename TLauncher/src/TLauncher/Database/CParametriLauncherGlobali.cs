/*
 * Groups the monitoring settings, an on/off flag and a service IP defaulting to empty, under one
 * property created on construction.
 */
namespace TLauncher.Database
{
    public class CParametriLauncherGlobali
    {
        public CConfigMonitorTBox MonitorTBox { get; set; } = new CConfigMonitorTBox();

        public class CConfigMonitorTBox
        {
            public bool Abilita { get; set; }
            public string IpServizioMonitoraggio { get; set; } = "";
        }
    }
}
