/*
 * Answers postal-dispatch queries by building a Postalizzazione.CPostalizzatore from the license
 * data carried in each request and forwarding the query to it. Both public methods follow the same
 * path. IstanziaPostalizzatoreDaRequest configures the postalizzatore, then the flow list or a
 * single flow is fetched asynchronously. On success the returned data is serialized to JSON in
 * datoAggiuntivo, and the postalizzatore's session data is copied into the response. Incoming
 * session data arrives through Licenza.SessionData. Failures and exceptions are returned as
 * outcomes instead of propagating.
 */
using System.Text.Json;
using MessaggiTrayGeco;
using TLauncher.GestioneAccount;
using TLauncher.Varie.Logging;
using TLauncher.varie.tipiSoftware;
using DalriNixCommon;

namespace TLauncher.Applicazione.API.moduli.postalizzazione
{
    class CApiPostalizzazione : IApiPostalizzazione
    {
        /// <summary>
        /// The logger is named after the runtime type and is also handed to every postalizzatore
        /// through DalriNixLoggerAdapter.
        /// </summary>
        protected readonly CLoggerHelper _logger;

        /// <summary>
        /// Fetches the application context singleton on every access.
        /// </summary>
        private static TLauncher.CContestoApplicazione App => TLauncher.CContestoApplicazione.GetInstance();

        public CApiPostalizzazione()
        {
            _logger = new CLoggerHelper(App, GetType().Name);
        }

        /// <summary>
        /// Queries the flows filtered by the request's Dal, Al, StatoInvio, TipoCanale and
        /// CodiceFiscaleCondominio.
        /// </summary>
        public async Task<CMsgRispostaFlussi> ChiediStato(CUtenteCliente pUtenteCliente, CMsgGetFlussi pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken)
        {
            CMsgRispostaFlussi risposta = new CMsgRispostaFlussi();
            try
            {
                // Istanzia postaliazzatore e verifica presenza licenza
                CEsitoOperazione<Postalizzazione.CPostalizzatore> esitoIstanziaPostalizzatore = IstanziaPostalizzatoreDaRequest(pRequest);
                if (esitoIstanziaPostalizzatore.IsErrore)
                {
                    risposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Errore nell'istanziare il postalizzatore: " + esitoIstanziaPostalizzatore.descrizione);
                    return risposta;
                }
                Postalizzazione.CPostalizzatore postalizzatore = esitoIstanziaPostalizzatore.GetdatoAggiuntivoTipizzato();

                // Chiama stato flussi
                var esito = await postalizzatore.GetFlussiAsync(pRequest.Dal, pRequest.Al, pRequest.StatoInvio, pRequest.TipoCanale, pRequest.CodiceFiscaleCondominio);
                // On a remote error it returns a new response that carries only that outcome, with
                // no session data.
                if (esito.IsErrore)
                {
                    var rispostaErrore = new CMsgRispostaFlussi();
                    rispostaErrore.Esito = esito;
                    return rispostaErrore;
                }
                risposta.Esito = esito;
                // Replaces the payload object with its JSON string; the right side is evaluated
                // first, so the original object is the one serialized.
                risposta.Esito.datoAggiuntivo = JsonSerializer.Serialize(esito.datoAggiuntivo);  // Passa l'oggetto originale dei flussi serializzato
                risposta.SessionData = postalizzatore.GetSessionData();  // Aggiorna il session data
            }
            catch (Exception ex)
            {
                // Any exception, from configuration or from the remote call, is stored in the
                // response's outcome.
                risposta.Esito.AssegnaEsitoDaEccezione(ex);
            }

            return risposta;
        }

