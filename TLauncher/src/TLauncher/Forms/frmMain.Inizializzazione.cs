/*
 * Holds the main launcher window's start-up wiring and many of its event handlers. The constructor
 * takes the shared update manager and creates the view of managed applications. OnFormPronta sizes
 * and places the window, sets up the tabs, and subscribes handlers for UI, update, VoIP,
 * data-loading and T-Box monitoring events. It then tells App the form is ready, starts the
 * launcher update check, runs the first-start tasks and starts T-Box monitoring. Monitor events
 * may arrive off the UI thread, so they are marshalled with UpdateThreadSafe. Longer async work
 * runs through FireAndForgetSafeAsync or the modal FrmProgress dialog.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Microsoft.VisualBasic;
using RestSharp;
using Serilog.Core;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using DalriNixCommon;
using TLauncher.Configurazione;
using TLauncher.forms.Notifiche;
using TLauncher.forms.userControls;
using TLauncher.Varie;
using TLauncher.varie;
using TLauncher.varie.viewModels;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.Applicazione.Varie;
using TLauncher.Applicazione.Varie.CopiaFiles;

using Control = System.Windows.Forms.Control;
using Message = System.Windows.Forms.Message;
using Timer = System.Windows.Forms.Timer;
using TLauncher.Varie.Logging;
using TLauncher.varie.tipiSoftware;
using TLauncher.Applicazione.API.moduli.ticket;

namespace TLauncher.forms {
	public partial class frmMain : frmBase {

		public bool NuovaVersioneDisponibile { get; set; }
		private Size _mainFormOriginalSize = new Size(781, 572);
		/// <summary>
		/// Only _minimumSize is applied here, as the form's MinimumSize in the constructor; sizes
		/// are in pixels.
		/// </summary>
		private Size _minimumSize = new Size(600, 400);
		private Size _maximumSize = new Size(1200, 800);
		//ContextMenu dei clients
		ContextMenuStrip _mnuContestualeClientsNP = new ContextMenuStrip();

		private bool _vBoxVerificaInCorso;
		private bool _vpnVerificata;
		private bool _vBoxWizardEseguito;
		/// <summary>
		/// Windows message id sent when a window's move or resize loop ends.
		/// </summary>
		private const int WM_EXITSIZEMOVE = 0x0232;

		private CGestioneAggiornamenti _gestioneAggiornamenti;
		private CViewGestionali _viewGestionali;

		/// <summary>
		/// DateTime.MinValue means no launcher update check has been recorded yet.
		/// </summary>
		private DateTime _lastLauncherUpdateCheckUtc = DateTime.MinValue;
		private readonly CLoggerHelper _logger;
		private int _launcherUpdateCheckInProgress;
		/// <summary>
		/// Built on the first click of the remote assistance button, then reused on later clicks.
		/// </summary>
		RadContextMenu _ctxMenuAssistenza;

		private System.ComponentModel.IContainer components;
		private UcElencoGestionali ucElencoAggiornamenti;
		private RadLabel lblTitolo;
		private RadPageView multitab;
		private RadPageViewPage pagGestionali;
		private RadPageViewPage pagIstanzeInExec;
		private RadListView lstClientConnessi;
		private RadPictureBox picLogo;
		private RadLabel lblPhone;
		private RadSplitButton btnMenu;
		private RadLabel lblUtente;
		private RadButton btnUtente;
		private RadProgressBar progressGlobale;
		private TableLayoutPanel tlpContenitore;
		private TableLayoutPanel tlpAlto;
		private TableLayoutPanel tlpTitoloUtente;
		private RadPageViewPage pagCentralino;
		private RadGridView grdCentralino;
		private TableLayoutPanel tlpBasso;
		private RadLabel picLogoBasso;
		private RadLabel picConnessione;
		private RadButton btnAggiornaDatiLicenze;
		private RadLabel lblDataSincro;
		private RadButton btnAssistenzaRemota;


		/// <summary>
		/// InitializeComponent must run first, because the rest of the form setup uses the designer
		/// controls. The logger is tagged with the runtime type name. The update manager comes from
		/// the caller, so this form shares its state and events.
		/// </summary>
		public frmMain(CGestioneAggiornamenti pGestoreAggiornamenti) {
			InitializeComponent();
			_logger = new(App, GetType().Name);
			//facciamo ereditare il gestore aggiornamenti
			this._gestioneAggiornamenti = pGestoreAggiornamenti;
			_viewGestionali = new CViewGestionali();
			this.MinimumSize = _minimumSize;


		}

		protected override void OnFormPronta() {
			RidimensionaForm();
			base.OnFormPronta();

			// SuspendLayout and ResumeLayout bracket the bulk control setup, so layout is
			// recalculated once at the end instead of after every change.
			SuspendLayout();

			MaximizeBox = false;

			multitab.ViewElement.ShowItemCloseButton = false;
			((RadPageViewStripElement)multitab.ViewElement).StripButtons = StripViewButtons.LeftScroll | StripViewButtons.RightScroll;
			((RadPageViewStripElement)multitab.ViewElement).StripButtons = ~StripViewButtons.None;

			KeyPreview = true;
			AggiornaInfoPcEUtenteLoggato();
			multitab.SelectedPage = pagGestionali;

			this.BackColor = Color.White;

			StartPosition = FormStartPosition.Manual;
			WindowState = FormWindowState.Normal;
			multitab.SelectedPage = pagGestionali;


			// Each handler is removed before it is added. Removing a handler that is not attached
			// does nothing, so running OnFormPronta again never attaches it twice.
			CambioStatoAggiornamento -= _gestioneAggiornamenti_CambioStatoAggiornamento;
			CambioStatoAggiornamento += _gestioneAggiornamenti_CambioStatoAggiornamento;

			App.ModuloComunicazioni.VoipConnectionStateChanged -= ModuloComunicazioni_VoipConnectionStateChanged;
			App.ModuloComunicazioni.VoipConnectionStateChanged += ModuloComunicazioni_VoipConnectionStateChanged;

			_gestioneAggiornamenti.AggiornamentoProgresso -= _gestioneAggiornamenti_AggiornamentoProgresso;
			_gestioneAggiornamenti.AggiornamentoProgresso += _gestioneAggiornamenti_AggiornamentoProgresso;

			lstClientConnessi.ColumnCreating -= LstClientConnessi_ColumnCreating;
			lstClientConnessi.ColumnCreating += LstClientConnessi_ColumnCreating;

			lstClientConnessi.CellFormatting -= LstClientConnessi_CellFormatting;
			lstClientConnessi.CellFormatting += LstClientConnessi_CellFormatting;

			this.Activated -= FrmMain_Activated;
			this.Activated += FrmMain_Activated;

			this.SizeChanged -= FrmMain_SizeChanged;
			this.SizeChanged += FrmMain_SizeChanged;

			KeyDown -= frmMain_KeyDown;
			KeyDown += frmMain_KeyDown;

			multitab.SelectedPageChanged -= Multitab_SelectedPageChanged;
			multitab.SelectedPageChanged += Multitab_SelectedPageChanged;

			ucElencoAggiornamenti.ClickSuAzioneGestionale -= UcElencoAggiornamenti_ClickSuAzioneGestionale;
			ucElencoAggiornamenti.ClickSuAzioneGestionale += UcElencoAggiornamenti_ClickSuAzioneGestionale;

			ucElencoAggiornamenti.AfterRiordinamentoDragAndDrop -= UcElencoAggiornamenti_AfterRiordinamentoDragAndDrop;
			ucElencoAggiornamenti.AfterRiordinamentoDragAndDrop += UcElencoAggiornamenti_AfterRiordinamentoDragAndDrop;



			// Hooked to MouseDown, not Click, so the handler runs as soon as the button is
			// pressed.
			btnUtente.MouseDown -= BtnUtente_Click;
			btnUtente.MouseDown += BtnUtente_Click;

			picLogoBasso.Click -= picLogo_Click;
			picLogoBasso.Click += picLogo_Click;

			lblPhone.Click -= lblPhone_Click;
			lblPhone.Click += lblPhone_Click;

			btnAggiornaDatiLicenze.Click -= ricaricaLicenze_Click;
			btnAggiornaDatiLicenze.Click += ricaricaLicenze_Click;

			btnAssistenzaRemota.Click -= BtnAssistenzaRemotaContextMenu_Click;
			btnAssistenzaRemota.Click += BtnAssistenzaRemotaContextMenu_Click;


			CostruisciMenuContestuali();
			PositionFormToBottomRight();
			ResumeLayout();

			// The ready signal comes after layout resumes and before the update check and
			// first-start tasks below.
			App.SegnalaFormPrincipalePronta();

			VerificaEdEseguiAggiornamentiLauncher(true);

			App.CoseDaFareAlPrimoAvvio();

			// The image consistency checks run only in a debugging session, and only when
			// white-label mode is off.
			if (CContestoApplicazione.isDebugging) {
				if (App.Configurazione.AbilitaWhiteLabel == false) {
					CImageManager.CheckImmagini();
					CImageManager.CheckImmaginiSuDiscoMaNonDefinite();
				}
			}

			ConfiguraGridCentralino();

			picConnessione.ToolTipTextNeeded += PicConnessione_ToolTipTextNeeded;
			picConnessione.MouseDown -= PicConnessione_Click;
			picConnessione.MouseDown += PicConnessione_Click;



			App.CoordinatoreDatiAsincroniCaricati.CaricamentoCompletato -= CoordinatoreDatiAsincroniCaricati_CaricamentoCompletato;
			App.CoordinatoreDatiAsincroniCaricati.CaricamentoCompletato += CoordinatoreDatiAsincroniCaricati_CaricamentoCompletato;

			// Both monitor handlers are attached before monitoring starts, so the first state
			// change or alert is not missed.
			App._monitorManager.StatoChanged -= MonitorManager_TBoxStatoSaluteGlobaleChanged;
			App._monitorManager.StatoChanged += MonitorManager_TBoxStatoSaluteGlobaleChanged;

			App._monitorManager.TBoxAlertRaised -= MonitorManager_TBoxAlertRaised;
			App._monitorManager.TBoxAlertRaised += MonitorManager_TBoxAlertRaised;
			// The monitoring task is not awaited; Forget lets form start-up carry on without
			// waiting for it.
			App._monitorManager.AvviaMonitoraggioTBox().Forget();

			ucElencoAggiornamenti.ClickSuStatoTBox -= UcElencoAggiornamenti_ClickSuStatoTBox;
			ucElencoAggiornamenti.ClickSuStatoTBox += UcElencoAggiornamenti_ClickSuStatoTBox;

            // Runs last, after the form and its subscriptions are fully set up.
            CGestioneEccezioni.NotificaCrashPrecedenteSePresente();


		}


        private void BtnAssistenzaRemotaContextMenu_Click(object sender, EventArgs e) {


            //mostro il menu contestuale
            if (_ctxMenuAssistenza == null) {
                _ctxMenuAssistenza = CreaMenuContestualeAssistenza();
            }
            // Point(0, Height) is relative to the button, so the menu's top-left corner sits at
            // the button's bottom-left corner.
            _ctxMenuAssistenza.Show(btnAssistenzaRemota, new Point(0, btnAssistenzaRemota.Height));

        }

        /// <summary>
        /// The remote assistance item is always added. The ticket item is added only when the
        /// distributor theme's Brand equals one specific enum value.
        /// </summary>
        private RadContextMenu CreaMenuContestualeAssistenza() {

            RadContextMenu mnuPulsanteMenu = new RadContextMenu();
            RadMenuItem btnRichiestaAssistenzaRemota;

            //pulsante richiesta assistenza remota
            btnRichiestaAssistenzaRemota = new RadMenuItem("Richiesta assistenza remota");
            btnRichiestaAssistenzaRemota.Click -= BtnAssistenzaRemota_Click;
            btnRichiestaAssistenzaRemota.Click += BtnAssistenzaRemota_Click;
            mnuPulsanteMenu.Items.Add(btnRichiestaAssistenzaRemota);
            //apertura ticket
            if (App.Configurazione.TemaDistributore.Brand == EnumBrandSoftware.DalriNixLab) {
                RadMenuItem btnMnuApertTicket = new RadMenuItem("Apertura di un ticket di assistenza");
                btnMnuApertTicket.Click -= MnuAperturaTicket_Click;
                btnMnuApertTicket.Click += MnuAperturaTicket_Click;
                mnuPulsanteMenu.Items.Add(btnMnuApertTicket);
            }

            return mnuPulsanteMenu;

        }

		/// <summary>
		/// A ticket needs an active user and a client. If either is missing, a warning box is shown
		/// and nothing else happens. Any exception is logged and also shown, with the full
		/// exception text, in a warning box.
		/// </summary>
		private void MnuAperturaTicket_Click(object sender, EventArgs e) {
            try {
                CUtente utente = App.Configurazione?.GestioneUtenti?.AccountAttivo;

                if (utente == null) {
                    MessageBox.Show(
                        "Nessun utente attivo trovato.\n\nIl Dato è necessario per l'apertura del ticket",
                        "Errore",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                // Only the first client of the user is used; the result is null when the list is
                // null or empty.
                CCliente cliente = utente?.listaClienti?.FirstOrDefault();

                if (cliente == null) {
                    MessageBox.Show(
                        "Nessun cliente associato all'utente attivo.\n\nIl Dato è necessario per l'apertura del ticket",
                        "Errore",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                var nomeFileDiagnostica = CUtilityOsHwInfo.CreaFileDiagnosticaTicket(App, utente, cliente);

                // The diagnostic report is attached as an optional .txt file only when a non-blank
                // path came back; otherwise the ticket form gets an empty attachment list.
                List<frmInvioTicket.CAllegatoConfig> allegati = !string.IsNullOrWhiteSpace(nomeFileDiagnostica)
                    ? new List<frmInvioTicket.CAllegatoConfig> {
                        new frmInvioTicket.CAllegatoConfig {
                            Label = "Report diagnostico launcher",
                            Hint = "Generato automaticamente dal launcher",
                            Obbligatorio = false,
                            FiltroEstensioni = new[] { ".txt" },
                            PercorsoFileSelezionato = nomeFileDiagnostica
                        }
                    }
                    : new List<frmInvioTicket.CAllegatoConfig>();


                

                // The group is preset to Segreteria and the Gruppo field is locked, so the user
                // cannot send the ticket to another group.
                frmInvioTicket.MostraForm(new frmInvioTicket.CTicketFormConfig {
                    Utente = utente,
                    Cliente = cliente,
                    Titolo = "Apertura ticket assistenza",
                    Oggetto = "",

                    Messaggio =
                        "Inserisci qui il testo della tua richiesta.\n" +
                        "Ti consigliamo di fornire quante più informazioni possibili.\n\n" +
                        "Grazie per la collaborazione.",

                    Gruppo = GruppiTicketEnum.Segreteria,
                    Priorita = PrioritaTicketEnum.Base,

                    CampiDaBloccare = frmInvioTicket.CampiTicket.Gruppo,

                    Allegati = allegati
                });
            } catch (Exception ex) {
                var msg = $"Apertura Ticket. Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex}";
                App.LogService?.LogError(msg);
                MessageBox.Show(
                    msg,
                    "Apertura ticket",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
		}

		/// <summary>
		/// Assistenza remota al click del pulsante: esegue l'operazione in modalità modale con progress bar
		/// e mostra eventuali errori all'utente.
		/// </summary>
		private void BtnAssistenzaRemota_Click(object? sender, EventArgs e) {
			// The click handler returns at once, and the async body runs with App.LogService
			// passed in. FrmProgress shows a blocking progress dialog owned by this form while the
			// assistance start-up runs, and then returns its CEsitoOperazione.
			this.FireAndForgetSafeAsync(async () => {
				// Esegue l'avvio assistenza in modale con progress bar bloccante
				CEsitoOperazione risultato = await FrmProgress.MostraForm<CEsitoOperazione>(
					"Assistenza Remota",
					"Preparazione assistenza remota...",
					this,
					async () => {
						return await CGestoreAssistenzaRemota.AvviaAssistenzaRemotaAsync();
					});

				// Gestisci errore chiaro all'utente
				if (!risultato.IsOk) {
					// A message box with the result's description is shown only when the result is
					// not OK; a success shows nothing more.
					MessageBox.Show(this, risultato.descrizione, "Assistenza Remota", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}, App.LogService);
		}

		/// <summary>
		/// Gestisce gli alert raisati dal TBoxAlertManager
		/// </summary>
		private void MonitorManager_TBoxAlertRaised(object? sender, CTBoxAlertEventArgs args) {
			// The event can be raised away from the UI thread, so the toast creation is marshalled
			// onto it. The split works because TBoxSeverity values grow with seriousness: Warning
			// and above keep the toast until the user closes it and carry the alert id, while
			// lower levels use a fixed green image.
			this.UpdateThreadSafe(() => {
				App.LogService.LogTesting($"Ricevuto alert TBOX {args.Ip} {args.Alert.Message} {args.Alert.Severity}\n");
				// Determina se serve un toast azione utente (warning/high/critical) vs auto (info/ok)
				if (args.Alert.Severity >= TBoxSeverity.Warning) {
					// Azione utente: l'utente deve chiudere il toast manualmente
					// Identifica TBOX dall'IP per intestazione = "TBOX (ip)"
					frmNotificaAzioneUtente.Mostra(
						intestazione: $"TBOX ({args.Ip})",
						messaggio: args.Alert.Message ?? "",
						immagine: CTBoxAlertManager.GetImmagineFromSeverity(args.Alert.Severity),
						workSpaceid: args.Alert.id
					);
				}
				else {
					// Auto: toast scompare automaticamente dopo 2 secondi
					frmNotificaScomparsa.MostraNotifica(
						intestazione: $"TBOX ({args.Ip})",
						messaggio: args.Alert.Message ?? "",
						durataMs: 2000,
						immagine: ChiaveImmagineEnum.TBoxVerde
					);
				}
			});
		}

		/// <summary>
		/// Gestisce il cambio di stato dell'integrità globale delle TBox
		/// Aggiorna le immagini in tutte le righe del grid per refreshare l'immagine se il dato è corretto
		/// </summary>
		private void MonitorManager_TBoxStatoSaluteGlobaleChanged(object? sender, CTBoxStatusChangedEventArgs args) {
			// Rows whose configuration is missing or has a null TBoxIp are skipped. The IP match
			// ignores case, so several rows sharing one T-Box IP are all updated. Exceptions break
			// into an attached debugger and are logged, never shown to the user.
			try {
				this.UpdateThreadSafe(() => {
					// Aggiorna le righe DataGrid corrispondenti all'IP
					foreach (CDataRowGestionali rigaGestionale in _viewGestionali.ListaGestionali) {
						var configGestionale = rigaGestionale.GetConfigurazioneGestionale();
						if (configGestionale != null && configGestionale.TBoxIp != null && 
								string.Equals(configGestionale.TBoxIp, args.Ip, StringComparison.OrdinalIgnoreCase)) {
							// Aggiorna l'elemento nel grid con il nuovo stato
							ucElencoAggiornamenti.UpdateThreadSafe(() => {
								ucElencoAggiornamenti.AggiornaStatoTBox(rigaGestionale, args);
							});
						}
					}
				});
			}
			catch (Exception ex) {
				if (Debugger.IsAttached) Debugger.Break();
				App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex}");
			}
		}

		/// <summary>
		/// Gestisce il click sul pulsante di stato TBox nella griglia
		/// Mostra notifica con stato alert di ogni TBOX
		/// </summary>
		private void UcElencoAggiornamenti_ClickSuStatoTBox(object? sender, CDataRowGestionali pRigaGestionale) {
			// A missing configuration or an empty T-Box IP makes the click do nothing, breaking
			// only under a debugger. Severe alerts are flattened across all keys returned for the
			// IP and kept only when their severity is above Ok. That LINQ query is deferred, so it
			// is evaluated again at each Any() and at the foreach below.
			var manager = CTBoxConnectionManager.Instance;

			// Recupera la configurazione del gestionale
			var configGestionale = pRigaGestionale.GetConfigurazioneGestionale();
			if (configGestionale == null) {
				if (Debugger.IsAttached) Debugger.Break();
				return;
			}

			// Verifica che esista un IP TBOX configurato
			if (string.IsNullOrEmpty(configGestionale.TBoxIp)) {
				if (Debugger.IsAttached) Debugger.Break();
				return;
			}

			// Controlla se ci sono alert severi (severity > Ok)
			var alertStatesSeveri = manager.GetCurrentAlertStatesByIp(configGestionale.TBoxIp)
					.SelectMany(kvp => kvp.Value)
					.Where(a => a.Severity > TBoxSeverity.Ok);

			// Cerca anche problemi di connessione (non solo alert), escludi i Connected
			var statiConIp = manager.GetAllConnectionStates(configGestionale.TBoxIp)
					.Where(kvp => kvp.Value > CTBoxConnectionManager.TBoxConnectionState.Connected)
					.ToList();

			// With no alert above Ok and no connection state worse than Connected, a single green
			// all-clear notice is shown.
			if (!alertStatesSeveri.Any()&& statiConIp.Count == 0) {
				// Tutto ok
				frmNotificaAzioneUtente.Mostra(
					intestazione: "Stato Monitor T-Box",
					messaggio: "La connessione al servizio di monitoraggio T-Box è attiva e non sono stati rilevati problemi.",
					immagine: ChiaveImmagineEnum.TBoxVerde,
					workSpaceid: "");
				return;
			}

			// Controlli Ok
			TBoxSeverity severityMax = TBoxSeverity.Ok;
			StringBuilder msgController = new();
			ChiaveImmagineEnum immagine;
			// problemi o avvisi di connessione
			if (statiConIp.Count != 0) {
				severityMax = TBoxSeverity.Critical;

				msgController.AppendLine($"Impossibile connettersi con il servizio di monitoraggio T-Box\n");

				foreach (var kvp in statiConIp) {
					msgController.AppendLine($"IP: {kvp.Key} - Connessione non riuscita o persa");
					msgController.AppendLine();
				}
			}
			// problemi degli alert di severity > Ok
			if (alertStatesSeveri.Any()) {
				msgController.AppendLine($"T-Box ({configGestionale.TBoxIp}):");
				msgController.AppendLine();
				// With no connection problems, severityMax starts at Ok and rises to the highest
				// alert seen; for example, alerts at Warning and High give High.
				foreach (var kvp in alertStatesSeveri) {
					if (kvp.Severity > severityMax)
						severityMax = kvp.Severity;
					msgController.AppendLine($"  • {CTBoxAlertManager.DescrizioneTBoxSeverity(kvp.Severity)}: {kvp.LastMessage}");
				}
				msgController.AppendLine();
			}
			// One image stands for the whole notice, chosen from the highest severity found.
			immagine = CTBoxAlertManager.GetImmagineFromSeverity(severityMax);

			// Mostra notifica azione utente
			frmNotificaAzioneUtente.Mostra(
				intestazione: "Stato Monitor T-Box",
				messaggio: msgController.ToString(),
				immagine: immagine,
				workSpaceid: "",
				dimensioni: new Size(300, 50));
		}

		/// <summary>
		/// Runs when the asynchronous data has finished loading. It refreshes the user and PC info,
		/// then awaits the first-start operations, the VPN/migration wizard check and the pending
		/// V-Box copy check in that order, so each starts only after the one before has finished.
		/// </summary>
		private void CoordinatoreDatiAsincroniCaricati_CaricamentoCompletato(object? sender, EventArgs e) {

			this.FireAndForgetSafeAsync(async () => {
				AggiornaInfoPcEUtenteLoggato();

				await OperazioniEControlliPrimoAvvio();

				await VerificaSeVpnNecessariaOWizardMigrazione();
				await VerificaSeCopieFileVBoxInSospeso();
			}, App.LogService);



		}



		/// <summary>
		/// A new connectivity menu is built on every click and opened at the mouse position inside
		/// picConnessione.
		/// </summary>
		private void PicConnessione_Click(object sender, MouseEventArgs e) {
			var mnuConnettivita = CreaMenuContestualeConnettivita();
			mnuConnettivita.Show(this.picConnessione, e.Location);
		}



		private async Task RicaricaDatiLicenzeModale() {



			// Inside the modal progress dialog, a false result from RicaricaDatiLicenze is logged
			// and turned into a Ko result; true gives an OK result with a success message.
			await FrmProgress.MostraForm<CEsitoOperazione>("", "Prelievo dati licenze...", this, async () => {
				var datiLicenzeRicaricatiCorrettamente = await RicaricaDatiLicenze();
				if (datiLicenzeRicaricatiCorrettamente == false) {
					App.LogService.LogError("Fallimento ricarica dati licenze");
					return new CEsitoOperazione(EsitoOperazioneEnum.Ko, "Fallimento ricarica dati licenze");
				}
				else {
					return new CEsitoOperazione(EsitoOperazioneEnum.OK, "Dati licenze caricati con successo");
				}
			}, true);



		}
		/// <summary>
		/// Width, height and position are multiplied by DeviceDpi / 96 and truncated to int. At 144
		/// DPI the factor is 1.5, so a width of 800 is saved as 1200; at 96 DPI the values are
		/// unchanged. CDimensioniForm receives y before x.
		/// </summary>
		public void SalvaDimensioniEPosizioneForm() {



			float zoomLarghezza = this.DeviceDpi / 96f;
			float zoomAltezza = this.DeviceDpi / 96f;

			int width = (int)(this.Width * zoomLarghezza);
			int height = (int)(this.Height * zoomAltezza);
			int x = (int)(this.Location.X * zoomLarghezza);
			int y = (int)(this.Location.Y * zoomAltezza);


			App.Configurazione.DimensioniForm = new CDimensioniForm(width, height, y, x);

		}

		/// <summary>
		/// The form is moved back to the bottom-right corner only in the Normal state. The size and
		/// position are saved on every size change, whatever the window state, including minimized
		/// or maximized.
		/// </summary>
		private void FrmMain_SizeChanged(object? sender, EventArgs e) {
			// Se la finestra non è massimizzata la riposizioniamo in basso a destra
			if (this.WindowState == FormWindowState.Normal) {


				PositionFormToBottomRight();

			}
			SalvaDimensioniEPosizioneForm();
		}




		/// <summary>
		/// Runs each time the form is shown. It resizes the window, goes back to the applications
		/// tab, recalculates the layout and rebuilds the context menus.
		/// </summary>
		protected override void OnVisualizzazione() {
			base.OnVisualizzazione();

			RidimensionaForm();

			multitab.SelectedPage = pagGestionali;
			CalcolaDimensioneSmart();
			CostruisciMenuContestuali();
		}

		// Verifica se ci sono operazioni di copia file in sospeso da eseguire e chiede all'utente se procedere con il recupero
		private async Task VerificaSeCopieFileVBoxInSospeso() {
			try {

				Progress<CopiaProgress> progress = new Progress<CopiaProgress>((report) => {

					AggiornaProgressGlobale(ElementVisibility.Visible, true, $"{report.Percentuale}% Copia file {report.NomeFile} in V-Box", report.Percentuale);

				});
				CCopiaFilesJob job = new CCopiaFilesJob();
				// An OK result means pending copy jobs were found; its extra data is the list of
				// paths to retry.
				CEsitoOperazione<List<string>> esitoOperazioneRetry = job.VerificaSeRetryNecessario();
				if (esitoOperazioneRetry.IsOk) {
					DialogResult domandaInput = MessageBox.Show($"Sono state trovate delle operazioni di copia di files per le V-Box in sospeso.\n\nVuoi procedere con il recupero dei file ?", "Recupero file vbox", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					// la risposta è negativa
					if (domandaInput == DialogResult.No) {
						return;

					}
					List<string> path = esitoOperazioneRetry.GetdatoAggiuntivoTipizzato();
					foreach (var item in path) {
						// Each path is retried on the thread pool so the UI thread stays free, and
						// the retries run one at a time because each is awaited before the next
						// starts.
						CEsitoOperazione esitoOperazione = await Task.Run(() => {
							return MigrazioneFilesVBox("", "", null, null, true, item);
						});

					}










				}
			} catch (Exception ex) {
				// Any exception, including one from a retry, is only logged; the user sees no
				// message.
				App.LogService.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");


			}

		}















	}
}
