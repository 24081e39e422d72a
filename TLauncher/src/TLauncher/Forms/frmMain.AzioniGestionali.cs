/*
 * Handles what the user does with the gestionali of the main window and what the update machinery
 * reports back. Row buttons, context-menu items and toolbar commands first resolve a
 * CConfigurazioneGestionale, either from the event row or through GetGestionaleMenuContestuale.
 * They then start the async work through FireAndForgetSafeAsync, with App.LogService passed as its
 * logger. Changes to the configuration are persisted, with
 * SalvaConfigurazioneEOrdinaListaGestionali or App.Configurazione.Save, before
 * AggiornaDatiListaGestionaliCompleta rebuilds the list. Update progress arrives from
 * _gestioneAggiornamenti and is spread to the rows, the global progress bar and the
 * CambioStatoAggiornamento event. The V-Box check is guarded by three flags kept on the form.
 */
using Npgsql;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.Applicazione.Varie.WireGuard;
using TLauncher.Configurazione;
using TLauncher.forms.userControls;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using static TLauncher.forms.frmSceltaEnum;

namespace TLauncher.forms
{
	/// <summary>
	/// Members of the main window that the other pieces call: placement, progress bar, switchboard grid, the row
	/// actions of the gestionali list and their menu handlers, the update and installation commands.
	/// </summary>
	public partial class frmMain
	{
		/// <summary>Pause, in milliseconds, before the list of running instances is rebuilt after a kill.</summary>
		private const int _SpySysMenuID = 1000;

		/// <summary>
		/// Raised with no arguments at the end of every progress notification in
		/// _gestioneAggiornamenti_AggiornamentoProgresso, so subscribers must read the current
		/// state themselves.
		/// </summary>
		public event CambioStatoAggiornamentiHandler CambioStatoAggiornamento;

		/// <summary>Puts the window in the bottom-right corner of the working area of its screen.</summary>
		private void PositionFormToBottomRight()
		{
			// Screen.FromControl picks the screen that holds the window, so on several monitors it
			// stays on its own screen; WorkingArea leaves out the taskbar.
			var area = Screen.FromControl(this).WorkingArea;
			// Example: a working area of 1920x1040 at the origin and a 400x300 window give
			// Location (1520, 740).
			Location = new Point(area.Right - Width, area.Bottom - Height);
		}

		/// <summary>Shows or hides the progress bar under the tabs, with its text and percentage; callable from any thread.</summary>
		private void AggiornaProgressGlobale(ElementVisibility pVisibilita, bool pMostraTesto, string pTesto, int pPercentuale)
		{
			// The body runs through UpdateThreadSafe because update progress can arrive from
			// threads other than the UI thread.
			progressGlobale.UpdateThreadSafe(() =>
			{
				progressGlobale.Visible = pVisibilita == ElementVisibility.Visible;
				progressGlobale.ProgressBarElement.Visibility = pVisibilita;
				// Clamped into the bar's range: -5 becomes 0 and 130 becomes 100.
				progressGlobale.Value1 = Math.Max(0, Math.Min(100, pPercentuale));
				// An empty text when pMostraTesto is false, so a previous message does not stay on
				// the bar.
				progressGlobale.ProgressBarElement.Text = pMostraTesto ? pTesto : "";
			});
		}

		/// <summary>The switchboard tab: the calls received, newest first.</summary>
		private void ConfiguraGridCentralino()
		{
			// Columns are declared by hand from CRigaLogChiamataVoIP property names, so only these
			// four are shown; nameof keeps the bindings in step with the properties.
			grdCentralino.AutoGenerateColumns = false;
			grdCentralino.AllowAddNewRow = false;
			grdCentralino.AllowDeleteRow = false;
			grdCentralino.AllowEditRow = false;
			grdCentralino.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
			// Day/month and 24-hour time with no year: a call at 14:05 on 3 March shows "03/03
			// 14:05".
			grdCentralino.Columns.Add(new GridViewDateTimeColumn(nameof(CRigaLogChiamataVoIP.DataOra)) { HeaderText = "Data/ora", FormatString = "{0:dd/MM HH:mm}" });
			grdCentralino.Columns.Add(new GridViewTextBoxColumn(nameof(CRigaLogChiamataVoIP.NumeroChiamante)) { HeaderText = "Numero" });
			grdCentralino.Columns.Add(new GridViewTextBoxColumn(nameof(CRigaLogChiamataVoIP.NomeChiamante)) { HeaderText = "Chiamante" });
			grdCentralino.Columns.Add(new GridViewTextBoxColumn(nameof(CRigaLogChiamataVoIP.NomeCentralino)) { HeaderText = "Centralino" });
			// The first binding happens right after the columns exist, so the grid is filled as
			// soon as it is configured.
			EseguiDataBindingCentralino();
		}

