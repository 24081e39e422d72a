/*
 * Connects the launcher's CRM interface to a REST backend. It covers login, token refresh, license
 * and service retrieval, workstation registration, privacy and condominium uploads, and VBox
 * state. Most methods get an API object from CreaIstanzaApi, set the selected client's access and
 * refresh tokens on it, call one endpoint and wrap the outcome in a CSuccessResult or
 * CErrorResult. License data flows from GetServiziLicenza into ElaboraRispostaLicenze, which
 * rebuilds it as CDatiLicenzeServizi, appends fixed service sets for GECO and CAR licenses and can
 * store it on the client before callers convert it to the legacy pipe-separated trace.
 * DoRefreshToken rewrites the shared CUtente client list, and several methods read canned JSON
 * files through CaricaDatiDaJson instead of calling the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using DalriVex.risposte;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.Varie.UtilityTracciatiVecchioCrm;
using Newtonsoft.Json;
using System.Net.Http;
using DalriVex.richieste;
using MessaggiTrayGeco;
using TLauncher.Applicazione.API.moduli.crm.richieste;
using TLauncher.Applicazione.API.moduli.crm.risposte;
using System.Xml.Serialization;

namespace TLauncher.API.moduli.crm
{
    /// <summary>
    /// Implements IApiCrm on top of CRestApiHelperBase for this CRM. It overrides the base
    /// token-refresh members NeedRefreshToken and DoRefreshToken, and turns CRM responses into the
    /// launcher's own types and legacy text formats.
    /// </summary>
    public class CRestApiHelperCrmGartevia : CRestApiHelperBase, IApiCrm
    {
        /// <summary>
        /// Takes the CRM server URL from the environment settings of the application context
        /// singleton, so that configuration must already be loaded when an instance is created; the
        /// three remaining base arguments are passed as empty strings.
        /// </summary>
        public CRestApiHelperCrmGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm, "", "", "") { }

        public async Task<CResult<CResLogin>> Login(CReqLogin pLoginRequest, CancellationToken pCancellationToken)
        {
            var client = CreaIstanzaApi();

            CReqLoginGartevia lCRichiesta = new()
            {
                mail = pLoginRequest.mail,
                password = pLoginRequest.password,
                chiave_segreta = App.ChiaveSegreta
            };
            // loginV2 receives the mail and password together with the application's
            // ChiaveSegreta; on an error only the server's description is returned to the caller.
            var lApiAnswer = await client.EseguiApi<CReqLoginGartevia, CResLoginGartevia>("oauth/loginV2", Method.Post, lCRichiesta, pCancellationToken);

            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<CResLogin>(lApiAnswer.Esito.descrizione);
            }

            var lCRisposta = lApiAnswer.GetRispostaAPISingola();
            CResLogin lCRispostaDaRestituire = new();
            lCRispostaDaRestituire.clienti = lCRisposta.clienti;
            // Each returned client gets its id copied into both codice_licenza and
            // password_licenza, so a client with id "42" ends up with codice_licenza "42" and
            // password_licenza "42".
            foreach (CResCliente cliente in lCRispostaDaRestituire.clienti)
            {
                cliente.codice_licenza = cliente.id;
                cliente.password_licenza = cliente.id;
            }

            // Dalla risposta estraggo l'utente e la lista dei clienti
            CResCliente lFirstClienteRisposta = lCRisposta.clienti.FirstOrDefault();
            // An empty client list ends the login with an error, because the user details below
            // can only be fetched with a client's tokens; the first client in response order is
            // the one used.
            if (lFirstClienteRisposta == null)
            {
                return new CErrorResult<CResLogin>("Nessun cliente associato all'utente");
            }
            // GetUser runs with the first client's access and refresh tokens; if it fails, its
            // message is passed on unchanged and the client list already prepared is discarded.
            var lGetUser = await GetUser(lFirstClienteRisposta, pCancellationToken);
            if (lGetUser.Failure)
            {
                return new CErrorResult<CResLogin>(lGetUser.GetMessage());
            }

            lCRispostaDaRestituire.utente = lGetUser.Data;
            return new CSuccessResult<CResLogin>(lCRispostaDaRestituire);
        }

        /// <summary>
        /// Fetches the user profile by setting the given client's bearer and refresh tokens on a
        /// new API object and calling utenti/utente with GET; the single deserialized CResUser is
        /// returned, and an API error becomes an error result with the server's description.
        /// </summary>
        public async Task<CResult<CResUser>> GetUser(CResCliente pCliente, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            lApi.SetBearerTokenERefreshToken(pCliente.access_token, pCliente.refresh_token);
            var lApiAnswer = await lApi.EseguiApiConParametri<CResUser>("utenti/utente", Method.Get, pCancellationToken);

            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<CResUser>(lApiAnswer.Esito.descrizione);
            }

            return new CSuccessResult<CResUser>(lApiAnswer.GetRispostaAPISingola());
        }

        /// <summary>
        /// Decides whether a failed response should lead to DoRefreshToken: the status must be 401
        /// or 403 and the body must contain one of two token messages.
        /// </summary>
        public override bool NeedRefreshToken(RestResponse response)
        {
            int responseCode = response.StatusCode.GetCode();
            // 'Token scaduto o non valido' does not contain 'Token non valido' as a substring, so
            // both phrases are checked. Example: a 401 whose body reads 'Token non valido' gives
            // true, a 403 with an unrelated body gives false, and a 500 with either phrase also
            // gives false.
            bool isTokenScaduto = response.Content.Contains("Token non valido") || response.Content.Contains("Token scaduto o non valido");
            return (responseCode == (int)HttpStatusCode.Unauthorized && isTokenScaduto) || (responseCode == (int)HttpStatusCode.Forbidden && isTokenScaduto);
        }

        /// <summary>
        /// Refreshes the tokens of every client of pUtente with a single refresh call and returns
        /// the new pair for the client whose access token had expired. The client list of pUtente
        /// is changed in place, with clients added, updated or removed to match the response, and
        /// any exception becomes an error result.
        /// </summary>
        public override async Task<CResult<CAuthTokens>> DoRefreshToken(CUtente pUtente, string pTokenScaduto, string pRefreshToken)
        {
            try
            {
                // The expired token identifies which client the caller was using; if no stored
                // client holds it, nothing is refreshed and the list stays untouched.
                var lClienteScaduto = pUtente.listaClienti.Where(c => c.access_token == pTokenScaduto).FirstOrDefault();
                if (lClienteScaduto == null)
                {
                    return new CErrorResult<CAuthTokens>("Non trovato cliente con token scaduto");
                }

                var lApi = CreaIstanzaApi();

                CReqRefreshToken lReq = new()
                {
                    refresh_token = pRefreshToken
                };
                // The refresh call sends only pRefreshToken and passes no cancellation token; its
                // response has the same shape as loginV2, a list of clients each with fresh
                // tokens.
                var lApiAnswer = await lApi.EseguiApi<CReqRefreshToken, CResLoginGartevia>("oauth/refreshV2", Method.Post, lReq);

                if (lApiAnswer.Esito.IsErrore)
                {
                    App.LogService.LogWarning($"Api Refresh token fallita con '{lApiAnswer.Esito.descrizione}'");
                    return new CErrorResult<CAuthTokens>(lApiAnswer.Esito.descrizione);
                }

                var lLoginSuccessResponse = lApiAnswer.GetRispostaAPISingola();
                // Clients are matched by id. A known client keeps its object and gets the new nome
                // and tokens, and an unknown one is created with id, attivo, brand and reseller_id
                // and then appended. Because lClienteScaduto refers to an object in the same list,
                // this update is what gives it the refreshed tokens read further down.
                foreach (CResCliente cliToRefresh in lLoginSuccessResponse.clienti)
                {
                    // Cerco se il cliente è tra quelli già presenti (prima del refresh)
                    var lCliDaAggiornare = pUtente.listaClienti.FirstOrDefault(c => c.id == cliToRefresh.id);
                    // Se non ho trovato il cliente allora devo crearlo
                    if (lCliDaAggiornare == null)
                    {
                        lCliDaAggiornare = new CCliente()
                        {
                            id = cliToRefresh.id,
                            attivo = cliToRefresh.attivo,
                            brand = cliToRefresh.brand,
                            reseller_id = cliToRefresh.reseller_id
                        };
                        pUtente.listaClienti.Add(lCliDaAggiornare);
                    }
                    lCliDaAggiornare.nome = cliToRefresh.nome;
                    lCliDaAggiornare.access_token = cliToRefresh.access_token;
                    lCliDaAggiornare.refresh_token = cliToRefresh.refresh_token;
                }

                // Rimuovo tutti i clienti vecchi che ora non ci sono più nella risposta di refresh
                foreach (var cli in pUtente.listaClienti.ToList())
                {
                    // The loop runs over a ToList copy so items can be removed from listaClienti
                    // while iterating. A stored client whose id matches no client in the response
                    // is dropped; for example, stored ids A, B, C with a response of A, C leaves
                    // A, C.
                    if (lLoginSuccessResponse.clienti.All(c => c.id != cli.id))
                    {
                        pUtente.listaClienti.Remove(cli);
                    }
                }

                // Controllo che siano stati tutti aggiornati
                bool isTokenNonAggiornati = pUtente.listaClienti.Any(c => string.IsNullOrEmpty(c.access_token) || string.IsNullOrEmpty(c.refresh_token));
                // Any remaining client with an empty access or refresh token makes the whole
                // refresh fail, even though the previous loops have already rewritten the list.
                if (isTokenNonAggiornati)
                {
                    return new CErrorResult<CAuthTokens>("Non aggiornati tutti i token di tutti i clienti");
                }

                // Stores the expired client's new token pair on this helper through the base
                // SetBearerTokenERefresh, then returns the same pair to the caller.
                SetBearerTokenERefresh(lClienteScaduto.access_token, lClienteScaduto.refresh_token);

                CAuthTokens authTokens = new()
                {
                    AccessToken = lClienteScaduto.access_token,
                    RefreshToken = lClienteScaduto.refresh_token
                };

                return new CSuccessResult<CAuthTokens>(authTokens);
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null client list in the response, becomes an
                // error result tagged with this class name instead of propagating.
                return CUtility.CreaErroreDaEccezione<CAuthTokens>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Copies dates, flags, reseller, tolerance days, contract fields and configuration from
        /// the parent license into a new non-condominium service with the given code; anno_validita
        /// is the year of the license's data_scadenza and info is set to an empty string.
        /// </summary>
        private CServizioNonCondominiale CreaServizioNonCondominiale(string codiceServizio, CServizioGestionale servizioQuiCondominio)
        {
            CServizioNonCondominiale lNewServizio = new()
            {
                codice_servizio = codiceServizio,
                data_attivazione = servizioQuiCondominio.data_attivazione,
                anno_validita = servizioQuiCondominio.data_scadenza.Year,
                data_scadenza = servizioQuiCondominio.data_scadenza,
                attivo = servizioQuiCondominio.attivo,
                rivenditore = servizioQuiCondominio.rivenditore,
                sospeso = servizioQuiCondominio.sospeso,
                versione_minima = servizioQuiCondominio.versione_minima,
                giorni_tolleranza = servizioQuiCondominio.giorni_tolleranza,
                contratto = servizioQuiCondominio.contratto,
                acconto = servizioQuiCondominio.acconto,
                saldo = servizioQuiCondominio.saldo,
                info = "",
                configurazione = servizioQuiCondominio.configurazione,
                cliente_id = servizioQuiCondominio.cliente_id
            };
            return lNewServizio;
        }

        /// <summary>
        /// Gives every condominium of the license a new CServizioCondominio with code
        /// pCodiceServizio. Each one inherits the license's dates, flags and configuration, has
        /// empty id, codice_crm and product ids, and has fattura_a_condominio false. A license with
        /// no condomini gets nothing added.
        /// </summary>
        private void AggiungiServizioATuttiCondomini(string pCodiceServizio, CServizioGestionale servizioQuiCondominio)
        {
            foreach (var itemCondominio in servizioQuiCondominio.condomini)
            {
                // The new service keeps a back reference to its condominium in condominio, and
                // condominio_id repeats that condominium's own id.
                CServizioCondominio lNewServizio = new()
                {
                    condominio = itemCondominio,
                    
                    id = "",
                    codice_servizio = pCodiceServizio,
                    codice_crm = "",
                    prodotto_id = "",
                    versione_prodotto_id = "",
                    cliente_id = servizioQuiCondominio.cliente_id,
                    condominio_id = itemCondominio.condominio_id,
                    data_attivazione = servizioQuiCondominio.data_attivazione,
                    anno_validita = servizioQuiCondominio.data_scadenza.Year,
                    data_scadenza = servizioQuiCondominio.data_scadenza,
                    attivo = servizioQuiCondominio.attivo,
                    rivenditore = servizioQuiCondominio.rivenditore,
                    sospeso = servizioQuiCondominio.sospeso,
                    versione_minima = servizioQuiCondominio.versione_minima,
                    giorni_tolleranza = servizioQuiCondominio.giorni_tolleranza,
                    contratto = servizioQuiCondominio.contratto,
                    acconto = servizioQuiCondominio.acconto,
                    saldo = servizioQuiCondominio.saldo,
                    info = "",
                    configurazione = servizioQuiCondominio.configurazione,
                    fattura_a_condominio = false,
                    assegnato = servizioQuiCondominio.assegnato,
                    nome = "",
                    cf_amministratore = ""
                };

                // Codes listed by CDatiLicenzeServizi.ServiziFiscali also get JSON dati_aggiuntivi
                // with file generation on, sending off, and anno_fiscale set to the year of the
                // license expiry; other codes leave dati_aggiuntivi unset here.
                if (CDatiLicenzeServizi.ServiziFiscali().Contains(pCodiceServizio))
                {
                    CDatiAggiuntiviFiscali lDatiAggiuntivi = new()
                    {
                        invio_file = false,
                        generazione_file = true,
                        anno_fiscale = servizioQuiCondominio.data_scadenza.Year
                    };
                    lNewServizio.dati_aggiuntivi = JsonConvert.SerializeObject(lDatiAggiuntivi);
                }

                // Entries are appended without checking whether servizi_condomini already holds a
                // service with the same code.
                itemCondominio.servizi_condomini.Add(lNewServizio);
            }
        }

        /// <summary>
        /// Adds a fixed set of services to each active license whose codice_servizio is GECO. That
        /// means eight license-level services (GECOCAN, SIN, POSTDP, ADE, 770, CU, CS, CIR) plus
        /// the four services 770, CU, CS and CIR on every condominium. Licenses with other codes or
        /// with attivo false are left as they are.
        /// </summary>
        private CResult<bool> AttivaServiziQuiCondominio(CDatiLicenzeServizi pDatiLicenzeServizi)
        {
            try
            {
                List<CServizioGestionale> lListaLicQ = pDatiLicenzeServizi.licenze_gestionali.Where(x => x.codice_servizio == "GECO" && x.attivo).ToList();
                if (lListaLicQ == null || lListaLicQ.Count == 0)
                {
                    return new CSuccessResult<bool>(true);
                }

                // Example: one active GECO license with three condomini ends up with eight more
                // entries in servizi and four more in each condominium, twelve condominium entries
                // in total. The objects inside pDatiLicenzeServizi are changed directly, so the
                // caller sees the additions.
                foreach (var itemLicQ in lListaLicQ)
                {
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("GECOCAN", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("SIN", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("POSTDP", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("ADE", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("770", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CU", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CS", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CIR", itemLicQ));

                    AggiungiServizioATuttiCondomini("770", itemLicQ);
                    AggiungiServizioATuttiCondomini("CU", itemLicQ);
                    AggiungiServizioATuttiCondomini("CS", itemLicQ);
                    AggiungiServizioATuttiCondomini("CIR", itemLicQ);
                }

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Performs the same expansion as AttivaServiziQuiCondominio, but for active licenses with
        /// codice_servizio CAR. Their license-level set has VDC in place of GECOCAN, while the four
        /// per-condominium services are the same.
        /// </summary>
        private CResult<bool> AttivaServiziQuiCondominioHub(CDatiLicenzeServizi pDatiLicenzeServizi)
        {
            try
            {
                List<CServizioGestionale> lListaLicQ = pDatiLicenzeServizi.licenze_gestionali.Where(x => x.codice_servizio == "CAR" && x.attivo).ToList();
                if (lListaLicQ == null || lListaLicQ.Count == 0)
                {
                    return new CSuccessResult<bool>(true);
                }

                foreach (var itemLicQ in lListaLicQ)
                {
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("ADE", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("SIN", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("POSTDP", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("VDC", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("770", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CU", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CS", itemLicQ));
                    itemLicQ.servizi.Add(CreaServizioNonCondominiale("CIR", itemLicQ));

                    AggiungiServizioATuttiCondomini("770", itemLicQ);
                    AggiungiServizioATuttiCondomini("CU", itemLicQ);
                    AggiungiServizioATuttiCondomini("CS", itemLicQ);
                    AggiungiServizioATuttiCondomini("CIR", itemLicQ);
                }

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Turns the CRM license list into the CDatiLicenzeServizi structure: header fields, one
        /// CServizioGestionale per distinct license id with its services and condomini, then the
        /// fixed GECO and CAR service sets. When pSalvaCache is true the result is stored on the
        /// client and the configuration is saved; exceptions become error results.
        /// </summary>
        private CResult<CDatiLicenzeServizi> ElaboraRispostaLicenze(CUtenteCliente pUtenteCliente, List<CResCrmLicenzaGartevia> datiLicenze, bool pSalvaCache)
        {
            try
            {
                // The header values codice_risposta, situazione_contabile and id_societa are fixed
                // constants, and ragione_sociale comes from the client's name rather than from the
                // CRM data.
                CDatiLicenzeServizi lCRispostaElaborata = new CDatiLicenzeServizi();
                lCRispostaElaborata.codice_risposta = 1;
                lCRispostaElaborata.ragione_sociale = pUtenteCliente.cliente.nome;
                lCRispostaElaborata.situazione_contabile = 0;
                lCRispostaElaborata.id_societa = 11;
                lCRispostaElaborata.licenze_gestionali = new List<CServizioGestionale>();

                foreach (var itemLicenzaSoftware in datiLicenze)
                {
                    // Licenses are keyed by the string form of their id. The first entry for an id
                    // is converted, and any later entry with the same id is skipped entirely,
                    // including its services and condomini.
                    var lfLic = lCRispostaElaborata.licenze_gestionali.FirstOrDefault(x => x.id == itemLicenzaSoftware.id.ToString());
                    if (lfLic == null)
                    {
                        lfLic = new CServizioGestionale();
                        lfLic.id = itemLicenzaSoftware.id.ToString();
                        lfLic.codice_servizio = itemLicenzaSoftware.codice_prodotto;
                        lfLic.versione_prodotto_id = itemLicenzaSoftware.versione_prodotto_id.ToString();
                        lfLic.descrizione_versione = itemLicenzaSoftware.descrizione_versione;
                        lfLic.data_attivazione = itemLicenzaSoftware.data_prima_attivazione;
                        lfLic.anno_validita = itemLicenzaSoftware.data_scadenza.Year;
                        lfLic.data_scadenza = itemLicenzaSoftware.data_scadenza;
                        lfLic.attivo = itemLicenzaSoftware.attivo;
                        // Fields the CRM list does not supply get fixed defaults: rivenditore "8",
                        // not suspended, no minimum version, zero tolerance days, and contract,
                        // advance and balance all true.
                        lfLic.rivenditore = "8";
                        lfLic.sospeso = false;
                        lfLic.versione_minima = "";
                        lfLic.giorni_tolleranza = 0;
                        lfLic.contratto = true;
                        lfLic.acconto = true;
                        lfLic.saldo = true;
                        lfLic.codice_crm = itemLicenzaSoftware.codice;
                        lfLic.info = itemLicenzaSoftware.info;
                        lfLic.configurazione = itemLicenzaSoftware.configurazione;
                        lfLic.cliente_id = itemLicenzaSoftware.cliente_id.ToString();
                        lfLic.nome = itemLicenzaSoftware.nome;

                        foreach (var serv in itemLicenzaSoftware.servizi)
                        {
                            CServizioNonCondominiale lNewServizio = null;

                            // A service named vbox becomes a CServizioVBOX that keeps the box's
                            // database, Samba and cloud settings. Its validity runs from today to
                            // the last day of the current year, and scaduta drives both attivo
                            // (negated) and sospeso.
                            if (serv.servizio == "vbox")
                            {
                                CServizioVBOX lNewServizioVBox = new ()
                                {
                                    id_vbox = serv.id,
                                    ip_db = serv.ip_db,
                                    nome_db = serv.nome_db,
                                    ip_samba = serv.ip_samba,
                                    samba = serv.samba,
                                    cloud = serv.cloud,
                                    configurata = serv.configurata,
                                    scaduta = serv.scaduta,
                                    codice_servizio = serv.servizio,
                                    attivo = !serv.scaduta,
                                    nome = serv.servizio,
                                    data_attivazione = DateTime.Today,
                                    data_scadenza = new DateTime(DateTime.Today.Year, 12, 31),
                                    anno_validita = DateTime.Today.Year,
                                    sospeso = serv.scaduta,
                                    contratto = false,
                                    acconto = false,
                                    saldo = false,
                                    rivenditore = "8",
                                };
                                lNewServizio = lNewServizioVBox;
                            }
                            else
                            {
                                // Any other service keeps only its id, code and active flag, which
                                // is the negation of scaduta. Its dates span DateTime.MinValue to
                                // DateTime.MaxValue and the remaining fields are empty or false,
                                // so it carries no validity window of its own.
                                lNewServizio = new()
                                {
                                    id = serv.id.ToString(),
                                    codice_servizio = serv.servizio,
                                    codice_crm = "",
                                    prodotto_id = "",
                                    versione_prodotto_id = "",
                                    cliente_id = "",
                                    data_attivazione = DateTime.MinValue,
                                    anno_validita = 0,
                                    data_scadenza = DateTime.MaxValue,
                                    attivo = !serv.scaduta,
                                    bloccato = false,
                                    info = null,
                                    configurazione = null,
                                    fattura_a_condominio = false,
                                    assegnato = false,
                                    nome = "",
                                };
                            }
                            lfLic.servizi.Add(lNewServizio);
                        }

                        //Inserisco i condomini
                        foreach (var itemCondominio in itemLicenzaSoftware.condomini)
                        {
                            // Within one license, condomini are deduplicated by the string form of
                            // their id; a repeated id keeps the first condominium and skips the
                            // services listed with the repeat.
                            CCondominio lfCond = lfLic.condomini.FirstOrDefault(x => x.condominio_id == itemCondominio.id.ToString());
                            if (lfCond == null)
                            {
                                lfCond = new CCondominio();
                                lfCond.codice_fiscale = itemCondominio.codice_fiscale;
                                lfCond.nome_condominio = itemCondominio.nome;
                                lfCond.condominio_id = itemCondominio.id.ToString();
                                foreach (var itemServCond in itemCondominio.servizi)
                                {
                                    // Condominium services map the CRM fields one to one, with
                                    // numeric ids turned into strings and anno_validita taken from
                                    // the year of data_scadenza; cf_amministratore is left empty.
                                    CServizioCondominio lNewServizio = new()
                                    {
                                        condominio = lfCond,
                                        id = itemServCond.id.ToString(),
                                        codice_servizio = itemServCond.codice_prodotto,
                                        codice_crm = itemServCond.codice,
                                        prodotto_id = itemServCond.prodotto_id.ToString(),
                                        versione_prodotto_id = itemServCond.versione_prodotto_id.ToString(),
                                        cliente_id = itemServCond.cliente_id.ToString(),
                                        condominio_id = itemServCond.condominio_id.ToString(),
                                        data_attivazione = itemServCond.data_prima_attivazione,
                                        anno_validita = itemServCond.data_scadenza.Year,
                                        data_scadenza = itemServCond.data_scadenza,
                                        attivo = itemServCond.attivo,
                                        bloccato = itemServCond.bloccato,
                                        info = itemServCond.info,
                                        configurazione = itemServCond.configurazione,
                                        fattura_a_condominio = itemServCond.fatturazione_condominio,
                                        assegnato = itemServCond.assegnato,
                                        nome = itemServCond.nome,
                                        cf_amministratore = ""
                                    };

                                    lfCond.servizi_condomini.Add(lNewServizio);
                                }
                                lfLic.condomini.Add(lfCond);
                            }
                        }

                        // Only licenses not seen before reach the list, since the id check above
                        // skipped duplicates.
                        lCRispostaElaborata.licenze_gestionali.Add(lfLic);
                    }
                }

                // The fixed service sets are added after the whole list is built, so they reach
                // every active GECO and CAR license, including those with no services from the
                // CRM. A failure in either step returns its message and nothing is cached.
                var lResult = AttivaServiziQuiCondominio(lCRispostaElaborata);
                if (lResult.Failure)
                {
                    return new CErrorResult<CDatiLicenzeServizi>(lResult.GetMessage());
                }

                lResult = AttivaServiziQuiCondominioHub(lCRispostaElaborata);
                if (lResult.Failure)
                {
                    return new CErrorResult<CDatiLicenzeServizi>(lResult.GetMessage());
                }

                // Caching and saving run only after both expansions succeed, so the object handed
                // to AggiornaCacheServizi already includes the added services; GetServiziLicenza
                // passes true here.
                if (pSalvaCache)
                {
                    pUtenteCliente.cliente.AggiornaCacheServizi(lCRispostaElaborata);
                    App.Configurazione.Save();
                }

                return new CSuccessResult<CDatiLicenzeServizi>(lCRispostaElaborata);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<CDatiLicenzeServizi>(ex);
            }
        }
        /// <summary>
        /// Produces the legacy license trace for one management program. It first refreshes the
        /// license data with GetServiziLicenza, then reads the client's licenzeServizi and keeps
        /// only the licenses matching both the program's CRM product code and its LicenzaId.
        /// </summary>
        public async Task<CResult<string>> GetServiziLicenzaPerGestionale(CUtenteCliente pUtenteCliente, CConfigurazioneGestionale pGestionale, bool pServizi, bool pCondomini, CancellationToken pCancellationToken)
        {
            var lget = await GetServiziLicenza(pUtenteCliente, pServizi, pCondomini, pGestionale.VersioneEseguibile.ToString(), pCancellationToken);
            // licenzeServizi is read whether or not the refresh succeeded.
            var lResponseGetLicenze = pUtenteCliente.cliente.licenzeServizi;
            if (lget.Failure)
            {
                // When the refresh fails, the result is still a success: the stored data is
                // converted unfiltered, with every license it holds.
                return new CSuccessResult<string>(lResponseGetLicenze.ConvertiInTracciatoVecchio());
            }
            // A new object with copied header fields and a copied list is built, so the filtering
            // below leaves the client's stored licenzeServizi unchanged.
            CDatiLicenzeServizi lResponseGetServizi = new CDatiLicenzeServizi();
            lResponseGetServizi.codice_risposta = lResponseGetLicenze.codice_risposta;
            lResponseGetServizi.ragione_sociale = lResponseGetLicenze.ragione_sociale;
            lResponseGetServizi.situazione_contabile = lResponseGetLicenze.situazione_contabile;
            lResponseGetServizi.id_societa = lResponseGetLicenze.id_societa;
            lResponseGetServizi.licenze_gestionali = new List<CServizioGestionale>(lResponseGetLicenze.licenze_gestionali);

            var lGecoSoftware = pGestionale.Software;
            var codiceServizioGest = lGecoSoftware.GetCodiceProdottoCrm();
            // Example: with stored licenses (code GECO, codice_crm 100) and (code CAR, codice_crm
            // 200), a program whose product code is GECO and whose LicenzaId is 100 keeps only the
            // first. If nothing matches, the trace is built from an empty list.
            lResponseGetServizi.licenze_gestionali = lResponseGetServizi.licenze_gestionali.Where(item => item.codice_servizio == codiceServizioGest && item.codice_crm == pGestionale.LicenzaId).ToList();
            var lTracciato = lResponseGetServizi.ConvertiInTracciatoVecchio();
            return new CSuccessResult<string>(lTracciato);
        }

        /// <summary>
        /// Downloads the client's licenses from licenze/mie_licenze, using API version v2 and
        /// multipart form data, and passes them to ElaboraRispostaLicenze with pSalvaCache true.
        /// The processed data is not returned; the bool result only reports whether the whole chain
        /// succeeded.
        /// </summary>
        public async Task<CResult<bool>> GetServiziLicenza(CUtenteCliente pUtenteCliente, bool pServizi, bool pCondomini, string pVersione, CancellationToken pCancellationToken)
        {
            try
            {
                var lApi = CreaIstanzaApi();
                lApi.AlwaysMultiPartFormData = true;
                lApi.ApiVersion = "v2";

                CDatiLicenzeServizi lResponseGetServizi = new CDatiLicenzeServizi();
                lResponseGetServizi.codice_risposta = 1;
                lResponseGetServizi.ragione_sociale = pUtenteCliente.cliente.nome;
                lResponseGetServizi.situazione_contabile = 0;
                lResponseGetServizi.id_societa = 11;

                lApi.SetBearerTokenERefreshToken(pUtenteCliente.cliente.access_token, pUtenteCliente.cliente.refresh_token);
                var lApiAnswer = await lApi.EseguiApiConParametri("licenze/mie_licenze", Method.Get, pCancellationToken);
                if (lApiAnswer.Esito.IsErrore)
                {
                    return new CErrorResult<bool>(lApiAnswer.Esito.descrizione);
                }

                // The raw body is deserialized directly into a list of CResCrmLicenzaGartevia. A
                // body that does not parse throws into the catch below, while a null list makes
                // ElaboraRispostaLicenze return an error.
                List<CResCrmLicenzaGartevia> lResponse = JsonConvert.DeserializeObject<List<CResCrmLicenzaGartevia>>(lApiAnswer.Content);
                var lResultElaboraRisposta = ElaboraRispostaLicenze(pUtenteCliente, lResponse, true);
                if (lResultElaboraRisposta.Failure)
                {
                    return new CErrorResult<bool>(lResultElaboraRisposta.GetMessage());
                }

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Registers a workstation for a license by posting to quicondominio/postazione with the
        /// client's tokens, and turns the outcome into the legacy pipe-separated reply.
        /// </summary>
        public async Task<CResult<string>> RegistraPostazione(CUtenteCliente pUtenteCliente, CRegistraPostazioneRequest pRequest, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            var lCliente = pUtenteCliente.cliente;
            lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);

            // The last-access timestamp is split into a day-first date string and a 24-hour time
            // string, and codice_software is sent as the fixed value "1" whatever the request
            // contains.
            CReqRegistraPostazioneGartevia lReq = new()
            {
                licenza_id = pRequest.licenza_id,
                codice_macchina = pRequest.codice_macchina,
                nome_macchina = pRequest.nome_macchina,
                data_ultimo_accesso = pRequest.dataora_ultimo_accesso.Formatta("dd/MM/yyyy"),
                ora_ultimo_accesso = pRequest.dataora_ultimo_accesso.Formatta("HH:mm:ss"),
                sistema_operativo = pRequest.sistema_operativo,
                versione_programma = pRequest.versione_programma,
                versione_db = pRequest.versione_db,
                codice_software = "1",
                debug = pRequest.debug,
                path_db = pRequest.path_db,
                versione_postgres = pRequest.versione_postgres,
            };

            var lApiAnswer = await lApi.EseguiApiRichiestaJson("quicondominio/postazione", Method.Post, lReq, pCancellationToken);
            // Any API error yields the fixed text '00|Errore inserimento' without the server's
            // description; success returns '00|OK'.
            if (lApiAnswer.Esito.IsErrore) {
                return new CErrorResult<string>("00|Errore inserimento");
            }

            return new CSuccessResult<string>("00|OK");
        }

        /// <summary>
        /// Reads the workstations registered on licenzaId from quicondominio/postazioni and returns
        /// them converted by ConvertiFormatoGestionale.
        /// </summary>
        public async Task<CResult<string>> GetDatiLicenzaPostazioni(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken, string licenzaId)
        {
            var lApi = CreaIstanzaApi();
            var lCliente = pUtenteCliente.cliente;
            lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
            // For this GET request, RestSharp puts the GetOrPost parameter licenza_id in the query
            // string.
            lApi.AddParameter("licenza_id", licenzaId, ParameterType.GetOrPost);
            var lApiAnswer = await lApi.EseguiApiConParametri<CResGetDatiLicPostazioni>("quicondominio/postazioni", Method.Get, pCancellationToken);
            // An error reply keeps the server's description after the '00|Errore inserimento: '
            // prefix.
            if (lApiAnswer.Esito.IsErrore) {
                return new CErrorResult<string>("00|Errore inserimento: "+ lApiAnswer.Esito.descrizione);
            }

            return new CSuccessResult<string>(lApiAnswer.GetRispostaAPISingola().ConvertiFormatoGestionale());
        }

        public async Task<CResult<string>> GetCfErrati(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
        {
            // The list of wrong tax codes comes from the local file cf_errati.json through
            // CaricaDatiDaJson, not from the server.
            var lCaricaRisposta = await CaricaDatiDaJson<List<CCFErratiResponse>>("cf_errati.json");
            if (lCaricaRisposta.Failure)
            {
                return new CErrorResult<string>(lCaricaRisposta.GetMessage());
            }

            List<CCFErratiResponse> risposte = lCaricaRisposta.Data;
            // The semicolon-separated text built from the list is both logged and returned.
            string risposteInFormatoGeco = ConvertiListaCFErratiInCsv(risposte);
            _logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {risposteInFormatoGeco}");
            return new CSuccessResult<string>(risposteInFormatoGeco);
        }

        /// <summary>
        /// Converts the privacy file at pRequest.PercorsoFile into one request per condominium and
        /// posts each one to servizi/privacy. The outcome is reported in the legacy upload format
        /// built by CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy.
        /// </summary>
        public async Task<CResult<string>> InviaDatiPrivacy(CUtenteCliente pUtenteCliente, CInviaDatiPrivacyRequest pRequest, CancellationToken pCancellationToken)
        {
            string lRispostaDaRestituire;
            var lCaricaRichiestaPrivacy = CUtilityVecchioCrm.ConvertiFilePrivacy(pRequest.PercorsoFile);
            if (lCaricaRichiestaPrivacy.Failure)
            {
                return new CErrorResult<string>(CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(codici_errori_crm_tmaxlab.Non_Elaborato, lCaricaRichiestaPrivacy.GetMessage()));
            }
            var lListaCondomini = lCaricaRichiestaPrivacy.Data;
            Dictionary<string, string> elencoCondominiErrore = new();
            CRisultatoApi<CResponseApiBase> lApiAnswer;
            // Condomini are sent one at a time in file order. A failure is logged and recorded and
            // the loop moves on to the next one, so earlier successful posts stay in place.
            foreach (var condominio in lListaCondomini)
            {
                lApiAnswer = null;
                var lApi = CreaIstanzaApi();
                var lCliente = pUtenteCliente.cliente;
                lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
                lApiAnswer = await lApi.EseguiApiRichiestaJson("servizi/privacy", Method.Post, condominio, pCancellationToken);
                if (lApiAnswer.Esito.IsErrore)
                {
                    _logger.LogMessage($"Invio dati privacy 'servizi/privacy' condominio {condominio.codice_fiscale_condominio} dettaglio errore: {lApiAnswer.Esito.descrizione}");
                    // Errors are keyed by codice_fiscale_condominio, and Dictionary.Add throws on
                    // a key already present, so each failing tax code must appear only once.
                    elencoCondominiErrore.Add(condominio.codice_fiscale_condominio, lApiAnswer.Esito.descrizione);
                }
            }

            // With no failures the answer uses Nessun_errore and an empty message.
            if (elencoCondominiErrore.Count == 0)
            {
                lRispostaDaRestituire = CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(codici_errori_crm_tmaxlab.Nessun_errore, "");
                return new CSuccessResult<string>(lRispostaDaRestituire);
            }
            // Any failure still returns a success result, using the Operazione_in_corso code. For
            // two failing condomini the message reads CondominiConErrore=CF1:msg1;CF2:msg2, with
            // entries joined by semicolons and each tax code joined to its message by a colon.
            var condominiInErrore = string.Join(";", elencoCondominiErrore.Select(x => x.Key + ':' + x.Value));
            lRispostaDaRestituire = CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(codici_errori_crm_tmaxlab.Operazione_in_corso, $"CondominiConErrore={condominiInErrore}");
            return new CSuccessResult<string>(lRispostaDaRestituire);
        }


        /// <summary>
        /// Builds the price list answer from the local file listino.json: a '00|OK' first line
        /// followed by one line per item from ConvertiFormatoGestionale.
        /// </summary>
        public async Task<CResult<string>> GetListinoMrDoc(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
        {
            var lCaricaRisposta = await CaricaDatiDaJson<List<CListinoResponse>>("listino.json");
            if (lCaricaRisposta.Failure)
            {
                return new CErrorResult<string>(lCaricaRisposta.GetMessage());
            }

            List<CListinoResponse> risposte = lCaricaRisposta.Data;
            string risposteInFormatoGeco = "00|OK\n";
            foreach (var risposta in risposte)
            {
                // The header ends with '\n' while item lines end with Environment.NewLine, which
                // is '\r\n' on Windows, so the two kinds of line break can differ.
                risposteInFormatoGeco += risposta.ConvertiFormatoGestionale() + Environment.NewLine;
            }
            _logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {risposteInFormatoGeco}");
            return new CSuccessResult<string>(risposteInFormatoGeco);
        }

        /// <summary>
        /// Ritorna il contenuto del file per la lista degli avvisi
        /// </summary>
        /// <param name="pUtenteCliente">Utente / Cliente di tmaxlab</param>
        /// <param name="pRequest">Richiesta di get avvisi</param>
        /// <param name="pCancellationToken"></param>
        /// <returns>Risposta da fornire al gestionale</returns>
        public async Task<CResult<string>> GetElencoNotizieAvvisi(CUtenteCliente pUtenteCliente, CAvvisiElencoSwRequest pRequest, CancellationToken pCancellationToken)
        {
            // The notices come from the local file get_avvisi.json rather than the server; they
            // are formatted by ConvertiListaElencoAvvisiInFormatoGeco and the resulting text is
            // also logged.
            var lCaricaRisposta = await CaricaDatiDaJson<List<CAvvisiResponse>>("get_avvisi.json");
            if (lCaricaRisposta.Failure)
            {
                return new CErrorResult<string>(lCaricaRisposta.GetMessage());
            }

            List<CAvvisiResponse> risposte = lCaricaRisposta.Data;
            string risposteInFormatoGeco = ConvertiListaElencoAvvisiInFormatoGeco(risposte);
            _logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {risposteInFormatoGeco}");
            return new CSuccessResult<string>(risposteInFormatoGeco);
        }

        /// <summary>
        /// Returns an empty success string without sending anything or contacting the server.
        /// </summary>
        public async Task<CResult<string>> AvvisiCompilaModuloRichiestaInfo(CUtenteCliente pUtenteCliente, CAvvisiInviaFileRequest pRequest, CancellationToken pCancellationToken)
        {
            await Task.CompletedTask;

            return new CSuccessResult<string>("");
        }

        /// <summary>
        /// Always answers with an error saying the notices site is unavailable; the catch only
        /// comes into play if reading pRequest.filename throws, for example with a null pRequest.
        /// </summary>
        public async Task<CResult<string>> AvvisiGetUrlInfoCompilate(CUtenteCliente pUtenteCliente, CAvvisiRichiestaInfoRequest pRequest, CancellationToken pCancellationToken)
        {
            try
            {
                await Task.CompletedTask;
                string lNomeFile = Path.GetFileName(pRequest.filename);
                return new CErrorResult<string>("Il sito con gli avvisi non è attualmente disponibile.");
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Uploads condominium data read from an XML file. The file is deserialized, the license id
        /// for this client and program is looked up in the configuration, and the request is posted
        /// to an endpoint chosen by software type. Exceptions, including a missing file or
        /// malformed XML, become error results.
        /// </summary>
        public async Task<CResult<string>> AggiornaCondomini(CUtenteCliente pUtenteCliente, CFileXmlCondominiRequest pRequest, CConfigurazioneGestionale pGestionale, CancellationToken pCancellationToken)
        {
            try
            {
                var lRequestXml = XmlToClassConverter.ConvertXmlToRequest(pRequest.PercorsoFile);
                // The Aggiorna flag from the request overwrites the aggiorna value read from the
                // XML.
                lRequestXml.aggiorna = pRequest.Aggiorna;

                string lLicenzaId = "";
                // Without a license id for this client and program, the upload is not attempted
                // and the lookup's message is returned.
                CResult<string> lGetLicenzaId = App.Configurazione.GetIdSw(pUtenteCliente.cliente, pGestionale);
                if (lGetLicenzaId.Success) {
                    lLicenzaId = lGetLicenzaId.Data;
                } else {
                    return new CErrorResult<string>(lGetLicenzaId.GetMessage());
                }

                var lGecoSoftware = pGestionale.Software;
                // Geco software posts to quicondominio/condomini; every other software type posts
                // to quicondominiohub/condomini.
                string lUrlApi = lGecoSoftware.TipoSoftware == EnumTipoSoftware.Geco ? "quicondominio/condomini" : "quicondominiohub/condomini";

                // The license id from the configuration must be an integer string; otherwise
                // int.Parse throws FormatException, which the catch turns into an error result.
                lRequestXml.licenza_id = int.Parse(lLicenzaId);
                var lApi = CreaIstanzaApi();
                var lCliente = pUtenteCliente.cliente;

                lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
                var lApiAnswer = await lApi.EseguiApiRichiestaJson(lUrlApi, Method.Post, lRequestXml, pCancellationToken);
                if (lApiAnswer.Esito.IsErrore) {
                    return new CErrorResult<string>(lApiAnswer.Esito.descrizione);
                }

                return new CSuccessResult<string>("Tutti i condomini sono stati aggiornati/inseriti");
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Returns an empty success string without any lookup.
        /// </summary>
        public async Task<CResult<string>> GetUrlDettaglioNotiziaAvviso(CUtenteCliente pUtenteCliente, string pIdWeb, CancellationToken pCancellationToken)
        {
            await Task.CompletedTask;

            return new CSuccessResult<string>("");
        }
        #region Sviluppo
        /// <summary>
        /// Builds semicolon-separated text: a header row, then one row per entry with correct code,
        /// wrong code and error. Values are written as they are, without quoting, and AppendLine
        /// ends each row with Environment.NewLine.
        /// </summary>
        private string ConvertiListaCFErratiInCsv(List<CCFErratiResponse> lista)
        {
            StringBuilder csvBuilder = new();
            csvBuilder.AppendLine("CF Corretto;CF Errato;Errore");

            foreach (var item in lista)
            {
                csvBuilder.AppendLine($"{item.cf_corretto};{item.cf_errato};{item.errore}");
            }

            return csvBuilder.ToString();
        }

        /// <summary>
        /// Converte la risposta in formato geco
        /// </summary>
        /// <param name="lista"></param>
        /// <returns></returns>
        private string ConvertiListaElencoAvvisiInFormatoGeco(List<CAvvisiResponse> lista)
        {
            // The first line is 'OK'. Each notice then becomes one pipe-separated line: id_web,
            // date and time, title (empty when null), a field that is always empty, tipo, 1 or 0
            // for in_evidenza, and the end date without time.
            StringBuilder csvBuilder = new();
            csvBuilder.AppendLine("OK");

            foreach (var item in lista)
            {
                // Example: a notice with id_web 7, titolo null, tipo 2 and in_evidenza true gives
                // 7|date time|||2|1|end date.
                csvBuilder.AppendLine($"{item.id_web}|{item.data.Formatta("dd-MM-yyyy HH:mm")}" +
                    $"|{item.titolo ?? ""}|{""}|{item.tipo}" +
                    $"|{(item.in_evidenza ? "1" : "0")}|" +
                    $"{item.data_fine.Formatta("dd-MM-yyyy")}");
            }

            return csvBuilder.ToString();
        }
        #endregion

        #region XML to Class Converter

        /// <summary>
        /// Wraps XmlSerializer to read a CAggiornaCondominiRequest from a file path; the file must
        /// use the element names the serializer derives from that class.
        /// </summary>
        private class XmlToClassConverter
        {
            // Funzione per convertire XML in CAggiornaCondominiRequest
            public static CAggiornaCondominiRequest ConvertXmlToRequest(string xmlFilePath)
            {
                // Crea il serializzatore XML
                XmlSerializer serializer = new XmlSerializer(typeof(CAggiornaCondominiRequest));

                // Apri il file XML e deserializza il contenuto
                using (StreamReader reader = new StreamReader(xmlFilePath))
                {
                    // The using block closes the reader even when Deserialize throws; a missing
                    // file or invalid XML raises an exception that AggiornaCondomini catches.
                    return (CAggiornaCondominiRequest)serializer.Deserialize(reader);
                }
            }
        }
        #endregion
        /// <summary>
        /// Loads canned data of type T from the named JSON file through CaricaFileJsonDatiTest on
        /// an API object. On failure the message is prefixed with 'Errore durante' and the name
        /// from CUtility.GetFunzioneChiamante; a success is passed through unchanged.
        /// </summary>
        private async Task<CResult<T>> CaricaDatiDaJson<T>(string nomeFileJson) where T : class
        {
            CResult<T> lCaricaListaRisposta = await CreaIstanzaApi().CaricaFileJsonDatiTest<T>(nomeFileJson);
            if (lCaricaListaRisposta.Failure)
            {
                return new CErrorResult<T>($"Errore durante {CUtility.GetFunzioneChiamante()} : " + lCaricaListaRisposta.GetMessage());
            }
            return lCaricaListaRisposta;
        }

        /// <summary>
        /// Requests a password reset by posting pRequest to oauth/password_reset without setting
        /// any token; only success or failure is reported, with the server's description in the
        /// error.
        /// </summary>
        public async Task<CResult<bool>> RecuperoPassword(CReqRecuperoPassword pRequest, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            var lApiAnswer = await lApi.EseguiApi<CReqRecuperoPassword, CResponseApiBase>("oauth/password_reset", Method.Post, pRequest, pCancellationToken);

            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {lApiAnswer.Esito.descrizione}");
            }

            return new CSuccessResult<bool>(true);
        }

        /// <summary>
        /// Answers from the account's stored client list without contacting the server. The first
        /// client whose codiceLicenzaGeco equals pCodice is returned as a CResGetAnaCliCaronte, and
        /// no match gives 'Cliente non trovato'.
        /// </summary>
        public async Task<CResult<CResGetAnaCliCaronte>> GetAnaCliCaronte(CUtente pAccount, string pCodice, string pPassword, CancellationToken pCancellationToken)
        {
            GestioneUtenti.CCliente foundCliente = pAccount.listaClienti.FirstOrDefault(x => x.codiceLicenzaGeco == pCodice);
            if (foundCliente == null)
                return new CErrorResult<CResGetAnaCliCaronte>("Cliente non trovato");

            CResGetAnaCliCaronte lResponse = new()
            {
                codice_licenza = foundCliente.codiceLicenzaGeco,
                password_licenza = foundCliente.passwordLicenzaGeco,
                id = foundCliente.id,
                ragione_sociale = foundCliente.nome,
                attivo = foundCliente.attivo,
                reseller_id = foundCliente.reseller_id
            };
            return new CSuccessResult<CResGetAnaCliCaronte>(lResponse);
        }


        public async Task<CResult<List<CResGetAnaCliCaronte>>> GetClientiCaronte(CUtente pAccount, CancellationToken pCancellationToken)
        {
            // Maps every stored client of the account to a CResGetAnaCliCaronte and adds the
            // account's Login as email; an account with no clients yields an empty list, still as
            // a success.
            List<CResGetAnaCliCaronte> lResponse = pAccount.listaClienti.Select(c => new CResGetAnaCliCaronte()
            {
                codice_licenza = c.codiceLicenzaGeco,
                password_licenza = c.passwordLicenzaGeco,
                id = c.id,
                ragione_sociale = c.nome,
                attivo = c.attivo,
                reseller_id = c.reseller_id,
                email = pAccount.Login
            }).ToList();
            return new CSuccessResult<List<CResGetAnaCliCaronte>>(lResponse);
        }

        /// <summary>
        /// Checks the active account's tokens by calling utente/utente_corrente; the response body
        /// is discarded and only success or failure is returned.
        /// </summary>
        public async Task<CResult<bool>> GetDettagliUtente(CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            // The tokens come from the user-management configuration for the active account, not
            // from a CUtenteCliente.
            var lAccount = App.Configurazione.GestioneUtenti.AccountAttivo;
            string lAccessToken = App.Configurazione.GestioneUtenti.GetAccessToken(lAccount);
            string lRefreshToken = App.Configurazione.GestioneUtenti.GetRefreshToken(lAccount);
            lApi.SetBearerTokenERefreshToken(lAccessToken, lRefreshToken);
            var lApiAnswer = await lApi.EseguiApiConParametri("utente/utente_corrente", Method.Get, pCancellationToken);
            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {lApiAnswer.Esito.descrizione}");
            }

            return new CSuccessResult<bool>(true);
        }

        /// <summary>
        /// Lists the condomini of the licensed software from quicondominiohub/condomini, whatever
        /// the software type, and converts each one with ToCondominio in response order.
        /// </summary>
        public async Task<CResult<List<CCondominio>>> GetCondomini(CUtenteCliente pUtenteCliente, CConfigurazioneGestionale pGestionale, string pCodiceLicenza, string pPasswordLicenza, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            // The licenza_id parameter comes from this software's license service for the user; if
            // that service cannot be found, no call is made.
            var lGestionaleSw = pGestionale.GetServizioLicenzaSoftware(pUtenteCliente.utente);
            if (lGestionaleSw.Failure)
            {
                return new CErrorResult<List<CCondominio>>(lGestionaleSw.GetMessage());
            }

            // The tokens belong to the first stored client whose codiceLicenzaGeco equals
            // pCodiceLicenza; with no match, both tokens are empty strings and the request still
            // goes out.
            var lClienteLicenza = pUtenteCliente.utente.listaClienti.FirstOrDefault(x => x.codiceLicenzaGeco == pCodiceLicenza);
            string lAccessToken = lClienteLicenza == null ? "" : lClienteLicenza.access_token;
            string lRefreshToken = lClienteLicenza == null ? "" : lClienteLicenza.refresh_token;

            lApi.AddParameter("licenza_id", lGestionaleSw.Data.id, ParameterType.GetOrPost);
            lApi.SetBearerTokenERefreshToken(lAccessToken, lRefreshToken);
            var lApiAnswer = await lApi.EseguiApiConParametri("quicondominiohub/condomini", Method.Get, pCancellationToken);
            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<List<CCondominio>>($"Errore durante {CUtility.GetFunzioneChiamante()} : {lApiAnswer.Esito.descrizione}");
            }
            // The raw body is deserialized into the CRM condominium shape before each item is
            // mapped to the launcher's CCondominio.
            var lCondomini = JsonConvert.DeserializeObject<List<CResGetCondominiGartevia_Condominio>>(lApiAnswer.Content);
            List<CCondominio> lListaCondomini = [];
            foreach (var item in lCondomini)
            {
                lListaCondomini.Add(item.ToCondominio());
            }
            return new CSuccessResult<List<CCondominio>>(lListaCondomini);
        }

        /// <summary>
        /// Reads whether the VBox with the given id is configured, with a GET on
        /// servizi/vbox/configurata that carries id as a query parameter, and deserializes the body
        /// into CResStatoVBox.
        /// </summary>
        internal async Task<CResult<CResStatoVBox>> GetStatoVBox(CUtenteCliente pUtenteCliente, string IdVBox, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            var lCliente = pUtenteCliente.cliente;
            lApi.AddParameter("id", IdVBox, ParameterType.GetOrPost);
            lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
            var lApiAnswer = await lApi.EseguiApiConParametri("servizi/vbox/configurata", Method.Get, pCancellationToken);
            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<CResStatoVBox>($"Errore durante {CUtility.GetFunzioneChiamante()} : {lApiAnswer.Esito.descrizione}");
            }

            return new CSuccessResult<CResStatoVBox>(JsonConvert.DeserializeObject<CResStatoVBox>(lApiAnswer.Content));
        }

        /// <summary>
        /// Writes the configured state of a VBox with a PUT to the same servizi/vbox/configurata
        /// path that GetStatoVBox reads, sending the integer id and pStato as the configurata
        /// value.
        /// </summary>
        internal async Task<CResult<bool>> SetStatoVBox(CUtenteCliente pUtenteCliente, int IdVBox, string pStato, CancellationToken pCancellationToken)
        {
            var lApi = CreaIstanzaApi();
            var lCliente = pUtenteCliente.cliente;
            CReqSetStatoVBox lReq = new()
            {
                id = IdVBox,
                configurata = pStato
            };
            lApi.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
            var lApiAnswer = await lApi.EseguiApi<CReqSetStatoVBox, CResponseApiBase>("servizi/vbox/configurata", Method.Put, lReq, pCancellationToken);
            if (lApiAnswer.Esito.IsErrore)
            {
                return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {lApiAnswer.Esito.descrizione}");
            }

            return new CSuccessResult<bool>(true);
        }
    }
}
