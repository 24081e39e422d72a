#region using

using CommandLine;
using MessaggiTrayGeco;
using MessaggiTrayGeco.ClassiDati;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher.API.moduli.varie;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie.Logging;
using ZenveRo.varie;
using Timer = System.Windows.Forms.Timer;

#endregion using

namespace TLauncher.Comunicazioni {
	public partial class CGestoreComunicazioni : IDisposable {
		/// <summary>
		/// Keeps one options entry per distinct phone configuration id, taking the first in list
		/// order. Entries with a null or empty id are left out. The query is lazy and is evaluated
		/// against the list each time it is enumerated.
		/// </summary>
		private static IEnumerable<COpzioniGestionale> EstraiConfigVoipDistinct(CUtente utente)
		{
			// Query per trovare tutte configurazioni Voip uniche e gestionali associati a configugrazioni

			var query = from x in utente.OpzioniGestionali
						where !string.IsNullOrEmpty(x.IdConfigurazioneVoipAssociata) // Escludi le chiavi vuote o nulle
						group x by x.IdConfigurazioneVoipAssociata  into g
						select g.First(); // Seleziona il primo elemento del gruppo

			return query;
		} // EstraiConfigVoipDistinct


		/// <summary>
		/// The switchboard's address as CZenveRo takes it: host[:port]. CZenveRo registers on the
		/// host it is given (port 5060 unless written there) and does not use its port argument,
		/// so a port other than 5060 in the line's settings is joined to the host here.
		/// </summary>
		private static string GetIndirizzoServerVoip(CConfigurazioneClientVoip pConfigVoip)
		{
			string server = (pConfigVoip.Server ?? "").Trim();
			string porta = (pConfigVoip.Port ?? "").Trim();
			if (server.Length == 0 || porta.Length == 0 || porta == "5060" || server.Contains(":")) {
				return server;
			}
			return $"{server}:{porta}";
		} // GetIndirizzoServerVoip

