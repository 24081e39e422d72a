/*
 * Builds a small fixed dialog in code with an e-mail field and two buttons, and registers a new
 * account through the CRM API. MostraForm pre-fills the address and shows the form modally.
 * Registrati validates the address, sends a create-user request with it trimmed, and on success
 * keeps a user whose login and e-mail are that address. GetUtente returns that user, or null until
 * a registration has succeeded.
 */
using Telerik.WinControls.UI;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.Applicazione.API;
using TLauncher.forms;
using TLauncher.Forms.ValidationUtils;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher
{
	/// <summary>
	/// Registration of a new account on the sign-in server: the e-mail is sent as an invitation, the server mails
	/// the password to it.
	/// </summary>
	public class frmRegistrazioneUtenteTMaxLab : frmBase
	{
		private readonly RadLabel lblEmail = new RadLabel { Text = "Email", AutoSize = true, Location = new Point(12, 18) };
		private readonly RadTextBoxControl txtEmail = new RadTextBoxControl { Location = new Point(80, 14), Width = 260, NullText = "Inserisci l'indirizzo email" };
		private readonly RadButton cmdRegistrati = new RadButton { Text = "Registrati", Location = new Point(160, 56), Size = new Size(90, 28) };
		private readonly RadButton cmdAnnulla = new RadButton { Text = "Annulla", Location = new Point(256, 56), Size = new Size(84, 28) };
		private CUtente _utente;

		public frmRegistrazioneUtenteTMaxLab()
		{
			Text = "Registrazione nuovo utente";
			ClientSize = new Size(356, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			Controls.AddRange(new Control[] { lblEmail, txtEmail, cmdRegistrati, cmdAnnulla });
			// AcceptButton makes Enter trigger registration.
			AcceptButton = cmdRegistrati;
			cmdRegistrati.Click += CmdRegistrati_Click;
			// Setting DialogResult on a modal form closes it, so MostraForm returns false.
			cmdAnnulla.Click += (s, e) => DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The format is checked before any request is sent, so a malformed address never reaches
		/// the server.
		/// </summary>
		protected override void ConfiguraValidatore() => ValidatoreForm.AggiungiControllo(txtEmail, "Email", CValidationUtils.ValidaCampoEmail);

		/// <summary>True when the server accepted the registration of the e-mail given (pre-filled from pUtente).</summary>
		public bool MostraForm(CUtente pUtente)
		{
			txtEmail.Text = pUtente?.Email ?? "";
			return ShowDialog() == DialogResult.OK;
		}

		public CUtente GetUtente() => _utente;

		private void CmdRegistrati_Click(object sender, EventArgs e)
		{
			this.FireAndForgetSafeAsync(async () =>
			{
				var validazione = Validazione();
				if (validazione.Failure)
				{
					SegnalaErroreValidazione(validazione.GetMessage());
					return;
				}
				var api = (CApiServerCrmDalriNixLab)CApiServerFactory.getCrmApiHelper();
				// CancellationToken.None means the request cannot be cancelled from the dialog
				// while it runs.
				var esito = await api.CreazioneUtente(new CReqCreaUtenteOAuthDalrinixLab { email = txtEmail.Text.Trim() }, CancellationToken.None);
				if (esito.Failure)
				{
					// On failure the dialog stays open, so the address can be corrected and sent
					// again.
					MessageBox.Show(this, "Registrazione non riuscita\n" + esito.GetMessage(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				// Login and Email both get the trimmed address, matching what was sent.
				_utente = new CUtente { Login = txtEmail.Text.Trim(), Email = txtEmail.Text.Trim() };
				MessageBox.Show(this, "Registrazione eseguita: la password è stata inviata all'indirizzo indicato.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// This closes the modal form and makes MostraForm return true.
				DialogResult = DialogResult.OK;
			}, App.LogService);
		}
	}
}
