/*
 * Answers requests that arrive as named-pipe messages from client programs. Each handler calls
 * GestisciRichiestaGenericaAsync with a request type, a response type and a lambda. The lambda
 * receives the typed request, a response object to fill, the client data, the account and the
 * gestionale configuration. Most lambdas call one server helper from CApiServerFactory (CRM,
 * invoicing or privacy), send an error reply with the helper's message when the result reports
 * Failure, or else send an OK reply wrapping the returned Data, and return a bool result. The
 * configuration-update handler instead checks the gestionale's licence data against the account's
 * licence code and starts a refresh of the gestionale configuration on a separate STA thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MessaggiTrayGeco;
using MessaggiTrayGeco.Privacy;
using TLauncher;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using TLauncher.Applicazione.API;
using NorriNo.ClassiEventi;

namespace TLauncher.Comunicazioni
{
	public partial class CGestoreComunicazioni
	{
		/// <summary>
		/// Makes no server call: the reply is built from data already held, the account's user and
		/// the gestionale's ClienteId, through CopiaInCMessaggioDatiLicenza. The request and
		/// response share the CMessaggioDatiLicenza type.
		/// </summary>
		private async Task GestisciRichiestaLicenza(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioDatiLicenza, CMessaggioDatiLicenza>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, utenteCliente, gestionale) =>
			{
				// Awaiting an already completed task gives the async lambda an await without
				// pausing, so the reply is sent synchronously within the call.
				await Task.CompletedTask;
				InviaMessaggioRispostaOK<CMessaggioDatiLicenza>(msgRisposta, pClientData, CopiaInCMessaggioDatiLicenza(utenteCliente.utente, gestionale.ClienteId));
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Passes the services and condomini lists from the request, together with the account and
		/// gestionale, to the CRM helper. On success the service data goes back in DatiServizi.
		/// </summary>
		private async Task GestisciRichiestaInfoServizi(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaInfoServizi, CMessaggioRispostaInfoServizi>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var risposta = await CApiServerFactory.getCrmApiHelper().GetServiziLicenzaPerGestionale(account, gestionale, msgRichiesta.servizi, msgRichiesta.condomini, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaInfoServizi>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaInfoServizi>(msgRisposta, pClientData, new CMessaggioRispostaInfoServizi() { DatiServizi = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Works in two awaited steps, in this order: the gestionale builds the registration info
		/// from account.cliente, then that info is posted to the CRM helper. On success the OK
		/// reply carries an empty message, so the client learns only that the registration
		/// succeeded.
		/// </summary>
		private async Task GestisciRegistraPostazione(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRegistraPostazione, CMessaggioRegistraPostazione>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var apiHelper = CApiServerFactory.getCrmApiHelper();
				var richiesta = await gestionale.GetInfoPerRegistrazionePostazione(account.cliente);
				var risposta = await apiHelper.RegistraPostazione(account, richiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRegistraPostazione>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRegistraPostazione>(msgRisposta, pClientData, new CMessaggioRegistraPostazione() { });
				return new CSuccessResult<bool>(true);
			});
		}

		/// <summary>
		/// Runs App.AggiornaConfigurazioneGestionale on a new thread instead of the caller's. The
		/// apartment state must be set to STA before Start, because it cannot be changed once the
		/// thread runs. Nothing waits for the thread, so callers return at once and the update may
		/// finish after the pipe reply is sent. A thread created this way is a foreground thread,
		/// so it keeps the process alive until it ends.
		/// </summary>
		private static void AggiornaDatiGestionale(CConfigurazioneGestionale gestionale)
		{
			var thread = new Thread(() =>
			{
				App.AggiornaConfigurazioneGestionale(gestionale);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}
		/// <summary>
		/// Reads the licence data from the gestionale and accepts the update only when the licence
		/// is the demo one or matches the account's codiceLicenzaGeco. Every outcome after a
		/// successful read also starts AggiornaDatiGestionale: a null licence, demo, a mismatched
		/// code and a match.
		/// </summary>
		private async Task GestisciAggiornamentoConfigurazione(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioAggiornaConfigurazione, CMessaggioAggiornaConfigurazione>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, utenteCliente, gestionale) =>
			{
				try
				{
					await Task.CompletedTask;
					var datiLicenzaResult = await gestionale.GetDatiLicenzaGestionale();
					// A failed read returns here without starting a configuration refresh, unlike
					// the branches below.
					if (datiLicenzaResult.Failure)
					{
						InviaMessaggioRispostaErrore<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, datiLicenzaResult.GetMessage());
						return new CErrorResult<bool>(datiLicenzaResult.GetMessage());
					}
					var datiLicenza = datiLicenzaResult.Data;
					// A successful read that yields no data is still treated as an error, but the
					// refresh is started anyway.
					if (datiLicenza == null)
					{
						var msg = "Dati licenza gestionale non trovati";
						InviaMessaggioRispostaErrore<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, msg);
						AggiornaDatiGestionale(gestionale);
						return new CErrorResult<bool>(msg);
					}
					// These fields are set on msgRisposta before the branches, so they are filled
					// in the demo, mismatch and matching cases alike.
					msgRisposta.Utente = datiLicenza.CodiceCliente;
					msgRisposta.Password = datiLicenza.CodiceControlloOnline;
					// The demo code is accepted whatever the account's licence code is. For
					// example, an account with its own licence code whose gestionale reports the
					// demo code gets an OK reply, not the mismatch error.
					if (datiLicenza.CodiceCliente == CContestoApplicazione.CodiceLicenzaDemo)
					{
						_logger.LogMessage("Configurazione gestionale aggiornata: db demo");
						InviaMessaggioRispostaOK<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, new CMessaggioAggiornaConfigurazione { });
						AggiornaDatiGestionale(gestionale);
						return new CSuccessResult<bool>(true);
					}
					else if (datiLicenza.CodiceCliente != utenteCliente.cliente.codiceLicenzaGeco)
					{
						// Reached when the gestionale's CodiceCliente is neither the demo code nor
						// the account's codiceLicenzaGeco.
						var msg = "Codice licenza non compatibile con la configurazione del gestionale";
						InviaMessaggioRispostaErrore<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, msg);
						AggiornaDatiGestionale(gestionale);
						return new CErrorResult<bool>(msg);
					}
					// Here the refresh starts before the OK reply, while the demo branch replies
					// first. Because AggiornaDatiGestionale only starts a thread, both orders
					// return at once.
					AggiornaDatiGestionale(gestionale);
					InviaMessaggioRispostaOK<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, new CMessaggioAggiornaConfigurazione { });
					return new CSuccessResult<bool>(true);
				}
				catch (Exception exc)
				{
					// Any exception in the steps above ends here. The client receives exc.Message
					// as the error text, and the lambda returns an error result with the same
					// text.
					CUtility.CreaErroreDaEccezione<bool>(exc, "", GetType().Name);
					InviaMessaggioRispostaErrore<CMessaggioAggiornaConfigurazione>(msgRisposta, pClientData, exc.Message);
					return new CErrorResult<bool>(exc.Message);
				}
			});
		}
		/// <summary>
		/// Hands the whole request message to GetElencoDatiFatture rather than copying single
		/// fields. The invoice list goes back in DatiFatture.
		/// </summary>
		private async Task GestisciRichiestaElencoFatture(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaElencoFatture, CMessaggioRispostaElencoFatture>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var risposta = await CApiServerFactory.getFatturazioneApiHelper().GetElencoDatiFatture(account, msgRichiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaElencoFatture>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaElencoFatture>(msgRisposta, pClientData, new CMessaggioRispostaElencoFatture() { DatiFatture = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// No field of the request is read: the account alone decides which list of wrong codici
		/// fiscali the CRM helper returns.
		/// </summary>
		private async Task GestisciRichiestaCfErrati(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaCfErrati, CMessaggioInvioCfErrati>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var risposta = await CApiServerFactory.getCrmApiHelper().GetCfErrati(account, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioInvioCfErrati>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioInvioCfErrati>(msgRisposta, pClientData, new CMessaggioInvioCfErrati() { DatiCfErrati = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Copies cod_sinc, and PercorsoXmlRicerca into the PercorsoFileXml field of the search
		/// request, before calling the invoicing helper.
		/// </summary>
		private async Task GestisciRichiestaSearchFattura(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaSearchFattura, CMessaggioRispostaSearchFattura>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getFatturazioneApiHelper();
				var richiesta = new CSearchFatturaRequest { cod_sinc = msgRichiesta.cod_sinc, PercorsoFileXml = msgRichiesta.PercorsoXmlRicerca };
				var risposta = await helper.SearchFattura(account, richiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaSearchFattura>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaSearchFattura>(msgRisposta, pClientData, new CMessaggioRispostaSearchFattura() { DatiSearch = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Copies the four request fields cod_sinc, istest, check_schema and PercorsoXmlFattura
		/// into the save request. The helper's data goes back in DatiSaveFattura.
		/// </summary>
		private async Task GestisciRichiestaSaveFattura(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaSaveFattura, CMessaggioRispostaSaveFattura>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getFatturazioneApiHelper();
				var richiesta = new CSaveFatturaRequest { cod_sinc = msgRichiesta.cod_sinc, istest = msgRichiesta.istest, check_schema = msgRichiesta.check_schema, PercorsoXmlFattura = msgRichiesta.PercorsoXmlFattura};
				var risposta = await helper.SaveFattura(account, richiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaSaveFattura>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaSaveFattura>(msgRisposta, pClientData, new CMessaggioRispostaSaveFattura() { DatiSaveFattura = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Forwards only the file path from the request to the privacy helper's InviaDatiPrivacy.
		/// </summary>
		private async Task GestisciRichiestaUploadDatiPrivacy(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaUploadDatiPrivacy, CMessaggioRispostaUploadDatiPrivacy>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getPrivacyApiHelper();
				var richiesta = new CInviaDatiPrivacyRequest { PercorsoFile = msgRichiesta.PercorsoFile };
				var risposta = await helper.InviaDatiPrivacy(account, richiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaUploadDatiPrivacy>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaUploadDatiPrivacy>(msgRisposta, pClientData, new CMessaggioRispostaUploadDatiPrivacy() { RispostaUploadDatiPrivacy = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Passes the request message straight to InviaDatiPrivacyNew and sends whatever the helper
		/// returns as the OK reply payload. There is no Failure branch, so the lambda always
		/// returns success once the call completes.
		/// </summary>
		private async Task GestisciRichiestaUploadDatiPrivacyV2(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMsgReqInviaDatiPrivacy, CMsgResInviaDatiPrivacy>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getPrivacyApiHelper();
				var risposta = await helper.InviaDatiPrivacyNew(account, msgRichiesta, CancellationToken.None);
				InviaMessaggioRispostaOK<CMsgResInviaDatiPrivacy>(msgRisposta, pClientData, risposta);
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Fetches the MrDoc price list for the account; the request carries nothing that is used.
		/// The result goes back in ContenutoRisposta.
		/// </summary>
		private async Task GestisciRichiestaListino(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaListino, CMessaggioRispostaListino>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getCrmApiHelper();
				var risposta = await helper.GetListinoMrDoc(account, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaListino>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaListino>(msgRisposta, pClientData, new CMessaggioRispostaListino() { ContenutoRisposta = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}
		/// <summary>
		/// Copies the three filters DataDal, FiltroTestoContenuto and SoloInEvidenza into the
		/// request for the CRM news and notices list. The result goes back in ContenutoRisposta.
		/// </summary>
		private async Task GestisciRichiestaAvvisiElencoSw(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
		{
			await GestisciRichiestaGenericaAsync<CMessaggioRichiestaElencoSw, CMessaggioRispostaElencoSw>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
			{
				var helper = CApiServerFactory.getCrmApiHelper();
				var richiesta = new CAvvisiElencoSwRequest { DataDal = msgRichiesta.DataDal, FiltroTestoContenuto = msgRichiesta.FiltroTestoContenuto, SoloInEvidenza = msgRichiesta.SoloInEvidenza };
				var risposta = await helper.GetElencoNotizieAvvisi(account, richiesta, CancellationToken.None);
				if (risposta.Failure)
				{
					InviaMessaggioRispostaErrore<CMessaggioRispostaElencoSw>(msgRisposta, pClientData, risposta.GetMessage());
					return new CErrorResult<bool>(risposta.GetMessage());
				}
				InviaMessaggioRispostaOK<CMessaggioRispostaElencoSw>(msgRisposta, pClientData, new CMessaggioRispostaElencoSw() { ContenutoRisposta = risposta.Data });
				return new CSuccessResult<bool>(true);
			});
		}

	}
}
