/*
 * Routes each named-pipe message from a local client to a handler chosen by its Action, then
 * builds and sends the replies. Most requests pass through GestisciRichiestaGenericaAsync. It
 * resolves the client's gestionale, checks that the active local account may use it, and finds the
 * cliente. It then compares the message credentials with the cliente's licence before running a
 * handler-specific lambda. The flow handlers get the same values from VerifichePreElaborazione
 * instead. A reply is an envelope whose Dati holds a payload message as JSON, sent back to the
 * client process identified by the Pid in CDatiClient.
 */
using MessaggiTrayGeco.Fiscali;
using MessaggiTrayGeco.Postalizzazione;
using MessaggiTrayGeco;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.Varie.Logging;
using DalriNixCommon;
using TLauncher.Applicazione.API;
using TLauncher.Varie;
using NorriNo;
using NorriNo.ClassiEventi;
using TLauncher.Varie;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using System.Security.AccessControl;
using RestSharp;
using TLauncher.Configurazione;

namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable
    {
        /// <summary>
        /// Answers a flow-status request. VerifichePreElaborazione yields the account, the typed
        /// request, the prepared reply and the gestionale. When it fails, it has already replied.
        /// The postalizzazione API helper for the environment chosen by UsaAmbienteTest is then
        /// asked for the status.
        /// </summary>
        private async Task ElaboraRichiestaGetStatoFlussi<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMsgGetFlussi, new()
            where TRisposta : CMsgRispostaFlussi, new()
        {
            var res = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (res.Failure)
            {
                return; // Errore gia inviato da VerifichePreElaborazione
            }

            // parametri is assigned before the try, so the catch below can still reply on the
            // prepared envelope.
            var parametri = res.Data;

            try
            {
                TRichiesta msgRichiesta = Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);

                // CancellationToken.None means this call cannot be cancelled from here; it runs
                // until the helper returns or throws.
                var risultatoApi = await CApiServerFactory
                    .getPostalizzazioneApiHelper(pMessaggio.UsaAmbienteTest)
                    .ChiediStato(
                        parametri.utenteCliente,
                        parametri.msgRichiesta,
                        parametri.gestionale.Software.TipoSoftware,
                        CancellationToken.None
                    );

                // The API result is itself the payload: it is serialized into the Dati of the
                // prepared reply with the error flag cleared.
                InviaMessaggioRispostaOK<CMsgRispostaFlussi>(parametri.msgRisposta, pClientData, risultatoApi);
            }
            catch (Exception ex)
            {
                // Interpolating ex gives its full ToString(), so the client receives the exception
                // type, message and stack trace along with the calling function's name, not just
                // ex.Message.
                var msg = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'";
                InviaMessaggioRispostaErrore<TRisposta>(parametri.msgRisposta, pClientData, msg);
            }
        }

        /// <summary>
        /// Follows the same sequence as ElaboraRichiestaGetStatoFlussi, but asks the API for the
        /// details of one flow and sends a CMsgRispostaDettaglioFlusso payload.
        /// </summary>
        private async Task ElaboraRichiestaGetDettagliFlusso<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMsgGetDettagliFlusso, new()
            where TRisposta : CMsgRispostaDettaglioFlusso, new()
        {
            var res = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (res.Failure)
            {
                return; // Errore gia inviato da VerifichePreElaborazione
            }

            var parametri = res.Data;

            try
            {
                TRichiesta msgRichiesta = Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);
                var risultatoApi = await CApiServerFactory
                    .getPostalizzazioneApiHelper(pMessaggio.UsaAmbienteTest)
                    .GetDettagliFlusso(
                        parametri.utenteCliente,
                        parametri.msgRichiesta,
                        parametri.gestionale.Software.TipoSoftware,
                        CancellationToken.None
                    );

                InviaMessaggioRispostaOK<CMsgRispostaDettaglioFlusso>(parametri.msgRisposta, pClientData, risultatoApi);

            }
            catch (Exception ex)
            {
                var msg = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'";
                InviaMessaggioRispostaErrore<TRisposta>(parametri.msgRisposta, pClientData, msg);
            }
        }

        /// <summary>
        /// Handles the pipe server's message event. As an async void method it cannot be awaited by
        /// whoever raises the event. A second message can therefore start processing while an
        /// earlier one still waits on its handler.
        /// </summary>
        private async void _serverNP_OnMessaggioRicevuto(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            // Logged before dispatch, so every message, including unhandled ones, leaves a trace.
            _logger.LogMessage(
                $"Ricevuto messaggio {pMessaggio} da {pClientData}",
                nameof(_serverNP_OnMessaggioRicevuto),
                sourceFilePath: CFilePercorsi.GetSourceFilePath(),
                sourceLineNumber: CFilePercorsi.GetLineNumber());

            // Each case awaits its handler and then breaks. The ElaboraRichiesta/Elabora cases
            // pass the concrete request and reply classes that the shared implementation
            // deserializes and fills.
            switch(pMessaggio.Action)
            {
                case TipoMessaggioEnum.RichiestaLicenza:
                    await GestisciRichiestaLicenza(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaBackup:
                    await GestisciRichiestaBackup(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.InformazioniServizi:
                    await GestisciRichiestaInfoServizi(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RegistraPostazione:
                    await GestisciRegistraPostazione(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.AggiornamentoConfigurazione:
                    await GestisciAggiornamentoConfigurazione(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaInformazioniPostazioni:
                    await GestisciInfoPostazioni(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaElencoFatture:
                    await GestisciRichiestaElencoFatture(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaCfErrati:
                    await GestisciRichiestaCfErrati(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaSearchFattura:
                    await GestisciRichiestaSearchFattura(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaSaveFattura:
                    await GestisciRichiestaSaveFattura(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaUploadDatiPrivacy:
                    await GestisciRichiestaUploadDatiPrivacy(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaUploadDatiPrivacyV2:
                    await GestisciRichiestaUploadDatiPrivacyV2(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaListino:
                    await GestisciRichiestaListino(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaAvvisiElencoSw:
                    await GestisciRichiestaAvvisiElencoSw(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaPrivacyCompilaInfoAvviso:
                    await GestisciRichiestaPrivacyCompilaInfoAvviso(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaXmlCondomini:
                    await GestisciRichiestaXmlCondomini(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaAvvisiDettaglio:
                    await GestisciRichiestaAvvisiDettaglio(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaDownloadFatture:
                    await GestisciRichiestaDownloadFatture(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaDurc:
                    await GestisciRichiestaDurc(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.ElencoFlussiPA:
                    await ElaboraRichiestaInvioFlussoPA<CMessaggioRichiestaInvioFlussoPA, CMessaggioRispostaInvioFlussoPA>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.InvioStatoPagoPA:
                    await ElaboraRichiestaStatoPagoPA<CMessaggioRichiestaStatoPagoPA, CMessaggioRispostaStatoPagoPA>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.InvioStatoPagoPAUpdate:
                    await ElaboraRichiestaStatoPagoPAUpdate<CMessaggioRichiestaStatoPagoPAUpdate, CMessaggioRispostaStatoPagoPAUpdate>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.ElencoDownloadPdfPagoPA:
                    await ElaboraRichiestaDownloadPdfPagoPA<CMessaggioRichiestaDownloadPdfPagoPA, CMessaggioRispostaDownloadPdfPagoPA>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.AnnullaPdfPagoPA:
                    await ElaboraRichiestaAnnullaPagoPA<CMessaggioRichiestaAnnullaPagoPA, CMessaggioRispostaAnnullaPagoPA>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaCodiciFlussoPagoPA:
                    await ElaboraRichiestaCodiciFlussoPagoPA<CMessaggioRichiestaCodiciFlussoPagoPA, CMessaggioRispostaCodiciFlussoPagoPA>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.InvioRichiestaCaronteClienti:
                    await ElaboraGetClientiCaronte<CMessaggioRichiestaGetClientiCaronte, CMessaggioRispostaGetClientiCaronte>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaAnaCaronteClienti:
                    await ElaboraGetAnaCliCaronte<CMessaggioRichiestaAnaCliCaronte, CMessaggioRispostaAnaCliCaronte>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaElencoCondomini:
                    await ElaboraGetCondomini<CMessaggioRichiestaGetCondomini, CMessaggioRispostaGetCondomini>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.InvioFileF24:
                    await ElaboraRichiestaInvioFileFiscale<CMessaggioRichiestaInvioFileFiscale, CMessaggioRispostaInvioFileFiscale>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaStatoF24:
                    await ElaboraRichiestaStatoFiscali<CMessaggioRichiestaStatoFiscali, CMessaggioRispostaStatoFiscali>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaTotaliCU:
                    await ElaboraRichiestaTotaliCU<CMessaggioRichiestaTotaliCU, CMessaggioRispostaTotaliCU>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaStatoFlussi:
                    await ElaboraRichiestaGetStatoFlussi<CMsgGetFlussi, CMsgRispostaFlussi>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.RichiestaDettaglioFlusso:
                    await ElaboraRichiestaGetDettagliFlusso<CMsgGetDettagliFlusso, CMsgRispostaDettaglioFlusso>(pMessaggio, pClientData);
                    break;
                case TipoMessaggioEnum.Test:
                    await ElaboraRichiestaTest<CMsgRicTest, CMsgResTest>(pMessaggio, pClientData);
                    break;
                // Ok messages get no reply and are not reported as unhandled.
                case TipoMessaggioEnum.Ok: break;
                default:
                    // GetType().Name is the runtime class of the received object, not the Action
                    // value that failed to match.
                    _logger.LogError($"Il client ha inviato un tipo di messaggio non gestito:" +
                        $" tipo messaggio: '{pMessaggio.GetType().Name}' messaggio: '{pMessaggio}' ",
                        memberName: nameof(_serverNP_OnMessaggioRicevuto),
                        sourceFilePath: CFilePercorsi.GetSourceFilePath(),
                        sourceLineNumber: CFilePercorsi.GetLineNumber());
                    break;
            }
        }

        /// <summary>
        /// Shared pipeline for requests that need an authenticated cliente. Each failed check sends
        /// an error reply on msgRisposta and stops. Only when all checks pass does
        /// elaboraLogicaSpecifica run, receiving the typed request, the reply envelope, the client
        /// data, the account pair and the gestionale.
        /// </summary>
        private async Task GestisciRichiestaGenericaAsync<TRichiesta, TRisposta>(
                                                                                    CMessaggioNamedPipesBase pMessaggio,
                                                                                    CDatiClient pClientData,
                                                                                    Func< TRichiesta,
                                                                                    TRisposta,
                                                                                    CDatiClient,
                                                                                    CUtenteCliente,
                                                                                    CConfigurazioneGestionale,
                                                                                    Task<CResult<bool>>
                                                                                    > elaboraLogicaSpecifica)
    where TRichiesta : CMessaggioNamedPipesBase, new()
    where TRisposta : CMessaggioNamedPipesBase, new()
        {
            try
            {
                // Built before any check, so every error path below replies on an envelope already
                // linked to the request Id.
                var msgRisposta = IstanziaMessaggioRisposta<TRisposta>(pMessaggio);
                var msgRichiesta = Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);

                if(msgRichiesta == null)
                {
                    App.LogIfDebugging("Messaggio di richiesta nullo");
                }

                // Looks up the gestionale for this client and the user named in the message; the
                // lookup's failure text goes to the client unchanged.
                var gestionaleResult = CGestioneUtenti.GetGestionaleAssociatoAlClient(pClientData, pMessaggio.Utente);
                if (gestionaleResult.Failure)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(msgRisposta, pClientData, gestionaleResult.GetMessage());
                    return;
                }

                var gestionale = gestionaleResult.Data;

                //Utente locale
                var utenteResult = await App.Configurazione.GestioneUtenti.AccountAttivoPuoUsareGestionale(gestionale);
                // The active local account must be allowed on this gestionale; otherwise its
                // failure text becomes the reply.
                if(utenteResult.Failure)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(msgRisposta, pClientData, utenteResult.GetMessage());
                    return;
                }

                var utente = utenteResult.Data;
                // By default the cliente is the one configured on the gestionale.
                string clienteId = gestionale.ClienteId;

                // For Caronte software the cliente is instead the one named in the message's
                // Utente.
                if (gestionale.Software.TipoSoftware == EnumTipoSoftware.Caronte)
                {
                    clienteId = pMessaggio.Utente;
                }

                // The cliente must exist under the active account; otherwise its lookup error is
                // the reply.
                var clienteResult = utente.GetCliente(clienteId);
                if (clienteResult.Failure) 
                {
                    InviaMessaggioRispostaErrore<TRisposta>(msgRisposta, pClientData, clienteResult.GetMessage());
                    return;
                }

                var cliente = clienteResult.Data;

                // Pairs the cliente with the local user, so the credential check and the handler
                // receive both as one value.
                CUtenteCliente account = new() {
                    cliente = cliente,
                    utente = utente
                };

                // Runs only once the cliente is known, because the credentials are compared with
                // that cliente's licence code and password.
                var verificaAuthResult = VerificaAutenticazione(pMessaggio, account);
                if (verificaAuthResult.Failure)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(msgRisposta, pClientData, verificaAuthResult.GetMessage());
                    return;
                }

                // The lambda gets msgRisposta already linked to the request and must send the
                // reply itself, success or error; its returned result is used only for the warning
                // below.
                var resultAll = await elaboraLogicaSpecifica(msgRichiesta, msgRisposta, pClientData, account, gestionale);

                // Every handler has already sent its error reply: a second one would reach the client as a
                // message that answers nothing.
                if (resultAll.Failure)
                {
                    _logger.LogWarning($"Richiesta {pMessaggio} di {pClientData} non riuscita: {resultAll.GetMessage()}");
                }
            }
            catch (Exception ex)
            {
                CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name, nameof(GestisciRichiestaGenericaAsync));

                // msgRisposta is scoped inside the try, so a fresh reply linked to the same
                // request Id is built here; the client receives only ex.Message.
                InviaMessaggioRispostaErrore<TRisposta>(IstanziaMessaggioRisposta<TRisposta>(pMessaggio), pClientData, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Actions that skip the credential comparison in VerificaAutenticazione. A new list is
        /// built on every read, so changing the returned list does not change the set.
        /// </summary>
        private static List<TipoMessaggioEnum> MessaggiCheNonRichiedonoAutenticazione
        {
            get
            {
                return new List<TipoMessaggioEnum>() { TipoMessaggioEnum.RichiestaLicenza, TipoMessaggioEnum.AggiornamentoConfigurazione };
            }
        }

        /// <summary>
        /// Creates the reply envelope for a request; RispondeAId copies the request's Id, tying the
        /// reply to the message it answers.
        /// </summary>
        private static T IstanziaMessaggioRisposta<T>(CMessaggioNamedPipesBase pMessaggio)
            where T: CMessaggioNamedPipesBase, new()
        {
            T msgRisposta = new T();
            msgRisposta.RispondeAId = pMessaggio.Id;
            return msgRisposta;
        }

        /// <summary>
        /// Unlike IstanziaMessaggioRisposta, leaves RispondeAId unset, for messages sent on the
        /// service's own initiative rather than in answer to a request.
        /// </summary>
        private static T IstanziaMessaggioNotifica<T>()
            where T : CMessaggioNamedPipesBase, new()
        {
            return new T();
        }

        /// <summary>
        /// Sends pMessaggio as the envelope with the payload's JSON in Dati. The error flag and
        /// text are set on the payload only, so the envelope's own Errore stays as it was.
        /// </summary>
        private static void InviaMessaggioRisposta<T>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData, T pMessaggioDaIncapsulare, bool pErrore = false, string pMessaggioErrore = "")
            where T: CMessaggioNamedPipesBase
        {
            pMessaggioDaIncapsulare.Errore = pErrore;
            pMessaggioDaIncapsulare.MessaggioErrore = pMessaggioErrore;
            // Serialized after the flags are set, so the JSON carries them.
            pMessaggio.Dati = JsonConvert.SerializeObject(pMessaggioDaIncapsulare);
            App.ModuloComunicazioni.InviaMessaggioAlClient(pMessaggio, pClientData.Pid);
        }

        /// <summary>
        /// Error reply for a typed request. The error goes both on the envelope and on a new T
        /// serialized into Dati, which carries nothing but the error. A client reading either level
        /// sees the failure.
        /// </summary>
        private static void InviaMessaggioRispostaErrore<T>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData, string pMessaggioErrore)
            where T : CMessaggioNamedPipesBase, new()
        {
            pMessaggio.Errore = true;
            pMessaggio.MessaggioErrore = pMessaggioErrore;
            var risp = new T()
            {
                Errore = true,
                MessaggioErrore = pMessaggioErrore,
            };
            pMessaggio.Dati = JsonConvert.SerializeObject(risp);
            App.ModuloComunicazioni.InviaMessaggioAlClient(pMessaggio, pClientData.Pid);
        }

        /// <summary>
        /// Error reply when pMessaggio already is the reply (built by IstanziaMessaggioRisposta): it travels
        /// in Dati itself, with the error set.
        /// </summary>
        private static void InviaMessaggioRispostaErrore(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData, string pMessaggioErrore)
        {
            pMessaggio.Errore = true;
            pMessaggio.MessaggioErrore = pMessaggioErrore;
            // Cleared first so the serialized copy does not nest the previous Dati string inside
            // itself. Dati then holds a JSON copy of the envelope whose own Dati is null.
            pMessaggio.Dati = null;
            pMessaggio.Dati = JsonConvert.SerializeObject(pMessaggio);
            App.ModuloComunicazioni.InviaMessaggioAlClient(pMessaggio, pClientData.Pid);
        }

        /// <summary>
        /// Success reply: clears the payload's error flag and text, serializes the payload into
        /// Dati and sends the envelope; the envelope's Errore is not touched.
        /// </summary>
        private static void InviaMessaggioRispostaOK<T>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData, T pMessaggioDaIncapsulare)
            where T : CMessaggioNamedPipesBase
        {
            pMessaggioDaIncapsulare.Errore = false;
            pMessaggioDaIncapsulare.MessaggioErrore = "";
            pMessaggio.Dati = JsonConvert.SerializeObject(pMessaggioDaIncapsulare);
            App.ModuloComunicazioni.InviaMessaggioAlClient(pMessaggio, pClientData.Pid);
        }

        /// <summary>
        /// Checks that the message carries the cliente's licence code and password. Credentials
        /// come from the inner message when Dati is present, otherwise from the envelope itself.
        /// Returns success for exempt actions, an error result on mismatch, and an error built from
        /// the exception if anything throws.
        /// </summary>
        private CResult<bool> VerificaAutenticazione(CMessaggioNamedPipesBase pMessaggio, CUtenteCliente pUtenteCliente)
        {
            try
            {
                CMessaggioNamedPipesBase infos;

                if (pMessaggio.Dati == null)
                {
                    infos = pMessaggio;
                }
                else
                {
                    // Only the base fields are read from the payload, so any payload class
                    // deserializes here. Dati that is not valid JSON throws into the catch, and
                    // this happens before the exemption test, so exempt actions fail too.
                    infos = Newtonsoft.Json.JsonConvert.DeserializeObject<CMessaggioNamedPipesBase>(pMessaggio.Dati);
                }

                // The exemption goes by the envelope's Action, not the payload's.
                if (MessaggiCheNonRichiedonoAutenticazione.Contains(pMessaggio.Action))
                {
                    return new CSuccessResult<bool>(true);
                }

                // Both sides are trimmed, then compared exactly with case: a stored " AB12 "
                // matches a sent "AB12", but "ab12" does not.
                if(pUtenteCliente.cliente.codiceLicenzaGeco?.Trim() == infos.Utente?.Trim())
                {
                    // The password is checked only after the code matches, with the same trim and
                    // case rule.
                    if(pUtenteCliente.cliente.passwordLicenzaGeco?.Trim() == infos.Password?.Trim())
                    {
                        return new CSuccessResult<bool>(true);
                    }
                }

                // A wrong code and a wrong password give the same message, so the reply does not
                // tell which one failed.
                return new CErrorResult<bool>("Autenticazione fallita");
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name, nameof(VerificaAutenticazione));
            }
        }

        /// <summary>
        /// Returns the licence workstation data for the cliente from the CRM API, after the shared
        /// checks in GestisciRichiestaGenericaAsync.
        /// </summary>
        private async Task GestisciInfoPostazioni(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioInfoPostazioni, CMessaggioInvioPostazioni>(
                pMessaggio,
                pClientData,
            async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                var CRMAPIHELPER = CApiServerFactory.getCrmApiHelper();
                
                // Stays empty when GetIdSw fails; the CRM request is still made with that value.
                string IDSW = "";
                var res = App.Configurazione.GetIdSw(account.cliente, gestionale);
                if(res.Success)
                {
                    IDSW = res.Data;
                }

                var result = await CRMAPIHELPER.GetDatiLicenzaPostazioni(account, default, IDSW);
                
                if (result.Failure) 
                {
                    // The error is sent here and also returned, so GestisciRichiestaGenericaAsync
                    // logs it as a warning without replying again.
                    InviaMessaggioRispostaErrore<CMessaggioInvioPostazioni>(msgRisposta, pClientData, result.GetMessage());
                    return new CErrorResult<bool>(result.GetMessage());
                }

                // T is inferred as CMessaggioInvioPostazioni; the workstation data travel in its
                // DatiPostazioni.
                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioInvioPostazioni()
                {
                    DatiPostazioni = result.Data
                });

                return new CSuccessResult<bool>(true);
            });

            return;
        }

        /// <summary>
        /// Runs a Postgres backup for the client's gestionale. With AttendiRisposta false, the
        /// client is acknowledged at once and later gets the outcome as a notification. With it
        /// true, the single reply comes only after the backup ends.
        /// </summary>
        private async Task GestisciRichiestaBackup(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaBackup, CMessaggioRichiestaBackup>(
                pMessaggio,
                pClientData,
            async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                await Task.CompletedTask;

                if (!msgRichiesta.AttendiRisposta)
                {
                    InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRichiestaBackup());
                }

                // This task is not awaited: the lambda returns success while the backup still
                // runs. The outcome reaches the client only through messages sent from inside this
                // task.
                Task.Run(async () =>
                {
                    _logger.LogMessage("Esecuzione backup",
                        memberName: nameof(GestisciRichiestaBackup),
                        sourceFilePath: CFilePercorsi.GetSourceFilePath(),
                        sourceLineNumber: CFilePercorsi.GetLineNumber());

                    var gestoreBackupRestore = new TLauncher.Varie.GestioneBackup.CGestoreBackupRestore();

                    // Percorso and NomeFile come from the request; Online selects
                    // ETipoBackup.Online, otherwise ETipoBackup.Offline.
                    var resultBackup = await gestoreBackupRestore.EseguiBackupPostgres(
                        gestionale, 
                        msgRichiesta.Percorso, 
                        msgRichiesta.NomeFile,
                        false,
                        msgRichiesta.Online 
                            ? TLauncher.Varie.GestioneBackup.ETipoBackup.Online 
                            : TLauncher.Varie.GestioneBackup.ETipoBackup.Offline);

                    // A new message is built in both cases, so the Dati already written by the
                    // early acknowledgment is not reused.
                    if (msgRichiesta.AttendiRisposta)
                    {
                        msgRisposta = IstanziaMessaggioRisposta<CMessaggioRichiestaBackup>(pMessaggio);
                    }
                    else
                    {
                        // Sent without RispondeAId, since the early acknowledgment already
                        // answered the request.
                        msgRisposta = IstanziaMessaggioNotifica<CMessaggioRichiestaBackup>();
                    }

                    if (!resultBackup.IsOk)
                    {
                        // The backup's descrizione becomes the error text sent to the client.
                        InviaMessaggioRispostaErrore<CMessaggioRichiestaBackup>(msgRisposta, pClientData, resultBackup.descrizione);
                        return;
                    }

                    // The reply reports the path and file name returned by the backup, not those
                    // sent in the request.
                    var dati = resultBackup.GetdatoAggiuntivoTipizzato();

                    _logger.LogMessage($"Backup completato per il gestionale {gestionale}",
                        memberName: nameof(GestisciRichiestaBackup),
                        sourceFilePath: CFilePercorsi.GetSourceFilePath(),
                        sourceLineNumber: CFilePercorsi.GetLineNumber());

                    InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRichiestaBackup()
                    {
                        Percorso = dati.Percorso,
                        NomeFile = dati.NomeFileBackup,
                    });
                });

                // Success here means only that the backup was started.
                return new CSuccessResult<bool>(true);
            });

            return;
        }

        /// <summary>
        /// Builds licence data for one cliente of pUtente. Only the company name, licence code and
        /// licence password are filled; every other field is an empty string. Throws with the
        /// lookup's message when the cliente is not found.
        /// </summary>
        private static CMessaggioDatiLicenza CopiaInCMessaggioDatiLicenza(CUtente pUtente, string pClienteId)
        {
            var clienteResult = pUtente.GetCliente(pClienteId);
            if (clienteResult.Failure)
            {
                throw new Exception(clienteResult.GetMessage());
            }

            var cliente = clienteResult.Data;
            string descrizione = cliente.nome;

            // The suffix is appended with no separator, so a cliente named "X" with the demo code
            // yields "XStudio DEMO".
            if (cliente.codiceLicenzaGeco == CContestoApplicazione.CodiceLicenzaDemo)
            {
                descrizione += "Studio DEMO";
            }

            return new CMessaggioDatiLicenza()
            {
                Nome = "",
                Cognome = "",
                RagioneSociale = descrizione,
                PartitaIva = "",
                CodiceFiscale = "",
                Presso = "",
                Indirizzo = "",
                NumeroCivico = "",
                Comune = "",
                Cap = "",
                Provincia = "",
                Telefono = "",
                Cellulare = "",
                Email = "",
                Password = "",
                CodiceLicenza = cliente.codiceLicenzaGeco,
                PasswordLicenza = cliente.passwordLicenzaGeco,
            };
        }
    }
}
