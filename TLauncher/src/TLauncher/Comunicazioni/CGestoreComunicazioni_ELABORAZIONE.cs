using MessaggiTrayGeco;
using DalriNixCommon;
using DalriVex;
using TLauncher.Applicazione.API;
using NorriNo;
using NorriNo.ClassiEventi;
using ZenveRo;
using ZenveRo.varie;
using TLauncher.varie;

namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable
    {
        public delegate void VoipConnectionStateHandler(object sender, EnumStatoVoip statoVoip);

        // ----------------------
#if false // Left out: an older form of InvioStatoPagoPA (ElaboraRichiestaStatoPagoPA is the one dispatched) whose flows
          // (codice_fiscale_condominio, submission_id, lista_clientDebtPositionId) and results are not those of the contract.
        public async Task VerificaStatoFlussoPagoPA<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMessaggioRichiestaStatoPagoPA, new()
            where TRisposta : CMessaggioRispostaStatoPagoPA, new()
        {
            // Any pre-check failure has already been reported to the client inside
            // VerifichePreElaborazione, so this method just stops.
            var risultatoPreVerifiche = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (risultatoPreVerifiche.Failure) return;

            var preVerifiche = risultatoPreVerifiche.Data;

            // Creazione messaggio risposta
            var msgRisposta = new TRisposta();

            try
            {
                // An empty or missing list is rejected as an error rather than answered with an
                // empty OK response.
                if (preVerifiche.msgRichiesta.flussi == null || preVerifiche.msgRichiesta.flussi.Count == 0)
                {
                    // This goes out before the try's catch could also send one, so the client
                    // receives exactly one reply.
                    InviaMessaggioRispostaErrore(preVerifiche.msgRisposta, pClientData, "Non sono stati passati flussi da controllare");
                    return;
                }

                // Failed batches add their outcome here, but the final reply is always sent as OK
                // with per-batch outcomes in msgRisposta.flussi.
                var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.OK);

                // Each batch is queried separately, so one failing call does not stop the others;
                // the response keeps one entry per requested batch, in request order.
                foreach (var item in preVerifiche.msgRichiesta.flussi)
                {

                    var resInfoFlusso = new CResInfoFlussoPagoPA();
                    resInfoFlusso.codice_fiscale_condominio = item.codice_fiscale_condominio;
                    resInfoFlusso.submission_id = item.submission_id;
                    resInfoFlusso.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK);

                    // The helper is built per batch, with the test or production environment
                    // chosen by the incoming message.
                    var apiPagoPA = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                    var req = new TLauncher.API.moduli.pago_pa.richieste.CReqGetStatoPosDeb
                    {
                        chiave = preVerifiche.gestionale.ClienteId,
                        flusso = new TLauncher.API.moduli.pago_pa.richieste.CReqGetStatoPosDeb_Flusso
                        {
                            codiceFlusso = item.submission_id,
                            identificativiPd = item.lista_clientDebtPositionId
                        }
                    };

                    List<TLauncher.API.moduli.pago_pa.risposte.CStatoDisposizione> resApiPagoPA = null;

                    var res = await apiPagoPA.GetStatoFlussoPosizioni(preVerifiche.utenteCliente,
                                            req, CancellationToken.None);

                    // A failed API call records the batch with the call's outcome and no
                    // positions, then moves on to the next batch.
                    if (!res.Esito.IsOk)
                    {
                        resInfoFlusso.Esito = res.Esito;
                        msgRisposta.flussi.Add(resInfoFlusso);
                        lEsito.listaSottoEsiti.Add(resInfoFlusso.Esito);
                        continue;
                    }

                    resApiPagoPA = res.RispostaAPI;

                    // The entry is added before its positions are filled; they are appended to the
                    // same object afterwards.
                    msgRisposta.flussi.Add(resInfoFlusso);

                    List<string> lsCodDebtPosizioniFlusso = new List<string>();

                    // An empty id list means "all positions": the ids come from the API response
                    // itself, so none can be reported as missing.
                    if(item.lista_clientDebtPositionId.Count == 0)
                    {
                        lsCodDebtPosizioniFlusso = resApiPagoPA.Select(d => d.identificativoPd).ToList();
                    }
                    else
                    {
                        lsCodDebtPosizioniFlusso = item.lista_clientDebtPositionId;
                    }

                    // elaborazione risposta
                    int counterDebtPosition = 0;
                    foreach (var clientDebtPositionId in lsCodDebtPosizioniFlusso)
                    {
                        counterDebtPosition++;
                        // Used only in messages, so a null id prints as empty text instead of
                        // failing.
                        var codPos = clientDebtPositionId ?? "";

                        var infoRes = new CRispostaInfoDisposizionePagoPA();
                        infoRes.clientDebtPositionId = clientDebtPositionId;

                        // Matches the first position with an equal id; duplicate ids in the
                        // request produce duplicate entries.
                        var debtPostion = resApiPagoPA.FirstOrDefault(d => d.identificativoPd == clientDebtPositionId);
                        if (debtPostion == null)
                        {
                            // Requested ids absent from the API response are reported with state
                            // none and an error outcome, not skipped.
                            infoRes.stato = eFlussoTelematicoStatoDisposizionePagoPA.none;
                            infoRes.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, msg: $"Disposizione {codPos} non trovata nella risposta API");
                            resInfoFlusso.disposizioni.Add(infoRes);
                            continue;
                        }

                        infoRes.stato = CUtilityPagoPA.DescrizioneStatoToEnum(debtPostion.stato);

                        // Dates that are missing or unparseable leave the fields unset instead of
                        // failing the whole batch.
                        if (DateTime.TryParse(debtPostion.dataPagamento, out var dataPag))
                        {
                            infoRes.data_pagamento = dataPag;
                        }

                        infoRes.ricevuta_pagamento = debtPostion.ricevutaPagamento;

                        if (DateTime.TryParse(debtPostion.dataRiversamento, out var dataRiv))
                        {
                            infoRes.data_riversamento = dataRiv;
                        }

                        infoRes.codice_riversamento = debtPostion.codiceRiversamento;

                        infoRes.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, msg: $"Disposizione {codPos} in stato {debtPostion.stato} ({infoRes.stato})");
                        // An error object from the service overrides the OK outcome even though
                        // the state and dates were already filled in.
                        if (debtPostion.errore != null)
                        {
                            infoRes.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, errore: debtPostion.errore.codice, msg: debtPostion.errore.descrizione);
                        }

                        resInfoFlusso.disposizioni.Add(infoRes);
                    }

                    resInfoFlusso = null;
                }

                InviaMessaggioRispostaOK(preVerifiche.msgRisposta, pClientData, msgRisposta);
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack, is sent back to the client.
                var errore = $"Errore imprevisto in 'ElaboraRichiestaStatoPagoPA' - '{ex}'";
                InviaMessaggioRispostaErrore(preVerifiche.msgRisposta, pClientData, errore);
            }
        }

