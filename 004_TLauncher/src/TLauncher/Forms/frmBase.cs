using Microsoft.Win32;
using RestSharp;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using TLauncher.Applicazione;
using TLauncher.Configurazione;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.varie;
using Telerik.WinControls.UI;
using static TLauncher.Varie.CInstallParams;
using Form = System.Windows.Forms.Form;
using frmMessageBox = TLauncher.forms.frmMessageBox;

namespace TLauncher.forms
{
	/// <summary>
	/// Has no members.
	/// </summary>
	public class myDummy3
	{
	}

	/// <summary>
	/// One row of the VoIP call log: time, caller number, switchboard name and caller name.
	/// </summary>
	public class CRigaLogChiamataVoIP
	{
		public DateTime DataOra { get; set; }
		public string NumeroChiamante { get; set; }
		public string NomeCentralino { get; set; }
		public string NomeChiamante { get; set; }
	}

}
