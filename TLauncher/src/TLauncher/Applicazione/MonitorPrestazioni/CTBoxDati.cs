/*
 * Data model for one sample line: System.Text.Json fills CTBoxDati and the nested CContainerDati
 * from the short keys named in JsonPropertyName, as CTBoxConnectionTCP does for each received line
 * with case-insensitive names. Container ids are not JSON fields; the Containers setter copies
 * each dictionary key into the entry's Id, which Descrizione and ToString then read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
    internal class CContainerDati
    {
        [JsonPropertyName("r")] public int Running { get; set; }

        [JsonPropertyName("u")] public double Used { get; set; }

        [JsonPropertyName("m")] public double Max { get; set; }

        [JsonPropertyName("i")] public string Ip { get; set; }

        [JsonIgnore] public string Id { get; set; }

        public string Descrizione
        {
            get
            {
                // Known ids map to fixed labels, any other id is returned unchanged, and a null
                // Id, meaning the entry never went through the Containers setter, gives
                // "Sconosciuto".
                return Id switch
                {
                    "c100" => "Backup",
                    "c101" => "Postgres",
                    "c102" => "Fileserver",
                    "c103" => "VPN",
                    _ => Id ?? "Sconosciuto",
                };
            }
        }

        public override string ToString()
        {
            // Used and Max are printed with two decimals, so 1.5 shows as 1.50.
            return $"[{Descrizione}, R: {Running}, U: {Used:F2}, M: {Max:F2}, IP: {Ip}]";
        }
    }

    internal class CTBoxDati
    {
        [JsonPropertyName("ip")] public string Ip { get; set; }

        [JsonPropertyName("up")] public string Up { get; set; }

        [JsonPropertyName("cpu")] public int Cpu { get; set; }

        [JsonPropertyName("temp")] public int Temp { get; set; }

        [JsonPropertyName("iow")] public int Iow { get; set; }

        [JsonPropertyName("iow_w")] public int IowW { get; set; }

        [JsonPropertyName("mem")] public int Mem { get; set; }

        [JsonPropertyName("disk")] public int Disk { get; set; }

        [JsonPropertyName("ping")] public string Ping { get; set; }

        [JsonPropertyName("pools")] public Dictionary<string, string> Pools { get; set; }

        [JsonPropertyName("disks")] public Dictionary<string, int> Disks { get; set; }

        /// <summary>
        /// Values 2 down to 0 go from healthy to physical problems; any other value, negatives
        /// included, gives "Sconosciuto".
        /// </summary>
        public static string DescrizioneStatoDisco(int pValore)
        {
            switch (pValore)
            {
                case 2: return "Nessun problema";
                case 1: return "Il disco mostra segni di degrado o problemi imminenti";
                case 0: return "Sono stati rilevati problemi fisici.";
                default: return "Sconosciuto";
            }
        }

        private Dictionary<string, CContainerDati> _containers;

        [JsonPropertyName("lxc")]
        public Dictionary<string, CContainerDati> Containers
        {
            get { return _containers; }
            // System.Text.Json builds and fills the dictionary before assigning it, so each entry
            // gets its key as Id. For example, {"lxc":{"c101":{...}}} gives Id "c101" and
            // Descrizione "Postgres". Entries added to the dictionary later are not touched, and
            // null entries are skipped.
            set
            {
                _containers = value;
                if (_containers != null)
                {
                    foreach (var kvp in _containers)
                    {
                        if (kvp.Value != null)
                        {
                            kvp.Value.Id = kvp.Key;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"[{Ip ?? "N/A"}] Uptime: {Up ?? "N/A"}");
                sb.AppendLine($"  Perf: CPU {Cpu}%, RAM {Mem}%, Disk {Disk}%, Temp {Temp}°C, Ping {Ping ?? "N/A"}");
                sb.AppendLine($"  IOWait: R {Iow}%, W {IowW}%");

                // Null or empty collections are left out, because Pools?.Count > 0 is false when
                // Pools is null.
                if (Pools?.Count > 0)
                    sb.AppendLine($"  Pools: " + string.Join(", ", Pools.Select(p => $"{p.Key}={p.Value}")));

                if (Disks?.Count > 0)
                    sb.AppendLine($"  Disks: " + string.Join(", ", Disks.Select(d => $"{d.Key}={d.Value}%")));

                if (Containers?.Count > 0)
                    sb.AppendLine($"  Containers: " + string.Join(", ", Containers.Select(c => $"{c.Key}={c.Value}")));

                // TrimEnd drops the newline left by the last AppendLine.
                return sb.ToString().TrimEnd();
            }
            catch
            {
                // If any formatting step throws, the type name is returned instead, so the
                // exception does not leave ToString.
                return base.ToString() ?? "CTBoxDati";
            }
        }
    }
}
