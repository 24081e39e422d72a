using System;

using TLauncher;
namespace TLauncher.Applicazione.MonitorPrestazioni
{
    /// <summary>
    /// Immutable rules deciding which alert transitions reach the user; the shared presets are safe
    /// to reuse because properties are init-only.
    /// </summary>
    internal class CTBoxNotifyPolicy
    {
        // ── preset ───────────────────────────────────────────
        public static readonly CTBoxNotifyPolicy Default = new();
        public static readonly CTBoxNotifyPolicy Silent = new() { NotifyOnRaise = false, NotifyOnEscalate = false };
        public static readonly CTBoxNotifyPolicy WithResolve = new() { NotifyOnResolve = true };
        public static readonly CTBoxNotifyPolicy CriticalOnly = new() { MinSeverity = TBoxSeverity.Critical };

        public bool NotifyOnRaise { get; init; } = true;

        public bool NotifyOnEscalate { get; init; } = true;
        public bool NotifyOnDeEscalate { get; init; } = false;

        /// <summary>
        /// Alert Warning di temp/iowait non meritano un popup; Critical sì.
        /// Alzarlo a Critical ti trasforma l'alert in "notificami solo per questo".
        /// </summary>
        public TBoxSeverity MinSeverity { get; init; } = TBoxSeverity.Warning;

        public bool NotifyOnResolve { get; init; } = false;

        public bool ShouldNotify(CTBoxAlertState state, TBoxAlertTransition transition)
        {
            try
            {
                // Dismiss davvero "per questa entità": se l'utente ha congelato
                // a Critical e l'alert è ancora Critical, silenzio. Se arriva un
                // problema NUOVO da un'altra causa o CT, state.Severity parte da
                // Warning <= congelata → notifica.
                if (state.DismissedSeverity is not null && state.Severity <= state.DismissedSeverity.Value)
                    return false;
                return transition switch
                {
                    TBoxAlertTransition.Raised => state.Severity >= MinSeverity && NotifyOnRaise,
                    TBoxAlertTransition.Escalated => state.Severity >= MinSeverity && NotifyOnEscalate,
                    TBoxAlertTransition.DeEscalated => NotifyOnDeEscalate,
                    TBoxAlertTransition.Resolved => NotifyOnResolve,
                    _ => false,
                };
            }
            catch (Exception ex)
            {
                // Stops only when a debugger is attached. The failure is logged and treated as "do
                // not notify".
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                TLauncher.CContestoApplicazione.GetInstance()?.LogService?.LogError($"Errore in {nameof(ShouldNotify)}: {ex}");
                return false;
            }
        }
    }

}
