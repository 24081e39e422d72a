/*
 * Sends privacy data for the Gartevia brand to the CRM server. InviaDatiPrivacy first turns the
 * file at the request path into one request per condominium. It then posts each one as JSON
 * through its own client carrying the customer's bearer and refresh tokens, and folds the failures
 * into a single legacy-format reply string. A conversion failure stops everything before any call
 * is made. The message-based entry point answers with an Errore outcome and makes no request.
 */
using MessaggiTrayGeco;
using MessaggiTrayGeco.Privacy;
using System.Data;
using System.Data.Common;
using TLauncher;
using TLauncher.API;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.varie;

using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.Varie.UtilityTracciatiVecchioCrm;

using DalriNixCommon;
using RestSharp;
using Newtonsoft.Json;



namespace TLauncher.Applicazione.API.moduli.privacy
{
    internal class CApiServerPrivacyGartevia : CApiServer, IApiPrivacy
    {
        /// <summary>
        /// Points at the CRM API URL from the environment configuration; the other three base
        /// arguments are passed empty.
        /// </summary>
        public CApiServerPrivacyGartevia() :
            base(
                CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm,
                "",
                "",
                ""
            )
        {
        }



        public async Task<CResult<string>> InviaDatiPrivacy(CUtenteCliente pUtenteCliente, CInviaDatiPrivacyRequest pRequest, System.Threading.CancellationToken pCancellationToken)
        {
            var risultatoConversioneTracciato = CUtilityVecchioCrm.ConvertiFilePrivacy(pRequest.PercorsoFile);
            if (risultatoConversioneTracciato.Failure)
            {
                // A conversion error becomes an error result wrapping the legacy reply with the
                // Non_Elaborato code and the converter's message.
                return new CErrorResult<string>(
                    CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(
                        codici_errori_crm_tmaxlab.Non_Elaborato,
                        risultatoConversioneTracciato.GetMessage()
                    )
                );
            }

            var elencoCondomini = risultatoConversioneTracciato.Data;
            Dictionary<string, string> elencoCondominiErrore = new Dictionary<string, string>();
            // A failed condominium is only logged and recorded, so the loop goes on through the
            // whole list unless an exception leaves the method.
            foreach (CInviaDatiPrivacyRequest_Gartevia condominio in elencoCondomini)
            {
                CRisultatoApi<CResponseApiBase>? risultatoApi = null;
                //Se Ok invio i dati del condominio

                CApiClientRS apiClient = CreaIstanzaApi();
                CCliente cliente = pUtenteCliente.cliente;
                apiClient.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);

                risultatoApi =
                    await
                        apiClient.EseguiApiRichiestaJson<CInviaDatiPrivacyRequest_Gartevia>(
                            "servizi/privacy",
                            RestSharp.Method.Post,
                            condominio,
                            pCancellationToken
                        );

                if (risultatoApi.Esito.IsErrore)
                {
                    _logger.LogMessage("Invio dati privacy 'servizi/privacy' condominio " + condominio.codice_fiscale_condominio + " dettaglio errore: " + risultatoApi.Esito.descrizione);
                    // Failures are keyed by fiscal code; Add throws if the same code fails twice
                    // in one file.
                    elencoCondominiErrore.Add(condominio.codice_fiscale_condominio, risultatoApi.Esito.descrizione);
                }
            }

            if (elencoCondominiErrore.Count == 0)
            {
                return
                    new CSuccessResult<string>(
                        CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(
                            codici_errori_crm_tmaxlab.Nessun_errore,
                            ""
                        )
                    );
            }
            else
            {                
                // Partial failures still come back as a success result, so the caller must read
                // the Operazione_in_corso code and message. For failures on codes A ("x") and B
                // ("y") the message is "CondominiConErrore=A:x;B:y".
                string msg = string.Join(";", elencoCondominiErrore.Select(x => x.Key + ":" + x.Value));
                return
                    new CSuccessResult<string>(
                        CUtilityVecchioCrm.CostruisciRispostaUploadDatiPrivacy(
                            codici_errori_crm_tmaxlab.Operazione_in_corso,
                            "CondominiConErrore=" + msg
                        )
                    );
            }

        }

        public async Task<CMsgResInviaDatiPrivacy> InviaDatiPrivacyNew(CUtenteCliente pUtenteCliente, CMsgReqInviaDatiPrivacy msgRichiesta, System.Threading.CancellationToken pCancellationToken)
        {
            return new CMsgResInviaDatiPrivacy()
            {
                Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, "Funzionalità non ancora implementata")
            };
        }
    }
}
