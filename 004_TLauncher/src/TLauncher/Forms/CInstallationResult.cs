using Serilog;
using System.Formats.Asn1;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using TLauncher.Applicazione.Classes;
using TLauncher.Applicazione.Commands;
using TLauncher.Applicazione.Notifiche;
using TLauncher.Commandline;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.RemoteSupport;
using TLauncher.RemoteSupport.Communication;
using TLauncher.RemoteSupport.Communication.Intestazione;
using TLauncher.RemoteSupport.Communication.Messaggi.Base;
using TLauncher.Varie;
using TLauncher.varie.agent;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using DalriNixLab;
using static TLauncher.Varie.CUpdateAgentInfo;
using Form = System.Windows.Forms.Form;
using TLauncher.varie;
using System.Linq.Expressions;
using Telerik.Charting;

namespace TLauncher.forms
{
	/// <summary>
	/// install_path keeps its lowercase name, which matches a JSON key only under case-sensitive
	/// name matching such as System.Text.Json's default.
	/// </summary>
	public class CInstallationResult
	{
		public string install_path { get; set; }
	}
}
