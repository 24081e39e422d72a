/*
 * Handles typed requests arriving over named pipes from the tray client and manages the VoIP
 * clients. Each request handler turns the incoming message into a request for a CRM, invoicing or
 * DURC server API. It answers the pipe client with either an OK or an error message carrying the
 * failure text. VerifichePreElaborazioneBase checks the caller before processing: it resolves the
 * gestionale, the active account, optionally the customer, and optionally authentication. Every
 * failed check answers the client itself. The VoIP members share the _voipClients dictionary and
 * the _chiamateGestite map of recently handled call IDs.
 */
using MessaggiTrayGeco;
using MessaggiTrayGeco.Varie;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.durc;
using TLauncher.API.moduli.durc.richieste;
using TLauncher.API.moduli.fatturazione;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie;
using DalriNixCommon;
using TLauncher.Applicazione.API;
using NorriNo;
using NorriNo.ClassiEventi;
using LorbeLor;



namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable
    {
        #region Gestione Richieste da MessaggiTrayGeco
        private async Task GestisciRichiestaPrivacyCompilaInfoAvviso(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {

            // Request and reply are both CMessaggioRichiestaAvvisiInviaFile; the server returns a
            // URL that is opened locally in the browser rather than sent back to the caller.
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaAvvisiInviaFile, CMessaggioRichiestaAvvisiInviaFile>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                IApiCrm _crmApiHelper = CApiServerFactory.getCrmApiHelper();
                // Only the file name goes to the server, without its folder: a PercorsoFile of
                // "C:\dati\avviso.pdf" is sent as "avviso.pdf".
                CAvvisiRichiestaInfoRequest req = new CAvvisiRichiestaInfoRequest { filename = Path.GetFileName(msgRichiesta.PercorsoFile) };

                // CancellationToken.None means this server call cannot be cancelled from here.
                CResult<string> resElaboraFile = await _crmApiHelper.AvvisiGetUrlInfoCompilate(account, req, CancellationToken.None);

                // On failure the caller gets an error reply with the server's message, and the
                // lambda ends with an error result so nothing after this runs.
                if (resElaboraFile.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resElaboraFile.GetMessage());
                    return new CErrorResult<bool>(resElaboraFile.GetMessage());
                }

                //// Apre il browser passando l'URL alla pagina di compilazione dei dati
                string urlRedirectEsito = resElaboraFile.Data;

                Varie.GestioneApriBrowser.CGestoreApriBrowser apriBrowser = new Varie.GestioneApriBrowser.CGestoreApriBrowser();
                // ApriUrlInBrowser is called statically with the URL returned by the server.
                CResult<bool> aperturaPaginaWeb = Varie.GestioneApriBrowser.CGestoreApriBrowser.ApriUrlInBrowser(urlRedirectEsito);

                // A failure to open the browser is reported to the caller in the same way as a
                // server failure.
                if (aperturaPaginaWeb.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, aperturaPaginaWeb.GetMessage());
                    return new CErrorResult<bool>(aperturaPaginaWeb.GetMessage());
                }

                /// OK Pagina aperta, rispondo a Geco
                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRichiestaAvvisiInviaFile() );

                return new CSuccessResult<bool>(true);
            });
        }

        private async Task GestisciRichiestaXmlCondomini(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaFileXmlCondomini, CMessaggioRichiestaFileXmlCondomini>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                IApiCrm _crmApiHelper = CApiServerFactory.getCrmApiHelper();
                // Unlike the notice handler, the full path is sent here, together with the
                // Aggiorna flag taken from the request.
                CFileXmlCondominiRequest req = new CFileXmlCondominiRequest { PercorsoFile = msgRichiesta.PercorsoFile, Aggiorna = msgRichiesta.Aggiorna };


                // Chiamata al server
                CResult<string> resElaboraFile = await _crmApiHelper.AggiornaCondomini(account, req, gestionale, CancellationToken.None);

                if (resElaboraFile.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resElaboraFile.GetMessage());
                    return new CErrorResult<bool>(resElaboraFile.GetMessage());
                }

                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRichiestaFileXmlCondomini() );
                
                return new CSuccessResult<bool>(true);
            });
        }

        private async Task GestisciRichiestaAvvisiDettaglio(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaAvvisoUrlDettaglio, CMessaggioRispostaAvvisoUrlDettaglio>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                IApiCrm _crmApiHelper = CApiServerFactory.getCrmApiHelper();
                // The server is asked for the detail URL of the notice identified by IdWeb.
                CResult<string> resElaboraFile = await _crmApiHelper.GetUrlDettaglioNotiziaAvviso(account, msgRichiesta.IdWeb, CancellationToken.None);

                if (resElaboraFile.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resElaboraFile.GetMessage());
                    return new CErrorResult<bool>(resElaboraFile.GetMessage());
                }

                // The URL returned by the server is the only content of the OK reply.
                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRispostaAvvisoUrlDettaglio{url = resElaboraFile.Data});

                return new CSuccessResult<bool>(true);
            });
        }


        private async Task GestisciRichiestaDownloadFatture(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaDownloadFatture, CMessaggioRispostaDownloadFatture>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                IApiFatturazione _fatturazioneApiHelper = CApiServerFactory.getFatturazioneApiHelper();

                // The invoice IDs, the zip name and the P7m decoding flag are copied one for one
                // from the pipe message into the API request.
                CDownloadFattureRequest request = new CDownloadFattureRequest
                {
                    DecodificaP7m = msgRichiesta.DecodificaP7m,
                    NomeFileZip = msgRichiesta.NomeFileZip,
                    ListaIdFatture = msgRichiesta.ListaIdFatture
                };

                // Chiamata al server
                CResult<string> resDownload = await _fatturazioneApiHelper.DownloadListaFatture(account, request, CancellationToken.None);

                if (resDownload.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resDownload.GetMessage());
                    return new CErrorResult<bool>(resDownload.GetMessage());
                }

                // NomeFileZip in the reply is the string returned by the server, not the name sent
                // in the request.
                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRispostaDownloadFatture { NomeFileZip = resDownload.Data });

                return new CSuccessResult<bool>(true);
            });
        }

        private async Task GestisciRichiestaDurc(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
        {
            await GestisciRichiestaGenericaAsync<CMessaggioRichiestaDurc, CMessaggioRispostaDurc>(pMessaggio, pClientData, async (msgRichiesta, msgRisposta, datiClient, account, gestionale) =>
            {
                IApiDurc _durcApiHelper = CApiServerFactory.getDurcApiHelper();
                // Only applicativo and cod_fiscale from the pipe message are forwarded to the DURC
                // API.
                CGetDurcRequest request = new CGetDurcRequest
                {
                    applicativo = msgRichiesta.applicativo,
                    cod_fiscale = msgRichiesta.cod_fiscale
                };
                // Chiamata al server
                CResult<TLauncher.API.moduli.durc.risposte.CRispostaDurcAPI> resDurc = await _durcApiHelper.GetDurc(account, request, CancellationToken.None);

                if (resDurc.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resDurc.GetMessage());
                    return new CErrorResult<bool>(resDurc.GetMessage());
                }

                // Conversione risultato da formato API a formato Geco
                
                InviaMessaggioRispostaOK(msgRisposta, pClientData, new CMessaggioRispostaDurc { RispostaDurc = resDurc.Data.ConvertiInRispostaPerGeco() });

                return new CSuccessResult<bool>(true);
            });
        }
        #endregion



        #region Verifiche iniziali di Autenticazione
        /// <summary>
        /// Checks run in a fixed order: the gestionale is resolved, then the account, then the
        /// customer if includeCliente is set, then authentication if includeAutenticazione is set.
        /// The first failing check sends the error reply and returns an error result. A caller that
        /// gets Failure must not reply again. On success the result bundles the typed request, the
        /// prepared reply, the client data, the user/customer pair and the gestionale.
        /// </summary>
        private async Task<CResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>> VerifichePreElaborazioneBase<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData, bool includeCliente, bool includeAutenticazione)
            where TRichiesta : CMessaggioNamedPipesBase, new()
            where TRisposta : CMessaggioNamedPipesBase, new()
        {
            try
            {
                // The reply is built before anything else so that every later failure branch has a
                // message to answer with.
                TRisposta msgRisposta = IstanziaMessaggioRisposta<TRisposta>(pMessaggio);
                TRichiesta msgRichiesta = NorriNo.Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);

                // The gestionale is looked up from the pipe client and the user name carried in
                // the message.
                CResult<CConfigurazioneGestionale> resOttieniGestionale = GestioneUtenti.CGestioneUtenti.GetGestionaleAssociatoAlClient(pClientData, pMessaggio.Utente);
                if (resOttieniGestionale.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resOttieniGestionale.GetMessage());
                    return new CErrorResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(resOttieniGestionale.GetMessage());
                }
                CConfigurazioneGestionale gestionale = resOttieniGestionale.Data;

                // Verifica account
                CResult<CUtente> resAccount = await App.Configurazione.GestioneUtenti.AccountAttivoPuoUsareGestionale(gestionale);
                if (resAccount.Failure)
                {
                    InviaMessaggioRispostaErrore(msgRisposta, pClientData, resAccount.GetMessage());
                    return new CErrorResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(resAccount.GetMessage());
                }
                CUtente utenteAccount = resAccount.Data;
                CCliente cliente = null;

                if (includeCliente)
                {
                    // Verifica ID cliente
                    string codCliente = gestionale.ClienteId;

                    // Per il Caronte, utilizza il codice cliente come ID cliente
                    if (gestionale.Software.TipoSoftware == varie.tipiSoftware.EnumTipoSoftware.Caronte)
                    {
                        codCliente = pMessaggio.Utente;
                    }

                    // Per il geco, Utilizza l'ID impostato per il gestionale, solo per il caronte utilizza l'UTENTE del geco come IdCliente
                    if (!string.IsNullOrEmpty(codCliente))
                    {
                        CResult<CCliente> resOttieniCliente = utenteAccount.GetCliente(codCliente);

                        if (resOttieniCliente.Failure)
                        {
                            InviaMessaggioRispostaErrore(msgRisposta, pClientData, resOttieniCliente.GetMessage());
                            return new CErrorResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(resOttieniCliente.GetMessage());
                        }
                        cliente = resOttieniCliente.Data;
                    }
                }

                // Utente Cliente
                CUtenteCliente utenteCliente = new CUtenteCliente
                {
                    cliente = cliente,
                    utente = utenteAccount
                };

                // Authentication is checked against the user/customer pair built just above, so it
                // sees whatever customer was found, or null.
                if (includeAutenticazione)
                {
                    // Verifica autenticazione
                    CResult<bool> resVerificaAutenticazione = VerificaAutenticazione(pMessaggio, utenteCliente);
                    if (resVerificaAutenticazione.Failure)
                    {
                        InviaMessaggioRispostaErrore(msgRisposta, pClientData, resVerificaAutenticazione.GetMessage());
                        return new CErrorResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(resVerificaAutenticazione.GetMessage());
                    }
                }

                // Ok tutto ok!
                var risultatoVerifica = new CRisultatoPreVerifica<TRichiesta, TRisposta>
                {
                    msgRichiesta = msgRichiesta,
                    msgRisposta = msgRisposta,
                    ClientData = pClientData,
                    utenteCliente = utenteCliente,
                    gestionale = gestionale
                };

                return new CSuccessResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(risultatoVerifica);

            }
            catch (Exception ex)
            {
                // Any exception is logged under this class and method name before the caller is
                // answered.
                varie.CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name, nameof(VerifichePreElaborazioneBase));

                // A fresh reply is built here because the exception may have been thrown before
                // msgRisposta existed.
                InviaMessaggioRispostaErrore<TRisposta>(IstanziaMessaggioRisposta<TRisposta>(pMessaggio), pClientData, ex.Message);
                return new CErrorResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>(ex.Message);
            }
        }

        private async Task<CResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>> VerifichePreElaborazione<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMessaggioNamedPipesBase, new()
            where TRisposta : CMessaggioNamedPipesBase, new()
        {
            // The full check, with both customer lookup and authentication enabled.
            return await VerifichePreElaborazioneBase<TRichiesta, TRisposta>(pMessaggio, pClientData, includeCliente: true, includeAutenticazione: true);
        }
        private async Task<CResult<CRisultatoPreVerifica<TRichiesta, TRisposta>>> VerifichePreElaborazioneCaronteNoCliente<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMessaggioNamedPipesBase, new()
            where TRisposta : CMessaggioNamedPipesBase, new()
        {
            // Skips both the customer lookup and the authentication check; only the gestionale and
            // the account are verified.
            return await VerifichePreElaborazioneBase<TRichiesta, TRisposta>(pMessaggio, pClientData, false, false);
        }
        #endregion


        #region Elaborazione Richieste di Test
        private async Task ElaboraRichiestaTest<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, NorriNo.ClassiEventi.CDatiClient pClientData)
            where TRichiesta : CMsgRicTest, new()
            where TRisposta : CMsgResTest, new()
        {
            // Verifica account
            CResult<CRisultatoPreVerifica<TRichiesta, TRisposta>> resVerifiche = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);

            // No reply is sent here because the failed check has already answered the client.
            if (resVerifiche.Failure)
            {
                return;
            }
            CRisultatoPreVerifica<TRichiesta, TRisposta> risPreVerifiche = resVerifiche.Data;


            try
            {
                TRichiesta msgRichiesta = NorriNo.Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);


                // The reply body is always a CMsgResTest with a fixed OK result, whatever
                // TRisposta is.
                CMsgResTest risp = new CMsgResTest { Esito = new CEsitoOperazione { esito = DalriNixCommon.EsitoOperazioneEnum.OperazioneSicuramenteOK, descrizione = "Test eseguito correttamente" } };
                InviaMessaggioRispostaOK(risPreVerifiche.msgRisposta, pClientData, risp);
            }
            catch (Exception exMsg)
            {
                // The error text names the calling function and includes the full exception text,
                // not only its message.
                string messaggioErrore = $"Errore imprevisto in '{varie.CUtility.GetFunzioneChiamante(nameof(ElaboraRichiestaTest))}' - '{exMsg}'";
                InviaMessaggioRispostaErrore(risPreVerifiche.msgRisposta, pClientData, messaggioErrore);
                return;
            }
        }
        #endregion

        /// <summary>
        /// True only when the dictionary exists and holds at least one non-null client; a null
        /// dictionary or one holding only null values gives false.
        /// </summary>
        public bool AlmenoUnVoipClient
        {
            get
            {
                if (_voipClients != null) return _voipClients.Values.Any(client => client != null);
                return false;
            }
        }

        public EnumStatoVoip GetStatoVoipGlobale()
        {
            if (_voipClients != null)
            {
                // Null entries are skipped. A single connected client is enough to make the global
                // state Online.
                var atLeastOneOnline = _voipClients.Values.Any(client => client != null && client.IsConnected);

                if (atLeastOneOnline)
                {
                    return EnumStatoVoip.Online;
                }
            }
            // Reached both when the dictionary is null and when no client is connected.
            return EnumStatoVoip.Offline;
        }

        public void NotificaAggiornamentoStatoVoip()
        {
            // With no client at all, None is raised instead of Offline, so listeners can tell "no
            // VoIP configured" apart from "configured but disconnected".
            if (!AlmenoUnVoipClient)
            {
                OnVoipConnectionStateChanged(EnumStatoVoip.None);
                return;
            }

            var stato = GetStatoVoipGlobale();
            _logger.LogMessage($"NotificaAggiornamentoStatoVoip: StatoGlobale = {stato}");
            OnVoipConnectionStateChanged(stato);
        }

        #region Gestione Aggancio Chiamata
        /// <summary>
        /// Returns true when callId was already seen in the last five minutes; otherwise records it
        /// with the current time and returns false. For a call first seen at minute 0, a repeat at
        /// minute 3 returns true. A repeat at minute 6 finds the entry purged, re-records it and
        /// returns false.
        /// </summary>
        private bool IsChiamataGiaGestita(string callId)
        {
            var now = DateTime.Now;
            // Expired keys are collected into a list first, because removing entries while
            // enumerating the dictionary would throw.
            var keysToRemove = _chiamateGestite
                .Where(kv => (now - kv.Value).TotalMinutes > 5)
                .Select(kv => kv.Key)
                .ToList();

            foreach (var key in keysToRemove)
                _chiamateGestite.Remove(key);

            if (_chiamateGestite.ContainsKey(callId))
                return true;

            _chiamateGestite[callId] = now;
            return false;
        }
        #endregion

        public void ChiudiTutteLeConnessioniVoip()
        {
            // When there is nothing to close, this returns early and no None notification is
            // raised.
            if (_voipClients == null || _voipClients.Count == 0 || _voipClients.Values == null) return;

            // Every client's registration is closed before listeners are told the state is None
            // and the dictionary is emptied.
            foreach (var client in _voipClients.Values) client.ChiudiRegistrazione();

            OnVoipConnectionStateChanged(EnumStatoVoip.None);
            _voipClients.Clear();
        }

        /// <summary>
        /// Requires an active account; without one it logs a warning and leaves any existing
        /// clients running. Otherwise it closes all current connections and resets the dictionary.
        /// It then starts each distinct VoIP configuration referenced by the account's gestionali,
        /// one after another.
        /// </summary>
        public async Task StartVoip()
        {
            var configListAvviate = new List<CConfigurazioneClientVoip>();

            var accountAttivo = App.Configurazione.GestioneUtenti.AccountAttivo;
            if (accountAttivo == null)
            {
                _logger.LogWarning("Nessun utente attivo, impossibile avviare il voip");
                return;
            }

            ChiudiTutteLeConnessioniVoip();
            // A new dictionary replaces the cleared one, so AlmenoUnVoipClient reads false until
            // clients are added.
            _voipClients = new Dictionary<Guid, CZenveRo>();

            foreach (var opzioniGest in EstraiConfigVoipDistinct(accountAttivo))
            {
                var configVoip = GetConfigurazioneVoipAssociata(opzioniGest);
                // An ID that matches no configuration is logged and skipped; it does not stop the
                // other gestionali.
                if (configVoip == null)
                {
                    _logger.LogWarning("Non trovata configurazione voip con id " + opzioniGest.IdConfigurazioneVoipAssociata);
                    continue;
                }

                // Several gestionali can point to the same configuration. If two refer to
                // configuration X, X is added once and started once.
                if (configListAvviate.Any(config => config.Id == configVoip.Id))
                    continue;

                configListAvviate.Add(configVoip);
            }


            foreach (var configVoip in configListAvviate)
            {
                // Configurations are started sequentially; a failure is logged and the loop goes
                // on to the next one.
                var resultstartVoip = await StartVoip(configVoip);
                if (resultstartVoip.Success)
                {
                    _logger.LogMessage($"Avvio client voip '{configVoip.Descrizione}' avvenuto con successo");
                    continue;
                }
                _logger.LogError($"Avvio client voip '{configVoip.Descrizione}' fallito: {resultstartVoip.Description}");
            }
            return;
        }

        /// <summary>
        /// Compares the configuration Id as a string with the stored ID using exact, case-sensitive
        /// equality, and returns null when nothing matches.
        /// </summary>
        private static CConfigurazioneClientVoip GetConfigurazioneVoipAssociata(COpzioniGestionale opzioniGest) 
            => App.Configurazione.ListaVoipConfig.FirstOrDefault(x => x.Id.ToString() == opzioniGest.IdConfigurazioneVoipAssociata);
    }
}