		/// <summary>
		/// Rebinds the grid to the VoIP call log; when ModuloComunicazioni is null the grid gets an
		/// empty list instead.
		/// </summary>
		private void EseguiDataBindingCentralino()
		{
			var chiamate = App.ModuloComunicazioni?.LogChiamateVoip ?? new List<CRigaLogChiamataVoIP>();
			// ToList binds a sorted snapshot, newest first, so calls logged afterwards appear only
			// when this method runs again.
			grdCentralino.UpdateThreadSafe(() => grdCentralino.DataSource = chiamate.OrderByDescending(c => c.DataOra).ToList());
		}

		/// <summary>The buttons and the menu of a row of the gestionali list.</summary>
		private void UcElencoAggiornamenti_ClickSuAzioneGestionale(object? sender, CAzioneSuGestionaleEventArgs e)
		{
			// A missing event, row or configuration makes the click do nothing.
			var gestionale = e?.Riga?.GetConfigurazioneGestionale();
			if (gestionale == null) return;
			switch (e.Azione)
			{
				case EnumAzioniSuRigaListView.Aggiorna:
					// A single row goes through the same EseguiAggiornamento path as the bulk
					// update.
					this.FireAndForgetSafeAsync(() => EseguiAggiornamento(new List<CDataRowGestionali> { e.Riga }), App.LogService);
					break;
				case EnumAzioniSuRigaListView.Apri:
					// With an invalid licence the click is ignored without any message.
					if (e.Riga.LicenzaValida) App.AvviaGestionaleInThread(gestionale);
					break;
				case EnumAzioniSuRigaListView.ApriMenuContestuale:
					// The menu is rebuilt for this gestionale on every right-click and opened at
					// the click point relative to ucElencoAggiornamenti.
					CostruisciMenuContestualeGestionali(gestionale).Show(ucElencoAggiornamenti, e.X, e.Y);
					break;
				case EnumAzioniSuRigaListView.NoteRilascioPdf:
					// e.Versione is the version whose notes were clicked; it is forwarded as the
					// requested version.
					this.FireAndForgetSafeAsync(() => ApriNoteRilascio(gestionale, e.Versione), App.LogService);
					break;
			}
		}

