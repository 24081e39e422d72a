namespace TLauncher.Applicazione.Varie.CopiaFiles
{
    using System.Security.Cryptography;
    using Newtonsoft.Json;
    using TLauncher.Applicazione.Varie.tipiSoftware;
    using DalriNixCommon;
    using TLauncher;
    using TLauncher.varie;
    using TLauncher.Varie.Logging;

    internal class CCopiaFilesJob : IDisposable
    {

        #region Private Fields

        int _filesElaborati = 0;
        #endregion

        #region Public Events

        public event EventHandler<NotificaMessaggioEventArgs> NotificaMessaggio;

        #endregion Public Events

        #region Public Properties

        private static CContestoApplicazione App
        { get => CContestoApplicazione.GetInstance(); }
        public string PathPercorsoRecuperoCopiaInterrotta { get; set; }

        public string Titolo { get; set; } = "Copia File";
        public int MilliSecondsNotifica { get; set; } = 1000;
        public int NumeroTentativi { get; set; } = 3;
        public int MaxErroriConsecutivi { get; set; } = 5;
        public bool UtilizzaCheckSum { get; set; }

        /// <summary>
        /// Integer percentage, rounded down. Example: 7 of 9 files copied gives 700 / 9 = 77. An
        /// empty list gives 0 instead of dividing by zero.
        /// </summary>
        public int Progress => Files.Count == 0 ? 0 : Files.Count(f => f.Copiato) * 100 / Files.Count;
        private List<CopiaFileEntry> Files { get; set; } = new();
        private bool IsInProgress { get; set; }
        /// <summary>
        /// Used as a modulo divisor in SalvaStatoOgniXFiles, so it must be greater than zero.
        /// </summary>
        public int SalvaJsonOgniXFiles { get; set; } = 10;

        #endregion Public Properties
        private readonly string _baseFileNamePathRecupero = "CopiaFilesJob_Recupero";

        public CCopiaFilesJob()
        {

        }

        #region Protected Methods

        /// <summary>
        /// A path that is already set is kept. That is the only way to resume a run: set the path
        /// to an existing recovery file before calling EsecuzioneAsync. Otherwise every run gets a
        /// new timestamped name that cannot exist yet.
        /// </summary>
        protected virtual void Inizializza()
        {
            // Se non diversamente richiesto, creo il percorso di recupero base
            if (string.IsNullOrWhiteSpace(PathPercorsoRecuperoCopiaInterrotta))
            {
                // Genera un nome di file che includa data e ora
                string timestampSuffix = $"{_baseFileNamePathRecupero}_{DateTime.Now:yyyyMMdd_HHmmss}.json";
                PathPercorsoRecuperoCopiaInterrotta = Path.Combine(GetPercorsoRecuperoCopiaInterrotta(), timestampSuffix);
            }
        }

        /// <summary>
        /// Calcola lo SHA256 di un file in modo asincrono.
        /// </summary>
        /// <param name="filePath">Percorso completo del file.</param>
        /// <returns>Lo SHA256 in formato esadecimale in minuscolo.</returns>
        /// <exception cref="IOException">Lanciato se il file non può essere aperto per la lettura.</exception>
        private async static Task<string> CalcolaChecksumAsync(string filePath)
        {
            using var sha256 = SHA256.Create();
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
            byte[] hash = await Task.Run(() => sha256.ComputeHash(stream)).ConfigureAwait(false);
            // Produces 64 lowercase hex characters. Both sides of every comparison use this
            // method, so case always matches.
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Esegue una prevalidazione prima di iniziare le operazioni di copia.
        /// Ad esempio, controlla che la lista dei file non sia vuota o che il percorso dello stato non sia nullo.
        /// </summary>
        /// <returns>Esito della validazione.</returns>
        protected virtual CEsitoOperazione Validate()
        {
            CEsitoOperazione esito = new(
                    esito: EsitoOperazioneEnum.Ok,
                    descrizione: $"Validazione iniziale");

            try
            {
                // Runs after any recovery file has been loaded. A recovery file that deserialises
                // to nothing therefore fails here.
                if (Files == null || Files.Count == 0)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(
                    esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                    descrizione: $"Non sono stati specificati files da copiare"), true);
                    return esito;
                }

                if (string.IsNullOrWhiteSpace(PathPercorsoRecuperoCopiaInterrotta))
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(
                    esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                    descrizione: "Il percorso dello stato del file (StatoFilePath) non può essere vuoto."), true);
                    return esito;
                }
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(
                esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                descrizione: $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'"), true);
            }

            return esito;
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Esegue in modo asincrono la copia dei file inclusi nel job, con supporto immediato di cancellazione.
        /// Prima di procedere, effettua una validazione "light" della configurazione.
        /// </summary>
        /// <param name="token">CancellationToken per interrompere l'operazione.</param>
        /// <param name="progress">Oggetto IProgress per notificare lo stato della copia.</param>
        public async Task<CEsitoOperazione> EsecuzioneAsync(CancellationToken token, IProgress<CopiaProgress> progress = null)
        {
            CEsitoOperazione esito = new(
                  esito: EsitoOperazioneEnum.Ok,
                  descrizione: $"Copia files operazione '{Titolo}'");

            bool avviato = false;
            try
            {
                // Evito di eseguire l'operazione se ce ne è una in corso
                if (IsInProgress)
                {
                    return CEsitoOperazione.CreaEsitoErrore("Operazione già in corso.");
                }
                IsInProgress = true;
                avviato = true;
                
                // Must run before the existence check below, because it may create the recovery
                // path that the check uses.
                Inizializza();

                // Carica i dati persistenti, se esistono
                if (File.Exists(PathPercorsoRecuperoCopiaInterrotta))
                {
                    // Replaces the whole list. Entries added with AggiungiFile or AggiungiCartelle
                    // before this call are discarded in favour of the saved ones.
                    Files = CopyJobPersistence.CaricaJob(PathPercorsoRecuperoCopiaInterrotta);
                    App.LogService.LogMessage($"Ripresa copia", EnumGravita.OK);
                }

                // Esegue la validazione "light"
                CEsitoOperazione esitoValidazione = Validate();
                if (!esitoValidazione.IsOk)
                {
                    App.LogService.LogError($"Errore durante la validazione: {esitoValidazione.descrizione}");
                    return esitoValidazione;
                }

                // Notifica inizio copia
                OnNotificaMessaggio($"Inizio copia di {Files.Count(f => !f.Copiato)} files\n");

                // Avvio della copia asincrona
                await CopiaAsync(token, progress).ConfigureAwait(false);

                // The recovery file is deleted only when every entry is copied. After partial
                // failures it stays on disk so that a later run can resume.
                if (Files.All(f => f.Copiato))
                {
                    File.Delete(PathPercorsoRecuperoCopiaInterrotta);
                    App.LogService.LogMessage($"File di stato '{PathPercorsoRecuperoCopiaInterrotta}' eliminato.", EnumGravita.OK);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation that reaches this point returns an error outcome instead of
                // throwing. The recovery file is kept.
                return CEsitoOperazione.CreaEsitoErrore("Operazione annullata dall'utente.");
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore durante la copia: {ex}");
                return CEsitoOperazione.CreaEsitoErrore($"Errore durante la copia: {ex.Message}");
            }
            finally
            {
                if (avviato)
                {
                    IsInProgress = false;
                }
            }

            return esito;
        }

        /// <summary>
        /// Verifica se esiste almeno un file JSON di recupero nella cartella parametrica, usando la stessa logica di base del file per assegnare il nome.
        /// Restituisce CEsitoOperazione; se positivo, datoAggiuntivo contiene la lista dei file.
        /// </summary>
        /// <returns>Esito della verifica con eventuali file di recupero.</returns>
        public CEsitoOperazione<List<string>> VerificaSeRetryNecessario()
        {
            CEsitoOperazione<List<string>> esito = new(
                esito: EsitoOperazioneEnum.Ok,
                descrizione: "Verifica se necessario recupero");

            try
            {
                // Calcolo il percorso di recupero
                string recuperoPath = GetPercorsoRecuperoCopiaInterrotta();

                if (Directory.Exists(recuperoPath))
                {
                    // Recupera tutti i file che rispettano il pattern: _baseFileNamePathRecupero + "_*.json"
                    var trovati = Directory.GetFiles(recuperoPath, $"{_baseFileNamePathRecupero}_*.json");

                    if (trovati.Length > 0)
                    {
                        esito.datoAggiuntivo = trovati.ToList();
                        esito.AggiungiSottoEsito(new CEsitoOperazione(
                            esito: EsitoOperazioneEnum.Ok,
                            descrizione: $"Trovati {trovati.Length} file di recupero."), true);
                    }
                    else
                    {
                        // Finding no recovery file is reported as a failure outcome, so callers
                        // must read it as "nothing to resume".
                        esito.AggiungiSottoEsito(new CEsitoOperazione(
                            esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                            descrizione: "Nessun file di recupero trovato."), true);
                    }
                }
                else
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(
                        esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                        descrizione: $"Il percorso '{recuperoPath}' non esiste."), true);
                }
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(
                    esito: EsitoOperazioneEnum.FallitoForzaChiudiProgramma,
                    descrizione: $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'"), true);
            }

            return esito;
        }

        /// <summary>
        /// Aggiunge il percorso di un file di origine e il percorso di destinazione alla lista dei file da copiare.
        /// </summary>
        /// <param name="filePathSrc">Percorso del file di origine da copiare.</param>
        /// <param name="filePathDst">Percorso di destinazione in cui copiare il file.</param>
        /// <exception cref="ArgumentException">Lanciato se il parametro non è valido.</exception>
        public void AggiungiFile(string filePathSrc, string filePathDst)
        {
            // Only the source is validated. The destination is not checked and may not exist yet.
            if (string.IsNullOrWhiteSpace(filePathSrc) || !File.Exists(filePathSrc))
            {
                throw new ArgumentException("Il percorso del file non è valido.", nameof(filePathSrc));
            }

            CopiaFileEntry filePathCopia = new()
            {
                Origine = filePathSrc,
                Destinazione = filePathDst,
                Copiato = false
            };
            Files.Add(filePathCopia);
        }

        /// <summary>
        /// Aggiunge tutte le sottocartelle con i files incluse alla lista dei file da copiare.
        /// </summary>
        /// <param name="pCartellaOrigine">Percorso cartella origine da copiare.</param>
        /// <param name="pCartellaDestinazione">Percorso cartella destinazione.</param>
        public void AggiungiCartelle(string pCartellaOrigine, string pCartellaDestinazione)
        {
            string[] filePath = Directory.GetFiles(pCartellaOrigine, "*", SearchOption.AllDirectories);
            // Each destination mirrors the source subfolder tree. Example: C:\a\x\f.txt copied
            // from C:\a to D:\b becomes D:\b\x\f.txt. Entries are appended without any duplicate
            // check.
            Files.AddRange(filePath.Select(f => new CopiaFileEntry
            {
                Origine = f,
                Destinazione = Path.Combine(pCartellaDestinazione, Path.GetRelativePath(pCartellaOrigine, f)),
                Copiato = false
            }).ToList());
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void OnNotificaMessaggio(string messaggio)
        {
            NotificaMessaggio?.Invoke(this, new NotificaMessaggioEventArgs(
                timeout: MilliSecondsNotifica,
                messaggio: messaggio,
                titolo: Titolo,
                icona: System.Windows.Forms.ToolTipIcon.Warning));
        }

        protected virtual string GetPercorsoRecuperoCopiaInterrotta()
        {
            return CUtility.GetPercorsoCartellaUtenteLauncher();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Without checksums, an existing destination of the source's size counts as already
        /// copied, whatever its content. With checksums, both files are read in full.
        /// </summary>
        private async Task<bool> VerificaSeGiaCopiato(CopiaFileEntry pFile)
        {
            try
            {
                // Utilizza i checksum per verificare se il file è già stato copiato, altrimenti utilizza soltanto di file esiste
                if (UtilizzaCheckSum)
                {
                    // Verifica se il file di destinazione esiste e se il checksum coincide
                    bool fileEsisteDst = File.Exists(pFile.Destinazione);
                    if (fileEsisteDst)
                    {
                        // Calcolo del checksum di origine e destinazione
                        string srcChecksum = await CalcolaChecksumAsync(pFile.Origine).ConfigureAwait(false);
                        string dstChecksum = await CalcolaChecksumAsync(pFile.Destinazione).ConfigureAwait(false);
                        fileEsisteDst = srcChecksum == dstChecksum;
                    }

                    if (fileEsisteDst)
                    {
                        pFile.Copiato = true;
                        return true;
                    }
                }
                else
                {
                    // Se il file è già in stato copiato imposto soltanto a OK
                    if (File.Exists(pFile.Destinazione) && new FileInfo(pFile.Destinazione).Length == new FileInfo(pFile.Origine).Length)
                    {
                        pFile.Copiato = true;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore durante la verifica del file '{pFile.Origine}': {ex.Message}");
                // An error during the check makes the file count as not copied, so a normal copy
                // is attempted.
                return false;
            }
            return false;
        }

        private void SalvaStatoOgniXFiles()
        {
            // Salva lo stato ogni X file elaborati
            if (_filesElaborati % SalvaJsonOgniXFiles == 0)
            {
                CopyJobPersistence.SalvaJob(this);
            }
        }

        /// <summary>
        /// Esegue la copia asincrona della lista dei file.
        /// Per ciascun file tratta il retry interno e, in caso di troppi errori consecutivi, interrompe l'operazione.
        /// </summary>
        /// <param name="token">CancellationToken per interruzione immediata.</param>
        /// <param name="progress">Oggetto IProgress per riportare il progresso.</param>
        private async Task CopiaAsync(CancellationToken token, IProgress<CopiaProgress> progress = null)
        {
            int erroriConsecutivi = 0;
            // Files already marked as copied from a resumed run are counted again, so the save
            // points restart from zero on every run.
            _filesElaborati = 0;

            foreach (var file in Files)
            {
                token.ThrowIfCancellationRequested();

                progress?.Report(new CopiaProgress(Progress, file.Origine));

                if (file.Copiato)
                {
                    _filesElaborati++;
                    SalvaStatoOgniXFiles();
                    continue;
                }

                // The check can set Copiato itself, and a match skips the copy entirely.
                if (await VerificaSeGiaCopiato(file).ConfigureAwait(false))
                {
                    App.LogService.LogMessage($"Il file '{file.Origine}' è già stato copiato correttamente.", EnumGravita.OK);
                    file.Copiato = true;
                    _filesElaborati++;
                    SalvaStatoOgniXFiles();
                    continue;
                }

                bool copiatoConSuccesso = false;

                // Retry interno per la copia del file corrente
                for (int tentativo = 1; tentativo <= NumeroTentativi; tentativo++)
                {
                    try
                    {

                        // Assicura che la directory di destinazione esista
                        string directory = Path.GetDirectoryName(file.Destinazione);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // Report inizio copia
                        progress?.Report(new CopiaProgress(Progress, file.Origine));

                        // Copia asincrona del file
                        using (FileStream sourceStream = new FileStream(file.Origine, FileMode.Open, FileAccess.Read))
                        using (FileStream destStream = new FileStream(file.Destinazione, FileMode.Create, FileAccess.Write))
                        {
                            // When the token is cancelled during the copy, the exception is caught
                            // below like any other failed attempt.
                            await sourceStream.CopyToAsync(destStream, 81920, token).ConfigureAwait(false);
                        }

                        // Report fine copia
                        progress?.Report(new CopiaProgress(Progress, file.Origine));

                        // Verifica checksum se richiesto
                        if (UtilizzaCheckSum)
                        {
                            // Calcolo del checksum di origine e destinazione
                            string sourceChecksum = await CalcolaChecksumAsync(file.Origine).ConfigureAwait(false);
                            string dstChecksum = await CalcolaChecksumAsync(file.Destinazione).ConfigureAwait(false);

                            if (sourceChecksum == dstChecksum)
                            {
                                file.Copiato = true;
                                copiatoConSuccesso = true;
                                erroriConsecutivi = 0;
                                _filesElaborati++;
                                SalvaStatoOgniXFiles();
                                break; // Esce dal ciclo dei tentativi per il file corrente
                            }
                            else
                            {
                                // A checksum mismatch is thrown so that it goes through the same
                                // retry path as an I/O failure.
                                throw new InvalidDataException("Checksum non corrisponde dopo la copia.");
                            }
                        }
                        else
                        {
                            file.Copiato = true;
                            copiatoConSuccesso = true;
                            erroriConsecutivi = 0;
                            _filesElaborati++;
                            SalvaStatoOgniXFiles();
                            break; // Esce dal ciclo dei tentativi per il file corrente
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log dell'errore in caso di fallimento tentativo
                        App.LogService.LogError($"Tentativo {tentativo} fallito per il file '{file.Origine}': {ex.Message}");

                        // Se è l'ultimo tentativo, registra l'errore definitivo
                        if (tentativo == NumeroTentativi)
                        {
                            App.LogService.LogError($"Errore definitivo durante la copia del file '{file.Origine}' dopo {NumeroTentativi} tentativi.");
                            break;  // Esce dal ciclo dei tentativi per il file corrente
                        }
                    }
                }

                if (!copiatoConSuccesso)
                {
                    // The counter is reset only by a real copy. Skipped files leave it unchanged.
                    // Example: with the default of 5, five failed files in a row stop the whole
                    // job, even if already-copied files lie between them.
                    erroriConsecutivi++;
                    if (erroriConsecutivi >= MaxErroriConsecutivi)
                    {
                        App.LogService.LogError($"Interruzione della copia: raggiunto il massimo di {MaxErroriConsecutivi} errori consecutivi.");
                        // The state is not saved before this throw, so progress since the last
                        // save point is lost from the recovery file.
                        throw new InvalidOperationException("Copia interrotta a causa di troppi errori consecutivi.");
                    }
                }

                // Runs after every file, including failed ones. This can write the state a second
                // time with the same counter.
                SalvaStatoOgniXFiles();

                // Report del progresso in ogni caso
                progress?.Report(new CopiaProgress(Progress, file.Origine));
            }
        }

        #endregion Private Methods

        #region Dispose

        public void Dispose()
        {

        }

        #endregion Dispose

        #region JsonPersistence

        internal static class CopyJobPersistence
        {
            public static void SalvaJob(CCopiaFilesJob job)
            {
                if (job == null || job.Files == null)
                {
                    throw new ArgumentNullException(nameof(job), "Il job o l'elenco dei file non può essere null.");
                }

                // Only the file list with its Copiato flags is saved. Settings such as attempts or
                // checksum use are not stored and must be set again on resume.
                string json = JsonConvert.SerializeObject(job.Files, Formatting.Indented);
                File.WriteAllText(job.PathPercorsoRecuperoCopiaInterrotta, json);
            }

            public static List<CopiaFileEntry> CaricaJob(string path)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    throw new ArgumentNullException(nameof(path), "Il percorso del file non può essere null o vuoto.");
                }

                if (!File.Exists(path))
                {
                    throw new FileNotFoundException($"Il file di stato '{path}' non esiste.");
                }

                string json = File.ReadAllText(path);
                // A JSON "null" gives an empty list rather than null, which Validate then rejects.
                return JsonConvert.DeserializeObject<List<CopiaFileEntry>>(json) ?? new List<CopiaFileEntry>();
            }
        }

        #endregion JsonPersistence
    }

    internal record CopiaProgress(int Percentuale, string NomeFile);

    internal class CopiaFileEntry
    {
        public string Origine { get; set; }
        public string Destinazione { get; set; }
        public bool Copiato { get; set; }
    }

    /// <summary>
    /// Data class per gestire gli argomenti dell'evento NotificaMessaggio.
    /// </summary>
    public class NotificaMessaggioEventArgs : EventArgs
    {
        public int Timeout { get; }
        public string Messaggio { get; }
        public string Titolo { get; }
        public System.Windows.Forms.ToolTipIcon Icona { get; }

        public NotificaMessaggioEventArgs(int timeout, string messaggio, string titolo, System.Windows.Forms.ToolTipIcon icona)
        {
            Timeout = timeout;
            Messaggio = messaggio;
            Titolo = titolo;
            Icona = icona;
        }
    }
}
