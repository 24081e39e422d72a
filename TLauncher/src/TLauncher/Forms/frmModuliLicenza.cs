/*
 * Shows one module's licence in a fixed-size dialog as six caption and value rows built in code. A
 * null licence or a null field leaves that value blank.
 */
using Telerik.WinControls.UI;
using TLauncher.varie;

namespace TLauncher.forms
{
	/// <summary>The licence of a module: its description, codes, period and end dates.</summary>
	public class frmModuliLicenza : frmBase
	{
		public frmModuliLicenza(CLicenzaRemotaUtilizzoProdotti pLicenza)
		{
			Text = "Licenza modulo";
			ClientSize = new Size(380, 190);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			var righe = new (string, string)[]
			{
				("Modulo", pLicenza?.DescrizioneModulo), ("Codice modulo", pLicenza?.IdModulo), ("Licenza", pLicenza?.LicenseId),
				("Periodo", pLicenza?.PeriodoLicenza), ("Fine supporto", pLicenza?.DataFineSupportoLicenza), ("Fine validità", pLicenza?.DataFineValiditaLicenza),
			};
			for (int i = 0; i < righe.Length; i++)
			{
				// Each row sits 26 px below the previous one, so row 3 is at y = 12 + 3 × 26 = 90.
				// Captions start at x 12 and values at x 130.
				Controls.Add(new RadLabel { Text = righe[i].Item1, AutoSize = true, Location = new Point(12, 12 + i * 26) });
				Controls.Add(new RadLabel { Text = righe[i].Item2 ?? "", AutoSize = true, Location = new Point(130, 12 + i * 26) });
			}
		}
	}
}
