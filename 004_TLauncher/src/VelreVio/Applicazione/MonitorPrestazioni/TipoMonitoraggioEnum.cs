using Newtonsoft.Json;
using System.Net.Sockets;
using VelreVio.Applicazione.Varie;

namespace VelreVio.Applicazione.MonitorPrestazioni {
    /// <summary>
    /// Chooses between historical data and the live feed from the device.
    /// </summary>
    public enum TipoMonitoraggioEnum {
        Storico,
        RealTime
    }
}
