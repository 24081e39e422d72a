/*
 * Handles three kinds of request message: listing condominiums from the CRM service, cancelling
 * PagoPA flows or their debt positions, and reading the submission codes of PagoPA flows. Each
 * handler first runs a pre-processing check and returns at once if it fails. It then calls the
 * matching API helper and answers the client through InviaMessaggioRispostaOK or
 * InviaMessaggioRispostaErrore, using the reply message produced by that check. Most results of
 * remote calls travel inside the reply payload as CEsitoOperazione values, so a reply sent as OK
 * can still carry errors.
 */
using MessaggiTrayGeco;
using TLauncher.varie;
using DalriNixCommon;
using NorriNo;
using NorriNo.ClassiEventi;
using System.IO.Compression;
using DalriVex.risposte;
using TLauncher.Applicazione.API;

using TLauncher.API;
using TLauncher.API.moduli.pago_pa.richieste;
using TLauncher.API.moduli.pago_pa.risposte;


namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable
    {
        #region Metodi Private

        /// <summary>
        /// Builds the condominium list for the licence code and password in the request. The
        /// generic parameters let the caller pick concrete message subclasses, which must have
        /// parameterless constructors.
        /// </summary>
        private async Task ElaboraGetCondomini<TRichiesta, TRisposta>
            (
                CMessaggioNamedPipesBase pMessaggio,
                CDatiClient pClientData
            )
            where TRichiesta : CMessaggioRichiestaGetCondomini, new()
            where TRisposta : CMessaggioRispostaGetCondomini, new()
        {
            // Uses the check variant without a client requirement; on failure nothing more is sent
            // from this method.
            var lVerifica = await VerifichePreElaborazioneCaronteNoCliente<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (lVerifica.Failure)
                return;
            var lData = lVerifica.Data;

            // The typed request is read straight from the incoming message here, not from the
            // verification data as the other handlers do.
            TRichiesta lRichiesta = NorriNo.Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);
            TRisposta lRisposta = new TRisposta();
            try
            {
                var lResList = await CApiServerFactory.getCrmApiHelper().GetCondomini(lData.utenteCliente, lData.gestionale, lRichiesta.codice_licenza, lRichiesta.Password, CancellationToken.None);
                // A failed service result is forwarded as an error reply carrying the service
                // message, and no partial list is sent.
                if (lResList.Failure)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, lResList.GetMessage());
                    return;
                }
                var condomini = lResList.Data;

                // The list is created before the loop, so an empty service result still gives a
                // non-null, empty list in the reply.
                lRisposta.condomini = new List<CCondominioMsg>();
                foreach (var obj in condomini)
                {
                    // Only type, IBAN and tax representative are copied. Edifici is set to null,
                    // so building data is never passed on to the client.
                    var info = new CCondominioInfo
                    {
                        tipo = obj.info.tipo,
                        Iban = obj.info.Iban,
                        Edifici = null,
                        RappresentanteFiscale = obj.info.RappresentanteFiscale,
                    };

                    // Fields are copied one to one. obj.indirizzo and obj.info are read without
                    // null checks, so a condominium missing either throws, and the catch below
                    // turns that into an error reply.
                    var condominio = new CCondominioMsg
                    {
                        condominio_id = obj.condominio_id,
                        codice_fiscale = obj.codice_fiscale,
                        nome_condominio = obj.nome_condominio,
                        attivo = obj.attivo,
                        archiviato = obj.archiviato,
                        modificabile = obj.modificabile,
                        indirizzo = new CCondominioIndirizzo
                        {
                            presso = obj.indirizzo.presso,
                            via = obj.indirizzo.via,
                            civico = obj.indirizzo.civico,
                            cap = obj.indirizzo.cap,
                            localita = obj.indirizzo.localita,
                            provincia = obj.indirizzo.provincia,
                            nazione = obj.indirizzo.nazione,
                            codice_catastale_comune = obj.indirizzo.codice_catastale_comune,
                            comune = obj.indirizzo.comune,
                            lat = obj.indirizzo.lat,
                            lng = obj.indirizzo.lng
                        },
                        info = info

                    };
                    lRisposta.condomini.Add(condominio);
                }

                // Sent only after every element has been mapped, so the client gets the whole list
                // or an error.
                InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);
            }
            catch (Exception ex)
            {
                // The message embeds the full exception text, stack trace included.
                var lMessaggio = $"Errore imprevisto in '{nameof(ElaboraGetCondomini)}' - '{ex}'";
                InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, lMessaggio);
            }
        }

        /// <summary>
        /// Cancels PagoPA flows. Flows without a submission id are sent an unconfirmation, and the
        /// others have their debt positions deleted. Results are reported per flow and, for
        /// deletions, per debt position.
        /// </summary>
        private async Task ElaboraRichiestaAnnullaPagoPA<TRichiesta, TRisposta>
            (
                CMessaggioNamedPipesBase pMessaggio,
                CDatiClient pClientData
            )
            where TRichiesta : CMessaggioRichiestaAnnullaPagoPA, new()
            where TRisposta : CMessaggioRispostaAnnullaPagoPA, new()
        {
            var lVerifica = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (lVerifica.Failure)
                return;
            var lData = lVerifica.Data;

            var lRisposta = new TRisposta();

            // The permission is checked on the active account from the application configuration,
            // before any PagoPA call.
            DalriNixCommon.CEsitoOperazione esitoPermesso = VerificaPermessoUtentePagoPA(
                                App.Configurazione.GestioneUtenti.AccountAttivo);

            // When permission is denied, no API call is made. Every requested flow gets the denial
            // as its Esito, and the reply still goes out as OK, so the client reads the denial
            // flow by flow.
            if (esitoPermesso.IsErrore)
            {
                foreach (var flusso in lData.msgRichiesta.flussi)
                {
                    var res = new CResAnnullaFlussoPagoPA();
                    res.codice_fiscale_condominio = flusso.codice_fiscale_condominio;
                    res.submission_id = flusso.submission_id;
                    res.Esito = esitoPermesso;
                    lRisposta.flussi.Add(res);
                }

                InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);
                return;
            }

            try
            {
                // A missing or empty flow list is rejected with an error reply rather than an
                // empty OK reply.
                if (lData.msgRichiesta.flussi == null || lData.msgRichiesta.flussi.Count == 0)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, $"Non sono stati passati flussi da annullare");
                    return;
                }

                CEsitoOperazione lEsitoOp = new CEsitoOperazione(EsitoOperazioneEnum.OK);

                // Flows are processed in request order and independently. A failing flow records
                // its Esito and moves on with continue, so one failure does not stop the rest.
                foreach (var flusso in lData.msgRichiesta.flussi)
                {
                    List<CResEliminaFlusso>? lListaEliminaFlussi = null;
                    var lRisposteFlusso = new CResAnnullaFlussoPagoPA();
                    lRisposteFlusso.codice_fiscale_condominio = flusso.codice_fiscale_condominio;
                    lRisposteFlusso.submission_id = flusso.submission_id;
                    lRisposteFlusso.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK);

                    // The helper targets the test or the production environment according to
                    // UsaAmbienteTest on the incoming message.
                    var pagoPA = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                    // The branch depends on submission_id. If it is empty, the flow gets a
                    // confirmation call with conferma = false. Otherwise its debt positions are
                    // deleted by submission code.
                    if (string.IsNullOrEmpty(flusso.submission_id))
                    {
                        var elaborazionePrimaConferma = new CReqConfermaFlusso
                        {
                            chiave = lData.gestionale.ClienteId,
                            idFlusso = flusso.IdFlusso,
                            conferma = false
                        };

                        CRisultatoApi<CResConfermaFlusso> resApi = await pagoPA.ConfermaInvioFlusso(lData.utenteCliente, elaborazionePrimaConferma, CancellationToken.None);

                        // On failure, the API outcome replaces the default OK Esito and the flow
                        // is still added to the reply.
                        if (!resApi.Esito.IsOk)
                        {
                            lRisposteFlusso.Esito = resApi.Esito;
                            lRisposta.flussi.Add(lRisposteFlusso);
                            lEsitoOp.listaSottoEsiti.Add(lRisposteFlusso.Esito);
                            continue;
                        }

                        // On success the flow is reported with an OK Esito and no disposizioni
                        // entries.
                        lRisposta.flussi.Add(lRisposteFlusso);
                    }
                    else
                    {
                        // submission_id is sent as codiceFlusso and lista_clientDebtPositionId as
                        // identificativiPd. The same request list also drives the per-position
                        // results below.
                        var elaborazioneSuccessivaConferma = new CReqGetStatoPosDeb
                        {
                            chiave = lData.gestionale.ClienteId,
                            flusso = new CReqGetStatoPosDeb_Flusso()
                            {
                                codiceFlusso = flusso.submission_id,
                                identificativiPd = flusso.lista_clientDebtPositionId
                            }
                        };

                        CRisultatoApi<CResEliminaFlusso> resApiDel = await pagoPA.EliminaPosizioniDebitorie(lData.utenteCliente, elaborazioneSuccessivaConferma, CancellationToken.None);
                        // If the deletion call fails, the flow carries that outcome and no
                        // per-position results are built for it.
                        if (!resApiDel.Esito.IsOk)
                        {
                            lRisposteFlusso.Esito = resApiDel.Esito;
                            lRisposta.flussi.Add(lRisposteFlusso);
                            lEsitoOp.listaSottoEsiti.Add(lRisposteFlusso.Esito);
                            continue;
                        }
                        lListaEliminaFlussi = resApiDel.RispostaAPI;

                        // The flow is added before its disposizioni are filled. Later additions go
                        // into the same object, so they still appear in the reply.
                        lRisposta.flussi.Add(lRisposteFlusso);


                        List<string> lClientDebtPositions = new List<string>();

                        // When the list is taken from the response, every id comes from
                        // lListaEliminaFlussi itself, so the "not found" case below cannot arise
                        // for it.
                        if (flusso.lista_clientDebtPositionId.Count == 0)
                        {
                            //Se non indicato, prendo tutte le ddp in elaborazione del flusso
                            lClientDebtPositions = lListaEliminaFlussi.Select(d => d.identificativoPd).ToList();
                        }
                        else
                        {
                            lClientDebtPositions = flusso.lista_clientDebtPositionId;
                        }

                        int i = 0;
                        foreach (var clientDebtPositionId in lClientDebtPositions)
                        {
                            i++;
                            var lMsg = clientDebtPositionId ?? "";
                            var lResDp = new CResAnnullaDisposizionePagoPA();
                            lResDp.clientDebtPositionId = clientDebtPositionId;
                            // Entries are matched on identificativoPd, and the first match wins if
                            // an id repeats. Example: request [A, C], response holds only A. A
                            // gets OK or the service error, and C gets ERRORE "non trovata".
                            var lRispostaApiClienDebtId = lListaEliminaFlussi.FirstOrDefault(d => d.identificativoPd == clientDebtPositionId);
                            if (lRispostaApiClienDebtId == null)
                            {
                                lResDp.Esito = new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, default(TipoErroreEnum), $"Disposizione {lMsg} non trovata nella risposta API");
                                lRisposteFlusso.disposizioni.Add(lResDp);
                                continue;
                            }

                            lResDp.Esito = new CEsitoOperazione(EsitoOperazioneEnum.OK, default(TipoErroreEnum), $"Disposizione {lMsg} annullata");
                            // A non-null errore replaces the OK outcome with its descrizione and
                            // keeps its codice as CodiceErroreString.
                            if (lRispostaApiClienDebtId.errore != null)
                            {
                                lResDp.Esito = new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, lRispostaApiClienDebtId.errore.descrizione) { CodiceErroreString = lRispostaApiClienDebtId.errore.codice };
                            }

                            lRisposteFlusso.disposizioni.Add(lResDp);
                        }
                    }
                }

                // The reply is OK even when some flows or positions failed, so the client must
                // inspect each Esito.
                InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);

            }
            catch (Exception ex)
            {
                var lMessaggio = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante("ElaboraRichiestaAnnullaPagoPA")}' - '{ex}'";
                InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, lMessaggio);
            }
        }

        /// <summary>
        /// Maps each requested flow id to its PagoPA submission code and reports whether the
        /// service marks the flow as deleted.
        /// </summary>
        private async Task ElaboraRichiestaCodiciFlussoPagoPA<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio,
                CDatiClient pClientData)
            where TRichiesta : CMessaggioRichiestaCodiciFlussoPagoPA, new()
            where TRisposta : CMessaggioRispostaCodiciFlussoPagoPA, new()
        {
            var lVerifica = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (lVerifica.Failure)
                return;
            var lData = lVerifica.Data;

            var lRisposta = new TRisposta();


            try
            {
                // A missing or empty id list is answered with an error reply and no service call.
                if (lData.msgRichiesta.ListaIdFlussi == null || lData.msgRichiesta.ListaIdFlussi.Count == 0)
                {
                    InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, $"Non sono stati passati flussi");
                    return;
                }

                var pagoPA = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                // All ids go to the service in a single batch call.
                var req = new CReqGetFlussiStato
                {
                    chiave = lData.gestionale.ClienteId,
                    idFlussi = lData.msgRichiesta.ListaIdFlussi
                };

                var res = await pagoPA.FlussiStato(lData.utenteCliente, req, CancellationToken.None);

                // A service failure is sent as an OK reply whose Esito holds the failure and whose
                // Flussi list stays empty.
                if (!res.Esito.IsOk)
                {
                    lRisposta.Esito = res.Esito;
                    InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);
                    return;
                }

                var lista = res.RispostaAPI;

                // The loop walks the requested ids, not the response, so the reply follows request
                // order and ignores response entries nobody asked for.
                foreach (var idFlussoDaTrovare in lData.msgRichiesta.ListaIdFlussi)
                {
                    var infoFlusso = new CInfoFlussoPagoPA
                    {
                        Eliminato = false,
                        IdFlusso = idFlussoDaTrovare,
                        SubmissionId = ""
                    };

                    // Lookup is by id; if the same id appears twice in the response, the first
                    // entry is used.
                    var elemento = lista.FirstOrDefault(f => f.id == idFlussoDaTrovare);

                    if (elemento != null)
                    {
                        infoFlusso.SubmissionId = elemento.codiceFlusso;
                        // Eliminato is true only for the exact code "ERRORE_FLUSSO_NON_TROVATO".
                        // Example: entry {id 7, codiceFlusso "X", that error} gives SubmissionId
                        // "X" and Eliminato true, while any other error leaves Eliminato false.
                        infoFlusso.Eliminato = elemento.errore != null && elemento.errore.codice == "ERRORE_FLUSSO_NON_TROVATO";
                    }
                    else
                    {
                        // An id missing from the service answer ends the whole request early. The
                        // reply carries the flows found so far, and Esito holds an error naming the
                        // missing flow.
                        lRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, default(TipoErroreEnum), $"Flusso {idFlussoDaTrovare} non trovato nella risposta API");
                        InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);
                        return;
                    }

                    lRisposta.Flussi.Add(infoFlusso);
                }

                // Reached only when every requested id was found; Esito is not set on this path.
                InviaMessaggioRispostaOK(lData.msgRisposta, pClientData, lRisposta);

            }
            catch (Exception ex)
            {
                var lMessaggio = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante("ElaboraRichiestaCodiciFlussoPagoPA")}' - '{ex}'";
                InviaMessaggioRispostaErrore<TRisposta>(lData.msgRisposta, pClientData, lMessaggio);
            }
        }

        #endregion
    }
}
