/*
 * Handles three kinds of PagoPA requests that arrive as named-pipe messages: downloading the PDFs
 * for a batch of flussi, sending a new flusso, and reading the state of existing flussi. Each
 * handler first awaits VerifichePreElaborazione and returns at once if it fails. On success it
 * takes the typed request, the reply template, the gestionale key and the client user from the
 * returned data. It then calls the IApiPagoPA helper picked by the message's UsaAmbienteTest flag,
 * once per flusso or position, and collects per-item esiti so that one failing item does not stop
 * the others. Each handler finishes by sending one reply through the InviaMessaggioRisposta*
 * helpers.
 */
using TLauncher.API;
using TLauncher.API.moduli.pago_pa;
using TLauncher.API.moduli.pago_pa.richieste;
using TLauncher.API.moduli.pago_pa.risposte;
using TLauncher.API.responses;
using TLauncher.varie;
using DalriNixCommon;
using DalriVex;
using TLauncher.Applicazione;
using TLauncher.Applicazione.API;
using MessaggiTrayGeco;
using System.CodeDom.Compiler;
using System.Dynamic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NorriNo.ClassiEventi;
using CommandLine;
using PdfSharp.Drawing;
using RestSharp;

namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable
    {
        #region DOWNLOAD PDF PAGOPA

        /// <summary>
        /// Processes every flusso in the request in turn: it downloads a zip of PDFs from the API,
        /// unpacks it into a temp folder and copies each disposizione's PDF into the flusso's
        /// target folder. It then passes all copied files, grouped by destination, to
        /// MergeAndSortPdf, and only after that deletes every temp zip and folder. Errors in one
        /// flusso or one disposizione are written into that item's own esito. The overall reply is
        /// sent as an error only when the merge fails or an unexpected exception sets esito to
        /// Errore.
        /// </summary>
        private async Task ElaboraRichiestaDownloadPdfPagoPA<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData) where TRichiesta : CMessaggioRichiestaDownloadPdfPagoPA, new() where TRisposta : CMessaggioRispostaDownloadPdfPagoPA, new()
        {
            string pdfZipRisposta = string.Empty;
            string cartellaTemp = string.Empty;
            // Collects the (zip, temp folder) pair of every flusso. Deleting happens only in the
            // finally block, because the merge reads the unpacked originals from these folders.
            var fileTemporanei = new List<(string zip, string cartella)>();

            try
            {
                var check = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);

                if (check.Failure)
                {
                    return;
                }

                CRisultatoPreVerifica<TRichiesta, TRisposta> preVerifiche = check.Data;

                // Maps each destination PDF path to the unpacked source files copied there. If two
                // disposizioni resolve to the same destination name, both sources end up under the
                // same key.
                Dictionary<string, List<string>> filesPerFlusso = new Dictionary<string, List<string>>();
                TRisposta rispostaElaborazione = new TRisposta();
                CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma);

                try
                {
                    #region Generazione dei file .pdf da ogni flusso nella richiesta (per singolo file, direttamente)

                    foreach (CDisposizioniPdfPagoPA flusso in preVerifiche.msgRichiesta.flussi)
                    {
                        // Per ogni flusso, inizializzo i percorsi di temp usati solo nel ciclo ed eventualmente puliti.
                        fileTemporanei.Add((pdfZipRisposta, cartellaTemp));
                        // Reset so that a flusso skipped before its own paths are set passes empty
                        // strings to the cleanup list, not the previous flusso's paths.
                        pdfZipRisposta = string.Empty;
                        cartellaTemp = string.Empty;

                        CRispostaPdfDisposizioniPagoPA risposta = CreaRispostaPdfVuota<TRichiesta, TRisposta>(flusso);
                        // Gestisco il fatto che non è stata indicata la cartella dove produrre i pdf
                        if (string.IsNullOrEmpty(flusso.nome_cartella_pdf))
                        {
                            // A missing target folder only fails this flusso. It is not added to
                            // esito.listaSottoEsiti, unlike the API failure below.
                            risposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Per il flusso '{flusso.codice_fiscale_condominio}' non è stata indicata la cartella in cui produrre i pdf.");
                            rispostaElaborazione.flussi.Add(risposta);
                            continue; // Non bloccante! Passo al prossimo flusso nella lista
                        }

                        IApiPagoPA pagoPAApi = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                        // The request carries the flusso's submission_id and the
                        // clientDebtPositionId of every disposizione, so the zip should hold one
                        // PDF per position.
                        CReqDownloadPdf richiesta = new CReqDownloadPdf
                        {
                            chiave = preVerifiche.gestionale.ClienteId,
                            flusso = new CReqDownloadPdf_Flusso
                            {
                                codiceFlusso = flusso.submission_id,
                                identificativiPd = flusso.disposizioni.Select(x => x.clientDebtPositionId).ToList()
                            }
                        };

                        // INIZIO ARCHIVIO FILE...
                        string dirTemp = Path.GetTempPath();
                        // The zip name combines condominio code, submission id and a seconds
                        // timestamp, for example download_pdf_flussi_ABC_S1_20240101120000.zip, so
                        // flussi processed in turn get separate files.
                        pdfZipRisposta = Path.Combine(dirTemp, $"download_pdf_flussi_{flusso.codice_fiscale_condominio}_{flusso.submission_id}_{DateTime.Now.Formatta("yyyyMMddHHmmss")}.zip");

                        // The API call writes the downloaded zip to pdfZipRisposta. Its esito only
                        // reports the call itself, so the file's existence is checked separately
                        // below.
                        CRisultatoApi<CResponseApiBase> risultatoApi = await pagoPAApi.DownloadPdfDisposizioni(preVerifiche.utenteCliente, richiesta, pdfZipRisposta, CancellationToken.None);

                        // Gestione dell'errore per il singolo flusso
                        if (!risultatoApi.Esito.IsOk)
                        {
                            risposta.Esito = risultatoApi.Esito;
                            rispostaElaborazione.flussi.Add(risposta);
                            esito.listaSottoEsiti.Add(risposta.Esito);
                            continue; // Non bloccante! Passo al prossimo flusso nella lista
                        }

                        // Se non siamo riusciti ad ottenere il file zip, allora logghiamo un esito di errore all'interno di questo singolo flusso.
                        // NON deve bloccare la generazione degli altri flussi nella lista.
                        if (!File.Exists(pdfZipRisposta))
                        {
                            risposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Errore: impossibile ottenere il file .zip con i pdf, file atteso: {pdfZipRisposta}");
                            rispostaElaborazione.flussi.Add(risposta);
                            // NON esco dal processo, passo al successivo ciclo
                            continue; // Non bloccante! Passo al prossimo flusso nella lista
                        }
                        // The unzip folder reuses the zip's naming pattern without the extension,
                        // which keeps both temp items easy to pair for cleanup.
                        cartellaTemp = Path.Combine(dirTemp, $"download_pdf_flussi_{flusso.codice_fiscale_condominio}_{flusso.submission_id}_{DateTime.Now.Formatta("yyyyMMddHHmmss")}");

                        CResult<bool> resDecomprimi = CUtility.DecomprimiFilesInCartella(pdfZipRisposta, cartellaTemp, true);

                        if (resDecomprimi.Failure)
                        {
                            risposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Errore: impossibile decomprimere il file {pdfZipRisposta} in {cartellaTemp}: {resDecomprimi.GetMessage()}");
                            rispostaElaborazione.flussi.Add(risposta);
                            // Deletes this flusso's temp items right away. The same pair is still
                            // added to fileTemporanei later, so cleanup runs on it again in the
                            // finally block.
                            CGestoreComunicazioni.PuliziaFilesTemporaneiDownloadPdfPagoPa(zipFilePath: pdfZipRisposta, tempFolderUnzip: cartellaTemp);
                            continue; // Non bloccante! Passo al prossimo flusso nella lista
                        }
                        else
                        {
                            int i = 0;
                            // The flusso's reply is added before its disposizioni are filled.
                            // Entries added to risposta.disposizioni below still show up in it
                            // because the same object is referenced.
                            rispostaElaborazione.flussi.Add(risposta);
                            foreach (CDownloadDisposizionePagoPA disposizione in flusso.disposizioni)
                            {
                                i++;
                                var clientDebtPositionId = disposizione.clientDebtPositionId ?? "";

                                // Di solito non accade, ma se non viene passato il nome del file del pdf in uscita, usiamo lo stesso nome che avrebbe usato l'API
                                var nomeFileConPdf = "";
                                if (string.IsNullOrEmpty(disposizione.nome_file_pdf))
                                {
                                    // Fallback name built from the flusso and the position, for
                                    // example condominio ABC and position P1 give ABC_P1.pdf.
                                    nomeFileConPdf = $"{flusso.codice_fiscale_condominio}_{disposizione.clientDebtPositionId}.pdf";
                                }
                                else
                                {
                                    nomeFileConPdf = disposizione.nome_file_pdf;
                                }

                                CRispostaPdfDisposizionePagoPA rispostaFile = new CRispostaPdfDisposizionePagoPA();
                                rispostaFile.clientDebtPositionId = disposizione.clientDebtPositionId;
                                rispostaFile.path_pdf = "";
                                rispostaFile.esito = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma);

                                // Inside the zip, each PDF is expected to be named after its
                                // clientDebtPositionId.
                                string nomeFilePdfOriginale = Path.Combine(cartellaTemp, $"{disposizione.clientDebtPositionId}.pdf");
                                // Rejects a position id whose combined path leaves the temp
                                // folder, such as one containing ..\, as well as a PDF absent from
                                // the zip. Either case fails only this disposizione.
                                if (!PercorsoInCartella(cartellaTemp, nomeFilePdfOriginale) || !File.Exists(nomeFilePdfOriginale))
                                {
                                    rispostaFile.esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Pdf per la disposizione {clientDebtPositionId} non trovato nella risposta API");
                                    risposta.disposizioni.Add(rispostaFile);
                                    continue; // Non bloccante! Passo al prossimo file nella lista
                                }

                                // uso la directory passata dall'utente
                                string nuovoFileName = Path.Combine(flusso.nome_cartella_pdf, nomeFileConPdf);
                                // Same containment check on the caller-supplied file name: a name
                                // like ..\x.pdf resolves outside nome_cartella_pdf and is refused.
                                if (!PercorsoInCartella(flusso.nome_cartella_pdf, nuovoFileName))
                                {
                                    rispostaFile.esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, descrizione: $"Nome del file pdf '{nomeFileConPdf}' non valido per la disposizione {clientDebtPositionId}");
                                    risposta.disposizioni.Add(rispostaFile);
                                    continue; // Non bloccante! Passo al prossimo file nella lista
                                }
                                // Overwrites any existing file at the destination.
                                File.Copy(nomeFilePdfOriginale, nuovoFileName, true);

                                rispostaFile.path_pdf = nuovoFileName;

                                #region Accorpamento dei files in base alla cartella específica contenuta nel messaggio di specifica del file: filesPerDirectory

                                // Aggiungi il percorso del file originale nella lista corrispondente al pdf di destinazione
                                if (!filesPerFlusso.ContainsKey(rispostaFile.path_pdf))
                                {
                                    filesPerFlusso[rispostaFile.path_pdf] = new List<string>();
                                }

                                // The map stores the unpacked original, not the copy, so the merge
                                // reads from the temp folder. This is why the temp folders must
                                // survive until after MergeAndSortPdf.
                                filesPerFlusso[rispostaFile.path_pdf].Add(nomeFilePdfOriginale);
                                risposta.disposizioni.Add(rispostaFile);
                                #endregion
                            }
                            #region Clear flagsAndVariables
                            risposta = null;
                            #endregion
                        }
                    }
                    #endregion

                    #region Accorpamento del contenuto dei files contenuti in filesPerDirectory in un unico Pdf corrispondente nella sua cartella specifica (con redrag dell'ordine)

                    // A merge failure turns the whole reply into an error, even when every flusso
                    // above succeeded.
                    if (MergeAndSortPdf(filesPerFlusso).Failure)
                    {
                        esito.esito = EsitoOperazioneEnum.Errore;
                        esito.descrizione = "Errore nel merge dei files pdf.";
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    esito.esito = EsitoOperazioneEnum.Errore;
                    esito.descrizione = $"Errore imprevisto in '{nameof(ElaboraRichiestaDownloadPdfPagoPA)}' - '{ex}'";
                }
                finally
                {
                    // Adds the last flusso's paths, or those of the flusso in progress when an
                    // exception hit. Every pair collected is then passed to cleanup after the
                    // merge has run.
                    fileTemporanei.Add((pdfZipRisposta, cartellaTemp));
                    foreach (var (zip, cartella) in fileTemporanei)
                        CGestoreComunicazioni.PuliziaFilesTemporaneiDownloadPdfPagoPa(zipFilePath: zip, tempFolderUnzip: cartella);
                }

                if (!esito.IsErrore)
                {
                    // On success, rispostaElaborazione carries every flusso and disposizione
                    // esito, including per-item errors.
                    InviaMessaggioRispostaOK<TRisposta>(preVerifiche.msgRisposta, pClientData, rispostaElaborazione);
                }
                else
                {
                    // The error reply carries only the description, not the per-flusso details
                    // gathered in rispostaElaborazione.
                    InviaMessaggioRispostaErrore<TRisposta>(preVerifiche.msgRisposta, pClientData, esito.descrizione);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Tells whether percorso resolves to a location under cartella, after both are made
        /// absolute and any .. segments resolved. The separator appended to the base stops C:\out
        /// from matching C:\output\a.pdf, and the comparison ignores case. For example, cartella
        /// C:\out with percorso C:\out\..\x.pdf resolves to C:\x.pdf and returns false.
        /// </summary>
        private static bool PercorsoInCartella(string cartella, string percorso)
        {
            string baseCompleta = Path.GetFullPath(cartella);
            if (!baseCompleta.EndsWith(Path.DirectorySeparatorChar))
            {
                baseCompleta += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(percorso).StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        /// <summary>
        /// Sends a new flusso to PagoPA. After the pre-checks it verifies the active account's
        /// PagoPA permission, builds the API request from the pipe message and calls InvioFlusso.
        /// On success it replies with the returned submission code and flusso id, plus one
        /// sub-esito per debt position.
        /// </summary>
        private async Task ElaboraRichiestaInvioFlussoPA<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData) where TRichiesta : CMessaggioRichiestaInvioFlussoPA, new() where TRisposta : CMessaggioRispostaInvioFlussoPA, new()
        {
            try
            {
                var check = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);

                if (check.Failure)
                {
                    return;
                }

                CRisultatoPreVerifica<TRichiesta, TRisposta> preVerifiche = check.Data;

                TRisposta messaggioRisposta = new TRisposta();

                // Inizializza l'esito
                messaggioRisposta.SubmissionID = "";
                messaggioRisposta.Esito = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma);

                // Verifica permessi
                CEsitoOperazione esito_verifica_permessi = VerificaPermessoUtentePagoPA(App.Configurazione.GestioneUtenti.AccountAttivo);
                if (esito_verifica_permessi.IsErrore)
                {
                    messaggioRisposta.Esito = esito_verifica_permessi;
                    // The denial travels inside the reply's Esito while still using the OK send
                    // path, so the client reads the error from the esito.
                    InviaMessaggioRispostaOK<TRisposta>(preVerifiche.msgRisposta, pClientData, messaggioRisposta);
                    return;
                }

                // OTTIENI RISPOSTA + HASH INVIO
                try
                {
                    IApiPagoPA pagoPAApi = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                    // A null result means the pipe message could not be converted, and the client
                    // gets an error reply without any API call being made.
                    CReqInvioFlusso richiesta = CReqInvioFlusso.CreaDaMessaggioNamedPipes(preVerifiche.msgRichiesta);
                    if (richiesta == null)
                    {
                        InviaMessaggioRispostaErrore<TRisposta>(preVerifiche.msgRisposta, pClientData, "Errore nella creazione della richiesta di invio flusso PagoPA");
                        return;
                    }

                    // The key always comes from the pre-checked gestionale, replacing anything the
                    // conversion may have set.
                    richiesta.chiave = preVerifiche.gestionale.ClienteId;

                    CResInvioFlusso? risposta = null;

                    CRisultatoApi<CResInvioFlusso> risultatoApi = await pagoPAApi.InvioFlusso(preVerifiche.utenteCliente, richiesta, CancellationToken.None);
                    if (!risultatoApi.Esito.IsOk)
                    {
                        messaggioRisposta.Esito = risultatoApi.Esito;
                        // Replies with the API's own esito together with a fixed error text. No
                        // position sub-esiti are added in this case.
                        InviaMessaggioRisposta<TRisposta>(preVerifiche.msgRisposta, pClientData, messaggioRisposta, true, "Errore durante la chiamata API di invio flusso pagoPA");
                        return;
                    }

                    risposta = risultatoApi.GetRispostaAPISingola();

                    int i = 0;
                    // The sub-esiti are built from the positions in the request, not from the API
                    // reply. Each one is marked InProgramma and carries the position id in
                    // datoAggiuntivo.
                    foreach (CReqInvioFlussoPos disposizione in richiesta.posizioniDebitorie)
                    {
                        i++;
                        string payload = $"{disposizione.identificativoPd} - {disposizione.descrizione} - {disposizione.codiceFiscale}";

                        messaggioRisposta.Esito.listaSottoEsiti.Add(new CEsitoOperazione
                        {
                            esito = EsitoOperazioneEnum.InProgramma,
                            datoAggiuntivo = disposizione.identificativoPd,
                            descrizione = $"Disposizione inviata correttamente ({payload})"
                        });

                    }

                    // Popolo il messaggio (quando esito = inProgramma, i Sotto_esiti vengono ritornati e non resettati)
                    if (!messaggioRisposta.Esito.IsErrore)
                    {
                        messaggioRisposta.SubmissionID = risposta.codiceFlusso;
                        messaggioRisposta.IdFlusso = risposta.id;
                    }

                    InviaMessaggioRispostaOK<TRisposta>(preVerifiche.msgRisposta, pClientData, messaggioRisposta);
                }
                catch (Exception ex)
                {
                    // Failures after the pre-checks become an error reply that includes the
                    // exception text. Failures inside the pre-checks themselves reach the outer
                    // catch and are rethrown.
                    InviaMessaggioRispostaErrore<TRisposta>(preVerifiche.msgRisposta, pClientData, $"Errore imprevisto in '{nameof(ElaboraRichiestaInvioFlussoPA)}' - '{ex}'");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reports the state of each requested flusso. For every flusso it calls InfoFlusso. Then,
        /// for each disposizione it returns, it calls InfoStampaAvviso to get notice and bollettino
        /// URLs and the amount, and InfoPagamento to get the payment state. Everything is gathered
        /// into one reply.
        /// </summary>
        private async Task ElaboraRichiestaStatoPagoPA<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData) where TRichiesta : CMessaggioRichiestaStatoPagoPA, new() where TRisposta : CMessaggioRispostaStatoPagoPA, new()
        {
            try
            {
                var check = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);

                if (check.Failure)
                {
                    return;
                }

                CRisultatoPreVerifica<TRichiesta, TRisposta> preVerifiche = check.Data;

                TRisposta messaggioRisposta = new TRisposta();

                CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma);

                int i = 0;
                foreach (CStatoFlussoPagoPA statoFlusso in preVerifiche.msgRichiesta.flussi)
                {
                    i++;
                    // A fresh API helper is obtained for each flusso, always for the message's
                    // environment.
                    var api = CApiServerFactory.getPagoPAApiHelper(pMessaggio.UsaAmbienteTest);

                    // The flow-info request needs the key as a number: a null ClienteId becomes 0.
                    CReqInfoFlussoPagoPA richiesta = new CReqInfoFlussoPagoPA() { chiave = preVerifiche.gestionale.ClienteId?.toLong() ?? 0, codice_fiscale = statoFlusso.cod_fiscale_condominio, anno_riferimento = statoFlusso.anno_riferimento, cod_condominio = statoFlusso.cod_condominio };

                    // The per-flusso result starts with the request's identifiers, so even a
                    // failed flusso is returned with its fiscal code, year and condominio code.
                    CStatoFlussoPagoPA siteRes = new CStatoFlussoPagoPA(EsitoOperazioneEnum.InProgramma, "", statoFlusso.cod_fiscale_condominio, statoFlusso.anno_riferimento, statoFlusso.cod_condominio);

                    CResInfoFlussoPagoPA? risposta = null;
                    CRisultatoApi<CResInfoFlussoPagoPA> risultatoApi = await api.InfoFlusso(preVerifiche.utenteCliente, richiesta, CancellationToken.None);
                    if (!risultatoApi.Esito.IsOk)
                    {
                        siteRes.Esito = risultatoApi.Esito;
                        siteRes.Esito.descrizione = risultatoApi.Esito.descrizione;
                        messaggioRisposta.flussi.Add(siteRes);
                        // Any failing flusso marks the whole reply NonOk. This stops the promotion
                        // to Ok at the end, while the remaining flussi are still processed.
                        messaggioRisposta.Esito.esito = EsitoOperazioneEnum.NonOk;
                        continue;
                    }
                    risposta = risultatoApi.GetRispostaAPISingola();

                    siteRes.Esito = risultatoApi.Esito;
                    siteRes.Esito.descrizione = "Ok";
                    siteRes.codice_flusso_api = risposta.codiceFlusso;
                    siteRes.data_ultimo_aggiornamento = risposta.dataUltimoAggiornamento;
                    // Both date-time values go through PulisciData before being returned to the
                    // client.
                    siteRes.data_ora_ultimo_aggiornamento = risposta.dataOraUltimoAggiornamento.PulisciData();
                    siteRes.data_creazione = risposta.dataCreazione;
                    siteRes.data_ora_creazione = risposta.dataOraCreazione.PulisciData();
                    siteRes.nome_file_istruzioni = risposta.nomeFileIstruzioni;
                    siteRes.nome_file_rendicontazione = risposta.nomeFileRendicontazione;
                    // Replaces the requested condominio code with creditor fiscal code and IPA
                    // code joined by an underscore, for example 123_abc.
                    siteRes.cod_condominio = $"{risposta.codiceFiscaleCreditore}_{risposta.codiceIpaCreditore}";

                    foreach (var item in risposta.statoDisposizioni)
                    {
                        // The payment query uses the raw clientDebtPositionId, while the notice
                        // query below uses the sanitized form.
                        CReqInfoPagamentoPagoPA richiestaInfoPagamento = new CReqInfoPagamentoPagoPA() { chiave = preVerifiche.gestionale.ClienteId, codice_fiscale = statoFlusso.cod_fiscale_condominio, anno_riferimento = statoFlusso.anno_riferimento, cod_condominio = statoFlusso.cod_condominio, IdPendenza = item.clientDebtPositionId };

                        CStatoFlussoDisposizionePagoPA disp = new CStatoFlussoDisposizionePagoPA();

                        disp.id_unita_immobiliare = item.nome_unita_immobiliare ?? "";

                        CReqInfoStampaAvvisoPagoPA rReqInfoStampaAvviso = new CReqInfoStampaAvvisoPagoPA() { id_pendenza_client = item.clientDebtPositionId_Sanificato, chiave = preVerifiche.gestionale.ClienteId };
                        // The notice lookup is optional. If it fails, url_avviso, url_bollettino
                        // and importo are left unset and the disposizione is still reported.
                        CRisultatoApi<CResInfoStampaAvvisoPagoPA> rResStampaAvviso = await api.InfoStampaAvviso(preVerifiche.utenteCliente, rReqInfoStampaAvviso, CancellationToken.None);
                        if (rResStampaAvviso.Esito.IsOk)
                        {
                            disp.url_avviso = rResStampaAvviso.GetRispostaAPISingola().url_avviso_notifica;
                            disp.url_bollettino = rResStampaAvviso.GetRispostaAPISingola().url_bollettino;
                            disp.importo = rResStampaAvviso.GetRispostaAPISingola().importo;
                        }

                        disp.clientDebtPositionId_Sanificato = item.clientDebtPositionId_Sanificato;
                        // Default esito uses the state from the flow info. It is replaced below by
                        // the InfoPagamento esito whether that call succeeds or fails.
                        disp.esito = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma, item.stato_pendenza) { datoAggiuntivo = item.clientDebtPositionId };

                        #region Chiama le api delle info sulla posizione debitoria pagamento e ne ottiene lo stato, se OK lo aggiunge alle disposizioni
                        CRisultatoApi<CResInfoPagamentoPagoPA> rRisultatoApi = await api.InfoPagamento(preVerifiche.utenteCliente, richiestaInfoPagamento, CancellationToken.None);
                        if (rRisultatoApi.Esito.IsOk)
                        {
                            disp.esito = rRisultatoApi.Esito;
                            disp.esito.descrizione = rRisultatoApi.GetRispostaAPISingola().stato_pendenza;
                        }
                        else
                        {
                            // On failure the API's esito is kept and tagged with the position id
                            // so the client can match it. The disposizione is still added before
                            // skipping to the next one.
                            disp.esito = rRisultatoApi.Esito;
                            disp.esito.datoAggiuntivo = item.clientDebtPositionId;
                            siteRes.disposizioni.Add(disp);
                            continue;
                        }
                        #endregion

                        siteRes.disposizioni.Add(disp);
                    }
                    messaggioRisposta.flussi.Add(siteRes);
                }

                // Promotes to Ok only when no flusso set NonOk, Esito is still InProgramma, and at
                // least one flusso was processed. An empty request leaves the esito as it was.
                if(messaggioRisposta.Esito.esito == EsitoOperazioneEnum.InProgramma && messaggioRisposta.flussi.Count > 0)
                {
                    messaggioRisposta.Esito.esito = EsitoOperazioneEnum.Ok;
                }

                InviaMessaggioRispostaOK<TRisposta>(preVerifiche.msgRisposta, pClientData, messaggioRisposta);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
