/*
 * Implements the CRM client for the launcher. It logs a user in, refreshes each customer's OAuth
 * tokens, downloads licenses and rebuilds them into the CDatiLicenzeServizi model, and sends
 * workstation, condominium and VBox requests to the server. Each request method builds a fresh
 * client with CreaIstanzaApi and, where the call needs authorization, sets on it the tokens stored
 * on the customer it acts for. Those tokens are kept up to date in place by DoRefreshToken.
 * License data flows from GetServiziLicenza through ElaboraRispostaLicenze, which stores it in the
 * customer cache, and then to GetServiziLicenzaPerGestionale, which filters it for one program and
 * renders it as positional text. Some methods read local JSON files or the account's stored
 * customers instead of calling the server.
 */
using System.Net;
using DalriVex;
using MessaggiTrayGeco;
using Newtonsoft.Json;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using DalriVex;
using DalriVex.richieste;
using DalriVex.risposte;
using TLauncher.Applicazione.Varie;
using TLauncher.Applicazione.API.moduli.crm.risposte;
using TLauncher.Applicazione.API.moduli.crm.richieste;

namespace TLauncher.API.moduli.crm;


/// <summary>
/// CRM backend that fulfils IApiCrm on top of CApiServer. It translates between the server's JSON
/// shapes and the launcher's own models, and answers with pipe- or semicolon-delimited text where
/// callers expect that format.
/// </summary>
public class CApiServerCrmGartevia : CApiServer, IApiCrm
{
    /// <summary>
    /// The server URL comes from the current environment configuration, so each instance targets
    /// whatever environment is active when it is constructed.
    /// </summary>
    public CApiServerCrmGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm, "", "", "")
    {

    }

    /// <summary>
    /// Logs in with mail and password plus the application's secret key, then loads the user
    /// profile with the first customer's tokens. On success the single CResLogin in RispostaAPI
    /// carries every returned customer and the user. An error from either call is returned as it
    /// stands.
    /// </summary>
    public async Task<CRisultatoApi<CResLogin>> Login(CReqLogin pLoginRequest, CancellationToken pCancellationToken)
    {
        CRisultatoApi<CResLogin> risultato = new CRisultatoApi<CResLogin>();

        var apiClient = CreaIstanzaApi();

        CReqLoginGartevia reqGartevia = new CReqLoginGartevia()
        {
            mail = pLoginRequest.mail,
            password = pLoginRequest.password,
            chiave_segreta = App.ChiaveSegreta
        };

        CRisultatoApi<CResLoginGartevia> rApi = await apiClient.EseguiApi<CReqLoginGartevia, CResLoginGartevia>("oauth/loginV2", RestSharp.Method.Post, reqGartevia, pCancellationToken);
        // The login call's outcome is carried into risultato before it is checked, so the early
        // return below reports the server's error.
        risultato.CopiaCampiDa(rApi);
        // Connectivity status is updated before the error check, so it reflects network
        // reachability even when the login is rejected for other reasons.
        App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!rApi.ErroreDiRete);

        if (risultato.Esito.IsErrore)
            return risultato;

        CResLoginGartevia rispostaGartevia = rApi.GetRispostaAPISingola();

        CResLogin risposta = new CResLogin();
        risposta.clienti = rispostaGartevia.clienti;
        // Both codice_licenza and password_licenza are set to the customer id. Code that expects a
        // license code and password pair therefore receives the id in both fields.
        foreach (var item in risposta.clienti)
        {
            item.codice_licenza = item.id;
            item.password_licenza = item.id;
        }

        // Only the first customer's tokens are used to load the user profile; without customers
        // the login fails.
        var cliente = risposta.clienti.FirstOrDefault();
        if (cliente == null)
            return risultato.ImpostaErrore("Nessun cliente associato all'utente");
        // The profile request authenticates with the first customer's access and refresh tokens,
        // not with anything from the user.
        var rUser = await GetUser(cliente, pCancellationToken);
        // The profile call's outcome overwrites the login outcome, so a profile failure turns the
        // whole login into a failure.
        risultato.CopiaCampiDa(rUser);
        if (!risultato.Esito.IsOk)
        {
            return risultato;
        }

        // The OAuth cache date is refreshed only after both calls have succeeded.
        CGestoreConnettivita.AggiornaDataCacheOAuth();

        risposta.utente = rUser.GetRispostaAPISingola();

        risultato.RispostaAPI.Add(risposta);

        return risultato;
    }


    /// <summary>
    /// Fetches the user profile through the endpoint utenti/utente, sending the given customer's
    /// tokens as bearer and refresh token. The result of the call is returned without further
    /// processing.
    /// </summary>
    public async Task<CRisultatoApi<CResUser>> GetUser(CResCliente pCliente, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();
        apiClient.SetBearerTokenERefreshToken(pCliente.access_token, pCliente.refresh_token);

        return await apiClient.EseguiApiConParametri<CResUser>("utenti/utente", RestSharp.Method.Get, pCancellationToken);
    }
     

    /// <summary>
    /// Decides whether a response means the token must be refreshed. This needs both a 401 or 403
    /// status and a body containing one of the two token messages. For example, a 401 whose body
    /// says "Token scaduto o non valido" gives true, while a 401 with any other body, or a 500 with
    /// the token message, gives false.
    /// </summary>
    public override bool NeedRefreshToken(RestSharp.RestResponse response)
    {
        int statusCode = response.StatusCode.GetCode();

        var isTokenError = response.Content.Contains("Token non valido")
            || response.Content.Contains("Token scaduto o non valido");

        return (statusCode == (int)HttpStatusCode.Unauthorized && isTokenError) || (statusCode == (int)HttpStatusCode.Forbidden && isTokenError);
    }

    /// <summary>
    /// Refreshes the tokens of all of a user's customers with one call and rewrites
    /// pUtente.listaClienti to match the server. The new tokens of the customer whose token expired
    /// are returned and set on the base client.
    /// </summary>
    public async override Task<CRisultatoApi<CAuthTokens>> DoRefreshToken(CUtente pUtente, string pTokenScaduto, string pRefreshToken)
    {
        CRisultatoApi<CAuthTokens> risultato = new CRisultatoApi<CAuthTokens>();


        try
        {
            // The expired customer is found by its old access token before the refresh replaces
            // the tokens. If no customer holds that token, the refresh is not attempted.
            var clienteScaduto = pUtente.listaClienti.Where(c => c.access_token == pTokenScaduto).FirstOrDefault();
            if (clienteScaduto == null)
                return risultato.ImpostaErrore("Non trovato cliente con token scaduto");

            var apiClient = this.CreaIstanzaApi();

            CReqRefreshToken reqGartevia = new CReqRefreshToken()
            {
                refresh_token = pRefreshToken
            };

            CRisultatoApi<CResLoginGartevia> rApi;

            // Runs with CancellationToken.None because this override receives no token, so the
            // refresh cannot be cancelled.
            rApi = await apiClient.EseguiApi<CReqRefreshToken, CResLoginGartevia>("oauth/refreshV2", RestSharp.Method.Post, reqGartevia, CancellationToken.None);

            risultato.CopiaCampiDa(rApi);
            // As in Login, connectivity status is updated from the network flag before the outcome
            // is checked.
            App.GestoreConnettivita.AggiornaStatoConnettivitaOAuth(!rApi.ErroreDiRete);

            if (risultato.Esito.IsErrore)
            {
                App.LogService.LogWarning($"Api Refresh token fallita con '" + risultato.Esito.descrizione + "'");
                return risultato;
            }

            CResLoginGartevia risposta = rApi.GetRispostaAPISingola();
            // Returned customers are matched to stored ones by id. Unknown ids are added with id,
            // attivo, brand and reseller_id taken from the response. Name and tokens are then
            // overwritten for every returned customer, known or new.
            foreach (var cliToRefresh in risposta.clienti)
            {
                var cliente = pUtente.listaClienti.Where(c => c.id == cliToRefresh.id).FirstOrDefault();
                if (cliente == null)
                {
                    cliente = new CCliente()
                    {
                        id = cliToRefresh.id,
                        attivo = cliToRefresh.attivo,
                        brand = cliToRefresh.brand,
                        reseller_id = cliToRefresh.reseller_id
                    };
                    pUtente.listaClienti.Add(cliente);
                }

                // This call sits inside the loop, so the OAuth cache date is refreshed once for
                // each returned customer.
                CGestoreConnettivita.AggiornaDataCacheOAuth();

                cliente.nome = cliToRefresh.nome;
                cliente.access_token = cliToRefresh.access_token;
                cliente.refresh_token = cliToRefresh.refresh_token;
            }
            // The loop walks a ToList snapshot so that Remove can change the live list without
            // breaking the enumeration. For example, stored customers A, B and C with a response
            // holding A and C leave only A and C.
            foreach (var cli in pUtente.listaClienti.ToList())
            {
                //se il cliente non arriva nella risposta lo elimino
                if (risposta.clienti.All(c => c.id != cli.id))
                    pUtente.listaClienti.Remove(cli);
            }

            //Verifica che tutti abbiamo il token valorizzati
            if(pUtente.listaClienti.Any(c => string.IsNullOrEmpty(c.access_token) || string.IsNullOrEmpty(c.refresh_token)))
            {
                // The customer list has already been changed at this point, so this error return
                // still leaves the new tokens and the removals in pUtente.
                return risultato.ImpostaErrore("Non aggiornati tutti i token di tutti i clienti");
            }

            // The expired customer's object was updated in place by the loop above, so these are
            // its refreshed tokens.
            base.SetBearerTokenERefresh(clienteScaduto.access_token, clienteScaduto.refresh_token);

            risultato.RispostaAPI.Add(new CAuthTokens()
            {
                AccessToken = clienteScaduto.access_token,
                RefreshToken = clienteScaduto.refresh_token
            });
        }
        catch (Exception ex)
        {
            // Any exception becomes an error result. Changes already made to pUtente.listaClienti
            // are kept.
            risultato.ImpostaErrore(ex, "", "", "DoRefreshToken");
        }

        return risultato;
    }


    /// <summary>
    /// Builds a non-condominium service under the given code by copying dates, flags, configuration
    /// and cliente_id from the parent license. anno_validita is the year of the license's expiry
    /// and info is left empty.
    /// </summary>
    private static CServizioNonCondominiale CreaServizioNonCondominiale(string codiceServizio, CServizioGestionale servizioQuiCondominio)
    {
        return new CServizioNonCondominiale()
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
            cliente_id = servizioQuiCondominio.cliente_id,
        };
    }
    /// <summary>
    /// Adds to every condominium of the license a per-condominium service under the given code.
    /// Dates, flags and configuration are copied from the license, and the id and CRM fields are
    /// left empty. A license with no condominiums gets nothing added.
    /// </summary>
    private static void AggiungiServizioATuttiCondomini(string pCodiceServizio, CServizioGestionale servizioQuiCondominio)
    {
        foreach (var condominio in servizioQuiCondominio.condomini)
        {
            var servizioPerCondominio = new CServizioCondominio()
            {
                condominio = condominio,
                id = "",
                codice_servizio = pCodiceServizio,
                codice_crm = "",
                prodotto_id = "",
                versione_prodotto_id = "",
                cliente_id = servizioQuiCondominio.cliente_id,
                condominio_id = condominio.condominio_id,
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

            // Only codes in CDatiLicenzeServizi.ServiziFiscali() get extra data: a JSON object
            // asking for file generation but not sending, with anno_fiscale equal to the license
            // expiry year.
            if (CDatiLicenzeServizi.ServiziFiscali().Contains(pCodiceServizio))
            {
                CDatiAggiuntiviFiscali datiAgg = new CDatiAggiuntiviFiscali()
                {
                    invio_file = false,
                    generazione_file = true,
                    anno_fiscale = servizioQuiCondominio.data_scadenza.Year
                };
                // The extra data is stored as a serialized JSON string, not as an object.
                servizioPerCondominio.dati_aggiuntivi = JsonConvert.SerializeObject(datiAgg);
            }


            condominio.servizi_condomini.Add(servizioPerCondominio);
        }
    }
    /// <summary>
    /// Adds to each active "GECO" license eight derived services and the per-condominium entries
    /// for four of them. A result with no such license is a success with no changes. Any exception
    /// becomes an error result.
    /// </summary>
    private CResult<bool> AttivaServiziQuiCondominio(CDatiLicenzeServizi pDatiLicenzeServizi)
    {
        try
        {
            var licenzeGeco = pDatiLicenzeServizi.licenze_gestionali.Where(x => x.codice_servizio == "GECO" && x.attivo == true).ToList();
            if (licenzeGeco == null || licenzeGeco.Count == 0)
                return new CSuccessResult<bool>(true);

            foreach (var licenzaGeco in licenzeGeco)
            {
                // Derived services are appended after the ones that came from the server for this
                // license, and they share its dates and flags.
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("GECOCAN", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("SIN", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("POSTDP", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("ADE", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("770", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("CU", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("CS", licenzaGeco));
                licenzaGeco.servizi.Add(CreaServizioNonCondominiale("CIR", licenzaGeco));

                // Only "770", "CU", "CS" and "CIR" are also added to every condominium.
                AggiungiServizioATuttiCondomini("770", licenzaGeco);
                AggiungiServizioATuttiCondomini("CU", licenzaGeco);
                AggiungiServizioATuttiCondomini("CS", licenzaGeco);
                AggiungiServizioATuttiCondomini("CIR", licenzaGeco);
            }

            return new CSuccessResult<bool>(true);


        }
        catch (Exception eccez)
        {
            return CUtility.CreaErroreDaEccezione<bool>(eccez, "", this.GetType().Name, "AttivaServiziQuiCondominio");
        }
    }
    /// <summary>
    /// Does the same for active "CAR" licenses, with "VDC" in place of "GECOCAN" and the same four
    /// per-condominium codes. It is run after the "GECO" pass.
    /// </summary>
    private CResult<bool> AttivaServiziQuiCondominioHub(CDatiLicenzeServizi pDatiLicenzeServizi)
    {
        try
        {
            var licenzeCaronte = pDatiLicenzeServizi.licenze_gestionali.Where(x => x.codice_servizio == "CAR" && x.attivo == true).ToList();
            if (licenzeCaronte == null || licenzeCaronte.Count == 0)
                return new CSuccessResult<bool>(true);

            foreach (var licenzaCaronte in licenzeCaronte)
            {
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("ADE", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("SIN", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("POSTDP", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("VDC", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("770", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("CU", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("CS", licenzaCaronte));
                licenzaCaronte.servizi.Add(CreaServizioNonCondominiale("CIR", licenzaCaronte));

                AggiungiServizioATuttiCondomini("770", licenzaCaronte);
                AggiungiServizioATuttiCondomini("CU", licenzaCaronte);
                AggiungiServizioATuttiCondomini("CS", licenzaCaronte);
                AggiungiServizioATuttiCondomini("CIR", licenzaCaronte);
            }

            return new CSuccessResult<bool>(true);
        }
        catch (Exception eccez)
        {
            return CUtility.CreaErroreDaEccezione<bool>(eccez, "", this.GetType().Name, "AttivaServiziQuiCondominioHub");
        }
    }

    /// <summary>
    /// Turns the server's license list into a CDatiLicenzeServizi. Each license becomes one
    /// CServizioGestionale holding its services and condominiums. The GECO and CAR derived services
    /// are then added, and the result is optionally saved to the customer cache and to the
    /// configuration file. Any failure returns an error and nothing is saved.
    /// </summary>
    private CResult<CDatiLicenzeServizi> ElaboraRispostaLicenze(CUtenteCliente pUtenteCliente, List<CResCrmLicenzaGartevia> datiLicenze, bool pSalvaCache)
    {
        try
        {
            CDatiLicenzeServizi nuoviDatiLicenze = new CDatiLicenzeServizi();
            // The header fields take the same fixed values that GetServiziLicenza sets.
            nuoviDatiLicenze.codice_risposta = 1;
            nuoviDatiLicenze.ragione_sociale = pUtenteCliente.cliente.nome;
            nuoviDatiLicenze.situazione_contabile = 0;
            nuoviDatiLicenze.id_societa = 11;
            nuoviDatiLicenze.licenze_gestionali = new List<CServizioGestionale>();

            foreach (var itemLicenzaSoftware in datiLicenze)
            {
                // Licenses are keyed by id. When an id occurs twice, the first occurrence wins and
                // the later one is skipped entirely, together with its services and condominiums.
                var servizioTrovato = nuoviDatiLicenze.licenze_gestionali.FirstOrDefault(x => x.id == itemLicenzaSoftware.id.ToString());
                if (servizioTrovato != null)
                    continue;

                servizioTrovato = new CServizioGestionale();

                servizioTrovato.id = itemLicenzaSoftware.id.ToString();
                servizioTrovato.codice_servizio = itemLicenzaSoftware.codice_prodotto;
                servizioTrovato.versione_prodotto_id = itemLicenzaSoftware.versione_prodotto_id.ToString();
                servizioTrovato.descrizione_versione = itemLicenzaSoftware.descrizione_versione;
                servizioTrovato.data_attivazione = itemLicenzaSoftware.data_prima_attivazione;
                servizioTrovato.anno_validita = itemLicenzaSoftware.data_scadenza.Year;
                servizioTrovato.data_scadenza = itemLicenzaSoftware.data_scadenza;
                servizioTrovato.attivo = itemLicenzaSoftware.attivo;
                // The administrative fields are not in the response, so they are filled with fixed
                // values: reseller "8", not suspended, no tolerance days and contract, deposit and
                // balance all true.
                servizioTrovato.rivenditore = "8";
                servizioTrovato.sospeso = false;
                servizioTrovato.versione_minima = "";
                servizioTrovato.giorni_tolleranza = 0;
                servizioTrovato.contratto = true;
                servizioTrovato.acconto = true;
                servizioTrovato.saldo = true;
                servizioTrovato.codice_crm = itemLicenzaSoftware.codice;
                servizioTrovato.info = itemLicenzaSoftware.info;
                servizioTrovato.configurazione = itemLicenzaSoftware.configurazione;
                servizioTrovato.cliente_id = itemLicenzaSoftware.cliente_id.ToString();
                servizioTrovato.nome = itemLicenzaSoftware.nome;

                foreach (var item in itemLicenzaSoftware.servizi)
                {
                    CServizioNonCondominiale sncInserire = null;
                    // Services are told apart by the string "vbox". Only that kind keeps its
                    // connection fields, in a CServizioVBOX.
                    if (item.servizio == "vbox")
                    {
                        // Validity runs from today to the last day of the current year. The
                        // service is active and not suspended unless scaduta is set, in which case
                        // it is inactive and suspended.
                        sncInserire = new CServizioVBOX()
                        {
                            id_vbox = item.id,
                            ip_db = item.ip_db,
                            nome_db = item.nome_db,
                            ip_samba = item.ip_samba,
                            samba = item.samba,
                            cloud = item.cloud,
                            configurata = item.configurata,
                            scaduta = item.scaduta,

                            codice_servizio = item.servizio,
                            attivo = !item.scaduta,
                            nome = item.servizio,
                            data_attivazione = DateTime.Today,
                            data_scadenza = new DateTime(DateTime.Today.Year, 12, 31),
                            anno_validita = DateTime.Today.Year,
                            sospeso = item.scaduta,
                            contratto = false,
                            acconto = false,
                            saldo = false,
                            rivenditore = "8"
                        };
                    }
                    else
                    {
                        // Other services get an open-ended validity from DateTime.MinValue to
                        // DateTime.MaxValue with anno_validita 0, so only scaduta decides whether
                        // they are active.
                        sncInserire = new CServizioNonCondominiale()
                        {
                            id = item.id.ToString(),
                            codice_servizio = item.servizio,

                            codice_crm = "",
                            prodotto_id = "",
                            versione_prodotto_id = "",
                            cliente_id = "",
                            data_attivazione = DateTime.MinValue,
                            anno_validita = 0,
                            data_scadenza = DateTime.MaxValue,
                            attivo = !item.scaduta,
                            bloccato = false,
                            info = null,
                            configurazione = null,
                            fattura_a_condominio = false,
                            assegnato = false,
                            nome = "",
                        };
                    }

                    servizioTrovato.servizi.Add(sncInserire);
                }

                foreach (var itemCondominio in itemLicenzaSoftware.condomini)
                {
                    // Condominiums are keyed by id within this license only. A repeated id keeps
                    // the first entry and drops the services of the later one.
                    var condominio = servizioTrovato.condomini.FirstOrDefault(x => x.condominio_id == itemCondominio.id.ToString());
                    if (condominio != null)
                        continue;

                    condominio = new CCondominio();
                    condominio.codice_fiscale = itemCondominio.codice_fiscale;
                    condominio.nome_condominio = itemCondominio.nome;
                    condominio.condominio_id = itemCondominio.id.ToString();

                    foreach (var itemServizioCondominio in itemCondominio.servizi)
                    {
                        // Per-condominium services are copied from the response, with numeric ids
                        // turned into strings and anno_validita taken from the expiry year.
                        var servizioCondominio = new CServizioCondominio()
                        {
                            condominio = condominio,
                            id = itemServizioCondominio.id.ToString(),
                            codice_servizio = itemServizioCondominio.codice_prodotto,
                            codice_crm = itemServizioCondominio.codice,
                            prodotto_id = itemServizioCondominio.prodotto_id.ToString(),
                            versione_prodotto_id = itemServizioCondominio.versione_prodotto_id.ToString(),
                            cliente_id = itemServizioCondominio.cliente_id.ToString(),
                            condominio_id = itemServizioCondominio.condominio_id.ToString(),
                            data_attivazione = itemServizioCondominio.data_prima_attivazione,
                            anno_validita = itemServizioCondominio.data_scadenza.Year,
                            data_scadenza = itemServizioCondominio.data_scadenza,

                            attivo = itemServizioCondominio.attivo,
                            bloccato = itemServizioCondominio.bloccato,
                            info = itemServizioCondominio.info,
                            configurazione = itemServizioCondominio.configurazione,
                            fattura_a_condominio = itemServizioCondominio.fatturazione_condominio,
                            assegnato = itemServizioCondominio.assegnato,
                            nome = itemServizioCondominio.nome,
                            cf_amministratore = ""
                        };

                        condominio.servizi_condomini.Add(servizioCondominio);
                    }
                    servizioTrovato.condomini.Add(condominio);
                }

                nuoviDatiLicenze.licenze_gestionali.Add(servizioTrovato);
            }

            //Per il momento l'unico gestionale attivabile è il GECO e il CARONTE

            var result = AttivaServiziQuiCondominio(nuoviDatiLicenze);
            // A failure in the GECO pass stops processing before the CAR pass and before anything
            // is saved.
            if (result.Failure) 
                return new CErrorResult<CDatiLicenzeServizi>(result.GetMessage());

            result = AttivaServiziQuiCondominioHub(nuoviDatiLicenze);
            if(result.Failure)
                return new CErrorResult<CDatiLicenzeServizi>(result.GetMessage());

            // Both the customer cache and the whole configuration are saved only when both passes
            // succeeded and the caller asked for caching.
            if (pSalvaCache)
            {
                pUtenteCliente.cliente.AggiornaCacheServizi(nuoviDatiLicenze);
                App.Configurazione.Save();
            }

            return new CSuccessResult<CDatiLicenzeServizi>(nuoviDatiLicenze);
        }
        catch (Exception eccez)
        {
            // Exceptions, including those from saving, are turned into an error result.
            return CUtility.CreaErroreDaEccezione<CDatiLicenzeServizi>(eccez, "", "", "ElaboraRispostaLicenze");
        }
    }
 

    /// <summary>
    /// Refreshes the license data from the server, then returns the customer's stored licenses
    /// rendered as positional text, keeping only the licenses of the chosen program. If the refresh
    /// fails, the stored data is rendered unfiltered and still reported as a success.
    /// </summary>
    public async Task<CResult<string>> GetServiziLicenzaPerGestionale(CUtenteCliente pUtenteCliente, TLauncher.Configurazione.CConfigurazioneGestionale pGestionale, bool pServizi, bool pCondomini, CancellationToken pCancellationToken)
    {
        CResult<string> rGetServiziLic = await GetServiziLicenza(pUtenteCliente, pServizi, pCondomini, pGestionale.VersioneEseguibile?.ToString() ?? "", pCancellationToken);
        //copia utente con licenzeServizi parziali ( solo del gestionale scelto )
        CDatiLicenzeServizi licWithModifiche = pUtenteCliente.cliente.licenzeServizi;
        if (rGetServiziLic.Failure)
            return new CSuccessResult<string>(licWithModifiche.ConversioneTracciatoPosizionalePerGartevia());

        CDatiLicenzeServizi datiLic = new CDatiLicenzeServizi()
        {
            codice_risposta = licWithModifiche.codice_risposta,
            ragione_sociale = licWithModifiche.ragione_sociale,
            situazione_contabile = licWithModifiche.situazione_contabile,
            id_societa = licWithModifiche.id_societa,
            licenze_gestionali = new List<CServizioGestionale>(licWithModifiche.licenze_gestionali)
        };

        //copio nel api cloud dati solo gestionale scelto
        string codiceServizioGest = pGestionale.Software.GetCodiceProdottoCrm();
        // A license is kept only if both its product code and its CRM code match the program. A
        // license with the right product code but another codice_crm is dropped.
        datiLic.licenze_gestionali = datiLic.licenze_gestionali.Where(item =>
                                                                           item.codice_servizio == codiceServizioGest &&
                                                                           item.codice_crm == pGestionale.LicenzaId
                                                                       ).ToList();

        return new CSuccessResult<string>(datiLic.ConversioneTracciatoPosizionalePerGartevia());
    }

    /// <summary>
    /// Downloads the customer's licenses and processes them with caching enabled. On success it
    /// returns an empty string, because the data is delivered only through the customer cache and
    /// the configuration save.
    /// </summary>
    public async Task<CResult<string>> GetServiziLicenza(CUtenteCliente pUtenteCliente, bool pServizi, bool pCondomini, string pVersione, CancellationToken pCancellationToken)
    {
        try
        {
            var apiClient = CreaIstanzaApi();
            // The request is sent as multipart form data against API version v2.
            apiClient.AlwaysMultiPartFormData = true;
            apiClient.ApiVersion = "v2"; //se ometto -> v1
            CDatiLicenzeServizi datiLicenzaEServizi = new CDatiLicenzeServizi();
            datiLicenzaEServizi.codice_risposta = 1;
            datiLicenzaEServizi.ragione_sociale = pUtenteCliente.cliente.nome;
            datiLicenzaEServizi.situazione_contabile = 0;
            datiLicenzaEServizi.id_societa = 11;

            apiClient.SetBearerTokenERefreshToken(pUtenteCliente.cliente.access_token, pUtenteCliente.cliente.refresh_token);

            // The request uses the customer's own tokens. An error outcome is returned with the
            // server's description.
            var risp = await apiClient.EseguiApiConParametri("licenze/mie_licenze", RestSharp.Method.Get, pCancellationToken);
            if (risp.Esito.IsErrore)
                return new CErrorResult<string>(risp.Esito.descrizione);

            // The raw content is deserialized here rather than by the client, because the response
            // is a bare JSON array of licenses.
            var datiLicenze = JsonConvert.DeserializeObject<List<CResCrmLicenzaGartevia>>(risp.Content);
            var result = this.ElaboraRispostaLicenze(pUtenteCliente, datiLicenze, true);
            if (result.Failure)
                return new CErrorResult<string>(result.GetMessage());

            return new CSuccessResult<string>(string.Empty);
        }
        catch (Exception eccez)
        {
            return CUtility.CreaErroreDaEccezione<string>(eccez, "", GetType().Name, "GetServiziLicenza");
        }
    }

    /// <summary>
    /// Registers a workstation for a license with the customer's tokens. It answers with
    /// pipe-delimited text that starts with "00", "00|OK" on success and "00|Errore inserimento" on
    /// any error.
    /// </summary>
    public async Task<CResult<string>> RegistraPostazione(CUtenteCliente pUtenteCliente, CRegistraPostazioneRequest pRequest, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();

        CReqRegistraPostazioneGartevia registraPostazioneRequest = new CReqRegistraPostazioneGartevia()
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
            versione_postgres = pRequest.versione_postgres
        };

        var cliente = pUtenteCliente.cliente;
        apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
        var risposta = await apiClient.EseguiApiRichiestaJson("quicondominio/postazione", RestSharp.Method.Post, registraPostazioneRequest, pCancellationToken);
        if (risposta.Esito.IsErrore)
            return new CErrorResult<string>($"00|Errore inserimento");

        return new CSuccessResult<string>("00|OK");
    }

    /// <summary>
    /// Reads the workstations registered for the given license id and converts the response into
    /// the format the management program expects. The error text starts with "00|" and includes the
    /// server's description.
    /// </summary>
    public async Task<CResult<string>> GetDatiLicenzaPostazioni(CUtenteCliente pUtenteCliente,CancellationToken pCancellationToken, string licenzaId)
    {
        var apiClient = this.CreaIstanzaApi(); 

        var cliente = pUtenteCliente.cliente;
        apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
        apiClient.AddParameter("licenza_id", licenzaId);

        var risposta = await apiClient.EseguiApiConParametri<CResGetDatiLicPostazioni>("quicondominio/postazioni", RestSharp.Method.Get, pCancellationToken);
        if (risposta.Esito.IsErrore)
            return new CErrorResult<string>($"00|Errore inserimento: " + risposta.Esito.descrizione);

        return new CSuccessResult<string>(risposta.GetRispostaAPISingola().ConvertiFormatoGestionale());

    }

    /// <summary>
    /// Loads the list of wrong tax codes from the local file cf_errati.json rather than from the
    /// server, and returns it as semicolon-separated text, which is also written to the log.
    /// </summary>
    public async Task<CResult<string>> GetCfErrati(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
    {
        var url = $"cf_errati.json";
        var rCaricaDati = await CaricaDatiDaJson<List<CCFErratiResponse>>(url);
        if (rCaricaDati.Failure)
            return new CErrorResult<string>(rCaricaDati.GetMessage());

        var rispostaCaricata = rCaricaDati.Data;
        var items = ConvertiListaCFErratiInCsv(rispostaCaricata);

        this._logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {items}");

        return new CSuccessResult<string>(items);
    }

    /// <summary>
    /// Loads the price list from the local file listino.json. It returns an "00|OK" line followed
    /// by one converted line per item, and logs the whole text.
    /// </summary>
    public async Task<CResult<string>> GetListinoMrDoc(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken)
    {
        var url = $"listino.json";
        var rCaricaDati = await CaricaDatiDaJson<List<CListinoResponse>>(url);
        if (rCaricaDati.Failure)
            return new CErrorResult<string>(rCaricaDati.GetMessage());

        var rispostaCaricata = rCaricaDati.Data;
        string risposta = "00|OK\n";
        foreach (var item in rispostaCaricata)
        {
            risposta += item.ConvertiFormatoGestionale() + Environment.NewLine;
        }

        this._logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {risposta}");

        return new CSuccessResult<string>(risposta);
    }

    /// <summary>
    /// Loads notices from the local file get_avvisi.json and returns them in the pipe-delimited
    /// notice format, which is also written to the log.
    /// </summary>
    public async Task<CResult<string>> GetElencoNotizieAvvisi(CUtenteCliente pUtenteCliente, CAvvisiElencoSwRequest pRequest, CancellationToken pCancellationToken)
    {
        var url = $"get_avvisi.json";
        var rCaricaDati = await CaricaDatiDaJson<List<CAvvisiResponse>>(url);
        if (rCaricaDati.Failure)
            return new CErrorResult<string>(rCaricaDati.GetMessage());

        var rispostaCaricata = rCaricaDati.Data;
        var items = ConvertiListaElencoAvvisiInFormatoGeco(rispostaCaricata);

        this._logger.LogMessage($"Risposta API {CUtility.GetFunzioneChiamante()}: {items}");

        return new CSuccessResult<string>(items);
    }

    public async Task<CResult<string>> AvvisiCompilaModuloRichiestaInfo(CUtenteCliente pUtenteCliente, CAvvisiInviaFileRequest pRequest, CancellationToken pCancellationToken)
    {
        await Task.CompletedTask;
        return new CSuccessResult<string>("");
    }

    public async Task<CResult<string>> AvvisiGetUrlInfoCompilate(CUtenteCliente pUtenteCliente, CAvvisiRichiestaInfoRequest pRequest, CancellationToken pCancellationToken)
    {
        try
        {
            await Task.CompletedTask;
            var filename = Path.GetFileName(pRequest.filename);

            return new CErrorResult<string>("Il sito con gli avvisi non è attualmente disponibile.");

        }
        catch (Exception eccez)
        {
            return CUtility.CreaErroreDaEccezione<string>(eccez, "", this.GetType().Name, "AvvisiGetUrlInfoCompilate");
        }
    }

    /// <summary>
    /// Reads the condominium list from the XML file in the request and posts it for the program's
    /// license. The endpoint depends on the software type: Geco uses quicondominio/condomini and
    /// every other type uses quicondominiohub/condomini.
    /// </summary>
    public async Task<CResult<string>> AggiornaCondomini(CUtenteCliente pUtenteCliente, CFileXmlCondominiRequest pRequest, TLauncher.Configurazione.CConfigurazioneGestionale pGestionale, CancellationToken pCancellationToken)
    {
        try
        {
            CAggiornaCondominiRequest condomini = XmlToClassConverter.ConvertXmlToRequest(pRequest.PercorsoFile);
            condomini.aggiorna = pRequest.Aggiorna;

            string id_sw = "";
            // The license id comes from the configuration for this customer and program. If it
            // cannot be found, nothing is sent.
            var resultIdSw = App.Configurazione.GetIdSw(pUtenteCliente.cliente, pGestionale);
            if (resultIdSw.Success)
            {
                id_sw = resultIdSw.Data;
            }
            else
            {
                return new CErrorResult<string>(resultIdSw.GetMessage());
            }

            string comando = pGestionale.Software.TipoSoftware == TLauncher.varie.tipiSoftware.EnumTipoSoftware.Geco ? "quicondominio/condomini" : "quicondominiohub/condomini";
            // int.Parse throws on a non-numeric id. The exception is caught below and returned as
            // an error result.
            condomini.licenza_id = int.Parse(id_sw);

            var apiClient = CreaIstanzaApi();
            var cliente = pUtenteCliente.cliente;
            apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
            var risposta = await apiClient.EseguiApiRichiestaJson<CAggiornaCondominiRequest>(comando, RestSharp.Method.Post, condomini, pCancellationToken);
            if (risposta.Esito.IsErrore)
                return new CErrorResult<string>(risposta.Esito.descrizione);

            return new CSuccessResult<string>("Tutti i condomini sono stati aggiornati/inseriti");
        }
        catch (Exception eccez)
        {
            return CUtility.CreaErroreDaEccezione<string>(eccez, "", this.GetType().Name, "AggiornaCondomini");
        }

    }

    public async Task<CResult<string>> GetUrlDettaglioNotiziaAvviso(CUtenteCliente pUtenteCliente, string pIdWeb, CancellationToken pCancellationToken)
    {
        await Task.CompletedTask;
        return new CSuccessResult<string>("");
    }

    /// <summary>
    /// Renders a semicolon-separated list with a header row. An empty list yields the header line
    /// alone. Each row holds the correct code, the wrong code and the error text, in that order.
    /// </summary>
    private static string ConvertiListaCFErratiInCsv(List<CCFErratiResponse> lista)
    {
        var csv = new System.Text.StringBuilder();

        // Intestazione        
        csv.AppendLine("CF Corretto;CF Errato;Errore");

        // Righe dati
        foreach (var item in lista)
        {
            csv.AppendLine($"{item.cf_corretto};{item.cf_errato};{item.errore}");
        }
        return csv.ToString();
    }

    /// <summary>
    /// Renders notices as an "OK" line followed by one line per notice with seven pipe-separated
    /// fields, the fourth always empty: id_web|dd-MM-yyyy HH:mm|title||tipo|flag|dd-MM-yyyy.
    /// </summary>
    private static string ConvertiListaElencoAvvisiInFormatoGeco(List<CAvvisiResponse> lista)
    {
        var items = new System.Text.StringBuilder();
        items.AppendLine("OK");
        foreach (var item in lista)
        {
            // A null title becomes empty text. in_evidenza gives "1" only when it is true, and "0"
            // when it is false or null.
            items.AppendLine($"{item.id_web}|{item.data.Formatta("dd-MM-yyyy HH:mm")}|{item.titolo ?? ""}||{item.tipo}|{(item.in_evidenza == true ? "1" : "0")}|{item.data_fine.Formatta("dd-MM-yyyy")}");
        }
        return items.ToString();
    }


    /// <summary>
    /// Loads a named JSON file through CApiClientRS.CaricaFileJsonDatiTest instead of the network.
    /// On failure the message is prefixed with the name of the calling function. On success the
    /// loaded result is returned unchanged.
    /// </summary>
    private async Task<CResult<T>> CaricaDatiDaJson<T>(string nomeFileJson) where T : class
    {
        var apiClient = CreaIstanzaApi();
        var rCaricaDati = await CApiClientRS.CaricaFileJsonDatiTest<T>(nomeFileJson);
        if (rCaricaDati.Failure)
            return new CErrorResult<T>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rCaricaDati.GetMessage()}");

        return rCaricaDati;

    }

    /// <summary>
    /// Fetches the profile with only an access token, no refresh token, and maps it to a
    /// CCoreAccount. A failure carries the call's message.
    /// </summary>
    public async Task<CResult<CCoreAccount>> getAccount(string pLogin, string pAccessToken)
    {
        var risposta = await GetUser(new CResCliente { access_token = pAccessToken }, CancellationToken.None);
        return risposta.IsSuccess ? new CSuccessResult<CCoreAccount>(CCoreAccount.Da(risposta.GetRispostaAPISingola())) : new CErrorResult<CCoreAccount>(risposta.GetMessage());
    }

    /// <summary>
    /// Posts the password-reset request to oauth/password_reset without authorization tokens. The
    /// result holds only success or failure.
    /// </summary>
    public async Task<CResult<bool>> RecuperoPassword(CReqRecuperoPassword pRequest, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();

        var rApi = await apiClient.EseguiApi<CReqRecuperoPassword, CResponseApiBase>("oauth/password_reset", RestSharp.Method.Post, pRequest, pCancellationToken);
        if (rApi.Esito.IsErrore)
            return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rApi.Esito.descrizione}");

        return new CSuccessResult<bool>(true);
    }

    /// <summary>
    /// Answers from the account's stored customers, without calling the server. It takes the first
    /// customer whose codiceLicenzaGeco matches the requested code and returns an error if there is
    /// none.
    /// </summary>
    public async Task<CResult<CResGetAnaCliCaronte>> GetAnaCli(CUtente pAccount, CMessaggioRichiestaAnaCliCaronte pRequest, CancellationToken pCancellationToken)
    {
        await Task.CompletedTask;


        var cliente = pAccount.listaClienti.FirstOrDefault(x => x.codiceLicenzaGeco == pRequest.codice);   
        if (cliente == null)
            return new CErrorResult<CResGetAnaCliCaronte>($"Cliente non trovato");

        return new CSuccessResult<CResGetAnaCliCaronte>(new CResGetAnaCliCaronte()
        {
            codice_licenza = cliente.codiceLicenzaGeco,
            password_licenza = cliente.passwordLicenzaGeco,
            id = cliente.id,
            ragione_sociale = cliente.nome,
            attivo = cliente.attivo,
            reseller_id = cliente.reseller_id,
        });

    }
    /// <summary>
    /// Maps every stored customer of the account to a CResGetAnaCliCaronte without calling the
    /// server. An empty or null name becomes "Non definito", and each entry carries the account
    /// login as email.
    /// </summary>
    public async Task<CResult<List<CResGetAnaCliCaronte>>> GetClientiCaronte(CUtente pAccount, CancellationToken pCancellationToken)
    {
        await Task.CompletedTask;

        return new CSuccessResult<List<CResGetAnaCliCaronte>>(pAccount.listaClienti.Select(c => new CResGetAnaCliCaronte()
        {
            codice_licenza = c.codiceLicenzaGeco,
            password_licenza = c.passwordLicenzaGeco,
            id = c.id,
            ragione_sociale = string.IsNullOrEmpty(c.nome) ? "Non definito" : c.nome,
            attivo = c.attivo,
            reseller_id = c.reseller_id,
            email = pAccount.Login
        }).ToList());

    }

    /// <summary>
    /// Checks the current user endpoint with the tokens of the active account in the configuration.
    /// The response content is discarded, so only success or failure is reported.
    /// </summary>
    public async Task<CResult<bool>> GetDettagliUtente( CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();

        var user = App.Configurazione.GestioneUtenti.AccountAttivo;

        var token = CGestioneUtenti.GetAccessToken(user);
        var refreshToken = CGestioneUtenti.GetRefreshToken(user);

        apiClient.SetBearerTokenERefreshToken(token, refreshToken);
        var rApi = await apiClient.EseguiApiConParametri("utente/utente_corrente", RestSharp.Method.Get, pCancellationToken);
        if (rApi.Esito.IsErrore)
            return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rApi.Esito.descrizione}");

        return new CSuccessResult<bool>(true);
    }
    /// <summary>
    /// Lists condominiums of the program's license from quicondominiohub/condomini. The license id
    /// comes from the license service stored for the user.
    /// </summary>
    public async Task<CResult<List<CCondominio>>> GetCondomini(CUtenteCliente pUtenteCliente, TLauncher.Configurazione.CConfigurazioneGestionale pGestionale, string pCodiceLicenza, string pPasswordLicenza, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();
        //se non ho già licenzeServizi caricate => errore

        var rServizio = pGestionale.GetServizioLicenzaSoftware(pUtenteCliente.utente);
        // If no license service is found for the program, the request is never sent.
        if (rServizio.Failure)
            return new CErrorResult<List<CCondominio>>(rServizio.GetMessage());

        // Tokens come from the first customer whose codiceLicenzaGeco matches pCodiceLicenza. With
        // no match, empty tokens are sent.
        var cliente = pUtenteCliente.utente.listaClienti.FirstOrDefault(x => x.codiceLicenzaGeco == pCodiceLicenza);
        string token = cliente == null ? "" : cliente.access_token;
        string refreshToken = cliente == null ? "" : cliente.refresh_token;

        apiClient.AddParameter("licenza_id", rServizio.Data.id);
        apiClient.SetBearerTokenERefreshToken(token, refreshToken);
        var rApi = await apiClient.EseguiApiConParametri("quicondominiohub/condomini", RestSharp.Method.Get, pCancellationToken);
        if (rApi.Esito.IsErrore)
            return new CErrorResult<List<CCondominio>>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rApi.Esito.descrizione}");

        // The response is deserialized as a bare JSON array, and each element is converted with
        // its own ToCondominio.
        var condominiGartevia = JsonConvert.DeserializeObject<List<CResGetCondominiGartevia_Condominio>>(rApi.Content);

        var ret = new List<CCondominio>();
        foreach (var condominio in condominiGartevia)
        {
            ret.Add(condominio.ToCondominio());
        }

        return new CSuccessResult<List<CCondominio>>(ret);
    }

    /// <summary>
    /// Reads the configuration state of a VBox by id and returns the deserialized response.
    /// </summary>
    internal async Task<CResult<CResStatoVBox>> GetStatoVBox(CUtenteCliente pUtenteCliente, string IdVBox, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();

        var cliente = pUtenteCliente.cliente;
        apiClient.AddParameter("id", IdVBox);
        apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
        var rApi = await apiClient.EseguiApiConParametri("servizi/vbox/configurata", RestSharp.Method.Get, pCancellationToken);
        if (rApi.Esito.IsErrore)
            return new CErrorResult<CResStatoVBox>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rApi.Esito.descrizione}");

        var rispostaApi = JsonConvert.DeserializeObject<CResStatoVBox>(rApi.Content);

        return new CSuccessResult<CResStatoVBox>(rispostaApi);
    }

    /// <summary>
    /// Sets the configuration state of a VBox with a PUT to the same path that GetStatoVBox reads
    /// with GET. The state travels in the request body, not as a query parameter.
    /// </summary>
    internal async Task<CResult<bool>> SetStatoVBox(CUtenteCliente pUtenteCliente, int IdVBox, string pStato, CancellationToken pCancellationToken)
    {
        var apiClient = CreaIstanzaApi();

        var cliente = pUtenteCliente.cliente;
        CReqSetStatoVBox reqSetStatoVBox = new CReqSetStatoVBox() { id = IdVBox, configurata = pStato };
        apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
        var rApi = await apiClient.EseguiApi<CReqSetStatoVBox, CResponseApiBase>("servizi/vbox/configurata", RestSharp.Method.Put, reqSetStatoVBox, pCancellationToken);
        if (rApi.Esito.IsErrore)
            return new CErrorResult<bool>($"Errore durante {CUtility.GetFunzioneChiamante()} : {rApi.Esito.descrizione}");

        return new CSuccessResult<bool>(true);
    }

    #region Classe di utilità
    /// <summary>
    /// Reads a CAggiornaCondominiRequest from an XML file with XmlSerializer. The using block
    /// closes the file even when deserialization throws, and the exception then reaches the caller.
    /// </summary>
    private static class XmlToClassConverter
    {
        public static CAggiornaCondominiRequest ConvertXmlToRequest(string xmlFilePath)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CAggiornaCondominiRequest));

            using (var reader = new StreamReader(xmlFilePath))
            {
                return (CAggiornaCondominiRequest)serializer.Deserialize(reader);
            }
        }
          
    }
    #endregion

}
