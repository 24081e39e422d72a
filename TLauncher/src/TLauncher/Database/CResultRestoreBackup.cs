using TLauncher.varie;

namespace TLauncher.Database
{
    /// <summary>
    /// Dato ritornato in caso di esito OK da una chiamata al Restore di un backup
    /// </summary>
    public class CResultRestoreBackup
    {
        /// <summary>
        /// nome del file di backup preso come input
        /// </summary>
        public String NomeFileBackupInput { get; set; }
        /// <summary>
        /// Log di esecuzione del restore backup
        /// </summary>
        public List<TLauncher.varie.CMessaggioLog> LogDettagliato { get; set; } = [];
    }
}
