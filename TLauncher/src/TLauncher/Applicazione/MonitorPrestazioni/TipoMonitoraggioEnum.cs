/*
 * Two monitoring types, Storico and RealTime; Storico is 0, the default value.
 */
using Newtonsoft.Json;
using System.Net.Sockets;
using TLauncher.Applicazione.Varie;

namespace TLauncher.Applicazione.MonitorPrestazioni {
    public enum TipoMonitoraggioEnum {
        Storico,
        RealTime
    }
}
