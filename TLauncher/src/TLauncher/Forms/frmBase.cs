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
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.Forms.Validazione;
using static TLauncher.Varie.CInstallParams;
using Form = System.Windows.Forms.Form;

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

	/// <summary>
	/// Base of every launcher window: the application context, the distributor's theme, the field validation with
	/// its error marks, and the hooks OnFormPronta (once, when the window is loaded) and OnVisualizzazione (each
	/// time it becomes visible).
	/// </summary>
	public class frmBase : RadForm
	{
		protected ErrorProvider _errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

		public static CContestoApplicazione App => CContestoApplicazione.GetInstance();

		/// <summary>The DPI of the window's screen.</summary>
		public new int DeviceDpi => CUtility.GetDpi(this);

		public static CTemaDistributore TemaDistributore => App.Configurazione?.TemaDistributore;

		public CValidatoreForm ValidatoreForm { get; }

		/// <summary>Whether the window inserts a new record or edits an existing one.</summary>
		public TLauncher.Forms.Varie.EnumStatoForm StatoForm { get; set; }

		public frmBase()
		{
			ValidatoreForm = new CValidatoreForm(this);
			StartPosition = FormStartPosition.CenterScreen;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (DesignMode) return;
			ConfiguraValidatore();
			ApplicaPersonalizzazioniTema();
			OnFormPronta();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && !DesignMode) OnVisualizzazione();
		}

		protected virtual void OnFormPronta() { }

		protected virtual void OnVisualizzazione() { }

		/// <summary>Colours of the distributor's theme on the window and its buttons and grids.</summary>
		protected virtual void ApplicaStile()
		{
			if (TemaDistributore == null) return;
			BackColor = TemaDistributore.ColoreSfondo;
			StilizzaBottoni();
			StilizzaGrids();
		}

		protected virtual void ApplicaPersonalizzazioniTema() { }

		protected virtual void ConfiguraValidatore() { }

		/// <summary>The checks registered in ValidatoreForm; forms with their own rules override it.</summary>
		protected virtual CResult<bool> Validazione() => ValidatoreForm.Valida();

		public static void SegnalaErroreValidazione(string pMessaggio) =>
			MessageBox.Show(pMessaggio, "Dati non validi", MessageBoxButtons.OK, MessageBoxIcon.Warning);

		public void SetStatoErroreControllo(Control pControllo, string pMessaggio) => _errorProvider.SetError(pControllo, pMessaggio);

		public void ResetStatoErroreControllo(Control pControllo) => _errorProvider.SetError(pControllo, "");

		/// <summary>The Telerik theme named by the distributor's theme, for every window.</summary>
		public static void ApplicaTemaTelerik()
		{
			if (!string.IsNullOrEmpty(TemaDistributore?.NomeTemaTelerik))
				Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = TemaDistributore.NomeTemaTelerik;
		}

		public void StilizzaBottoni()
		{
			if (TemaDistributore == null) return;
			foreach (var bottone in GetControlliDiTipo<RadButton>(this))
			{
				bottone.BackColor = TemaDistributore.ColorePrincipale;
				bottone.ForeColor = Color.White;
			}
		}

		public void StilizzaGrids()
		{
			if (TemaDistributore == null) return;
			foreach (var griglia in GetControlliDiTipo<RadGridView>(this))
				griglia.BackColor = TemaDistributore.ColorePannelli;
		}

		/// <summary>The "eye" button of a password field: held down, it shows the password.</summary>
		protected static RadButtonElement ApplicaOcchioPassword(RadButtonTextBox txtPassword)
		{
			var cmdMostraPassword = new RadButtonElement();
			cmdMostraPassword.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
			// Imposta immagine occhio nel radbuttonelement
			cmdMostraPassword.Image = CImageManager.ResizeImage_Old(CImageManager.GetPngImage(ChiaveImmagineEnum.Occhio), 16, 16);

			cmdMostraPassword.MouseDown += (s, e) =>
			{
				// imposta immagine occhio barrato
				cmdMostraPassword.Image = CImageManager.ResizeImage_Old(CImageManager.GetPngImage(ChiaveImmagineEnum.OcchioBarrato), 16, 16);
				txtPassword.UseSystemPasswordChar = false;
				txtPassword.PasswordChar = '\0';
			};
			cmdMostraPassword.MouseUp += (s, e) =>
			{
				// imposta immagine occhio
				cmdMostraPassword.Image = CImageManager.ResizeImage_Old(CImageManager.GetPngImage(ChiaveImmagineEnum.Occhio), 16, 16);
				txtPassword.UseSystemPasswordChar = true;
			};
			// aggiungere il radbutton a lista dei radbutton destri della text

			txtPassword.RightButtonItems.Add(cmdMostraPassword);
			return cmdMostraPassword;
		}

		/// <summary>The labels of the window's fields.</summary>
		public static IEnumerable<RadLabel> GetEtichetteCampi(Control pContenitore) => GetControlliDiTipo<RadLabel>(pContenitore);

		/// <summary>The input controls of the window's fields.</summary>
		public static IEnumerable<RadControl> GetControlliCampi(Control pContenitore) => GetControlliDiTipo<RadControl>(pContenitore);

		/// <summary>Every control of type T inside pContenitore, at any depth.</summary>
		public static IEnumerable<T> GetControlliDiTipo<T>(Control pContenitore) where T : Control
		{
			foreach (Control figlio in pContenitore.Controls)
			{
				if (figlio is T trovato) yield return trovato;
				foreach (var nipote in GetControlliDiTipo<T>(figlio)) yield return nipote;
			}
		}
	}
}