		/// <summary>Downloads from the updates server the release notes (PDF) of a version of the gestionale and opens them.</summary>
		private async Task ApriNoteRilascio(CConfigurazioneGestionale pGestionale, Version pVersione)
		{
			var licenza = App.Configurazione.GetLicenzaPerAggiornamentoSw(pGestionale);
			// Without a licence for updates the request cannot be built, so the reason is shown
			// and nothing is downloaded.
			if (licenza.Failure)
			{
				MessageBox.Show(this, licenza.GetMessage(), "Note di rilascio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The temp path depends on software type and version: type X, version 5.2.1 gives
			// NoteRilascio_X_5.2.1.pdf, so asking again for the same version uses the same path.
			string file = Path.Combine(Path.GetTempPath(), $"NoteRilascio_{pGestionale.Software.TipoSoftware}_{pVersione}.pdf");
			var richiesta = new API.moduli.aggiornamenti.richieste.CDownloadPdfReq
			{
				licenza = licenza.Data,
				software_id = pGestionale.Software.getCodSoftwareForApi(),
				versione_richiesta = pVersione?.ToString(),
			};
			// CancellationToken.None: once started, the download cannot be cancelled from here.
			var esito = await Applicazione.API.CApiServerFactory.GetApiAggiornamenti().DownloadPdf(richiesta, file, CancellationToken.None);
			// The PDF is opened only when the download succeeded.
			if (esito.Failure) MessageBox.Show(this, esito.GetMessage(), "Note di rilascio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else await CUtility.ApriFileConApplicazionePredefinitaAsync(file);
		}

		/// <summary>Progress of an update: the rows being updated show it, the progress bar the overall state.</summary>
		private void _gestioneAggiornamenti_AggiornamentoProgresso(List<CConfigurazioneGestionale> gestionali, int progress, EnumTipoAggiornamento stato, List<CError> listaErrori, string dettagli = "")
		{
			// Every gestionale in the batch gets the same progress value and detail text.
			foreach (var gestionale in gestionali)
			{
				var riga = GetDataRowFromGestionale(gestionale);
				// Gestionali that have no row in the list are skipped.
				if (riga == null) continue;
				riga.Avanzamento = progress;
				NotificaAggiornamentoARigaList(riga, dettagli);
			}
			// Any state other than InCorso hides the bar, so the final notification of an update
			// clears it.
			bool inCorso = stato == EnumTipoAggiornamento.InCorso;
			AggiornaProgressGlobale(inCorso ? ElementVisibility.Visible : ElementVisibility.Hidden, true, dettagli, progress);
			// All errors go into one warning, one per line; a null list is tolerated through the
			// ?. check.
			if (listaErrori?.Count > 0) App.LogService.LogWarning(string.Join(Environment.NewLine, listaErrori));
			CambioStatoAggiornamento?.Invoke();
		}

		/// <summary>
		/// The refresh is marshalled onto the list control's thread.
		/// </summary>
		private void _gestioneAggiornamenti_CambioStatoAggiornamento() => ucElencoAggiornamenti.UpdateThreadSafe(() => ucElencoAggiornamenti.Refresh());

		/// <summary>On the first start with no gestionale configured, offers to add those already installed on this PC.</summary>
		private async Task OperazioniEControlliPrimoAvvio()
		{
			// Runs only while the configuration holds no gestionale at all.
			if (App.Configurazione.ListaConfigurazioniGestionali.Count > 0) return;
			var risposta = MessageBox.Show(this, "Non è configurato alcun gestionale.\nVuoi cercare quelli già installati su questo PC?",
				App.NomeProdotto, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (risposta == DialogResult.Yes) await AggiungiGestionaleEsistente();
		}

		/// <summary>
		/// For a gestionale whose archive the account keeps on a V-Box, checks the VPN tunnel once per session, or
		/// offers the migration wizard when the archive is still local.
		/// </summary>
		private async Task VerificaSeVpnNecessariaOWizardMigrazione()
		{
			// The in-progress flag stops re-entry while awaits are pending; once the VPN is
			// verified or the wizard has been shown, the check is skipped for the rest of the
			// session. A failed VPN check leaves _vpnVerificata false, so the next call tries
			// again.
			if (_vBoxVerificaInCorso || _vpnVerificata || _vBoxWizardEseguito) return;
			var account = App.Configurazione.GestioneUtenti.AccountAttivo;
			if (account == null) return;
			_vBoxVerificaInCorso = true;
			try
			{
				foreach (var gestionale in App.Configurazione.ListaConfigurazioniGestionali)
				{
					var esitoVBox = account.GetServizioVBox(gestionale);
					// Gestionali whose V-Box lookup fails or returns no CServizioVBOX are skipped.
					if (!esitoVBox.IsOk || esitoVBox.datoAggiuntivo is not DalriVex.risposte.CServizioVBOX servizio) continue;
					if (servizio.statoVboxEnum == DalriVex.risposte.StatoVboxEnum.configurata)
					{
						// The delegate passed to CheckWireguardVpnVbox asks the user with
						// OK/Cancel before WireGuard is installed.
						var esitoVpn = await CWireGuardManager.Instance.CheckWireguardVpnVbox(gestionale, () => MessageBox.Show(this,
							"Il gestionale necessita della connessione VPN alla V-Box: sarà installato il software \"WireGuard\".",
							"Connessione V-Box", MessageBoxButtons.OKCancel, MessageBoxIcon.Information), this);
						_vpnVerificata = esitoVpn.IsOk;
					}
					else if (servizio.statoVboxEnum == DalriVex.risposte.StatoVboxEnum.da_configurare)
					{
						// The flag is set before the wizard is awaited, so even a wizard that
						// fails is not offered again in this session.
						_vBoxWizardEseguito = true;
						await frmWizardVboxMigration.MostraForm(account, gestionale);
					}
					// Only the first gestionale with a V-Box service is handled, whatever its
					// state; the rest of the list is not examined.
					return;
				}
			}
			finally
			{
				// Reset in finally, so an exception in the check does not block later calls.
				_vBoxVerificaInCorso = false;
			}
		}

		/// <summary>Checks the updates of every gestionale of the list, row by row.</summary>
		private async Task VerificaAggiornamentiGestionali()
		{
			// A snapshot of the list, so rows changed during the awaits do not break the
			// enumeration.
			foreach (var riga in _viewGestionali.ListaGestionali.ToList())
			{
				// Rows are checked one after the other; a failure is logged and the loop goes on
				// with the next row.
				var esito = await _gestioneAggiornamenti.VerificaAggiornamentiGestionale(riga);
				if (esito.Failure) App.LogService.LogWarning($"Verifica aggiornamenti di '{riga.Descrizione}': {esito.GetMessage()}");
				// Passing an empty text on success clears a message left on the row by an earlier
				// failure.
				NotificaAggiornamentoARigaList(riga, esito.Failure ? esito.GetMessage() : "");
			}
		}

		private async Task EseguiAggiornamento(List<CDataRowGestionali> pRighe)
		{
			var esito = await _gestioneAggiornamenti.EffettuaAggiornamento(pRighe);
			if (esito.Failure)
				MessageBox.Show(this, esito.GetMessage(), "Aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
			// The list is rebuilt whether the update succeeded or not.
			AggiornaDatiListaGestionaliCompleta();
		}

		/// <summary>Adds to the list the gestionali installed on this PC that it does not hold yet, chosen by the user.</summary>
		private async Task AggiungiGestionaleEsistente()
		{
			// The search runs on the thread pool so the window stays responsive while disks are
			// scanned.
			var ricerca = await Task.Run(() => App.Configurazione.CercaConfigurazioniGestionali());
			if (ricerca.Failure)
			{
				MessageBox.Show(this, ricerca.GetMessage(), "Ricerca gestionali", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Installations already configured are excluded by folder, ignoring case: C:\Prog\A
			// and c:\prog\a count as the same.
			var nuovi = ricerca.Data.Where(c => !App.Configurazione.ListaConfigurazioniGestionali.Any(g =>
				string.Equals(g.CartellaGestionale, c.CartellaGestionale, StringComparison.OrdinalIgnoreCase))).ToList();
			if (nuovi.Count == 0)
			{
				MessageBox.Show(this, "Non sono state trovate altre installazioni su questo PC.", "Ricerca gestionali", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// Codice is the index in nuovi: picking the third option gives Codice 2 and adds
			// nuovi[2]. The first option is preselected.
			var opzioni = nuovi.Select((c, i) => new CSceltaOpzione<int> { Codice = i, Descrizione = $"{c.Descrizione} - {c.CartellaGestionale}" }).ToList();
			var scelta = frmSceltaEnum.MostraForm("Aggiungi gestionale", "Scegli l'installazione da aggiungere", opzioni, opzioni[0], this);
			if (scelta == null) return;
			App.Configurazione.AggiungiGestionale(nuovi[scelta.Codice], App.Configurazione.GestioneUtenti.AccountAttivo);
			// Saved and re-sorted before the list is rebuilt.
			_viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();
			AggiornaDatiListaGestionaliCompleta();
		}

		/// <summary>Installs a new instance of a software with its wizard for a licence of one of the account's
		/// customers (chosen when there are more), then adds it to the list.</summary>
		private async Task InstallaSoftware(CSoftware pSoftware)
		{
			// With no active account the list is empty, which leads to the error result below.
			var clienti = App.Configurazione.GestioneUtenti.AccountAttivo?.listaClienti ?? new List<TLauncher.GestioneUtenti.CCliente>();
			// A single customer is taken without asking; zero customers leave cliente null.
			var cliente = clienti.Count == 1 ? clienti[0] : null;
			if (clienti.Count > 1)
			{
				var scelta = frmSelezionaElementoBase.MostraForm<frmSceltaCliente, TLauncher.GestioneUtenti.CCliente>(clienti, "Scelta cliente", "Scegli per quale cliente installare '" + pSoftware.Descrizione + "'", FormStartPosition.CenterParent);
				// Cancelling the choice abandons the installation.
				if (scelta.DialogResult != DialogResult.OK) return;
				cliente = scelta.ElementoSelezionato;
			}
			var servizio = cliente == null
				? new CErrorResult<DalriVex.risposte.CServizioGestionale>($"L'account non ha clienti con una licenza per il software '{pSoftware.Descrizione}'.")
				: pSoftware.GetServizioLicenza(cliente);
			if (servizio.Failure)
			{
				MessageBox.Show(this, servizio.GetMessage(), "Installazione " + pSoftware.Descrizione, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			var parametri = new Varie.CInstallParams { codiceCrmSw = pSoftware.GetCodiceProdottoCrm(), servizio = servizio.Data, cliente = cliente };
			var contesto = frmWizInstallazioneGeCo.MostraForm(pSoftware, parametri, true);
			// Only a wizard that finished with IsOk yields a gestionale; a closed or failed wizard
			// adds nothing.
			var gestionale = contesto?.EsitoFinale?.IsOk == true ? contesto.EsitoFinale.GetdatoAggiuntivoTipizzato() : null;
			if (gestionale == null) return;
			// The configuration of the new gestionale is updated before the list is rebuilt.
			await AggiornaConfigurazioneGestionale(gestionale);
			AggiornaDatiListaGestionaliCompleta();
		}

		private void ImpostaGestionalePredefinito_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			if (gestionale == null) return;
			// The new default is saved and the list re-sorted before it is rebuilt.
			gestionale.ImpostaComePredefinito();
			_viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();
			AggiornaDatiListaGestionaliCompleta();
		}

		/// <summary>
		/// The gestionale is resolved from the menu item here, before the asynchronous delete
		/// starts.
		/// </summary>
		private void EliminaGestionale_Click(object sender, EventArgs e) =>
			this.FireAndForgetSafeAsync(() => EliminaGestionale(GetGestionaleMenuContestuale(sender)), App.LogService);

		private void CambiaLicenzaGestionale_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			if (gestionale != null) this.FireAndForgetSafeAsync(() => CambiaLicenza(gestionale), App.LogService);
		}

		private void VerificaAggiornamentoGestionale_Click(object sender, EventArgs e)
		{
			// The check works on the list row rather than on the configuration, because its result
			// is shown on the row.
			var riga = GetDataRowFromGestionale(GetGestionaleMenuContestuale(sender));
			if (riga == null) return;
			this.FireAndForgetSafeAsync(async () =>
			{
				var esito = await _gestioneAggiornamenti.VerificaAggiornamentiGestionale(riga);
				// The row is updated before the message box blocks on a failure.
				NotificaAggiornamentoARigaList(riga, esito.Failure ? esito.GetMessage() : "");
				if (esito.Failure) MessageBox.Show(this, esito.GetMessage(), "Verifica aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}, App.LogService);
		}

		private void EseguiAggiornamentoGestionale_Click(object sender, EventArgs e)
		{
			var riga = GetDataRowFromGestionale(GetGestionaleMenuContestuale(sender));
			if (riga != null) this.FireAndForgetSafeAsync(() => EseguiAggiornamento(new List<CDataRowGestionali> { riga }), App.LogService);
		}

		/// <summary>
		/// Every row of the list goes to a single EffettuaAggiornamento call.
		/// </summary>
		private void cmdEseguiAggiornamentoGestionali_Click(object sender, EventArgs e) =>
			this.FireAndForgetSafeAsync(() => EseguiAggiornamento(_viewGestionali.ListaGestionali.ToList()), App.LogService);

		/// <summary>Links the gestionale to one of the configured VoIP clients: its incoming calls reach this gestionale.</summary>
		private void AssociaAlCentralino_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			var account = App.Configurazione.GestioneUtenti.AccountAttivo;
			if (gestionale == null || account == null) return;
			var scelta = frmSceltaVoip.Scegli(App.Configurazione.ListaVoipConfig, $"Client VoIP per '{gestionale.Descrizione}'", this);
			if (scelta == null) return;
			// The link is stored as the text of the VoIP configuration Id, in the active account's
			// options for this gestionale.
			account.GetOpzioniGestionale(gestionale).IdConfigurazioneVoipAssociata = scelta.Id.ToString();
			// The configuration is saved before the VoIP lines are restarted.
			App.Configurazione.Save();
			RiavviaVoip();
		}

		/// <summary>The account's VoIP lines follow its links, as after the settings are saved.</summary>
		private void RiavviaVoip()
		{
			// StartVoip is not awaited: the list is rebuilt at once, without waiting for the lines
			// to start.
			this.FireAndForgetSafeAsync(() => App.ModuloComunicazioni.StartVoip(), App.LogService);
			AggiornaDatiListaGestionaliCompleta();
		}

		private void DissociaDaCentralino_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			var account = App.Configurazione.GestioneUtenti.AccountAttivo;
			if (gestionale == null || account == null) return;
			// Setting null removes the link for this account only.
			account.GetOpzioniGestionale(gestionale).IdConfigurazioneVoipAssociata = null;
			App.Configurazione.Save();
			RiavviaVoip();
		}

		/// <summary>The connections open on the gestionale's archive.</summary>
		private void MostraConnessioni_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			// Without database parameters there is no archive to query.
			if (gestionale?.ParametriDB == null) return;
			this.FireAndForgetSafeAsync(async () =>
			{
				var righe = new List<string>();
				using (var connessione = new NpgsqlConnection(gestionale.ParametriDB.getConnectionString()))
				{
					await connessione.OpenAsync();
					// pg_stat_activity holds one row per server backend; the @db parameter
					// restricts it to the gestionale's database.
					using var comando = new NpgsqlCommand("SELECT pid, usename, client_addr, application_name, state, backend_start FROM pg_stat_activity WHERE datname = @db", connessione);
					comando.Parameters.AddWithValue("db", gestionale.ParametriDB.Database);
					using var lettore = await comando.ExecuteReaderAsync();
					while (await lettore.ReadAsync())
						righe.Add(string.Join(" | ", Enumerable.Range(0, lettore.FieldCount).Select(i => lettore.IsDBNull(i) ? "" : lettore.GetValue(i).ToString())));
				}
				// Shown after the connection has been disposed, from the collected lines.
				frmTestoLungo.MostraForm($"Connessioni attive su '{gestionale.ParametriDB.Database}'", string.Join(Environment.NewLine, righe), this);
			}, App.LogService);
		}

		/// <summary>VACUUM ANALYZE of the gestionale's archive.</summary>
		private void EseguiVacuumAnalyze_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			if (gestionale?.ParametriDB == null) return;
			// The maintenance runs only after an explicit Yes.
			if (MessageBox.Show(this, $"Eseguire la manutenzione (VACUUM ANALYZE) dell'archivio '{gestionale.ParametriDB.Database}'?", "Manutenzione db",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			this.FireAndForgetSafeAsync(async () =>
			{
				// The work runs inside FrmProgress, and its CEsitoOperazione result decides the
				// final message.
				var esito = await FrmProgress.MostraForm("", "Manutenzione archivio in corso...", this, async () =>
				{
					using var connessione = new NpgsqlConnection(gestionale.ParametriDB.getConnectionString());
					await connessione.OpenAsync();
					// CommandTimeout 0 removes the Npgsql time limit, since VACUUM ANALYZE of a
					// large archive can run for a long time.
					using var comando = new NpgsqlCommand("VACUUM ANALYZE", connessione) { CommandTimeout = 0 };
					await comando.ExecuteNonQueryAsync();
					return DalriNixCommon.CEsitoOperazione<bool>.CreaEsitoOK(true);
				});
				MessageBox.Show(this, esito.IsErrore ? esito.descrizione : "Manutenzione completata.", "Manutenzione db",
					MessageBoxButtons.OK, esito.IsErrore ? MessageBoxIcon.Error : MessageBoxIcon.Information);
			}, App.LogService);
		}

		private void MigrazioneVBox_Click(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			var account = App.Configurazione.GestioneUtenti.AccountAttivo;
			if (gestionale == null || account == null) return;
			this.FireAndForgetSafeAsync(() => frmWizardVboxMigration.MostraForm(account, gestionale), App.LogService);
		}

		/// <summary>Whether the V-Box share of the gestionale's service can be reached.</summary>
		private void clickCheckSambaVbox(object sender, EventArgs e)
		{
			var gestionale = GetGestionaleMenuContestuale(sender);
			var account = App.Configurazione.GestioneUtenti.AccountAttivo;
			if (gestionale == null || account == null) return;
			// A failed lookup or a different data type leaves servizio null, which leads to the
			// "Nessuna cartella" message.
			var servizio = account.GetServizioVBox(gestionale).datoAggiuntivo as DalriVex.risposte.CServizioVBOX;
			string percorso = servizio?.PercorsoSamba;
			// Directory.Exists returns false both for a missing folder and for a share that cannot
			// be reached or accessed.
			bool raggiungibile = !string.IsNullOrEmpty(percorso) && Directory.Exists(percorso);
			MessageBox.Show(this, string.IsNullOrEmpty(percorso) ? "Nessuna cartella V-Box configurata." : $"{percorso}: {(raggiungibile ? "raggiungibile" : "non raggiungibile")}",
				"Check samba V-Box", MessageBoxButtons.OK, raggiungibile ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
		}

		/// <summary>The distributor's web site.</summary>
		private void picLogo_Click(object sender, EventArgs e)
		{
			string url = App.Configurazione.TemaDistributore?.UrlInfo;
			// UseShellExecute true makes the shell open the URL in the default browser; with no
			// theme or an empty URL nothing happens.
			if (!string.IsNullOrEmpty(url)) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
		}
	}
}