		/// <summary>
		/// Registers the line and keeps its client by configuration id, whatever the outcome (a
		/// client already kept under that id is closed). Any exception is returned as a failed
		/// result.
		/// </summary>
		private async Task<LorbeLor.CEsitoRegistrazioneVoip> StartVoip(CConfigurazioneClientVoip pConfigVoip)
		{
			try {
				// The handlers capture this client and configuration, so each event is tied to the
				// line that raised it.
				LorbeLor.CZenveRo? _voipClient = new(
														   pConfigVoip.NumeroInterno
														   , GetIndirizzoServerVoip(pConfigVoip)
														   , pConfigVoip.Port
														   , pConfigVoip.Login
														   , pConfigVoip.Password
														   , Log.Logger // log passato da VelreVio è temporaneo, andrà sostituito con apposito log per singolo voip
														   , pConfigVoip.UsaOutboundProxy
														   , pConfigVoip.OutboundProxy
														   , pConfigVoip.OutboundProxyPort
														   , pConfigVoip.RegistrationExpiry
														   );

				_voipClient.OnRicezioneChiamata -= ((pChiamante, pChiamato) => Voip_OnRicezioneChiamataHandler(pChiamante, pChiamato, _voipClient, pConfigVoip));
				_voipClient.OnRicezioneChiamata += ((pChiamante, pChiamato) => Voip_OnRicezioneChiamataHandler(pChiamante, pChiamato, _voipClient, pConfigVoip));

				_voipClient.OnFineChiamata -= (() => Voip_OnFineChiamata(new CChiamante()
																		 , _voipClient
																		 , pConfigVoip));

				_voipClient.OnFineChiamata += (() => Voip_OnFineChiamata(new CChiamante()
																		 , _voipClient
																		 , pConfigVoip));

				_voipClient.OnCambioStatoConnessione -= ((pStato) => VoipClient_OnCambioStatoConnessione(pStato, _voipClient, pConfigVoip));
				_voipClient.OnCambioStatoConnessione += ((pStato) => VoipClient_OnCambioStatoConnessione(pStato, _voipClient, pConfigVoip));

				// Connection state is raised here as well as from the client's own state event, so
				// listeners see the outcome of the first registration.
				var esito = await _voipClient.EffettuaRegistrazione();

				// The client is kept whatever the outcome: after a temporary failure it goes on
				// trying, and stopping or restarting the lines must be able to close it. A line
				// already there under the same id is closed first.
				if (_voipClients.TryGetValue(pConfigVoip.Id, out var clientPrecedente) && !ReferenceEquals(clientPrecedente, _voipClient)) {
					clientPrecedente.ChiudiRegistrazione();
				}
				_voipClients[pConfigVoip.Id] = _voipClient;

				if (esito.Success) {
					_logger.LogMessage($"Registrazione client voip {_voipClient} avvenuta con successo");
					OnVoipConnectionStateChanged(EnumStatoVoip.VoipConnesso);
				}
				else {
					_logger.LogError($"Registrazione client voip {_voipClient} fallita: {esito.Description}");
					OnVoipConnectionStateChanged(EnumStatoVoip.VoipDisconesso);
				}
				return esito;
			}
			catch(Exception e) {
				// Any exception becomes a failed result, so callers must check Success rather than
				// catch.
				return new() {
					Success = false
							,Description = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{e}'"
				};
			}
		} // StartVoip
		/// <summary>
		/// Registers a throwaway client to check a configuration. The client is never stored and
		/// gets no event handlers, so no calls are handled through it.
		/// </summary>
		public static async Task<LorbeLor.CEsitoRegistrazioneVoip> TestVoip(CConfigurazioneClientVoip pConfigVoip)
		{
			try {
				LorbeLor.CZenveRo? voipClient = new(
														 pConfigVoip.NumeroInterno
														 , GetIndirizzoServerVoip(pConfigVoip)
														 , pConfigVoip.Port
														 , pConfigVoip.Login
														 , pConfigVoip.Password
														 , Log.Logger // log passato da VelreVio è temporaneo, andrà sostituito con apposito log per singolo voip
														 , pConfigVoip.UsaOutboundProxy
														 , pConfigVoip.OutboundProxy
														 , pConfigVoip.OutboundProxyPort
														 , pConfigVoip.RegistrationExpiry
														 );
				var esito = await voipClient.EffettuaRegistrazione();
				// The test line is removed from the switchboard and its transport closed, so that it
				// neither keeps refreshing the registration nor holds its port.
				voipClient.ChiudiRegistrazione();
				return esito;
			}
			catch (Exception e) {
				return new LorbeLor.CEsitoRegistrazioneVoip() { Success = false
																    , Description = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{e}'"
				};
			}
		} // TestVoip
		private void Voip_OnRicezioneChiamataHandler(CChiamante pChiamante, CChiamato pChiamato, LorbeLor.CZenveRo pClientVoip, CConfigurazioneClientVoip pConfigVoIP)
		{
			// The returned task is not awaited, so the event source returns at once while the
			// lookup runs on. Exceptions are caught and logged inside the async method, not here.
			Voip_OnRicezioneChiamataHandlerAsync(pChiamante, pChiamato, pClientVoip, pConfigVoIP);
			return;
		} // Voip_OnRicezioneChiamataHandler
		/// <summary>
		/// Runs one customer lookup per application linked to this phone configuration, because
		/// each application has its own customer database. The collected results go only to the
		/// matching application's instances.
		/// </summary>
		private async Task Voip_OnRicezioneChiamataHandlerAsync(CChiamante pChiamante, CChiamato pChiamato, LorbeLor.CZenveRo pClientVoip, CConfigurazioneClientVoip pConfigVoIP)
		{
			// ci dovrebbe essere l'utente loggato
			// per ogni gestionale TMax legato a questo centralino Voip va fatta una ricerca nell'anagrafica
			// (ogni anagrafica ha il suo db, quindi uno per gestionale)
			// compongo il messaggio da mandare al comunicazioneClient per ricezione chiamata
			// il messaggio viene mandato SOLO al comunicazioneClient del gestionale corrispondente
			// (quindi ogni anagrafica)
			// quindi il controllo anagrafica deve essere fatto qui.
			try {
				_logger.LogMessage($"Chiamata in entrata da: {pChiamante.Nome} - {pChiamante.Numero} verso: {pChiamato.Nome} - {pChiamato.Numero} " +
								   $"- nome config: {pConfigVoIP.Descrizione} " +
								   $"server VoIP: {pConfigVoIP.Server} - Interno: {pConfigVoIP.NumeroInterno}");

				// con questo controllo eliminiamo le chiamate ripetute accaduteren poco
				// tempo perché più renderizzazioni hanno segnalato l'evento di chiamata in ingresso da voip
				string identificativoChiamata = $"{pChiamante.Numero}_{DateTime.Now:yyyyMMddHHmmss}";
				if (IsChiamataGiaGestita(identificativoChiamata)) {
					_logger.LogWarning($"Chiamata già gestita: {identificativoChiamata}");
					return;
				}

				// A number whose length is at or below the limit is ignored. With a limit of 4, an
				// internal extension such as "1234" is skipped and "12345" is processed.
				if (pChiamante.Numero.Length <= App.Configurazione.LimiteCaratteriNumeroChiamante) {
					_logger.LogWarning($"Chiamata ignorata in quanto il chiamante ({pChiamante.Numero}) " +
									   $"è inferiore a {App.Configurazione.LimiteCaratteriNumeroChiamante}");
					return;
				}

				CDatiGestioneChiamataVoip messaggioDaInviare = new() { Chiamante = pChiamante };

				CUtente? utente = App.Configurazione.GestioneUtenti.AccountAttivo;
				if (utente == null) {
					_logger.LogWarning($"Nessun utente attivo, impossibile gestire la chiamata");
					return;
				}

				List<CConfigurazioneGestionale> gestionaliVoIP = utente.GetGestionaliAssociatiVoip(pConfigVoIP);
				if (gestionaliVoIP.Count == 0) {
					_logger.LogWarning($"Nessun gestionale associato al centralino " +
									   $"{pConfigVoIP.ToString()}");
					return;
				}

				// An empty tag means no tag came with the call. The tag filter below then lets
				// every linked application through.
				string? tag = "";

				try
				{
					// verifichiamo se il tag sia presente, se non lo trova restituisce stringa vuota
					tag =  pChiamato.Tag ?? "";

					// se tag è vuoto allora non sarà stato trovato e quindi ignoreremo l'associazione
					// per azienda.
					if (string.IsNullOrEmpty(tag))
					{
						App.LogService.LogError("In ricezione chiamata non rilevato tag dal traffico VoIP, " +
												"la chiamata sarà gestita comunque da "+App.NomeProdotto+"");
					}
					else
					{
						App.LogService.LogMessage("In ricezione chiamata rilevato tag VoIP:" + tag, EnumGravita.OK);
					}
				}
				catch (Exception e)
				{
					App.LogService.LogError($"Errore imprevisto in lettura tag in" +
											$" '{CUtility.GetFunzioneChiamante()}' {e}");
				}



				// per ogni gestionale collegato al centralino va fatta una ricerca nel suo
				// database delle anagrafiche
				foreach (CConfigurazioneGestionale gestionaleVoIP in gestionaliVoIP) {

					// Questa parte controlla se il cliente sta utilizzando un tag,
					// e nel caso confronta questo tag col tag associato a quel cliente
					if (pConfigVoIP.Tags.Count>0) {
						// parte solo se l'utente usa tags
						COpzioniGestionale? opzioniSpecificheGestionale =
							CContestoApplicazione.Instance
												 .Configurazione
												 .GestioneUtenti
												 .AccountAttivo
												 .GetOpzioniGestionale(gestionaleVoIP);

						// se non riusciamo a trovare il gestionale specifico non possiamo fare un
						// confronto dei tag, quindi non era associato ad un cliente.
						if (opzioniSpecificheGestionale == null) {
							continue;
						}

						// A gestionale without this tag is skipped; the others, the call log and the
						// configured action still follow.
						if(!string.IsNullOrEmpty(tag) && !opzioniSpecificheGestionale.Tags.Contains(tag)) {
							continue;
						}
					}


					CDatiTrovatiPerGestionale msgPerGestionale = new() { Anagrafiche = new List<CAnagraficaGeco>()
																		 ,RispostaPerGestionale = new CDatiRicezioneChiamataVoip()
																		 ,GestionaleID = gestionaleVoIP.GestionaleGuid
																		 ,ConfigVoipID = pConfigVoIP.Id
																		 ,Chiamante = pChiamante
					};

					// The entry is added with an empty list before the lookup runs. If the lookup
					// or the reply building fails, the application still appears in the message
					// with no records. TryAdd keeps the first entry if the same application id
					// shows up twice.
					messaggioDaInviare.DictDatiGestionali.TryAdd(gestionaleVoIP.GestionaleGuid,
																 msgPerGestionale);

					// Whether to use the web service or the application's own database is decided
					// once per phone configuration, not per application.
					var anagraficheTrovate = await (
						pConfigVoIP.OttieniAnagraficaDaAPI
							? TrovaAnagraficaGecoDaApi(pConfigVoIP, pChiamante, gestionaleVoIP)
							: TrovaAnagraficaGecoDaDb(pChiamante, gestionaleVoIP)
					);
					// A failure here only means an exception was caught. Lookup errors are logged
					// and come back as a success with an empty list. The message box blocks this
					// flow until the user closes it.
					if (anagraficheTrovate.Failure) {
						MessageBox.Show(anagraficheTrovate.GetMessage(), @"Ricerca anagrafica", MessageBoxButtons.OK,
										MessageBoxIcon.Warning);
						continue;
					}

					var anagrafica = anagraficheTrovate.Data;
					msgPerGestionale.Anagrafiche = anagraficheTrovate.Data;
					
					msgPerGestionale.RispostaPerGestionale =
						new CDatiRicezioneChiamataVoip() { NumeroChiamante = pChiamante.Numero
														   ,DescrizioneChiamante = pChiamante.Nome
						};
					
					var datiRispostaDaInviare =
						CostruisciRispostaDaInviareAGestionale(pConfigVoIP, pChiamante
																			, msgPerGestionale
																										.Anagrafiche
																			, gestionaleVoIP);
					if (datiRispostaDaInviare.Failure) {
						MessageBox.Show(datiRispostaDaInviare.GetMessage(), @"Trasforma in risposta per gestionale",
										MessageBoxButtons.OK, MessageBoxIcon.Warning);
						continue;
					}
					
					// The built reply replaces the dictionary entry, so later steps see the reply
					// data rather than the raw record list.
					msgPerGestionale = datiRispostaDaInviare.Data;
					messaggioDaInviare.DictDatiGestionali[gestionaleVoIP.GestionaleGuid] = msgPerGestionale;
				}

				// per log delle chiamate voip
				AggiungiRigaLogChiamataVoIP(pChiamante, pConfigVoIP, messaggioDaInviare);

				// The ring goes into the line's call-log database too (one row per contact found,
				// or one without contact), without holding up the notice.
				RegistraNelLogVoip(pConfigVoIP, EnumTipoChiamataVoip.Squillo, messaggioDaInviare.GetAllAnagrafiche(),
								   pChiamante.Numero, "");

				if (CContestoApplicazione.isDebugging) {
					string jsonDaInviare = JsonConvert.SerializeObject(messaggioDaInviare);
				} // debugging

				// The configured actions receive the full message with one entry per application
				// that passed the filters.
				EseguiAzioniConfigurateSuChiamataVoip(pConfigVoIP, messaggioDaInviare);
			}
			catch (Exception e) {
				App.LogService.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}'" +
										$" '{e}'");
			}

