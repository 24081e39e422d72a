using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using TLauncher.API.moduli.pago_pa.richieste;
using TLauncher.API.moduli.pago_pa.risposte;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.API.moduli.pago_pa
{
    public class CApiServerPagoPA : CApiServer, IApiPagoPA
    {
        /// <summary>
        /// The base client is built with route version "v2" and the header name that carries the
        /// API key; the staging flag is not read here.
        /// </summary>
        public CApiServerPagoPA(string pUrlAmbiente, bool pAmbienteStaging = false) : base(pUrlAmbiente, "v2", "YOUR_API_KEY", "X-API-KEY-BRAND")
        {
        }

        #region API

        /// <summary>
        /// Esegue l'invio dell'insieme di disposizioni sottostanti - flusso - , contraddistinto da identificativo e riferito all'utenza di riferimento.
        /// La richiesta non genera nessuna stampa eventuale né per l'utenza stessa né per il suo delegante.NB 
        /// La richiesta 'invio-flusso' non è bloccante, il processo di creazione dei flussi di posizioni debitorie richiede del tempo, l'esito viene restituito tramite
        /// invocazione callback successivamente all'operazione. Il corpo della risposta, se presente, non ha nessuna informazione di rilievo.
        /// </summary>
        public async Task<CRisultatoApi<CResInvioFlusso>> InvioFlusso(CUtenteCliente pUtenteCliente, CReqInvioFlusso pRequest, CancellationToken pCancellationToken)
        {
            CRisultatoApi<CResInvioFlusso> result = new ();

            // Every call builds a new client instance, so parameters added for one request do not
            // carry over to the next.
            CApiClientRS service = CreaIstanzaApi();

            return await service.EseguiApi<CReqInvioFlusso, CResInvioFlusso>("flusso", Method.Post, pRequest, pCancellationToken);
        }
    
        
        /// <summary>
        /// Gets the status of positions, chosen either by a list of position identifiers or by a
        /// whole batch code.
        /// </summary>
        public async Task<CRisultatoApi<CStatoDisposizione>> GetStatoFlussoPosizioni(CUtenteCliente pUtenteCliente, CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken)
        {
           
            // Note 1
            // Sebbene sia possibile indicare un flusso o un elenco di pdd la
            // rotta cambia. La documentazione è imprecisa al riguardo per
            // cui è migliore ottemperare una bassa convenzione.

            CApiClientRS service = CreaIstanzaApi();

            // A non-empty identifier list wins: the request goes as a POST body and the batch code
            // is ignored. With an empty list, only the key and batch code are sent as query
            // parameters of a GET.
            if (pRequest.flusso.identificativiPd.Count > 0)
            {
                return await service.EseguiApi<CReqGetStatoPosDeb, CStatoDisposizione>("posizioni-debitorie/esiti", Method.Post, pRequest, pCancellationToken);
            }
            else
            {
                service.AddParameter("chiave", pRequest.chiave, ParameterType.GetOrPost);
                service.AddParameter("codiceFlusso", pRequest.flusso.codiceFlusso, ParameterType.GetOrPost);
                return await service.EseguiApiConParametri<CStatoDisposizione>("flusso/esiti", Method.Get, pCancellationToken);
            }
        }

        /// <summary>
        /// Returns the outcomes that changed after the given date; the date string is passed to the
        /// service unchanged.
        /// </summary>
        public async Task<CRisultatoApi<CStatoDisposizione>> GetEsitiAggiornati(CUtenteCliente pUtenteCliente, CReqEsitiAggiornati pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();

            service.AddParameter("chiave", pRequest.chiave, ParameterType.GetOrPost);
            service.AddParameter("dataUltimaRichiesta", pRequest.dataUltimaRichiesta, ParameterType.GetOrPost);
            return await service.EseguiApiConParametri<CStatoDisposizione>("posizioni-debitorie/esiti-aggiornati", Method.Get, pCancellationToken);
        }

        /// <summary>
        /// The response body is written as a file at the given zip path rather than deserialized,
        /// so the typed result carries only the base fields.
        /// </summary>
        public async Task<CRisultatoApi<CResponseApiBase>> DownloadPdfDisposizioni(CUtenteCliente pUtenteCliente, CReqDownloadPdf pRequest, string pPercorsoFileZip, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();
            return await service.EseguiApiDownloadFile("posizioni-debitorie/pdf", Method.Post, pRequest, pPercorsoFileZip, pCancellationToken);
        }

        /// <summary>
        /// Deletion follows the same rule as the status query: a non-empty identifier list deletes
        /// those positions, otherwise the whole batch named by the code is deleted.
        /// </summary>
        public async Task<CRisultatoApi<CResEliminaFlusso>> EliminaPosizioniDebitorie(CUtenteCliente pUtenteCliente, CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken)
        {
            /*
             * Rimozione di un'offerta di pagamento permette di eliminare una o più posizioni debitorie su PagoPA.
             * L'applicativo dovrà utilizzare i metodi DELETE sensibilmente alla tipologia di cancellazione che si vuole effettuare:
             * DELETE /posizioni-debitorie  per la cancellazione delle offerte di pagameto per codice posizione debitoria
             * DELETE /flusso per la cancellazione delle offerte di pagamento per codice flusso
             */


            CApiClientRS service = CreaIstanzaApi();

            if (pRequest.flusso.identificativiPd.Count > 0)
            {
                return await service.EseguiApi<CReqGetStatoPosDeb, CResEliminaFlusso>("posizioni-debitorie", Method.Delete, pRequest, pCancellationToken);
            }
            else
            {
                service.AddParameter("codiceFlusso", pRequest.flusso.codiceFlusso, ParameterType.GetOrPost);
                service.AddParameter("chiave", pRequest.chiave, ParameterType.GetOrPost);

                return await service.EseguiApiConParametri<CResEliminaFlusso>("flusso", Method.Delete, pCancellationToken);
            }
        }

        public async Task<CRisultatoApi<CResGetFlussiStato>> FlussiStato(
            CUtenteCliente pUtenteCliente, 
            CReqGetFlussiStato pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();

            return await service.EseguiApi<CReqGetFlussiStato, CResGetFlussiStato>("flussi/stato", 
                Method.Post, pRequest, pCancellationToken);
        }

        /// <summary>
        /// The batch id goes both as a query parameter and inside the PATCH body.
        /// </summary>
        public async Task<CRisultatoApi<CResConfermaFlusso>> ConfermaInvioFlusso(CUtenteCliente pUtenteCliente, CReqConfermaFlusso pRequest, CancellationToken pCancellationToken)
        {
            /* Note:
             * CONFIRM
             * Il client api chiama la rotta flusso/conferma fornendo il fingerprint ricevuto dalla precedente API /invio-flusso.
             * A questo punto le posizioni debitorie vengono elaborate e resi disponibili per il pagamento in pagoPA.
             * 
             *  Può essere opportuno interrogare lo stato del flusso tramite /flussi/stato per attendere che le posizioni debitorie siano elaborate.
             *   (es. campo 'codice' nella risposta di flussi/stato in stato CREATED o CREATION_ERROR)
             */

            CApiClientRS service = CreaIstanzaApi();

            service.AddParameter("idFlusso", pRequest.idFlusso, ParameterType.GetOrPost);

            return await service.EseguiApi<CReqConfermaFlusso, CResConfermaFlusso>("flusso/conferma", Method.Patch , pRequest, pCancellationToken);
        }

        /// <summary>
        /// The flow of a condominium, looked up by the creditor's tax code, the reference year and the
        /// condominium's code; the reply lists the state of each of its positions.
        /// </summary>
        public async Task<CRisultatoApi<CResInfoFlussoPagoPA>> InfoFlusso(CUtenteCliente pUtenteCliente, CReqInfoFlussoPagoPA pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();
            return await service.EseguiApi<CReqInfoFlussoPagoPA, CResInfoFlussoPagoPA>("flusso/info", Method.Post, pRequest, pCancellationToken);
        }

        /// <summary>
        /// The notice of one position, by its sanitised client id: addresses of the notice and of the payment slip,
        /// and the amount.
        /// </summary>
        public async Task<CRisultatoApi<CResInfoStampaAvvisoPagoPA>> InfoStampaAvviso(CUtenteCliente pUtenteCliente, CReqInfoStampaAvvisoPagoPA pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();
            return await service.EseguiApi<CReqInfoStampaAvvisoPagoPA, CResInfoStampaAvvisoPagoPA>("posizioni-debitorie/avviso", Method.Post, pRequest, pCancellationToken);
        }

        /// <summary>
        /// The payment state of one position of a condominium's flow.
        /// </summary>
        public async Task<CRisultatoApi<CResInfoPagamentoPagoPA>> InfoPagamento(CUtenteCliente pUtenteCliente, CReqInfoPagamentoPagoPA pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS service = CreaIstanzaApi();
            return await service.EseguiApi<CReqInfoPagamentoPagoPA, CResInfoPagamentoPagoPA>("posizioni-debitorie/pagamento", Method.Post, pRequest, pCancellationToken);
        }

        #endregion

        /// <summary>
        /// Every error reply is reported as a negative outcome with no typed error code; only the
        /// text fields differ.
        /// </summary>
        protected override CEsitoOperazione InterpretaRispostaErrori(RestResponse response)
        {
            // Note
            // Attenzione se nel flusso di richiesta-risposta viene introdotto
            // un messaggio di stato prima del corpo della risposta.
            //
            // Risulta complesso discriminare la tipologia nella deserializzazione se
            // il messaggio di stato è anteposto, occorre utilizzare specifiche oppure
            // forzare il campo status nel modello del tipo di risposta.

            CEsitoOperazione result = base.InterpretaRispostaErrori(response);

            // Note
            // Questo passaggio è necessario poiché interpretare la risposta
            // di un servizio API come esito o risposta di errore in
            // atto è questione complessa.

            CResult<CResGenericErrorPagoPa> tryDoubleSerializzazione = CApiClientRS.Deserializza<CResGenericErrorPagoPa>(response.Content!);
            // If the body is not in the service's error shape, the description falls back to the
            // resource and HTTP status, and the raw content is logged.
            if(tryDoubleSerializzazione.Failure)
            {
                result.codiceErrore = TipoErroreEnum.NessunErrore;
                result.esito = EsitoOperazioneEnum.EsitoNegativo;
                result.descrizione = $"Errore restituito dalla chiamata API: {response.Request.Resource} - {response.StatusCode}";

                _logger.LogError($"{result.descrizione} (response content: {response.Content} - errore nella deserializzazione in {nameof(CResGenericErrorPagoPa)} dettaglio errore: {tryDoubleSerializzazione.GetMessage()})");

                return result;
            }

            CResGenericErrorPagoPa risultatoErrore = tryDoubleSerializzazione.Data;

            result.esito = EsitoOperazioneEnum.EsitoNegativo;
            result.codiceErrore = TipoErroreEnum.NessunErrore;
            result.CodiceErroreString = risultatoErrore.codice;
            result.descrizione = risultatoErrore.descrizione;

            // The separator is added only when a description exists, so an empty description gives
            // "Dettagli: ..." with no leading dash.
            string separatoreTesto = string.IsNullOrEmpty(result.descrizione) ? "" : " - ";

            // A JSON null detail and a missing detail are handled the same way: nothing is
            // appended.
            if(risultatoErrore.dettagli != null)
            {
                if (!risultatoErrore.dettagli.Type.Equals(JTokenType.Null))
                {
                    string dettagliString = "";

                    if(risultatoErrore.dettagli.Type == JTokenType.Array)
                    {
                        // Array items are joined with "; ", each as compact JSON, so two objects
                        // give "{...}; {...}".
                        dettagliString = string.Join("; ", risultatoErrore.dettagli.Select(x => x.ToString(Formatting.None)));
                    }
                    else if(risultatoErrore.dettagli.Type == JTokenType.Object)
                    {
                        dettagliString = risultatoErrore.dettagli.ToString(Formatting.None);
                    }
                    else if(risultatoErrore.dettagli.Type == JTokenType.String)
                    {
                        // Reading a string token directly yields its text without the JSON quotes.
                        dettagliString = risultatoErrore.dettagli.ToString();
                    }
                    else
                    {
                        dettagliString = risultatoErrore.dettagli.ToString();
                    }

                    result.descrizione = result.descrizione + separatoreTesto + $"Dettagli: {dettagliString}";
                }
            }

            return result;
        }
    }
}