        /// <summary>
        /// Fetches the details of the single flow named by IdInvio, following the same steps as
        /// ChiediStato.
        /// </summary>
        public async Task<CMsgRispostaDettaglioFlusso> GetDettagliFlusso(CUtenteCliente pUtenteCliente, CMsgGetDettagliFlusso pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken)
        {
            CMsgRispostaDettaglioFlusso risposta = new CMsgRispostaDettaglioFlusso();
            try
            {
                // Istanzia postaliazzatore e verifica presenza licenza
                CEsitoOperazione<Postalizzazione.CPostalizzatore> esitoIstanziaPostalizzatore = IstanziaPostalizzatoreDaRequest(pRequest);
                if (esitoIstanziaPostalizzatore.IsErrore)
                {
                    risposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Errore nell'istanziare il postalizzatore: " + esitoIstanziaPostalizzatore.descrizione);
                    return risposta;
                }
                Postalizzazione.CPostalizzatore postalizzatore = esitoIstanziaPostalizzatore.GetdatoAggiuntivoTipizzato();

                var esito = await postalizzatore.GetFlussoAsync(pRequest.IdInvio);
                if (esito.IsErrore)
                {
                    var rispostaErrore = new CMsgRispostaDettaglioFlusso();
                    rispostaErrore.Esito = esito;
                    return rispostaErrore;
                }
                risposta.Esito = esito;
                risposta.SessionData = postalizzatore.GetSessionData();  // Aggiorna il session data
                risposta.Esito.datoAggiuntivo = JsonSerializer.Serialize(esito.datoAggiuntivo);  // Passa l'oggetto originale dei dettagli serializzato
            }
            catch (Exception ex)
            {
                risposta.Esito.AssegnaEsitoDaEccezione(ex);
            }

            return risposta;
        }

        /// <summary>
        /// Istanzia un nuovo postalizzatore dai dati contenuti nella richiesta.
        /// Restituisce il postalizzatore in result.datoAggiuntivo
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        private CEsitoOperazione<Postalizzazione.CPostalizzatore> IstanziaPostalizzatoreDaRequest(CMsgRicBase pRequest)
        {
            // The outcome starts as Ok and changes only on a missing license, a failed
            // configuration or an exception.
            CEsitoOperazione<Postalizzazione.CPostalizzatore> Esito = new CEsitoOperazione<Postalizzazione.CPostalizzatore>(EsitoOperazioneEnum.Ok, TipoErroreEnum.NonErrore, "Istanzia postalizzatore da request");

            try
            {
                // Without a license, no configuration is attempted.
                if (pRequest.Licenza == null)
                {
                    Esito.esito = EsitoOperazioneEnum.Errore;
                    Esito.descrizione = "La request non contiene la licenza necessaria per effettuare l'operazione";
                    return Esito;
                }

                // Picks the postalizzatore type from TipoPostalizzatore and passes the license's
                // API key, application name, username and password, XML prefix, test-environment
                // flag and prior session data.
                var esitoConfigura = Postalizzazione.CPostalizzatore.ConfiguraPostalizzatore(pRequest.Licenza.TipoPostalizzatore, new Postalizzazione.CParametriPostalizzatore()
                {
                    ApiKey = pRequest.Licenza.ApiKey,
                    NomeApplicativo = pRequest.Licenza.NomeApplicativo,
                    Licenza = new Postalizzazione.Licenze.CLicenzaServizioPostalizzazione() { Username = pRequest.Licenza.Utente, Password = pRequest.Licenza.Password },
                    PrefissoXml = pRequest.Licenza.PrefissoXml,
                    Logger = new TLauncher.Varie.Logging.DalriNixLoggerAdapter(_logger),
                    AmbienteTest = pRequest.Licenza.AmbienteTest,
                    SessionData = pRequest.Licenza.SessionData
                });

                // Copies the configuration's non-Ok outcome as is.
                if (!esitoConfigura.IsOk)
                {
                    Esito.AssegnaEsitoDaAltraOperazione(esitoConfigura);
                    return Esito;
                }

                // Callers read the configured instance back with GetdatoAggiuntivoTipizzato.
                Postalizzazione.CPostalizzatore postalizzatore = esitoConfigura.datoAggiuntivo as Postalizzazione.CPostalizzatore;
                Esito.datoAggiuntivo = postalizzatore;
            }
            catch (Exception ex)
            {
                Esito.AssegnaEsitoDaEccezione(ex);
            }
            return Esito;
        }
    }
}
