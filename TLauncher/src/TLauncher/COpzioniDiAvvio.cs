/*
 * Holds the launcher's command-line switches, which the CommandLine library fills from the Option
 * attributes. Three computed properties turn those switches into startup decisions: whether to
 * hide the splash, whether to open the main form, and whether a special command is running.
 */
using CommandLine;

namespace TLauncher
{
	public class COpzioniDiAvvio
	{
		[Option('L', "SoftwarePathToLaunch", Required = false, HelpText = "Il percorso del gestionale da eseguire.")]
		public string? SoftwarePathToLaunch { get; set; }

		[Option('U', "CheckUpdate", Required = false, HelpText = "Forza la verifica degli aggiornamenti.")]
		public bool CheckUpdate { get; set; } = false;

		[Option('H', "ModalitaSky", Required = false, HelpText = "Esegui in modalità Sky (per server Sky)")]
		public bool ModalitaSky { get; set; } = false;

		[Option('S', "Startup", Required = false, HelpText = "Per specificare l'avvio automatico all'avvio del pc")]
		public bool Startup { get; set; } = false;

		[Option('D', "Debug", Required = false, HelpText = "Per avviare il launcher in modalità debug.")]
		public bool Debug { get; set; } = false;

		[Option("DoBackup", Required = false, HelpText = "Esegue il backup schedulato per l'id gestionale specificato o specificando il percorso dov'è installato il gestionale.")]
		public string? DoBackup { get; set; }

		[Option("BackupFolder", Required = false, HelpText = "Specifica la cartella in cui sarà salvato il file di backup.")]
		public string? BackupFolder { get; set; }

		[Option("BackupMaxFilesRetain", Required = false, HelpText = "Quanti files di backup più recenti vuoi mantenere.")]
		public int BackupMaxFilesRetain { get; set; } = 0;

		[Option("BackupType", Required = false, HelpText = "0=Locale 1=Online 2=Entrambi")]
		public int BackupType { get; set; } = 0;

		[Option('T', "ToastActivated", Required = false, HelpText = "Se fosse avviata dal Toast Manager di windows.")]
		public bool ToastActivated { get; set; } = false;

		[Option('E', "Embedding", Required = false, HelpText = "Se fosse avviata dal Toast Manager di windows.")]
		public bool Embedding { get; set; } = false;


		/// <summary>
		/// True if any one of three holds: DoBackup is non-empty, Startup is set, or
		/// SoftwarePathToLaunch is non-empty. An empty string counts the same as an absent option.
		/// For example, passing only -U gives false, so the splash is shown.
		/// </summary>
		public bool HideSplash
		{
			get
			{
				if (!string.IsNullOrEmpty(DoBackup))
				{
					return true;
				}
				if (Startup)
				{
					return true;
				}
				if (!string.IsNullOrEmpty(SoftwarePathToLaunch))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// False only for a backup run. A launch path or Startup alone still opens the main form.
		/// </summary>
		public bool AprireFormPrincipaleInAvvio
		{
			get
			{
				if (!string.IsNullOrEmpty(DoBackup))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True for a launch path or a backup. Startup alone does not count here, unlike in
		/// HideSplash.
		/// </summary>
		public bool ModalitaAvvioComandiSpeciali
		{
			get
			{
				return !string.IsNullOrEmpty(SoftwarePathToLaunch) || !string.IsNullOrEmpty(DoBackup);
			}
		}
	}
}
