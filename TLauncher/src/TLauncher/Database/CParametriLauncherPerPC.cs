/*
 * Holds two backup configurations of the same shape, local and remote, both created on
 * construction so callers can set their fields without null checks.
 */
namespace TLauncher.Database
{
    public class CParametriLauncherPerPC
    {
        public CConfigBackup ConfigBackupLocale { get; set; } = new();
        public CConfigBackup ConfigBackupRemoto { get; set; } = new();

        public class CConfigBackup
        {
            public bool Attivo { get; set; } = false;
            public int Giorni { get; set; }
            public string CartellaBackupLocale { get; set; } = "";
            public bool NessunaConferma { get; set; } = false;
        }   
    }
}
