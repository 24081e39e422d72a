/*
 * Carries a setup file's name and temporary folder for an installation.
 */
namespace TLauncher.forms
{
	public class CInstallationInfo
	{
		public string tempFolder { get; set; }
		public string setupFileName { get; set; }
		public bool verificaEsistenza { get; set; } = true;
	}
}