#endif

        // ----------------------
        public async Task ElaboraRichiestaStatoPagoPAUpdate<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData)
            where TRichiesta : CMessaggioRichiestaStatoPagoPAUpdate, new()
            where TRisposta : CMessaggioRispostaStatoPagoPAUpdate, new()
        {
            // As in the batch check, pre-check failures are already answered, so only return here.
            var risultatoPreVerifiche = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (risultatoPreVerifiche.Failure) return;

            var preVerifiche = risultatoPreVerifiche.Data;

            // Creazione messaggio risposta
            var msgRisposta = new TRisposta();

            try
            {
                var apiPagoPA = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                msgRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK);

                var req = new TLauncher.API.moduli.pago_pa.richieste.CReqEsitiAggiornati
                {
                    chiave = preVerifiche.gestionale.ClienteId,
                    dataUltimaRichiesta = preVerifiche.msgRichiesta.data_ultima_richiesta.ToIso8601()
                };

                // --------------------------------------
                var resApiPagoPA = await apiPagoPA.GetEsitiAggiornati(preVerifiche.utenteCliente,
                                                                    req, CancellationToken.None);

                // An API failure is still sent as an OK message; the failure is carried in
                // msgRisposta.Esito with an empty update list.
                if (!resApiPagoPA.Esito.IsOk)
                {
                    msgRisposta.Esito = resApiPagoPA.Esito;
                    InviaMessaggioRispostaOK(preVerifiche.msgRisposta, pClientData, msgRisposta);
                    return;
                }

                // elaborazione risposta
                foreach (var item in resApiPagoPA.RispostaAPI)
                {
                    msgRisposta.stati_aggiornati.Add(item.ToRispostaInfoDisposizionePagoPA());
                }

                InviaMessaggioRispostaOK(preVerifiche.msgRisposta, pClientData, msgRisposta);
                // --------------------------------------
            }
            catch (Exception ex)
            {
                var errore = $"Errore imprevisto in '{TLauncher.varie.CUtility.GetFunzioneChiamante("ElaboraRichiestaStatoPagoPAUpdate")}' - '{ex}'";
                InviaMessaggioRispostaErrore(preVerifiche.msgRisposta, pClientData, errore);
            }
        }
    }
}
