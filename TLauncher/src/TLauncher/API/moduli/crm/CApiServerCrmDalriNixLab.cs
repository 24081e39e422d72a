/*
 * Talks to two remote services for the launcher. The first is an OAuth service, reached by
 * pointing each new client at the configured OAuth URL with an API key header. The second is the
 * CRM server given to the base constructor, whose scripts take the licence code and password as
 * parameters. Login chains the OAuth login, the licence list fetched with the new tokens, and one
 * CRM lookup per licence for the company name, then packs it all into a single CResLogin.
 * DoRefreshToken spreads new tokens to this server object, the user and all of that user's
 * clients. Several OAuth calls report network failures to the shared connectivity manager, and
 * many CRM calls hand back the raw response body.
 */
using AutoUpdaterDotNET;
using Microsoft.VisualBasic.Logging;
using MessaggiTrayGeco;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Policy;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.varie;
using DalriVex;
using DalriNixCommon;
using DalriVex.richieste;
using DalriVex.risposte;
using TLauncher.Applicazione.Varie;

namespace TLauncher.API.moduli.crm
{
	public class CApiServerCrmDalriNixLab : CApiServer, IApiCrm
	{
		/// <summary>
		/// The base URL comes from the environment's CRM setting. Methods that use the client as
		/// created, without redirecting it to OAuth, send their requests to this server.
		/// </summary>
		public CApiServerCrmDalriNixLab() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm, "", "", "")
		{
		}
		/// <summary>
		/// Redirects a client to the OAuth service by replacing its base URL with the configured
		/// OAuth URL and sending the key in the X-API-KEY header. Every OAuth method here calls it
		/// on its own client; the CRM script methods never do.
		/// </summary>
		private static void ImpostaUrlOAuthDalriNixLab(CApiClientRS pApi)
		{
            pApi.BaseUrl = CApiServer.App.Configurazione.Ambiente.UrlOAuth;
			pApi.ApiKey = "<OAUTH_API_KEY>";
			pApi.ApiKeyHeaderName = "X-API-KEY";
		}
        /// <summary>
        /// Runs in three stages, and any failing stage ends the method with that stage's outcome.
        /// First the OAuth login, then the licence list fetched with the returned tokens. Last, a
        /// CRM name lookup for each licence; a failed lookup only leaves the name empty and does
        /// not stop the login.
        /// </summary>
        public async Task<CRisultatoApi<CResLogin>> Login(CReqLogin pLoginRequest, CancellationToken pCancellationToken)
		{
			CRisultatoApi<CResLogin> risultato = new CRisultatoApi<CResLogin>();
			var api = CreaIstanzaApi();
			ImpostaUrlOAuthDalriNixLab(api);

			// The machine key is sent as "postazione" alongside the credentials, so the login is
			// tied to this computer.
			var loginParams = new CReqLoginDalriNix()
			{
				username = pLoginRequest.mail,
				password = pLoginRequest.password,
				postazione = CUtilityOsHwInfo.GetChiaveUnivocaMacchina()
			};

			// POSTs to the "login" endpoint on the OAuth base URL, not on the CRM server.
			var resLoginOAuth = await api.EseguiApi<CReqLoginDalriNix, CResLoginDalriNix>("login", Method.Post, loginParams, pCancellationToken);

			// Copying the outcome first means that a failed login returns the OAuth error to the
			// caller unchanged.
			risultato.CopiaCampiDa(resLoginOAuth);

			// Ora che ho restituito il risultato aggiorno lo stato connettività oauth
			CApiServer.App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!resLoginOAuth.ErroreDiRete);

