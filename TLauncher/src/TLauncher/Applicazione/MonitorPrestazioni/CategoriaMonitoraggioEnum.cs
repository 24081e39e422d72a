/*
 * Two monitoring categories; Prestazioni is 0 and so is the default value.
 */
namespace TLauncher.Applicazione.MonitorPrestazioni {
    public enum CategoriaMonitoraggioEnum {
        Prestazioni,
        TBox
    }
}
