/*
 * Picks the notification policy for an alert id by case-insensitive prefix match against an
 * ordered rule list; each CTBoxConnectionTCP gives its own instance to CTBoxAlertManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
    internal class CTBoxPolicyRegistry
    {
        // Prefisso → policy. Vince l'ultima regola che matcha.
        private readonly List<(string Prefix, CTBoxNotifyPolicy Policy)> _rules =
        [
            ("system.cpu", CTBoxNotifyPolicy.Default),
            ("system.memory", CTBoxNotifyPolicy.Default),
            ("system.iowait", CTBoxNotifyPolicy.Silent), // spesso transitorio
            ("system.temperature", CTBoxNotifyPolicy.CriticalOnly), // le soglie 85/95 sono già rigorose
            ("system.ping", CTBoxNotifyPolicy.Silent), // transitorio
            ("system.disk.boot", CTBoxNotifyPolicy.Default),
            ("disk.smart.", CTBoxNotifyPolicy.WithResolve), // si ferma + STATO RIPRISTINATO
            ("pools.", CTBoxNotifyPolicy.WithResolve),
            ("containers.", CTBoxNotifyPolicy.WithResolve),
        ];

        /// <summary>
        /// LastOrDefault makes a later rule beat an earlier one, so specific prefixes must follow
        /// broad ones. When nothing matches, the default tuple has a null Policy and ?? returns
        /// Default: "disk.smart.sda" gets WithResolve, "system.fan" gets Default. alertId must be
        /// non-null.
        /// </summary>
        public CTBoxNotifyPolicy Get(string alertId) =>
            _rules.LastOrDefault(r => alertId.StartsWith(r.Prefix, StringComparison.OrdinalIgnoreCase)).Policy ??
            CTBoxNotifyPolicy.Default;
    }
}