			// Non vado avanti nella procedura perchè la login non è riuscita
			if (!risultato.Esito.IsOk)
			{
				// Connectivity was already updated above, so a network error marks OAuth as
				// unreachable even on this early return.
				return risultato;
			}
			// Only the access and refresh tokens are read from the login response. Every identity
			// field of the user below is filled with the typed mail.
			var risLogin = resLoginOAuth.GetRispostaAPISingola();
			CResLogin resCrm = new CResLogin();
			resCrm.utente = new CResUser()
			{
				email = pLoginRequest.mail,
				mail = pLoginRequest.mail,
				nome = pLoginRequest.mail,
				ragione_sociale = pLoginRequest.mail,
				id = pLoginRequest.mail,
				attivo = true,
				access_token = risLogin.access,
				refresh_token = risLogin.refresh
			};
			// Uses the private overload that takes raw tokens, because no CUtente exists yet to
			// read them from.
			var clientiOauth = await GetLicenzeOAuthDalriNixLab(risLogin.access, risLogin.refresh, pCancellationToken);
			// Overwrites the login outcome with the licence call's outcome, so a failed licence
			// fetch makes the whole login fail even though OAuth accepted the credentials.
			risultato.CopiaCampiDa(clientiOauth);
			if (!risultato.Esito.IsOk)
			{
				return risultato;
			}
			var cliOauth = clientiOauth.RispostaAPI;
			resCrm.clienti = new List<CResCliente>();
			foreach (var licenza in cliOauth)
			{
				// Runs one CRM request per licence, one after another. Three licences mean three
				// extra round trips before the login returns.
				var ragioneSocialeLicenza = await GetRagioneSocialeClienteDaCrm(licenza.codice_cliente, licenza.codice_password, pCancellationToken);
				string ragSoc = ragioneSocialeLicenza.Failure ? "" : ragioneSocialeLicenza.Data;
				// The licence code fills both id and codice_licenza. Every client shares the
				// user's token pair and the fixed brand.
				resCrm.clienti.Add(new CResCliente()
				{
					id = licenza.codice_cliente,
					codice_licenza = licenza.codice_cliente,
					password_licenza = licenza.codice_password,
					access_token = risLogin.access,
					refresh_token = risLogin.refresh,
					nome = ragSoc,
					brand = "T-Max LAB"
				});
			}
			// Runs only after every licence has been processed, so a login that returned early
			// does not refresh the cache date.
			CGestoreConnettivita.AggiornaDataCacheOAuth();
			risultato.RispostaAPI.Add(resCrm); // aggiungo il che vale per GECO
			return risultato;
		}
		/// <summary>
		/// POSTs the refresh token to "token" with no cancellation. On success it writes the new
		/// pair to three places: this server object, the user, and each of that user's clients. On
		/// failure none of them change and the error outcome is returned. pTokenScaduto plays no
		/// part in the request.
		/// </summary>
		public override async Task<CRisultatoApi<CAuthTokens>> DoRefreshToken(CUtente pUtente, String pTokenScaduto, String pRefreshToken)
		{
			CRisultatoApi<CAuthTokens> risultato = new CRisultatoApi<CAuthTokens>();
			var api = CreaIstanzaApi();
			ImpostaUrlOAuthDalriNixLab(api);

			var refreshParams = new CReqRefreshTokenOAuthDalrinixLab()
			{
				refresh_token = pRefreshToken
			};

			var resLoginOAuth = await api.EseguiApi<CReqRefreshTokenOAuthDalrinixLab, CResRefreshTokenOAuthDalrinixLab>("token", Method.Post, refreshParams, default(CancellationToken));

			risultato.CopiaCampiDa(resLoginOAuth);

			// Ora che ho restituito il risultato aggiorno lo stato connettività oauth
			CApiServer.App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!resLoginOAuth.ErroreDiRete);

			// Non è andato a buon fine il refresh, restituisco l'errore ottenuto
			if (!resLoginOAuth.Esito.IsOk)
			{
				return risultato;
			}
			// Se è andato a buon fine aggiorno i dati del token come in GECO
			// Ad esempio: 1) il resLoginOAuth.atk e resLoginOAuth.rtk devono sostituire pTokenScaduto e pRefreshToken
			// 2) Devo aggiornare tutti i campi refresh/scaduto dell'utente e dei clienti e fare il salvataggio
			// 3) Devo aggiorare IMPORTANTISSIMO il campo access_token/refresh_token nelle api per tutte le pros call api
			string token = resLoginOAuth.GetRispostaAPISingola().access;
			string refresh = resLoginOAuth.GetRispostaAPISingola().refresh;
			// Sets the tokens on this server object, not on a local client, so the new tokens
			// reach requests made after this one.
			SetBearerTokenERefresh(token, refresh);
			pUtente.access_token = token;
			pUtente.refresh_token = refresh;
			// Clients keep their own token copies, so each one is overwritten here. Otherwise a
			// client would keep the old pair.
			foreach (CCliente cli in pUtente.listaClienti)
			{
				cli.access_token = token;
				cli.refresh_token = refresh;
			}
			CGestoreConnettivita.AggiornaDataCacheOAuth();
			// The returned result carries exactly one CAuthTokens with the same pair just stored.
			risultato.RispostaAPI.Add(new CAuthTokens() { AccessToken = token, RefreshToken = refresh });
			return risultato;
		}
		/// <summary>
		/// Esegue delle verifiche nella risposta dell'api per determinare se serve eseguire il refresh del token in quella invocazione api
		/// </summary>
		/// <param name="response"></param>
		/// <returns>false in caso di successo, true in caso di errore 401/402/403/404/419</returns>
		public override bool NeedRefreshToken(RestResponse response)
		{
			// Only the numeric status is checked. A 403 returns true, but 409 Conflict and 500
			// return false; a 409 is handled in InterpretaRispostaErrori instead.
			int code = HttpStatusCodeExtensions.GetCode(response.StatusCode);
			List<int> errori = new List<int>() { 401, 402, 403, 404, 419 };
			return errori.Contains(code);
		}
		/// <summary>
		/// Sends the access token as bearer with an empty refresh token, then GETs "account" from
		/// the OAuth service. The single response item is converted by CCoreAccount.Da. Failures
		/// come back as the result's message, and connectivity is not updated.
		/// </summary>
		public async Task<CResult<CCoreAccount>> getAccount(string pLogin, string pAccessToken)
		{
			var api = CreaIstanzaApi();
			api.SetBearerTokenERefreshToken(pAccessToken, "");
			ImpostaUrlOAuthDalriNixLab(api);
			var risposta = await api.EseguiApiConParametri<CResUser>("account", Method.Get, CancellationToken.None);
			return risposta.IsSuccess ? new CSuccessResult<CCoreAccount>(CCoreAccount.Da(risposta.GetRispostaAPISingola())) : new CErrorResult<CCoreAccount>(risposta.GetMessage());
		}

		/// <summary>
		/// POSTs the mail as "email" to "password_reset". The boolean is true only on success. The
		/// error text is prefixed with the name of the calling function from CUtility.
		/// </summary>
		public async Task<CResult<bool>> RecuperoPassword(CReqRecuperoPassword pRequest, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();
			ImpostaUrlOAuthDalriNixLab(api);
            var req = new CReqRecuperoPasswordDalriNixLab() { email = pRequest.mail };
			var risposta = await api.EseguiApiRichiestaJson("password_reset", Method.Post, req, pCancellationToken);
			if (!risposta.Esito.IsOk)
			{
              return new CErrorResult<bool>("Errore durante " + TLauncher.varie.CUtility.GetFunzioneChiamante() + " : " + risposta.Esito.descrizione);
			}
			return new CSuccessResult<bool>(true);
		}
		/// <summary>
		/// Posts the caller's request as JSON to "invito" with NeedContent switched off, as the
		/// licence save and delete calls also do. No bearer token is set here. The raw result is
		/// returned after the network-error flag is passed to the connectivity manager.
		/// </summary>
		public async Task<CRisultatoApi<CResponseApiBase>> CreazioneUtente(CReqCreaUtenteOAuthDalrinixLab pRequest, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();
            ImpostaUrlOAuthDalriNixLab(api);
            api.NeedContent = false;
            var risposta = await api.EseguiApiRichiestaJson("invito", Method.Post, pRequest, pCancellationToken);
			CApiServer.App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!risposta.ErroreDiRete);
			return risposta;
		}

		public async Task<CRisultatoApi<CResponseApiBase>> SalvaLicenzaOAuthDalriNixLab(CUtente pAccount, CReqClienteDalriNixLab pRequest, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();
			// The bearer tokens are set before the base URL; ImpostaUrlOAuthDalriNixLab changes
			// only the URL and the key header, so the order does not matter here.
			api.SetBearerTokenERefreshToken(pAccount.access_token, pAccount.refresh_token);
			ImpostaUrlOAuthDalriNixLab(api);
			api.NeedContent = false;
			// Unlike the licence listing, this call does not update OAuth connectivity.
			return await api.EseguiApiRichiestaJson("licenza", Method.Post, pRequest, pCancellationToken);
		}

		/// <summary>
		/// Same endpoint and body type as SalvaLicenzaOAuthDalriNixLab, but with DELETE.
		/// Connectivity is not updated here either.
		/// </summary>
		public async Task<CRisultatoApi<CResponseApiBase>> EliminaLicenzaOAuthDalriNixLab(CUtente pAccount, CReqClienteDalriNixLab pRequest, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();
			api.SetBearerTokenERefreshToken(pAccount.access_token, pAccount.refresh_token);
			api.NeedContent = false;
			ImpostaUrlOAuthDalriNixLab(api);
			return await api.EseguiApiRichiestaJson("licenza", Method.Delete, pRequest, pCancellationToken);
		}

		/// <summary>
		/// Public entry point that reads the token pair from the account. Login calls the private
		/// overload directly because it has no account yet.
		/// </summary>
		public async Task<CRisultatoApi<CResClienteDalriNixLab>> GetLicenzeOAuthDalriNixLab(CUtente pAccount, CancellationToken pCancellationToken)
		{
			return await GetLicenzeOAuthDalriNixLab(pAccount.access_token, pAccount.refresh_token, pCancellationToken);
		}

		private async Task<CRisultatoApi<CResClienteDalriNixLab>> GetLicenzeOAuthDalriNixLab(String pAccessToken, String pRefreshToken, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();
			api.SetBearerTokenERefreshToken(pAccessToken, pRefreshToken);
			ImpostaUrlOAuthDalriNixLab(api);
			// GETs "licenze" with the bearer pair. The response is a list of licences, which Login
			// iterates.
			var risPan = await api.EseguiApiConParametri<CResClienteDalriNixLab>("licenze", Method.Get, pCancellationToken);

			CApiServer.App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!risPan.ErroreDiRete);
			return risPan;
		}

		#region COmmon API per GECO
		public async Task<CResult<string>> GetServiziLicenzaPerGestionale(CUtenteCliente pUtenteCliente, CConfigurazioneGestionale pGestionale, Boolean pServizi, Boolean pCondomini, CancellationToken pCancellationToken)
		{
			// A null executable version is sent as an empty string. The caller gets the raw script
			// response, or its error message.
			var risposta = await GetServiziLicenza(pUtenteCliente, pServizi, pCondomini, pGestionale.VersioneEseguibile?.ToString() ?? "", pCancellationToken);
			var cliente = pUtenteCliente.cliente;
			var servizi = cliente.licenzeServizi;

			if (risposta.Failure)
				return new CErrorResult<string>(risposta.GetMessage());

			return new CSuccessResult<string>(risposta.Data);
		}
		/// <summary>
		/// Uses the CRM base URL with licence credentials as parameters, and sends the two flags as
		/// "1"/"0". Besides returning the raw body, it parses the body, fills in missing
		/// identifiers, stores the parsed services in the client's cache and saves the
		/// configuration. So each success has side effects.
		/// </summary>
		public async Task<CResult<string>> GetServiziLicenza(CUtenteCliente pUtenteCliente, Boolean pServizi, Boolean pCondomini, String pVersione, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();

			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("pwd", pUtenteCliente.cliente.passwordLicenzaGeco);
			api.AddParameter("servizi", pServizi ? "1" : "0");
			api.AddParameter("condomini", pCondomini ? "1" : "0");
			api.AddParameter("versione", pVersione);
			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("script/verifica_servizio.php", Method.Get, pCancellationToken);

			// On error nothing is parsed or cached, and the saved configuration is left untouched.
			if (rispostaApi.Esito.IsErrore)
				return new CErrorResult<string>(rispostaApi.Esito.descrizione);

			CDatiLicenzeServizi licenzaGestionale = CDatiLicenzeServizi.DaFormatoGestionale(rispostaApi.Content);
			// Fills codice_crm before id so that id can fall back to it. For example, with licence
			// code "ABC", a service with empty codice_crm and empty id ends up with "ABC" in both.
			foreach (CServizioGestionale servizio in licenzaGestionale.licenze_gestionali)
			{
				if (String.IsNullOrEmpty(servizio.codice_crm))
					servizio.codice_crm = pUtenteCliente.cliente.codiceLicenzaGeco ?? "";
				if (String.IsNullOrEmpty(servizio.id))
					servizio.id = servizio.codice_crm;
			}

			pUtenteCliente.cliente.AggiornaCacheServizi(licenzaGestionale);
            CApiServer.App.Configurazione.Save();

            // Returns the unparsed content. The parsed copy lives only in the client's cache.
            return new CSuccessResult<string>(rispostaApi.Content);
		}
		/// <summary>
		/// Calls the same verification script as GetServiziLicenza with both flags at "0" and an
		/// empty version, and keeps only the company name. It writes no cache and no configuration.
		/// Login uses it once per licence.
		/// </summary>
		public async Task<CResult<string>> GetRagioneSocialeClienteDaCrm(string pCodiceLicenza, string pPasswordLicenza, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();
			api.AddParameter("cod_cliente", pCodiceLicenza);
			api.AddParameter("pwd", pPasswordLicenza);
			api.AddParameter("servizi", "0");
			api.AddParameter("condomini", "0");
			api.AddParameter("versione", "");
			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("script/verifica_servizio.php", Method.Get, pCancellationToken);
			if (rispostaApi.Esito.IsErrore)
				return new CErrorResult<string>(rispostaApi.Esito.descrizione);

			var licenzaGestionale = CDatiLicenzeServizi.DaFormatoGestionale(rispostaApi.Content);
			// Only the demo licence code gets the "Licenza demo" fallback. For any other licence
			// an empty or missing name is returned as parsed.
			if (String.IsNullOrEmpty(licenzaGestionale.ragione_sociale) &&
				pCodiceLicenza == CContestoApplicazione.CodiceLicenzaDemo)
				licenzaGestionale.ragione_sociale = "Licenza demo";

			return new CSuccessResult<string>(licenzaGestionale.ragione_sociale);
		}
		/// <summary>
		/// Sends the licence credentials, the machine's usage data and a launcher marker as
		/// parameters of a GET to the postazioni script. The caller's OS string is prefixed with
		/// "(Launcher) ", and the last access time is formatted as "yyyy-MM-dd HH:mm:ss". The raw
		/// response body is returned.
		/// </summary>
		public async Task<CResult<string>> RegistraPostazione(CUtenteCliente pUtenteCliente, CRegistraPostazioneRequest pRequest, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();

			// 1 - Parametri di base
			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("pwd", pUtenteCliente.cliente.passwordLicenzaGeco);

			// 2 - Parametri utilizzo del geco
			api.AddParameter("nome_macchina", pRequest.nome_macchina);
			api.AddParameter("codice_macchina", pRequest.codice_macchina);
			api.AddParameter("so", "(Launcher) " + pRequest.sistema_operativo);
			api.AddParameter("versione_programma", pRequest.versione_programma);
			api.AddParameter("versione_db", pRequest.versione_db);
			api.AddParameter("data_ultimo_accesso", pRequest.dataora_ultimo_accesso.Formatta("yyyy-MM-dd HH:mm:ss"));
			api.AddParameter("path_db", pRequest.path_db); // Oggi: non serve più ma lo mettiamo lo stesso, servirà più avanti
			api.AddParameter("debug", pRequest.debug);
			api.AddParameter("versione_postgres", pRequest.versione_postgres); // Oggi: c'è ma non viene usato

			// 3 - Parametri che aggiunge launcher
			api.AddParameter("tlauncher", 1); //Chiamato da T-Launcher: 1

            CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("servizi/geco2010/script/postazioni.php", Method.Get, pCancellationToken);

			if (rispostaApi.Failure)
				return new CErrorResult<string>(rispostaApi.GetMessage());

			return new CSuccessResult<string>(rispostaApi.Content);
		}

		/// <summary>
		/// Sends only the licence code and password to the dati script and returns the raw body.
		/// </summary>
		public async Task<CResult<String>> GetDatiLicenzaPostazioni(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken, string licenzaId)
		{
			CApiClientRS api = CreaIstanzaApi();

			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("pwd", pUtenteCliente.cliente.passwordLicenzaGeco);

			// 2 - Parametri utilizzo del geco
			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("servizi/geco2010/script/dati.php", Method.Get, pCancellationToken);

			if (rispostaApi.Failure)
				return new CErrorResult<string>(rispostaApi.GetMessage());

			return new CSuccessResult<string>(rispostaApi.Content);
		}

		/// <summary>
		/// The values are escaped with Uri.EscapeDataString so that a password like "a&amp;b" is
		/// sent as "a%26b" and does not split the query. Null code or password becomes an empty
		/// value.
		/// </summary>
		public async Task<CResult<String>> GetCfErrati(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();

			// This endpoint takes its parameters embedded in the URL with the name "password", not
			// "pwd".
			var url = "servizi/fiscali_cu/script/cf_errati.php" +
			  "?cod_cliente=" + Uri.EscapeDataString(pUtenteCliente.cliente.codiceLicenzaGeco ?? "") +
			  "&password=" + Uri.EscapeDataString(pUtenteCliente.cliente.passwordLicenzaGeco ?? "");

			// 2 - Parametri utilizzo del geco
			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri(url, Method.Get, pCancellationToken);

			if (rispostaApi.Failure)
				return new CErrorResult<string>(rispostaApi.GetMessage());

			return new CSuccessResult<string>(rispostaApi.Content);
		}

		/// <summary>
		/// Fetches the MrDoc price list with the licence credentials and returns the raw body.
		/// </summary>
		public async Task<CResult<String>> GetListinoMrDoc(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();

			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("pwd", pUtenteCliente.cliente.passwordLicenzaGeco);

			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("servizi/mrdoc/script/listino.php", Method.Get, pCancellationToken);

			if (rispostaApi.Failure)
				return new CErrorResult<string>(rispostaApi.GetMessage());

			return new CSuccessResult<string>(rispostaApi.Content);
		}

		/// <summary>
		/// Sends the password under the name "password" here, not "pwd". The date is always sent as
		/// "yyyy-MM-dd". The text filter and the highlight flag are added only when set, so an
		/// empty filter sends no "parola" parameter at all.
		/// </summary>
		public async Task<CResult<string>> GetElencoNotizieAvvisi(CUtenteCliente pUtenteCliente, CAvvisiElencoSwRequest pRequest, CancellationToken pCancellationToken)
		{
			var api = CreaIstanzaApi();

			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco);

			// The default date is written back into the caller's request object, so the caller
			// sees the current time in DataDal after the call.
			if (pRequest.DataDal == DateTime.MinValue)
			{
				// Per i gecomax <= 4.5.1, la data richiesta è obbligatoria
				pRequest.DataDal = DateTime.Now;
			}
			api.AddParameter("data", pRequest.DataDal.Formatta("yyyy-MM-dd"));

			if (!String.IsNullOrEmpty(pRequest.FiltroTestoContenuto))
				api.AddParameter("parola", pRequest.FiltroTestoContenuto);

			if (pRequest.SoloInEvidenza)
				api.AddParameter("evidenza", "1");
			CRisultatoApi<CResponseApiBase> rispostaApi = await api.EseguiApiConParametri("script/avvisi_elencosw.php", Method.Get, pCancellationToken);

			if (rispostaApi.Failure)
				return new CErrorResult<string>(rispostaApi.GetMessage());

			return new CSuccessResult<string>(rispostaApi.Content);
		}

		/// <summary>
		/// Replaces the base URL with a fixed portal host instead of the CRM server, then uploads
		/// the file at pRequest.PercorsoFile. A failed upload result is passed back unchanged.
		/// </summary>
		public async Task<CResult<string>> AvvisiCompilaModuloRichiestaInfo(CUtenteCliente pUtenteCliente, CAvvisiInviaFileRequest pRequest, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();
			api.BaseUrl = "https://www.portal.example/";
			CResult<string> rispostaApi = await api.EseguiApiUploadFile("avvisi_inviafile.php", Method.Post, pRequest.PercorsoFile, pCancellationToken);

			if (rispostaApi.Failure)
				return rispostaApi;

			return new CSuccessResult<string>(rispostaApi.Data);
		}

		/// <summary>
		/// Sends the licence credentials and the update flag ("1"/"0") together with the uploaded
		/// XML file. A failed upload result is returned as is.
		/// </summary>
		public async Task<CResult<string>> AggiornaCondomini(CUtenteCliente pUtenteCliente, CFileXmlCondominiRequest pRequest, CConfigurazioneGestionale pGestionale, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();
			api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
			api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco);
			api.AddParameter("aggiorna", pRequest.Aggiorna ? "1" : "0");
			CResult<string> rispostaApi = await api.EseguiApiUploadFile("script/filexml_condomini.php", Method.Post, pRequest.PercorsoFile, pCancellationToken);
			if (rispostaApi.Failure)
				return rispostaApi;

			return new CSuccessResult<string>(rispostaApi.Data);
		}
		#endregion

		/// <summary>
		/// Builds the detail URL locally without any request. The id is appended as given. The
		/// awaited completed task only keeps the signature asynchronous.
		/// </summary>
		public async Task<CResult<String>> GetUrlDettaglioNotiziaAvviso(CUtenteCliente pUtenteCliente, String pIdWeb, CancellationToken pCancellationToken)
		{
			await Task.CompletedTask;
			return new CSuccessResult<string>("https://services.example/script/avvisi_dettaglio.php?id=" + pIdWeb);
		}

		/// <summary>
		/// Path.GetFileName drops any directory part, so a path such as C:\tmp\modulo.pdf
		/// contributes only "modulo.pdf" to the URL. No request is made.
		/// </summary>
		public async Task<CResult<String>> AvvisiGetUrlInfoCompilate(CUtenteCliente pUtenteCliente, CAvvisiRichiestaInfoRequest pRequest, CancellationToken pCancellationToken)
		{
			await Task.CompletedTask;
			var filenameonly = Path.GetFileName(pRequest.filename);
			return new CSuccessResult<String>("https://www.portal.example/avvisi_richiestainfo.php?filename=" + filenameonly);
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of the input with MD5 and writes each of the 16 bytes as two
		/// lowercase hex digits, giving 32 characters. A byte of 10 becomes "0a".
		/// </summary>
		public static string GetMD5Hash(string input)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
				byte[] hashBytes = md5.ComputeHash(inputBytes);

				// Convert byte array to a string of hex characters
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("x2"));
				}
				return sb.ToString();
			}
		}
		/// <summary>
		/// Shape of the registry JSON returned by dati_anagrafica.php. It is used only inside
		/// GetAnaCli, which copies its fields into CResGetAnaCliCaronte.
		/// </summary>
		private class CRispostaJsonApiGetAnagraficaDaCrm : CResponseApiBase
		{
			/// <summary>
			/// With id "7", name "Alfa" and no email it reads "7 - Alfa". With an email it becomes
			/// "7 - Alfa (email)".
			/// </summary>
			public String descrizione_per_utente
			{
				get
				{
					var descrizione = id + " - " + ragione_sociale;
					if (!String.IsNullOrEmpty(email))
					{
						descrizione += " (" + email + ")";
					}
					return descrizione;
				}
			}
			public String codice_licenza { get; set; } = "";
			public String password_licenza { get; set; } = "";
			public String id { get; set; } = "";
			public String ragione_sociale { get; set; }
			public String iva { get; set; }
			public String cf { get; set; }
			public String email { get; set; }
			public String pec { get; set; }
			public String sdi { get; set; }
			public String indirizzo { get; set; }
			public String civico { get; set; }
			public String cap { get; set; }
			public String comune { get; set; }
			public String provincia { get; set; }
			public String telefono { get; set; }
			public String cellulare { get; set; }
			public Int32 demo { get; set; }
			public String profilo { get; set; }
			public String data_inserimento { get; set; }
			public Boolean attivo { get; set; } = true;
			public Int32 reseller_id { get; set; }
		}

		/// <summary>
		/// Authenticates with a single multipart body field: the MD5 of the licence code followed
		/// directly by the password, with no separator. Code "A1" and password "x" hash "A1x". On
		/// success the single response item is copied field by field into the result; on failure
		/// the outcome description is wrapped in the error text.
		/// </summary>
		public async Task<CResult<CResGetAnaCliCaronte>> GetAnaCli(CUtente pAccount, CMessaggioRichiestaAnaCliCaronte pRequest, CancellationToken pCancellationToken)
		{
			CApiClientRS api = CreaIstanzaApi();

			api.AlwaysMultiPartFormData = true;
			api.AddParameter("stringamd5", CApiServerCrmDalriNixLab.GetMD5Hash(pRequest.codice + pRequest.password), ParameterType.RequestBody);

			CRisultatoApi<CRispostaJsonApiGetAnagraficaDaCrm> ana = await api.EseguiApiConParametri<CRispostaJsonApiGetAnagraficaDaCrm>("/api/dati_anagrafica.php", Method.Post, pCancellationToken);
			if (ana.Failure)
				return new CErrorResult<CResGetAnaCliCaronte>($"Errore durante la chiamata api, dettagli: {ana.Esito.descrizione}");

			CRispostaJsonApiGetAnagraficaDaCrm rispostaApi = ana.GetRispostaAPISingola();
			return new CSuccessResult<CResGetAnaCliCaronte>(new CResGetAnaCliCaronte
			{
				codice_licenza = rispostaApi.codice_licenza,
				password_licenza = rispostaApi.password_licenza,
				id = rispostaApi.id,
				ragione_sociale = rispostaApi.ragione_sociale,
				attivo = rispostaApi.attivo,
				reseller_id = rispostaApi.reseller_id,
				cap = rispostaApi.cap,
				cellulare = rispostaApi.cellulare,
				cf = rispostaApi.cf,
				civico = rispostaApi.civico,
				comune = rispostaApi.comune,
				data_inserimento = rispostaApi.data_inserimento,
				demo = rispostaApi.demo,
				email = rispostaApi.email,
				indirizzo = rispostaApi.indirizzo,
				iva = rispostaApi.iva,
				pec = rispostaApi.pec,
				profilo = rispostaApi.profilo,
				provincia = rispostaApi.provincia,
				sdi = rispostaApi.sdi,
				telefono = rispostaApi.telefono
			});
		}

		/// <summary>
		/// Makes no request. It maps the clients already held in the account, replaces an empty
		/// name with "Non definito", and turns an empty client list into an empty result list.
		/// </summary>
		public async Task<CResult<List<CResGetAnaCliCaronte>>> GetClientiCaronte(CUtente pAccount, CancellationToken pCancellationToken)
		{
			await Task.CompletedTask;
			return new CSuccessResult<List<CResGetAnaCliCaronte>>(
				pAccount.listaClienti.Select(c => new CResGetAnaCliCaronte
				{
					codice_licenza = c.codiceLicenzaGeco,
					password_licenza = c.passwordLicenzaGeco,
					id = c.id,
					ragione_sociale = String.IsNullOrEmpty(c.nome) ? "Non definito" : c.nome,
					attivo = c.attivo,
					reseller_id = c.reseller_id
				}).ToList()
			);
		}

		/// <summary>
		/// Starts from the base class's interpretation and changes it only for 409 Conflict; every
		/// other status is returned as the base produced it. For a 409 the body is read as JSON. If
		/// it cannot be read, the description holds the resource, status and raw content and is
		/// logged. Otherwise it holds the body's "errore" text, or an empty string when that is
		/// null.
		/// </summary>
		protected override CEsitoOperazione InterpretaRispostaErrori(RestResponse response)
		{
			var esito = base.InterpretaRispostaErrori(response);
			var status = response.StatusCode;
			if (response.StatusCode == HttpStatusCode.Conflict)
			{
				var rispostaBody = CApiClientRS.Deserializza<CResponseApiBase>(response.Content);
				if (rispostaBody.Failure)
				{
					esito.codiceErrore = TipoErroreEnum.DENIED_ACRONYM;
					esito.esito = EsitoOperazioneEnum.ERRORE_SERVER_RISPOSTA_NON_VALIDA;
					esito.descrizione = $"Richiesta: {response.Request.Resource} Status: {status} Content: {response.Content}";
					_logger.LogError(esito.descrizione +
						$" (Errore nella deserializzazione" +
						$" in {typeof(CResponseApiBase).Name} - {rispostaBody.GetMessage()})");
					return esito;
				}
				var rispostaErrore = rispostaBody.Data; // trasformo in formato errori
				esito.esito = EsitoOperazioneEnum.ERRORE_SERVER_RISPOSTA_NON_VALIDA;
				esito.codiceErrore = TipoErroreEnum.DENIED_ACRONYM;
				esito.descrizione = rispostaErrore.errore ?? "";
			}
			return esito;
		}

        /// <summary>
        /// Posts only the licence code as a multipart field. The call counts as successful only
        /// when the body's "contents" equals "OK" exactly; any other value becomes an error quoting
        /// errore, contents and the raw body.
        /// </summary>
        public async Task<CResult<List<CCondominio>>> GetCondomini(CUtenteCliente pUtenteCliente, CConfigurazioneGestionale pGestionale, String pCodiceLicenza, String pPasswordLicenza, CancellationToken pCancellationToken)
        {
			CApiClientRS api = CreaIstanzaApi();
            api.AlwaysMultiPartFormData = true;
			api.AddParameter("cod_cliente", pCodiceLicenza, ParameterType.RequestBody);
			CRisultatoApi<CRispostaJsonApiCrmCondomini> resp = await api.EseguiApiConParametri<CRispostaJsonApiCrmCondomini>("/api/lista_condomini.php", Method.Post, pCancellationToken);
			if (resp.Failure)
				return new CErrorResult<List<CCondominio>>($"Errore durante la chiamata api, dettagli: {resp.Esito.descrizione}");
			var risposta = resp.GetRispostaAPISingola();
			if (risposta.contents != "OK")
				return new CErrorResult<List<CCondominio>>($"Errore durante la chiamata api, dettagli: {risposta.errore} - {risposta.contents}, {resp.Content}");

			var condomini = new List<CCondominio>();
			foreach (var item in risposta.condomini)
			{
				CCondominio cond = new CCondominio();
				// The numeric id becomes a string. attivo and archiviato are true only for the
				// value 1, so 0 or 2 both give false.
				cond.condominio_id = item.idcondominio.ToString();
				cond.codice_fiscale = item.cf;
				cond.nome_condominio = item.nome;
				cond.attivo = item.attivo == 1;
				cond.archiviato = item.archiviato == 1;
				cond.modificabile = true;
				cond.indirizzo = new CCondominioIndirizzo();
				cond.indirizzo.via = item.indirizzo;
				cond.indirizzo.civico = item.civico;
				cond.indirizzo.provincia = item.provincia;
				cond.indirizzo.cap = item.cap;
				// The fields the response does not supply are set to fixed values: an empty
				// cadastral code, nation "IT", modificabile true, an empty info object and an
				// empty service list.
				cond.indirizzo.codice_catastale_comune = "";
				cond.indirizzo.localita = item.localita;
				cond.indirizzo.comune = item.comune;
				cond.indirizzo.lat = item.lat;
				cond.indirizzo.lng = item.lng;
				cond.indirizzo.presso = item.presso;
				cond.indirizzo.nazione = "IT";
				cond.info = new CCondominioInfo();
				cond.servizi_condomini = new List<CServizioCondominio>();
				condomini.Add(cond);
			}
			return new CSuccessResult<List<CCondominio>>(condomini);
        }
    }
}
