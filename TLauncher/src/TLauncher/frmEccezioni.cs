/*
 * Shows a modal error dialog for an unexpected exception and lets the user open a support ticket
 * from it. MostraForm creates the form, stores the exception details in _config and binds two
 * read-only text boxes to the computed DescrizioneEccezione and DettagliEccezione properties. The
 * confirm button validates, then InviaTicket looks up the active user and that user's first
 * client, creates a diagnostic file, and opens the ticket form with the exception text and the
 * file as an attachment. The dialog closes with OK only when that succeeds; the close button
 * returns Cancel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie;
using static TLauncher.forms.frmBase;

namespace TLauncher
{
    public partial class frmEccezioni : forms.frmBase
    {
        /// <summary>
        /// Must be assigned before EffettuaDataBinding runs, because both text boxes are bound to
        /// properties of this instance.
        /// </summary>
        CDettagliEccezioneApp _config;

        /// <summary>
        /// The using block disposes the form once ShowDialog returns. The result is OK after a
        /// ticket was opened and Cancel after Chiudi; closing the window from its title bar also
        /// gives Cancel, as usual for modal WinForms dialogs. The CenterScreen and 800x400 settings
        /// here replace the values set by the constructor and the designer.
        /// </summary>
        internal static DialogResult MostraForm(CDettagliEccezioneApp pConfig)
        {
            using(frmEccezioni f = new frmEccezioni())
            {
                f._config = pConfig;

                f.StartPosition = FormStartPosition.CenterScreen;
                f.Size = new System.Drawing.Size(800, 400);

                f.EffettuaDataBinding();
                GestisciBloccoCampi();

                return f.ShowDialog();
            }
        }


        /// <summary>
        /// Holds init-only inputs. Both text properties are rebuilt on every read, and the fallback
        /// strings stand in when Eccezione is null.
        /// </summary>
        internal class CDettagliEccezioneApp
        {
			public TLauncher.Applicazione.Varie.CGestioneEccezioni.ETipoEccezioneGlobale Tipo { get; init; }

            public Exception Eccezione { get; init; }

			public string Source { get; init; }

			public string Versione { get; init; }

			public string DescrizioneEccezioneFallback { get; init; }

			public string DettagliEccezioneFallback { get; init; }

			/// <summary>
			/// Reports the innermost exception's message. If that message is blank, its full type
			/// name is used instead. Any exception thrown while reading is caught and returned as
			/// fixed text, so the data binding never receives an exception.
			/// </summary>
			public string DescrizioneEccezione
			{
				get
				{
					try
					{
						if(Eccezione == null)
						{
							return string.IsNullOrWhiteSpace(DescrizioneEccezioneFallback)
								? "Eccezione non disponibile."
								: DescrizioneEccezioneFallback;
						}

						var baseEx = Eccezione.GetBaseException() ?? Eccezione;

						return (string.IsNullOrWhiteSpace(baseEx.Message)
							? baseEx.GetType().FullName
							: baseEx.Message) ?? "Eccezione non disponibile.";
					}
					catch
					{
						return "Impossibile leggere la descrizione dell'eccezione.";
					}
				}
			}

			/// <summary>
			/// When Eccezione is null and the fallback is not blank, the fallback is returned as
			/// is. Otherwise a header with Tipo, Source and Versione is written, followed by one
			/// block for each exception in the InnerException chain.
			/// </summary>
			public string DettagliEccezione
			{
				get
				{
					try
					{
						if(Eccezione == null && !string.IsNullOrWhiteSpace(DettagliEccezioneFallback))
							return DettagliEccezioneFallback;

						var sb = new System.Text.StringBuilder();

						sb.AppendLine($"Tipo evento: {Tipo}");
						sb.AppendLine($"Sorgente evento: {Source ?? "n.d."}");
						sb.AppendLine($"Versione app: {Versione ?? "n.d."}");
						sb.AppendLine();

						if(Eccezione == null)
						{
							sb.AppendLine("Eccezione non disponibile.");
							return sb.ToString();
						}

						var current = Eccezione;
						int depth = 0;

						// The depth limit keeps the report bounded. For example, a chain of 12
						// exceptions prints levels 0 to 9 and then the truncation note.
						while(current != null && depth < 10)
						{
							sb.AppendLine($"[{depth}] {current.GetType().FullName}");
							sb.AppendLine($"Message: {current.Message ?? "n.d."}");
							sb.AppendLine($"Source: {current.Source ?? "n.d."}");
							sb.AppendLine($"TargetSite: {current.TargetSite?.ToString() ?? "n.d."}");
							sb.AppendLine("StackTrace:");
							sb.AppendLine(string.IsNullOrWhiteSpace(current.StackTrace) ? "n.d." : current.StackTrace);

							if(current.Data != null && current.Data.Count > 0)
							{
								sb.AppendLine("Data:");

								foreach(var key in current.Data.Keys)
								{
									// Null keys and values are written as the text "null".
									var keyText = key?.ToString() ?? "null";
									var valueText = current.Data[key]?.ToString() ?? "null";

									sb.AppendLine($" - {keyText}: {valueText}");
								}
							}

							sb.AppendLine(new string('-', 60));

							current = current.InnerException;
							depth++;
						}

						if(depth >= 10)
							sb.AppendLine("Catena InnerException troncata a 10 livelli.");

						return sb.ToString();
					}
					catch
					{
						return "Impossibile leggere i dettagli dell'eccezione.";
					}
				}
			}
		}



		private void frmEccezioni_Shown(object sender, EventArgs e) {
			// il layout del formuolario si calcola quando il controllom è già visibile a video
			this.tlpPrincipale.PerformLayout();
		}

		public frmEccezioni()
		{
			InitializeComponent();

			this.BackColor = System.Drawing.Color.White;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.Manual;
			this.WindowState = FormWindowState.Normal;
			this.Shown += frmEccezioni_Shown;

			// This overrides the Manual position set above, and MostraForm later sets
			// CenterScreen.
			StartPosition = FormStartPosition.CenterParent;
			picIcona.Image = TLauncher.Varie.CImageManager.CaricaERidimensionaImmagine(TLauncher.Varie.ChiaveImmagineEnum.Errore, 40, 40).Data;

			this.txtDettagli.Multiline = true;
			this.txtDettagli.AcceptsReturn = true;
			this.txtDettagli.ReadOnly = true;

			// Scrolling and word wrap are applied only when the RadTextBox exposes its hosted
			// WinForms TextBox; otherwise these settings are skipped.
			if(this.txtDettagli.TextBoxElement?.TextBoxItem?.HostedControl is TextBox tb)
			{
				tb.ScrollBars = ScrollBars.Vertical;
				tb.WordWrap = true;
			}


			this.txtEccezione.ReadOnly = true;

			this.Text = "Errore/Eccezione imprevista";
			this.lblTitolo.Text = "Si è verificato un errore imprevisto\n\rCi scusiamo per il contrattempo. Puoi inviarci i dettagli di errore usando l'apposita funzione di questa finestra.";
		}

		/// <summary>
		/// No field rules are registered, so Validazione fails only when the base class reports a
		/// failure.
		/// </summary>
		protected override void ConfiguraValidatore()
		{
			
		}

		protected override void ApplicaStile()
		{
			base.ApplicaStile();
		}

		private void EffettuaDataBinding()
		{
			txtEccezione.DataBindings.Add("Text", _config, nameof(_config.DescrizioneEccezione), false, DataSourceUpdateMode.OnPropertyChanged);
			txtDettagli.DataBindings.Add("Text", _config, nameof(_config.DettagliEccezione), false, DataSourceUpdateMode.OnPropertyChanged);
		}

		static void GestisciBloccoCampi()
		{
		}

		/// <summary>
		/// Passes any base failure through unchanged; otherwise returns success.
		/// </summary>
		protected override TLauncher.varie.CResult<bool> Validazione()
		{
			var lResult = base.Validazione();
			if(lResult.Failure)
				return lResult;

			return new TLauncher.varie.CSuccessResult<bool>(true);
		}

		/// <summary>
		/// Returns false after showing a warning when there is no active user or no client, and
		/// also after logging and showing an unexpected error. It returns true once the ticket form
		/// has been shown, regardless of what that form returns.
		/// </summary>
		private async Task<bool> InviaTicket()
		{
			try
			{
				var lUtente = frmBase.App.Configurazione?.GestioneUtenti?.AccountAttivo;

				if(lUtente == null)
				{
					MessageBox.Show(
						"Nessun utente attivo trovato.\n\nIl Dato è necessario per l'apertura del ticket",
						"Errore",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);

					return false;
				}

				// Only the first client in the user's list is used.
				CCliente lCliente = lUtente?.listaClienti?.FirstOrDefault();

				if(lCliente == null)
				{
					MessageBox.Show(
						"Nessun cliente associato all'utente attivo.\n\nIl Dato è necessario per l'apertura del ticket",
						"Errore",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);

					return false;
				}

				// The returned value is used as the attachment's file path. A blank value leaves
				// the attachment list empty.
				string idOperazione = TLauncher.Varie.CUtilityOsHwInfo.CreaFileDiagnosticaTicket(frmBase.App, lUtente, lCliente);

				var allegati = !string.IsNullOrWhiteSpace(idOperazione)
						? new System.Collections.Generic.List<frmInvioTicket.CAllegatoConfig>
						{
							new frmInvioTicket.CAllegatoConfig
							{
								Label = "Report diagnostico launcher",
								Hint = "Generato automaticamente dal launcher",
								Obbligatorio = false,
								FiltroEstensioni = [".txt"],
								PercorsoFileSelezionato = idOperazione
							}
						}
						: new System.Collections.Generic.List<frmInvioTicket.CAllegatoConfig>();



				// The message is the description and the details joined by a single space. Oggetto
				// and Gruppo are locked in the ticket form.
				frmInvioTicket.MostraForm(new frmInvioTicket.CTicketFormConfig
				{
					Utente = lUtente,
					Cliente = lCliente,
					Titolo = "Apertura ticket da errore/eccezione imprevista",
					Oggetto = "Apertura ticket da errore/eccezione imprevista",
					Messaggio = $"{this.txtEccezione.Text} {this.txtDettagli.Text}",
					Gruppo = TLauncher.Applicazione.API.moduli.ticket.GruppiTicketEnum.AssistenzaTecnica,
					Priorita = TLauncher.Applicazione.API.moduli.ticket.PrioritaTicketEnum.Media,
					CampiDaBloccare = frmInvioTicket.CampiTicket.Oggetto | frmInvioTicket.CampiTicket.Gruppo,

					Allegati = allegati
				});

				return true;
			}
			catch(Exception ex)
			{
				// The message includes the calling function's name and the full ex.ToString()
				// text, so the stack trace appears both in the log and in the message box.
				string lErrMsg = $"Apertura Ticket. Errore imprevisto in {TLauncher.varie.CUtility.GetFunzioneChiamante()} {ex}";


				App.LogService?.LogError(lErrMsg);
				MessageBox.Show(lErrMsg, "Apertura ticket", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return false;
			}
		}

		private void cmdConferma_Click(object sender, EventArgs e)
		{
			// The work runs inside this asynchronous lambda, with App.LogService passed along. If
			// validation or InviaTicket fails, the dialog stays open so the user can try again.
			this.FireAndForgetSafeAsync(async () =>
			{
				var lValidazione = this.Validazione();
				if(lValidazione.Failure)
				{
					frmBase.SegnalaErroreValidazione(lValidazione.GetMessage());
					return;
				}

				var lOk = await this.InviaTicket();
				if(lOk)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}, App.LogService);
		}

		private void cmdAnnulla_Click(object sender, EventArgs e)
		{
			// MostraForm returns this Cancel value to its caller.
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
