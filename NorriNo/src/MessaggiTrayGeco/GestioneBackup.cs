using DalriNixCommon;

namespace MessaggiTrayGeco.GestioneBackup
{
    /// <summary>Links pipe: the scheduled backup asked on a launcher's command line (--DoBackup and the others).</summary>
    public class CMessaggioRichiestaEseguiBackup : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaEseguiBackup() : base(TipoMessaggioEnum.EseguiBackupSchedulato) { }
        /// <summary>Id of the gestionale, or the folder it is installed in.</summary>
        public string DoBackup { get; set; }
        public string BackupFolder { get; set; }
        public int BackupMaxFilesRetain { get; set; }
        /// <summary>0 local, 1 online, 2 both.</summary>
        public int BackupType { get; set; }
    }

    // Online backup store (the launcher's backup API).

    public class CMessaggioRichiestaInviaBackup : CMessaggioNamedPipesBase
    {
        public string PercorsoFileBackup { get; set; }
        public string FileDaEliminare { get; set; }
    }

    public class CMessaggioRispostaInviaBackup : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string IdBackup { get; set; }
    }

    public class CMessaggioRichiestaEliminaBackup : CMessaggioNamedPipesBase
    {
        public string FileDaEliminare { get; set; }
    }

    public class CMessaggioRispostaEliminaBackup : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    public class CMessaggioRichiestaElencoFiles : CMessaggioNamedPipesBase { }

    public class CMessaggioRispostaElencoFiles : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public int MaxFilesBackupConservati { get; set; }
        public int NumFilesBackupPresenti { get; set; }
        public List<string> ElencoFiles { get; set; } = new List<string>();
    }
}
