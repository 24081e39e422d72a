using TLauncher.Varie.Logging;

namespace TLauncher.varie
{
    /// <summary>
    /// One line of an operation's detailed log (for example an output line of pg_dump or pg_restore),
    /// with the time it was received and its severity.
    /// </summary>
    public class CMessaggioLog
    {
        public DateTime DataOra { get; set; } = DateTime.Now;
        public EnumGravita Gravita { get; set; } = EnumGravita.OK;
        public string Messaggio { get; set; } = "";

        public CMessaggioLog() { }

        public CMessaggioLog(string pMessaggio, EnumGravita pGravita = EnumGravita.OK)
        {
            Messaggio = pMessaggio ?? "";
            Gravita = pGravita;
        }

        /// <summary>
        /// Severity of a line written by the PostgreSQL tools: "error:"/"FATAL" lines are errors,
        /// "warning:" lines are warnings, everything else is plain progress.
        /// </summary>
        public static CMessaggioLog DaRigaStrumentoPostgres(string pRiga)
        {
            var riga = pRiga ?? "";
            var gravita = EnumGravita.OK;
            if (riga.IndexOf("error:", StringComparison.OrdinalIgnoreCase) >= 0 || riga.IndexOf("FATAL", StringComparison.Ordinal) >= 0)
                gravita = EnumGravita.Error;
            else if (riga.IndexOf("warning:", StringComparison.OrdinalIgnoreCase) >= 0)
                gravita = EnumGravita.Warning;
            return new CMessaggioLog(riga, gravita);
        }

        public override string ToString() => $"{DataOra:HH:mm:ss} [{Gravita}] {Messaggio}";
    }
}