			return;
		} // Voip_OnRicezioneChiamataHandlerAsync
		private void Voip_OnFineChiamata(CChiamante pChiamante, LorbeLor.CZenveRo pClientVoip, CConfigurazioneClientVoip pConfigVoIP)
		{
			_logger.LogMessage($"Chiamata terminata " +
							   $"- nome config: {pConfigVoIP.Descrizione} " +
							   $"server VoIP: {pConfigVoIP.Server} - Interno: {pConfigVoIP.NumeroInterno}");

			EnumAzioneChiamataVoip azione = pConfigVoIP.AzioneChiamataInArrivo;
			// The default enum value is treated like opening the application, so configurations
			// with no action set still bring the main form forward.
			if (azione == EnumAzioneChiamataVoip.ApriGestionale || azione == default(EnumAzioneChiamataVoip)) {
				// Form changes are marshalled to the UI thread because this event comes from the
				// phone client's thread. Before the main form exists (or after it is gone) only
				// the notice is told; it marshals the change to its own thread.
				var formPrincipale = App.FormPrincipale;
				if (formPrincipale != null && !formPrincipale.IsDisposed && formPrincipale.IsHandleCreated) {
					formPrincipale.UpdateThreadSafe(() =>
															   {
																   if (!formPrincipale.Visible)
																   {
																	   formPrincipale.Show();
																   }
															   }
												  );
				}
			}

			// The open notice (if any) says that the call has ended, whatever the action.
			CContestoApplicazione.FormNotificaVoip?.NotificaFineChiamata();


			return;
		} // Voip_OnFineChiamata

		private void AggiungiRigaLogChiamataVoIP(CChiamante pChiamante, CConfigurazioneClientVoip pConfigVoIP,
												 CDatiGestioneChiamataVoip messaggioDaInviare)
		{
			// per log delle chiamate voip
			// inserisco in memoria l'evento
			CRigaLogChiamataVoIP rigaLog = new CRigaLogChiamataVoIP() {DataOra = DateTime.Now
																	   ,NomeCentralino = pConfigVoIP.Descrizione
																	   ,NumeroChiamante = pChiamante.Numero
																	   ,NomeChiamante = pChiamante.Nome
																	   ,
			};

			//se di un qualsiasi gestionale è stata trovata l'anagrafica, inserisco il nome
			// dell'anagrafica trovata nel campo NomeChiamante della riga di log
			if (messaggioDaInviare.NumeroAnagraficheTrovate > 0) {
				List<CAnagraficaGeco> anagrafiche = messaggioDaInviare.GetAllAnagrafiche();
				string nomeChiamante = "";
				foreach (var anagrafica in anagrafiche) {
					// Company name wins over personal name. Each record adds one line, so two
					// records give "A\nB\n" with a trailing newline.
					nomeChiamante += !string.IsNullOrEmpty(anagrafica.ragione_sociale) ? anagrafica.ragione_sociale : anagrafica.nome + " " + anagrafica.cognome;
					nomeChiamante += "\n";
				}


				rigaLog.NomeChiamante = nomeChiamante;
			}

			// The in-memory list is created on first use and grows with every call.
			LogChiamateVoip ??= new List<CRigaLogChiamataVoIP>();
			LogChiamateVoip.Add(rigaLog);
		} // AggiungiRigaLogChiamataVoIP
		/// <summary>
		/// Both registration outcomes and connection events from every client end up here, so the
		/// state shown is that of the last client to report.
		/// </summary>
		protected virtual void OnVoipConnectionStateChanged(EnumStatoVoip statoVoip)
		{
			_logger.LogMessage($"Cambio stato voip: '{statoVoip}'");
			VoipConnectionStateChanged?.Invoke(this, statoVoip);

			if (statoVoip.Equals(EnumStatoVoip.VoipDisconesso)) {
				// intendo il sistema di telefonia, non la registrazione
				_logger.LogWarning($"OnVoipConnectionStateChanged: disconnesso");
			}
		}
		private void VoipClient_OnCambioStatoConnessione(EnumStatoVoip voipStatus, LorbeLor.CZenveRo pClientVoip, CConfigurazioneClientVoip pConfigVoIP)
		{
			// quì è dove l'evento di cambio di stato trigga, va notificato il cambio di stato
			// ai gestionali legati a chiamate Voip e incotrollato se lo stato è disponibile
			// si passano quindi stato e config solo per passare queste informazioni.
			// quindi attraverso il form iniziale però.

			OnVoipConnectionStateChanged(voipStatus);
			return;
		} // VoipClient_OnCambioStatoConnessione

		private CResult<bool> InviaMessaggioNP_A_Geco(CConfigurazioneClientVoip pConfigVoip, CIstanzaGestionale istanza, CConfigurazioneGestionale gestionaleCollegatoVoip,
												CDatiTrovatiPerGestionale datiChiamataVoip, CChiamante pChiamante)
		{
			// The message goes to one process by id. The reply is sent both as an object and as
			// its JSON text.
			var esitoInvio = App.ModuloComunicazioni.InviaMessaggioAlClient(
				new CMessaggioRicezioneChiamataVoip() { Dettagli = datiChiamataVoip.RispostaPerGestionale,
														Dati = JsonConvert.SerializeObject(datiChiamataVoip
																							.RispostaPerGestionale)}
				, istanza.ProcessID);
			if (esitoInvio.Failure) {
				_logger.LogError($"Invio della chiamata VoIP al gestionale '{gestionaleCollegatoVoip.Descrizione}' " +
								 $"(processo {istanza.ProcessID}) non riuscito: {esitoInvio.GetMessage()}");
				return esitoInvio;
			}

			// The log task is not awaited, so a failed insert does not stop delivery.
			RegistraNelLogVoip(pConfigVoip, EnumTipoChiamataVoip.Risposta,
							   datiChiamataVoip.Anagrafiche,
							   pChiamante?.Numero ?? datiChiamataVoip.RispostaPerGestionale?.NumeroChiamante,
							   istanza.ProcessID.ToString());
			return esitoInvio;
			
		} // InviaMessaggioNP_A_Geco

		
		/// <summary>
		/// Resolves the application and phone configuration again by id, because the incoming data
		/// carries only the ids.
		/// </summary>
		public async Task<CResult<bool>> InviaMessaggioRicezioneChiamataVoip(CDatiTrovatiPerGestionale datiChiamataVoip)
		{
			try {
				CConfigurazioneGestionale? gestionale =
					App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(x => x.GestionaleGuid == datiChiamataVoip.GestionaleID);

				if (gestionale == null) {
					return new CErrorResult<bool>($"Gestionale con id '{datiChiamataVoip.GestionaleID}' non trovato");
				}

				CConfigurazioneClientVoip configVoip =
					App.Configurazione.ListaVoipConfig.FirstOrDefault(x => x.Id == datiChiamataVoip.ConfigVoipID);
				if (configVoip == null) {
					return new CErrorResult<bool>($"Configurazione Voip con id '{datiChiamataVoip.ConfigVoipID}' non trovata");
				}

				List<CIstanzaGestionale> istanze = App.GetIstanzeInEsecuzione(gestionale);

				// non è in esecuzione la apro e aspetto che sia in esecuzione via iPipe
				if (istanze.Count == 0) {
					App.AvviaGestionaleInThread(gestionale);

					var attesaIstanza = await App.GestionaleLaunchService.WaitForIstanceInExec(gestionale, 60);

					if (attesaIstanza.Failure) {
						attesaIstanza = await App.GestionaleLaunchService.WaitForIstanceInExec(gestionale, 60);

						if (attesaIstanza.Failure) {
							return new CErrorResult<bool>(
														  $"Errore durante l'attesa del gestionale {datiChiamataVoip.GestionaleID}: {attesaIstanza.GetMessage()}");
						}
					}

					istanze = new List<CIstanzaGestionale> { attesaIstanza.Data };
				}

				// Every running instance of the application gets the message, not only one. A
				// half-second pause after sending each message comes before the window is brought
				// forward.
				var errori = new List<string>();
				foreach (var istanza in istanze) {
					var esitoInvio = InviaMessaggioNP_A_Geco(configVoip, istanza, gestionale, datiChiamataVoip, datiChiamataVoip.Chiamante);
					if (esitoInvio.Failure) {
						errori.Add(esitoInvio.GetMessage());
						continue;
					}
					await Task.Delay(500);
					istanza.BringWindowToFront();
				}

				// Delivered when at least one instance got the message.
				if (errori.Count == istanze.Count) {
					return new CErrorResult<bool>($"Chiamata non inviata al gestionale '{gestionale.Descrizione}': {string.Join("; ", errori)}");
				}
				return new CSuccessResult<bool>(true);
			}
			catch (Exception ex) {
				return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
			}
		}

		/// <summary>
		/// True when the line has a call-log database: its server and database name are set. (The
		/// global CConfigurazione.IsVoipLogConfigurato is always false, so the log database is
		/// decided per line, where its settings are.)
		/// </summary>
		public static bool IsLogVoipConfigurato(CConfigurazioneClientVoip pConfigVoip) =>
			!string.IsNullOrWhiteSpace(pConfigVoip?.ConfigurazioneDatabaseLog?.Host)
			&& !string.IsNullOrWhiteSpace(pConfigVoip.ConfigurazioneDatabaseLog.Database);

		/// <summary>
		/// Writes the call into the line's call-log database without waiting for it; a failed
		/// write is only logged, so it never stops the handling of the call.
		/// </summary>
		private void RegistraNelLogVoip(CConfigurazioneClientVoip pConfigVoip, EnumTipoChiamataVoip tipo,
										List<CAnagraficaGeco> anagrafiche, string numero_chiamante, string id_client)
		{
			if (!IsLogVoipConfigurato(pConfigVoip)) return;
			Task.Run(async () => {
				var esito = await InserisciNelLogVoip(pConfigVoip, null, tipo, anagrafiche, numero_chiamante, id_client);
				if (esito.Failure) {
					_logger.LogWarning(esito.GetMessage());
				}
			});
		} // RegistraNelLogVoip

		private async Task<CResult<bool>> InserisciNelLogVoip(
			CConfigurazioneClientVoip pConfigVoip
			, CConfigurazioneGestionale gestionale
			, EnumTipoChiamataVoip tipo
			, int? id_anagrafica
			, string nome
			, string cognome
			, string ragione_sociale
			, string numero_chiamante
			, string id_client
		)
		{
			try {

				// With no log database configured this counts as success, so callers cannot tell a
				// skipped write from a done one.
				if (!IsLogVoipConfigurato(pConfigVoip)) {

					return new CSuccessResult<bool>(true);
				}

				CDatabase db = new CDatabase(pConfigVoip.ConfigurazioneDatabaseLog.ConnectionString);

				List<CLogChiamateVoip> items =
					new() {
						   CreaRigaLogVoip(pConfigVoip, tipo, id_anagrafica, nome, cognome, ragione_sociale,
										   numero_chiamante, id_client)
					}
					;

				CResult<bool> esito = await db.InserisciLogChiamateVoip(items);

				if (esito.Failure) {
					return new CErrorResult<bool>("Errore durante l'inserimento nel log delle chiamate voip: " +
												  esito.GetMessage());
				}

				return new CSuccessResult<bool>(true);
			}
			catch (Exception e) {
				return CUtility.CreaErroreDaEccezione<bool>(e, "", GetType().Name);
			}
		} // InserisciNelLogVoip

		private async Task<CResult<bool>> InserisciNelLogVoip(
			CConfigurazioneClientVoip pConfigVoip
			, CConfigurazioneGestionale gestionale
			, EnumTipoChiamataVoip tipo
			, List<CAnagraficaGeco> anagrafiche
			, string numero_chiamante
			, string id_client
		)
		{
			try {

				if (!IsLogVoipConfigurato(pConfigVoip)) {

					return new CSuccessResult<bool>(true);
				}

				CDatabase db = new CDatabase(pConfigVoip.ConfigurazioneDatabaseLog.ConnectionString);

				// One row is written per record; a call that matched no record gets one row
				// without contact, so that every call is in the log.
				List<CLogChiamateVoip> items = new List<CLogChiamateVoip>();

				foreach (CAnagraficaGeco anagrafica in anagrafiche ?? new List<CAnagraficaGeco>()) {
					items.Add(CreaRigaLogVoip(pConfigVoip, tipo, anagrafica.id, anagrafica.nome, anagrafica.cognome,
											  anagrafica.ragione_sociale, numero_chiamante, id_client));
				}
				if (items.Count == 0) {
					items.Add(CreaRigaLogVoip(pConfigVoip, tipo, null, null, null, null, numero_chiamante, id_client));
				}

				CResult<bool> esito = await db.InserisciLogChiamateVoip(items);

				if (esito.Failure) {
					return new CErrorResult<bool>("Errore durante l'inserimento nel log delle chiamate voip: " +
												  esito.GetMessage());
				}

				return new CSuccessResult<bool>(true);
			}
			catch (Exception e) {
				return CUtility.CreaErroreDaEccezione<bool>(e, "", GetType().Name);
			}
		} // InserisciNelLogVoip

		/// <summary>One row of the call log, with the user, computer and LAN address of this PC.</summary>
		private static CLogChiamateVoip CreaRigaLogVoip(CConfigurazioneClientVoip pConfigVoip, EnumTipoChiamataVoip tipo,
														int? id_anagrafica, string nome, string cognome,
														string ragione_sociale, string numero_chiamante, string id_client)
		{
			return new CLogChiamateVoip { tipo = tipo
										  ,data_ora = DateTime.Now
										  ,id_anagrafica = id_anagrafica
										  ,nome = nome
										  ,cognome = cognome
										  ,ragione_sociale = ragione_sociale
										  ,numero_chiamante = numero_chiamante
										  ,id_client = id_client
										  ,os_user = CUtility.GetUtenteWindowsCorrente()
										  ,pc_name = CUtility.GetNomeComputer()
										  ,ip_receiver = CUtility.GetLanEndpoint().Address
															   .ToString()
										  ,interno = pConfigVoip.NumeroInterno
			};
		} // CreaRigaLogVoip

		private async Task<CResult<List<CAnagraficaGeco>>>
			TrovaAnagraficaGecoDaDb(
				CChiamante pChiamante
				, CConfigurazioneGestionale gestionaleVoIP
		)
		{
			try {
				// A gestionale whose database settings cannot be read is searched in no database:
				// the call goes on with the other gestionali.
				var parametriDB = gestionaleVoIP.ParametriDB;
				if (parametriDB == null) {
					_logger.LogWarning($"Parametri del database del gestionale '{gestionaleVoIP.Descrizione}' non disponibili: " +
									   $"anagrafica del numero {pChiamante.Numero} non cercata");
					return new CSuccessResult<List<CAnagraficaGeco>>(new List<CAnagraficaGeco>());
				}
				var dbAnagrafiche = new CDatabase(parametriDB.getConnectionString());
				CResult<List<CAnagraficaGeco>> res = await dbAnagrafiche.getAnagraficheGecoDaTelefono(
																									  pChiamante.Numero
																									 );
				if (res.Success) {
					List<CAnagraficaGeco> anagraficheTrovate = res.Data;
					if (anagraficheTrovate.Count > 0) {
						// Results are capped at the configured maximum. With a cap of 5 and 12
						// matches, the first 5 in returned order are kept.
						return new CSuccessResult<List<CAnagraficaGeco>>(
																		 anagraficheTrovate
																			 .Take(
																				   _numeroMassimoAnagraficheVoipDaMostrare)
																			 .ToList());
					}
				}
				else {
					_logger.LogError($"Errore durante la ricerca dell'anagrafica associata al numero" +
									 $" {pChiamante.Numero}: {res.GetMessage()}");
				}

				// Both "none found" and "query failed" end here as an empty success. A failed
				// query is only logged.
				return new CSuccessResult<List<CAnagraficaGeco>>(new List<CAnagraficaGeco>());
			}
			catch (Exception e) {
				return CUtility.CreaErroreDaEccezione<List<CAnagraficaGeco>>(e, "", GetType().Name);
			}
		} // TrovaAnagraficaGecoDaDb


		private async Task<CResult<List<CAnagraficaGeco>>>
			TrovaAnagraficaGecoDaApi(
				CConfigurazioneClientVoip pConfigVoip
				, CChiamante pChiamante
				, CConfigurazioneGestionale gestionaleVoIP
				)
		{
			try {
				// A missing configuration or URL becomes an empty string, and the web service call
				// gets it as is.
				string? url = pConfigVoip?.UrlAPIGetDatiAnagraficiDaNumero ?? "";

				CApiServerVarie api = new CApiServerVarie();
				// Passing default(CancellationToken) means the request cannot be cancelled from
				// here.
				var res = await api.GetAnagraficheDaTelefono(url, pChiamante.Numero, 
															default(CancellationToken));

				if (res.Success) {
					return new CSuccessResult<List<CAnagraficaGeco>>(
																	 res.Data.Take(
																				   _numeroMassimoAnagraficheVoipDaMostrare)
																		.ToList());
				}
				else {
					_logger.LogError($"Errore durante la ricerca dell'anagrafica associata al numero" +
									 $" {pChiamante.Numero}: {res.GetMessage()}");
				}

				return new CSuccessResult<List<CAnagraficaGeco>>(new List<CAnagraficaGeco>());
			}
			catch (Exception e) {
				return CUtility.CreaErroreDaEccezione<List<CAnagraficaGeco>>(e, "", GetType().Name);
			}
		} // TrovaAnagraficaGecoDaApi


	} // class
} // namespace
