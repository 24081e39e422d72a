/*
 * Enums for TBox alert transitions and health severity levels.
 */
using TLauncher.Applicazione.Varie;

namespace TLauncher.Applicazione.MonitorPrestazioni {
    public enum TBoxAlertTransition {
        None,
        Raised,
        Escalated,
        DeEscalated,
        Resolved
    }

    /// <summary>
    /// Declared in rising order, Ok=0 through Critical=3.
    /// </summary>
    public enum TBoxSeverity {
        Ok,
        Info,
        Warning,
        Critical
    }
}
