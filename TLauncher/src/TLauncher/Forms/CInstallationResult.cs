/*
 * Holds the result of an installation as one settable string, install_path, the folder the
 * software was installed into.
 */
using Serilog;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.Varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using Form = System.Windows.Forms.Form;
using TLauncher.varie;
using System.Linq.Expressions;

namespace TLauncher.forms
{
	public class CInstallationResult
	{
		public string install_path { get; set; }
	}
}
