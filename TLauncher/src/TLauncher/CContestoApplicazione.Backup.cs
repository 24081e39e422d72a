using TLauncher.Configurazione;
using TLauncher.Varie.GestioneBackup;
using DalriNixCommon;

namespace TLauncher
{
    /// <summary>
    /// The application context's part of the scheduled backups: which configured gestionale
    /// --DoBackup names, and the backup asked on the command line.
    /// </summary>
    public partial class CContestoApplicazione
    {
        /// <summary>
        /// The configured gestionale named by --DoBackup: its GestionaleGuid, its folder or the path of
        /// its program (paths compared without case). Null when none matches.
        /// </summary>
        public CConfigurazioneGestionale TrovaGestionalePerBackup(string pIdOPercorso)
        {
            var gestionali = Configurazione?.ListaConfigurazioniGestionali;
            string valore = pIdOPercorso?.Trim().Trim('"');
            if (gestionali == null || string.IsNullOrEmpty(valore)) return null;
            if (Guid.TryParse(valore, out var guid))
                return gestionali.FirstOrDefault(g => g.GestionaleGuid == guid);

            string percorso = NormalizzaPercorsoBackup(valore);
            return gestionali.FirstOrDefault(g =>
                !string.IsNullOrEmpty(g.CartellaGestionale) &&
                (NormalizzaPercorsoBackup(g.CartellaGestionale) == percorso ||
                 (!string.IsNullOrEmpty(g.Software?.NomeEseguibile) && NormalizzaPercorsoBackup(Path.Combine(g.CartellaGestionale, g.Software.NomeEseguibile)) == percorso)));
        }

        private static string NormalizzaPercorsoBackup(string pPercorso)
        {
            try
            {
                return Path.GetFullPath(pPercorso).TrimEnd('\\', '/').ToUpperInvariant();
            }
            catch (Exception)
            {
                return pPercorso.TrimEnd('\\', '/').ToUpperInvariant();
            }
        }

        /// <summary>
        /// A start with --DoBackup, which opens no window: the launcher already running makes the backup, else this one.
        /// </summary>
        public async Task<bool> EseguiBackupDaRigaDiComando()
        {
            if (await InoltraAlLauncherGiaAvviato()) return true;
            var backup = await EseguiBackupSchedulatoDaOpzioniDiAvvio();
            LogService.LogMessage(backup.descrizione, backup.IsOk ? Varie.Logging.EnumGravita.OK : Varie.Logging.EnumGravita.Error);
            return backup.IsOk;
        }

        /// <summary>
        /// The backup asked on the command line (--DoBackup, --BackupFolder, --BackupMaxFilesRetain,
        /// --BackupType), run by the launcher's start when DoBackup is set; notices go to pCallBacks.
        /// </summary>
        public Task<CEsitoOperazione<CGestoreBackupRestore.CBackupResult>> EseguiBackupSchedulatoDaOpzioniDiAvvio(CGestoreBackupRestore.CBackupRestoreCallbacks pCallBacks = null)
        {
            var gestore = new CGestoreBackupRestore { CallBacks = pCallBacks ?? new CGestoreBackupRestore.CBackupRestoreCallbacks() };
            return gestore.EseguiBackupPostgresSchedulato(
                doBackup: OpzioniDiAvvio.DoBackup,
                backupFolder: OpzioniDiAvvio.BackupFolder,
                backupMaxFilesRetain: OpzioniDiAvvio.BackupMaxFilesRetain,
                backupType: CGestoreBackupRestore.ConvertiIntAETipoBackup(OpzioniDiAvvio.BackupType));
        }
    }
}
