/*
 * Sends condominium privacy data to remote APIs in two ways. The older way uploads a file to a PHP
 * parser on the CRM server. The newer way sends one JSON PUT per condominium to a separate
 * endpoint set. InviaDatiPrivacyNew processes the condominiums in order, records one sub-outcome
 * per item keyed by tax code, and keeps going after failures. The override of
 * InterpretaRispostaErrori turns a JSON error body with codice, descrizione and dettagli into the
 * outcome's code and text. When that body cannot be read, it falls back to a message built from
 * the resource and the status code.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using TLauncher.API;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.Applicazione.API.moduli.privacy
{
    /// <summary>
    /// Api server dedicata alla gestione API del prodotto privacy.
    /// </summary>
    class CApiServerPrivacyDalriNixLab : CApiServer, IApiPrivacy
    {
        public CApiServerPrivacyDalriNixLab() : base(TLauncher.CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm, "", "", "")
        {
        }

        /// <summary>
        /// Points a client at the newer endpoint set with its own API key and header name; it runs
        /// on each fresh client just before the call.
        /// </summary>
        private static void ImpostaUrlNuoviEndpoints(TLauncher.varie.CApiClientRS pApi)
        {
            pApi.BaseUrl = "https://apiprivacy.example/v2";
            pApi.ApiKey = "<PRIVACY_API_KEY>";
            pApi.ApiKeyHeaderName = "X-API-KEY-BRAND";
        }

        /// <summary>
        /// Vecchia modalita di upload dei file
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public async Task<CResult<string>> InviaDatiPrivacy(CUtenteCliente pUtenteCliente, CInviaDatiPrivacyRequest pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS api = this.CreaIstanzaApi();
            // Credentials travel escaped in the query string, and a null code or password becomes
            // an empty value.
            string Resource = "servizi/privacy/script/parser.php?" +
                              "cod_cliente=" + Uri.EscapeDataString(pUtenteCliente.cliente.codiceLicenzaGeco ?? "") + "&" +
                              "password=" + Uri.EscapeDataString(pUtenteCliente.cliente.passwordLicenzaGeco ?? "");

            var r = await api.EseguiApiUploadFile(Resource, RestSharp.Method.Post, pRequest.PercorsoFile, pCancellationToken);
            // A failed result is returned as is; on success only the reply data is wrapped in a
            // new success result.
            if (r.Failure)
                return r;

            return new CSuccessResult<string>(r.Data);
        }

        /// <summary>
        /// Nuova modalita di upload dei file:
        ///  invio delle informazioni dei comdomini come stringhe di parametri.
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public async Task<global::MessaggiTrayGeco.Privacy.CMsgResInviaDatiPrivacy> InviaDatiPrivacyNew(CUtenteCliente pUtenteCliente,
                global::MessaggiTrayGeco.Privacy.CMsgReqInviaDatiPrivacy msgRichiesta,
                CancellationToken pCancellationToken)
        {
            // The overall outcome starts as Ok and gathers one sub-outcome per condominium, each
            // added with the flag true.
            var msgOK = "Dati privacy aggiornati con successo.";
            var msgRisposta = new global::MessaggiTrayGeco.Privacy.CMsgResInviaDatiPrivacy();
            msgRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, msgOK);

            // A null request or an empty list returns an error before any call is made.
            if (msgRichiesta == null)
            {
                msgRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, "La request è vuota");
                return msgRisposta;
            }
            if (msgRichiesta.Condomini == null || msgRichiesta.Condomini.Count == 0)
            {
                msgRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Non sono stati forniti condomini da elaborare");
                return msgRisposta;
            }

            foreach (var condominio in msgRichiesta.Condomini)
            {
                try
                {
                    // Each condominium gets its own client, so no settings carry over between
                    // items.
                    CApiClientRS api = this.CreaIstanzaApi();
                    ImpostaUrlNuoviEndpoints(api);
                    // Sends the condominium as a JSON body to "condomini/" followed by its tax
                    // code.
                    CRisultatoApi<CResponseApiBase> apiRisposta = await api.EseguiApiRichiestaJson("condomini/" + condominio.codiceFiscale, RestSharp.Method.Put, condominio, pCancellationToken);
                    if (apiRisposta.Failure)
                    {
                        string messaggioErrore = "Errore durante la chiamata Api per l'invio dei dati del condominio " + condominio.codiceFiscale;

                        // Maps the HTTP status to an explanatory suffix; 422 is matched by its
                        // numeric value, and any other status appends the client's description and
                        // the raw body.
                        switch (apiRisposta.HttpStatusCode)
                        {
                            case System.Net.HttpStatusCode.Unauthorized:
                                messaggioErrore += ": API key mancante o non valida.";
                                break;
                            case System.Net.HttpStatusCode.Conflict:
                                messaggioErrore += ": Conflitto nei dati, ad esempio codice fiscale già presente.";
                                break;
                            case (System.Net.HttpStatusCode)422: // UnprocessableEntity, not named in .NET Framework
                            messaggioErrore += ": Errore durante la generazione del PDF.";
                            break;
                        case System.Net.HttpStatusCode.InternalServerError:
                            messaggioErrore += ": Errore interno del server.";
                            break;
                        case System.Net.HttpStatusCode.ServiceUnavailable:
                            messaggioErrore += ": Errore nella comunicazione con il micro-servizio PDF.";
                            break;
                        default:
                            messaggioErrore += ": Errore " + apiRisposta.Esito.descrizione + " " + apiRisposta.Content;
                            break;
                    }

                    // The error sub-outcome is tagged with the tax code, and the loop moves on to
                    // the next condominium.
                    var sottoEsito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, messaggioErrore); 
                    sottoEsito.identificativo = condominio.codiceFiscale;
                    msgRisposta.Esito.AggiungiSottoEsito(sottoEsito, true);
                    continue;
                }
                    // Success is recorded per item as the tax code followed by the success
                    // message.
                    var sottoEsitoOK = new CEsitoOperazione(EsitoOperazioneEnum.Ok, condominio.codiceFiscale + ": " + msgOK);
                sottoEsitoOK.identificativo = condominio.codiceFiscale;
                msgRisposta.Esito.AggiungiSottoEsito(sottoEsitoOK, true);
            }
            catch (Exception ex)
            {
                // An unexpected exception for one condominium is recorded as an error sub-outcome
                // without an identificativo, and the loop continues.
                msgRisposta.Esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Errore imprevisto durante la chiamata Api per l'invio dei dati del condominio " + condominio.codiceFiscale + ": " + ex.Message), true);
            }
        }

            // If the final outcome is no longer Ok, its description becomes a summary such as
            // "Invio completato con Errore".
            if (!msgRisposta.Esito.IsOk)
            {
                msgRisposta.Esito.descrizione = "Invio completato con " + msgRisposta.Esito.esito;
            }

            return msgRisposta;
        }

        /// <summary>
        /// Starts from the base interpretation, then overwrites it with the fields of the privacy
        /// API's JSON error body.
        /// </summary>
        protected override CEsitoOperazione InterpretaRispostaErrori(RestSharp.RestResponse response)
        {
            var esito = base.InterpretaRispostaErrori(response);

            // Reads the body as CErrorResponsePrivacy.
            var esitoDeserializza = CApiClientRS.Deserializza<CErrorResponsePrivacy>(response.Content);
            if (esitoDeserializza.Failure)
            {
                // When the body cannot be read, it returns a generic error naming the resource and
                // status code and logs the raw body and the parsing error.
                esito.codiceErrore = TipoErroreEnum.NonErrore;
                esito.esito = EsitoOperazioneEnum.Errore;
                esito.descrizione = $"Errore restituito dalla chiamata API: {response.Request.Resource} - {response.StatusCode}";
                _logger.LogError(esito.descrizione + $" (response content: {response.Content} - errore nella deserializzazione in {nameof(CErrorResponsePrivacy)} dettaglio errore: {esitoDeserializza.GetMessage()})");
                return esito;
            }
            var errorResponse = esitoDeserializza.Data;

            esito.esito = EsitoOperazioneEnum.Errore;
            esito.codiceErrore = TipoErroreEnum.NonErrore;
            esito.CodiceErroreString = errorResponse.codice;
            esito.descrizione = errorResponse.descrizione;

            // The " - " separator is used only when the description is non-empty. Each detail adds
            // its loc path joined by dots, for example "Dati non validi - Dettagli:
            // body.indirizzo".
            var sep = string.IsNullOrEmpty(esito.descrizione) ? "" : " - ";
            if (errorResponse.dettagli != null && errorResponse.dettagli.Count > 0)
            {
                foreach (var errorDetails in errorResponse.dettagli)
                {
                    var campo = string.Join(".", errorDetails.loc);
                    esito.descrizione += $"{sep}Dettagli: {campo}";
                }
            }

            return esito;
        }

        #region CErrorResponsePrivacy
        /// <summary>
        /// Shape of the error body: a code, a description and an optional list of details.
        /// </summary>
        private class CErrorResponsePrivacy : CResponseApiBase
        {
            public string codice { get; set; }
            public string descrizione { get; set; }
            public List<CErrorDetailsPrivacy> dettagli { get; set; }
        }
        
        /// <summary>
        /// A single detail entry; only loc is read, to name the offending field.
        /// </summary>
        private class CErrorDetailsPrivacy
        {
            public string type { get; set; }
            public List<Object> loc { get; set; }
            public string msg { get; set; }
            public object input { get; set; }
        }
        #endregion
    }
}
