/*
 * Checks each row's installed program against a remote update API and then runs a staged update on
 * the rows the user selected. The check method compares the executable, database and offered
 * versions and fills the row's DatiAggiornamento, which the update method later reads. The update
 * method filters the rows, may ask for confirmation, and groups the rows into requests kept in a
 * dictionary of CUpdateFilesItem. That dictionary goes through three stages in order: files to
 * delete, download, then delete-and-copy. Each stage hands the same items and the constructor's
 * cancellation token to the request's software object. Progress and errors go out through the
 * AggiornamentoProgresso event, and the App.AggiornamentoInCorso flag stays true for the whole
 * run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.Configurazione;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.viewModels;
using TLauncher.Varie;

namespace TLauncher.varie.GestioneAggiornamenti
{
    /// <summary>
    /// Classe per la gestione degli aggiornamenti dei
    /// gestionali utilizzati, utilizzando API Rest
    /// </summary>
    public class CGestioneAggiornamenti
    {
        /// <summary>
        /// Starts as null! only to satisfy nullability; the constructor always assigns it, and init
        /// forbids reassignment after construction.
        /// </summary>
        protected Varie.Logging.CLoggerHelper _logger { get; init; } = null!;

        /// <summary>
        /// Reads the shared application context on each access instead of caching it in the
        /// instance.
        /// </summary>
        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        /// <summary>
        /// In this class, progress is a percentage from 0 to 100, and listaErrori is null except
        /// when reporting ErroreDuranteEsecuzioneAggiornamento.
        /// </summary>
        public delegate void AggiornamentoProgressoHandler(
            List<CConfigurazioneGestionale> gestionali,
            int progress,
            EnumTipoAggiornamento stato,
            List<CError> listaErrori,
            string dettagli = "");

        // Evento
        public event AggiornamentoProgressoHandler? AggiornamentoProgresso;

        // Metodo di "gancio" per attivare l'evento dalla parte protetta o
        // esternamente
        public virtual void OnAggiornamentoProgresso(List<CConfigurazioneGestionale> gestionali,
            int progress, EnumTipoAggiornamento stato, List<CError> listaErrori, string dettagli = "")
        {
            // With no subscribers the null-conditional call does nothing. Handlers run on the
            // calling thread, which in the download and copy stages is a thread-pool thread. UI
            // subscribers must therefore marshal back themselves.
            AggiornamentoProgresso?.Invoke(gestionali, progress, stato, listaErrori, dettagli);
        }

        /// <summary>
        /// Overload for grid rows: each row is turned into its configuration through
        /// GetGestionaleFromRiga before the event is raised. Passing a
        /// List&lt;CDataRowGestionali&gt; with a null error list resolves here.
        /// </summary>
        public virtual void OnAggiornamentoProgresso(List<CDataRowGestionali> gestionali, int progress, EnumTipoAggiornamento stato,
            List<CError> listaErrori, string dettagli = "")
        {
            AggiornamentoProgresso?.Invoke(gestionali.Select(a => a.GetGestionaleFromRiga()).ToList(), progress, stato, listaErrori, dettagli);
        }

        /// <summary>
        /// Passed unchanged to every software call in the delete-list, download and copy stages, so
        /// cancelling it affects all three.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Crea una nuova istanza
        /// </summary>
        /// <param name="cancellationToken"></param>
        public CGestioneAggiornamenti(CancellationToken cancellationToken)
        {
            this._cancellationToken = cancellationToken;
            // The logger is tagged with the runtime type name, so a subclass logs under its own
            // name.
            _logger = new Varie.Logging.CLoggerHelper(App, GetType().Name);
        }

        /// <summary>
        /// Verifica se il gestionale può iniziare un aggiornamento in base a cosa è stato rilevato riguardo alla
        /// versione dei file e del database.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private static bool VerificaSeStatoDatiConsenteAggiornamento(CDataRowGestionali dataRow)
        {
            // An invalid license rules the row out before its data state is even looked at.
            if (!dataRow.LicenzaValida)
                return false;
            // DatiDisponibili is the only data state that lets an update go ahead.
            List<EnumStatoDatiGestionale> statiDatiConsentiti = new List<EnumStatoDatiGestionale>()
            { EnumStatoDatiGestionale.DatiDisponibili };
            return statiDatiConsentiti.Contains(dataRow.StatoDati);
        }

        /// <summary>
        /// Verifica aggiornamenti del gestionale e restituisce il gestionale interpretato
        /// </summary>
        /// <returns></returns>
        public async Task<CResult<CDataRowGestionali>> VerificaAggiornamentiGestionale(CDataRowGestionali dataRow)
        {
            // Any exception below becomes an error result that carries the exception text, so
            // callers never see it thrown.
            try
            {
                CConfigurazioneGestionale gestionale = dataRow.GetGestionaleFromRiga();
                // Errors from an earlier check are cleared so that a new failure's errors are not
                // appended to old ones.
                dataRow.DatiAggiornamento.StatoAggiornamentoErroList.Clear();

                // In base a cosa è stato rilevato riguardo alla versione dei files e del database non è possibile procedere nell'aggiornamento
                if (!VerificaSeStatoDatiConsenteAggiornamento(dataRow))
                    return new CErrorResult<CDataRowGestionali>($"Impossibile verificare aggiornamenti su gestionale {gestionale.Descrizione} in " +
                        $"quanto non rilevati i dati di versione");

                // Recupero la licenza
                CResult<CDatiLicenzaGestionale> licenzaGestionale = await gestionale.GetDatiLicenzaGestionale();

                // The row is left as it is when license data cannot be read; only the returned
                // result reports the problem.
                if (licenzaGestionale.Failure)
                    return new CErrorResult<CDataRowGestionali>($"Impossibile verificare aggiornamenti su gestionale {gestionale.Descrizione} in " +
                        $"quanto non rilevati i dati di licenza");



                var licenza = licenzaGestionale.Data;

                string? licenzaTxt = "";

                // A missing update license is only logged as a warning, and the API request is
                // still sent with an empty license string.
                var licenzaAggiornamenti = App.Configurazione.GetLicenzaPerAggiornamentoSw(gestionale);
                if (licenzaAggiornamenti.Failure)
                {
                    _logger.LogWarning($"In '{CUtility.GetFunzioneChiamante()}' impossibile ottenere il campo 'Licenza'" +
                        $" necessario per chiamare le API relative agli aggiornamenti.\n\n" +
                        $"Dettaglio errore: {licenzaAggiornamenti.GetMessage()}");
                    licenzaTxt = "";
                }
                else
                    licenzaTxt = licenzaAggiornamenti.Data;

                // The request carries the program's API code, the executable version read from the
                // row, and the license text.
                CVersioneSoftwareClienteReq req = new CVersioneSoftwareClienteReq
                {
                    software_id = gestionale.Software.getCodSoftwareForApi(),
                    versione_attuale = dataRow.VersioneEseguibile,
                    licenza = licenzaTxt
                };

                CResult<CVersioneSoftwareClienteResp> resp = await gestionale.Software.CheckAggiornamento(gestionale, req);

                // Restituisco un errore se la chiamata a check aggiornamento non ha avuto successo
                if (resp.Failure)
                {
                    // On an API failure the row is marked NessunAggiornamento and the API errors
                    // are copied into its error list, so the UI can show them even though the
                    // method returns an error.
                    dataRow.DatiAggiornamento.ImpostaStatoErrore(EnumTipoAggiornamento.NessunAggiornamento);
                    dataRow.DatiAggiornamento.StatoAggiornamentoErroList.AddRange(resp.GetErrors());
                    _logger.LogError(resp.GetMessage());

                    return new CErrorResult<CDataRowGestionali>($"Impossibile verificare aggiornamenti su gestionale" +
                        $" {gestionale.Descrizione} {resp.GetMessage()}");
                }
                else
                {
                    // A reply whose version string does not parse is treated as a failure, and no
                    // version comparison takes place.
                    Version? versioneAggiornamentoDisponibile = CVersionsHelper.StringToVersion(resp.Data.versione);

                    if (versioneAggiornamentoDisponibile == null
                    )
                    {
                        var msg = $"Errore: impossibile ottenere la versione dalla risposta API per il gestionale" +
                            $" {gestionale.ToString()}";
                        _logger.LogError(msg);
                        dataRow.DatiAggiornamento.ImpostaStatoErrore(EnumTipoAggiornamento.NessunAggiornamento);
                        return new CErrorResult<CDataRowGestionali>(msg);
                    }
                    else
                    {
                        _logger.LogMessage($"Versione attuale Gestionale {dataRow.VersioneEseguibile} " +
                            $"versione db attuale {dataRow.VersioneDB.ToString()} " +
                            $"Nuova versione del gestionale '{gestionale.ToString()}' " +
                            $"disponibile: {versioneAggiornamentoDisponibile}");
                        Version? versioneAttualeDB, versioneAttualeGestionale;

                        // Both current versions are parsed here, and the comparisons below read
                        // them with the null-forgiving operator.
                        versioneAttualeDB = CVersionsHelper.StringToVersion(dataRow.VersioneDB);
                        versioneAttualeGestionale = CVersionsHelper.StringToVersion(dataRow.VersioneEseguibile);

                        // Se la versione del gestionale è già aggiornata non serve fare altro
                        if (versioneAttualeGestionale!.CompareTo(versioneAggiornamentoDisponibile) >= 0)
                        {
                            // ImpostaStatoErrore returns the update data, which lets
                            // RichiedeAggiornamentoDB be cleared in the same statement.
                            dataRow.DatiAggiornamento.ImpostaStatoErrore(EnumTipoAggiornamento.NessunAggiornamento)
                                .RichiedeAggiornamentoDB = false;
                            _logger.LogMessage($"{gestionale.ToString()} risulta già aggiornato.");
                            return new CSuccessResult<CDataRowGestionali>(dataRow);
                        }
                        // Se la versione del database è maggiore della versione del gestionale
                        // o uguale (richiede solamente l'aggiornamento dei files)
                        else if (versioneAttualeDB!.CompareTo(versioneAggiornamentoDisponibile) >= 0)
                        {
                            // se la versione attuale del database è maggiore della versione del gestionale allora
                            // ci sono ancora aggiornamenti da effettuare (si richiede l'aggiornamento dei files sicuramente,
                            // e si mette a false il campo RichiedeAggiornamentoTuttiPC in quanto negli altri
                            // casi non sarebbe sicuro effettuare l'operazione in maniera parziale).
                            if (versioneAttualeDB.CompareTo(versioneAttualeGestionale) > 0)
                            {
                                // Reached when executable < offer <= database, e.g. executable
                                // 5.1.0, database 5.3.0 and offer 5.3.0. Only the files need
                                // replacing, so both the DB flag and the all-stations flag stay
                                // false.
                                dataRow.DatiAggiornamento.ImpostaStato(
                                        EnumTipoAggiornamento.AggiornamentoDisponibile,
                                        versioneAggiornamentoDisponibile,
                                        CVersionsHelper.StringToVersion(resp.Data.max_major_minor_release),
                                        resp!.Data.tipo_versione,
                                        versioneAggiornamentoDisponibile
                                    );
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoDB = false;
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoTuttiPC = false;
                                _logger.LogMessage($"Necessario aggiornare '{gestionale.ToString()}' con i files da API");
                            }
                            else
                            {
                                dataRow.DatiAggiornamento.ImpostaStato(
                                EnumTipoAggiornamento.NessunAggiornamento, null, null, "",
                                null);
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoDB = false;
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoTuttiPC = false;
                                _logger.LogMessage($"Non è necessario aggiornare '{gestionale.ToString()}' perché già aggiornato.");
                            }
                        }
                        else
                        {
                            // se entrambe le verifiche sopra danno risultato negativo ci dovrebbe essere la necessità di
                            // aggiornare anche il database.
                            // in questo caso verifico se richiede l'aggiornamento di tutte le postazioni.
                            // Questa opzione è necessaria se è richiesto un aggiornamento che comporta delle modifiche alla
                            // struttura logica del database, che in quanto tale richiedono l'aggiornamento di tutte le postazioni condivise.
                            if (CVersionsHelper.VerificaSeRichiedeAggiornamentoTuttiPC(versioneAttualeDB,
                                versioneAggiornamentoDisponibile))
                            {
                                // Reached when both executable and database are below the offer,
                                // e.g. both at 5.2.0 with offer 5.3.0. Whether every station must
                                // be updated is decided by CVersionsHelper from the database and
                                // offered versions.
                                _logger.LogMessage($"Aggiornamento di tutte le postazioni richiesto per {gestionale.ToString()}");
                                dataRow.DatiAggiornamento.ImpostaStato(
                                        EnumTipoAggiornamento.AggiornamentoDisponibile,
                                        versioneAggiornamentoDisponibile,
                                        CVersionsHelper.StringToVersion(resp.Data.max_major_minor_release),
                                        resp!.Data.tipo_versione,
                                        versioneAggiornamentoDisponibile
                                    );
                                // Both flags set to true make EffettuaAggiornamento ask for
                                // confirmation before running the update.
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoDB = true;
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoTuttiPC = true;
                            }
                            // Se non si richiede l'aggiornamento di tutte le postazioni c'è la possibilità di aggiornare direttamente con i file
                            // disponibili recuperati dall'API
                            else
                            {
                                // The database is also behind, but the helper found no need for
                                // every station to update, so the downloaded files are applied to
                                // this station alone.
                                _logger.LogMessage($"E' possibile aggiornare {gestionale.ToString()} con i files prelevati tramite API");
                                dataRow.DatiAggiornamento.ImpostaStato(
                                        EnumTipoAggiornamento.AggiornamentoDisponibile,
                                        versioneAggiornamentoDisponibile,
                                        CVersionsHelper.StringToVersion(resp.Data.max_major_minor_release),
                                        resp!.Data.tipo_versione,
                                        versioneAggiornamentoDisponibile
                                    );
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoDB = false;
                                dataRow.DatiAggiornamento.RichiedeAggiornamentoTuttiPC = false;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors include the full exception text, stack trace included, because the
                // interpolation calls ex.ToString().
                return new CErrorResult<CDataRowGestionali>($"Errore durante la verifica degli aggiornamenti " +
                    $"dei gestionali: {ex}");
            }
            // Only the three update-available paths reach this point. The already-updated path
            // returned success above, and every failure returned an error.
            return new CSuccessResult<CDataRowGestionali>(dataRow);
        }

        /// <summary>
        /// Metodo che scorre l'elenco dei gestionali e verifica se qualcuno
        /// è in esecuzione
        /// </summary>
        /// <param name="pListaGestionali"></param>
        /// <returns><c>true</c> se almeno uno dei gestionali è in esecuzione, <c>false</c> in caso contrario</returns>
        public static CResult<bool> VerificaEsecuzioneGestionali(List<CDataRowGestionali> pListaGestionali)
        {
            // Unexpected exceptions come back as an error result naming the calling function.
            try
            {
                bool trovatoInEsecuzione = false;
                string gestionaliInEsecuzione = "";

                // Trovo i gestionali in esecuzione
                List<CDataRowGestionali> gestionaliDaScartare = new List<CDataRowGestionali>();
                // The running rows are collected first and removed in a second loop, because
                // removing from a list during foreach throws InvalidOperationException.
                foreach (CDataRowGestionali t in pListaGestionali)
                {
                    var gestionale = t.GetGestionaleFromRiga();
                    if (gestionale.IsGestionaleInEsecuzione())
                    {
                        trovatoInEsecuzione = true;
                        gestionaliInEsecuzione += gestionale.Descrizione + "\n";
                        gestionaliDaScartare.Add(t);
                    }
                }

                // Rimuovo dalla lista gestionali su cui effettuare l'aggiornamento quelli
                // in esecuzione
                foreach (var row in gestionaliDaScartare)
                {
                    // This changes the caller's list: when the method returns, the list holds only
                    // rows whose program was not running.
                    pListaGestionali.Remove(row);
                }

                // A running program turns the whole result into an error, even though the list has
                // already been cut down to the rows that can proceed.
                if (trovatoInEsecuzione)
                {
                    string msg = $"I seguenti gestionali sono in esecuzione:\n" +
                            $"\n{gestionaliInEsecuzione}\n" +
                            $"E' necessario chiudere questi gestionali per procedere con " +
                            $"l'aggiornamento.";
                    // Shows a modal warning that lists one running program per line and blocks
                    // until it is closed.
                    MessageBox.Show(msg, "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return new CErrorResult<bool>(msg);
                }

                // Success is always true; the useful outcome is the reduced list.
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new CErrorResult<bool>($"Errore imprevisto in" +
                        $" {CUtility.GetFunzioneChiamante()}:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Effettua l'aggiornamento del/dei gestionale/i
        /// </summary>
        /// <param name="_listaGestionali"></param>
        /// <returns></returns>
        public async Task<CResult<bool>> EffettuaAggiornamento(List<CDataRowGestionali> _listaGestionali)
        {
            try
            {
                // Set before any work starts, and reset in finally so that a cancellation, an
                // error or an exception cannot leave it set.
                App.AggiornamentoInCorso = true;
                _logger.LogTesting(nameof(EffettuaAggiornamento));
                // Reassigning the parameter to a filtered copy means the removals made later never
                // touch the list the caller passed in.
                _listaGestionali = _listaGestionali.Where(a => VerificaSeStatoDatiConsenteAggiornamento(a)).ToList();

                // The confirmation is needed only when at least one remaining row is flagged for
                // an update of every station.
                if (_listaGestionali.Any(a => a.DatiAggiornamento.RichiedeAggiornamentoTuttiPC))
                {
                    string gestionaliDaAggiornare = "";
                    int i = 0;
                    foreach (var gestionale in _listaGestionali)
                    {
                        if (gestionale.DatiAggiornamento.RichiedeAggiornamentoTuttiPC)
                        {
                            gestionaliDaAggiornare += gestionale.Descrizione + "\n";
                            i++;
                            // At most five names are listed. After the fifth, the suffix counts
                            // all remaining filtered rows, flagged or not: with 8 rows, 6 of them
                            // flagged, it shows five names and "+ altri 3".
                            if (i == 5)
                            {
                                gestionaliDaAggiornare += $"+ altri {_listaGestionali.Count - 5} gestionali";
                                break;
                            }
                        }
                    }

                    // i picks singular or plural wording. Answering No returns an error result,
                    // and the finally block still runs.
                    if (MessageBox.Show($"Attenzione, si {(i == 1 ? "sta" : "stanno")} per aggiornare {(i == 1 ? "il seguente gestionale" : "i seguenti gestionali")}:\n" +
                                        $"\n{gestionaliDaAggiornare}\n" +
                                       $"Questo tipo di aggiornamento richiede " +
                                       $"che tutte le altre postazioni che utilizzano lo stesso gestionale, " +
                                       $"" +
                                       $"se presenti, vengano aggiornate." +
                                       $"\n\n" +
                                       $"Se prosegui, solo questa postazione verrà aggiornata inizialmente. " +
                                       $"Dovrai successivamente occuparti di aggiornare anche le altre postazioni collegate." +
                                       $"\n\n" +
                                        $"Scegli 'Sì' se vuoi procedere con l'aggiornamento di questa postazione e gestire manualmente " +
                                        $"gli aggiornamenti delle altre.\n\n" +
                                       $"Scegli 'No' se preferisci rimandare l'operazione e coordinare " +
                                       $"gli aggiornamenti di tutte le altre postazioni in un momento successivo." +
                                       $"", "Attenzione (necessario aggiornamento di tutte le postazioni)",
                                       MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                        == DialogResult.No)
                    {
                        return new CErrorResult<bool>("Aggiornamento annullato dall'utente");
                    }
                }

                // Keeps only rows that the check method left in the AggiornamentoDisponibile
                // state.
                _listaGestionali = _listaGestionali.Where(x => x.DatiAggiornamento.StatoAggiornamento ==
                    EnumTipoAggiornamento.AggiornamentoDisponibile).ToList();
                // Requests are built only from rows ticked for update. If there are none, the
                // method returns success and does nothing, apart from the final event in finally.
                var updateList = CreateRequestedUpdatesList(_listaGestionali);
                if (updateList.Count == 0)
                {
                    return new CSuccessResult<bool>(true);
                }

                App.LogService.LogMessage("Prima di verifica gestionali in esecuzione");
                // Only used for logging. Its real effect is removing running rows from
                // _listaGestionali, after updateList was built, so a request made only of running
                // rows still gets an entry with no rows.
                var esitoVerificaEsecuzione = VerificaEsecuzioneGestionali(_listaGestionali);

                App.LogService.LogMessage($"Dopo di verifica gestionali in esecuzione, success:{esitoVerificaEsecuzione.Success}");
                App.LogService.LogMessage($"Inizio aggiornamento di {_listaGestionali.Count} gestionali");

                // If every row was removed because it was running, the method returns success with
                // no work done; the user has already seen the warning dialog.
                if (_listaGestionali.Count == 0)
                {
                    return new CSuccessResult<bool>(true);
                }

                // Fixed milestones split the bar: 0 for the delete list, 30 for download, 60 for
                // copy, 100 at the end. Per-request percentages reported inside the stages can
                // fall in between.
                OnAggiornamentoProgresso(_listaGestionali, 0, EnumTipoAggiornamento.InCorso, null);

                // Items start with an empty filesFolder. The later stages pass each item to the
                // software, and the copy stage reads filesFolder, SetupExe and filesToDelete from
                // it.
                var updateFilesDict = CreateUpdateFilesDictionary(updateList, _listaGestionali);

                App.LogService.LogMessage("Prima di chiamata api files da eliminare");
                OnAggiornamentoProgresso(_listaGestionali, 0, EnumTipoAggiornamento.InCorso, null, "files da eliminare");
                // Each stage finishes for every request before the next one starts, because each
                // stage awaits all its tasks.
                await OttieniFilesDaEliminare(updateFilesDict);
                App.LogService.LogMessage("Dopo di chiamata api files da eliminare");

                OnAggiornamentoProgresso(_listaGestionali, 30, EnumTipoAggiornamento.InCorso, null, "download");

                App.LogService.LogMessage("Prima di chiamata api download files");
                await OttieniFilesDaAggiornare(updateFilesDict);
                App.LogService.LogMessage("Dopo di chiamata api download files");

                OnAggiornamentoProgresso(_listaGestionali, 60, EnumTipoAggiornamento.InCorso, null, "copia files");

                App.LogService.LogMessage("Prima di chiamata elimina e copia files");
                await EseguiFisicamenteAggiornamento(updateFilesDict);
                App.LogService.LogMessage("Dopo di chiamata elimina e copia files");

                // An item's esito is set to the failing result when a copy fails. All failure
                // messages are joined one per line into the returned error, and the Completato
                // event is then skipped.
                var falliti = updateFilesDict.Values.Where(v => v.esito.Failure).ToList();
                if (falliti.Count > 0)
                    return new CErrorResult<bool>(string.Join("\n", falliti.Select(v => v.esito.GetMessage())));

                OnAggiornamentoProgresso(_listaGestionali, 100, EnumTipoAggiornamento.Completato, null, "completato");
                App.LogService.LogMessage("Fine aggiornamento");

                // Al termine dell'aggiornamento ripulisco la versione scelta,
                // in modo tale che nel caso si cerchino nuovi aggiornamenti non
                // si usi impropriamente la versione di prima
                foreach (var row in _listaGestionali)
                {
                    // Runs only after a full success; on failure or cancellation VersioneScelta is
                    // kept.
                    row.DatiAggiornamento.VersioneScelta = null;
                }

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                var seg = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' : '{ex}'";
                // The exception is logged in full before it is turned into an error result.
                _logger.LogException(ex);
                return new CErrorResult<bool>(seg);
            }
            finally
            {
                // Fires on every exit, so after a success subscribers receive Completato and then
                // NessunAggiornamento at 100. On an early return it reports on whatever
                // _listaGestionali held at that moment.
                OnAggiornamentoProgresso(_listaGestionali, 100, EnumTipoAggiornamento.NessunAggiornamento, null, "completato");
                App.AggiornamentoInCorso = false;
            }
        }

        private static List<CRequestedUpdate> CreateRequestedUpdatesList(List<CDataRowGestionali> _listaGestionali)
        {
            // Only rows ticked for update make requests. Each request records the current
            // executable version, the offered version as a string, and the software object for the
            // row.
            return _listaGestionali
                 .Where(a => a.SelezionatoPerAggiornamento)
                 .Select(a => new CRequestedUpdate
                 {
                     versioneAttuale = a.VersioneEseguibile,
                     versioneRichiesta = a.DatiAggiornamento.VersioneDisponibile.ToString()!,
                     software = GetSoftware(a),
                 })
                 .Distinct().ToList(); // quelli con stesso SoftwareId e stessa versione possono essere affrontati insieme;
        }

        /// <summary>
        /// Returns null when no software type can be resolved for the row. The debugger break fires
        /// only while a debugger is attached, and has no effect otherwise.
        /// </summary>
        private static TLauncher.varie.tipiSoftware.CSoftware? GetSoftware(CDataRowGestionali row)
        {
            var software = TLauncher.varie.tipiSoftware.CGestoreTipiSoftware.GetSoftware(row);
            if (software.Failure)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return null;
            }

            return software.Data;
        }

        private static Dictionary<CRequestedUpdate, CUpdateFilesItem> CreateUpdateFilesDictionary(
                List<CRequestedUpdate> requestedUpdates, List<CDataRowGestionali> _listaGestionali)
        {
            // Distinct above and this dictionary both use CRequestedUpdate's default equality, so
            // keys are unique and Add cannot throw for a duplicate request.
            Dictionary<CRequestedUpdate, CUpdateFilesItem> updateFilesDict = new();

            foreach (var ruv in requestedUpdates)
            {
                // Rows are matched back to a request by available version, current executable
                // version and software, the same three values the request is made of.
                var gestionali = _listaGestionali
                        .Where(a => a.SelezionatoPerAggiornamento &&
                        a.DatiAggiornamento.VersioneDisponibile == CVersionsHelper.StringToVersion(ruv!.versioneRichiesta) &&
                        a.VersioneEseguibile == ruv.versioneAttuale &&
                        Equals(GetSoftware(a), ruv.software)
                        )
                        .Select(a => a.GetGestionaleFromRiga()).ToList();

                // Each request owns one item that lists the configurations of every matching row;
                // the later stages share and fill that item.
                updateFilesDict.Add(ruv, new CUpdateFilesItem
                {
                    gestionali = gestionali,
                    requestedUpdate = ruv,
                    filesFolder = ""
                });
            }
            return updateFilesDict;
        }

        private async Task OttieniFilesDaEliminare(Dictionary<CRequestedUpdate, CUpdateFilesItem> updateFilesDict)
        {
            // One task per request, all started together, so the delete lists for different
            // requests are fetched at the same time.
            List<Task> tasks = new List<Task>();

            foreach (var ru in updateFilesDict.Keys)
            {
                var t = Task.Run(async () =>
                {
                    // A failure is only logged here, and the run goes on to the download stage. An
                    // exception thrown inside the task reaches EffettuaAggiornamento's catch
                    // through Task.WhenAll.
                    var esito = await ru.software!.OttieniFilesDaEliminare(ru, updateFilesDict[ru], this._cancellationToken);

                    if (esito.Failure)
                    {
                        App.LogService.LogError($"Errore in '{CUtility.GetFunzioneChiamante()}' " +
                                $"{esito.GetMessage()}");
                    }
                });

                tasks.Add(t);
            }

            // Task.WhenAll completes only after all requests finish, and it rethrows if any task
            // faulted.
            await Task.WhenAll(tasks);
        }

        private async Task OttieniFilesDaAggiornare(Dictionary<CRequestedUpdate, CUpdateFilesItem> updateFilesDict)
        {
            List<Task> tasks = new List<Task>();

            foreach (var requestUpdate in updateFilesDict.Keys)
            {
                // Downloads for different requests run at the same time, each on its own
                // thread-pool task.
                var t = Task.Run(async () =>
                {
                    // The Progress<int> is created inside Task.Run, where there is no
                    // synchronization context. Its callback therefore runs on the thread pool and
                    // reports each percentage for this request's rows only.
                    var esitoDownload = await requestUpdate.software!.ScaricaAggiornamento(requestUpdate, updateFilesDict[requestUpdate],
                        this._cancellationToken,
                        new Progress<int>(
                            (percent) => {
                                OnAggiornamentoProgresso(updateFilesDict[requestUpdate].gestionali, percent, EnumTipoAggiornamento.InCorso,
                                                        null);
                            }
                ));

                    if (esitoDownload.Failure)
                    {
                        // A failed download raises an error event for the request's rows with the
                        // API errors attached, then is logged.
                        OnAggiornamentoProgresso(updateFilesDict[requestUpdate].gestionali,
                        0, EnumTipoAggiornamento.ErroreDuranteEsecuzioneAggiornamento, esitoDownload.GetErrors().ToList());

                        App.LogService.LogError($"Errore in '{CUtility.GetFunzioneChiamante()}' " +
                        $"{esitoDownload.GetMessage()}");
                    }
                    else
                    {
                        // A finished download reports 10 for the request's rows, which moves their
                        // bar back from the download percentage.
                        OnAggiornamentoProgresso(updateFilesDict[requestUpdate].gestionali,
                        10, EnumTipoAggiornamento.InCorso,
                            null);
                    }
                });
                tasks.Add(t);
            }
            await Task.WhenAll(tasks);
        }

        private async Task EseguiFisicamenteAggiornamento(Dictionary<CRequestedUpdate, CUpdateFilesItem> updateFilesDict)
        {
            // Unlike the earlier stages, copying runs one configuration at a time: each Task.Run
            // is awaited before the next one starts.
            foreach (var kvp in updateFilesDict)
            {
                // Items already marked as failed are skipped whole, and none of their rows are
                // copied.
                if (!kvp.Value.esito.Failure)
                {
                    foreach (var gestionale in kvp.Value.gestionali)
                    {
                        // Task.Run keeps the copy work off the caller's thread while the loop
                        // still waits for each copy in turn.
                        await Task.Run(async () =>
                        {
                            // The request's software (brand and white label included) copies the files.
                            var result = await kvp.Key.software!.CancellaECopiaFilesAggiornamentoGestionale(gestionale, kvp.Value.filesFolder,
                                    kvp.Value.SetupExe,
                                    kvp.Value.filesToDelete, kvp.Key.versioneRichiesta, this._cancellationToken,
                                    new Progress<CProgressDataFileCopy>(((progressData) =>
                                    OnAggiornamentoProgresso(new List<CConfigurazioneGestionale> { gestionale }, progressData.Percentuale,
                            EnumTipoAggiornamento.InCorso, null))));

                            // The check is per item, so the other configurations of the same item
                            // are still copied. A later failure overwrites esito, so only the last
                            // failing result of an item is reported.
                            if (result.Failure)
                            {
                                // Storing the result on the item is what lets
                                // EffettuaAggiornamento's failure check find this error.
                                kvp.Value.esito = result;
                                OnAggiornamentoProgresso(new List<CConfigurazioneGestionale> { gestionale }, 0,
                                    EnumTipoAggiornamento.ErroreDuranteEsecuzioneAggiornamento, result.GetErrors().ToList());
                                App.LogService.LogError($"Errore in '{CUtility.GetFunzioneChiamante()}' {result.GetMessage()}");
                            }
                        });
                    }
                }
            }
        }
    }
}
