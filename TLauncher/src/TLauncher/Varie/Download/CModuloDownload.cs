using System.Net.Http;
using DalriNixCommon;

namespace TLauncher.varie.download
{
    /// <summary>A file to download: the name the requester knows it by, the file name, its address and where it goes.</summary>
    public class CRisorsaDownload
    {
        /// <summary>Name of the resource for the requester (e.g. "MonitorTBoxGeco").</summary>
        public string nomeRisorsa { get; set; }

        /// <summary>File name of the resource (e.g. "MonitorTBoxGeco.zip").</summary>
        public string Nome { get; set; }

        public string Url { get; set; }

        /// <summary>Full path of the file once downloaded.</summary>
        public string LocalPath { get; set; }

        public override string ToString() => $"{nomeRisorsa} ({Url} -> {LocalPath})";
    }

    /// <summary>End of one download: the resource and the outcome (Ok, Cancellata or Errore).</summary>
    public class CDownloadCompletatoEventArgs : EventArgs
    {
        public CRisorsaDownload Risorsa { get; }
        public CEsitoOperazione EsitoDownload { get; }

        public CDownloadCompletatoEventArgs(CRisorsaDownload pRisorsa, CEsitoOperazione pEsito)
        {
            Risorsa = pRisorsa;
            EsitoDownload = pEsito;
        }
    }

    /// <summary>Percent of the download in progress.</summary>
    public class CAvanzamentoDownloadEventArgs : EventArgs
    {
        public CRisorsaDownload Risorsa { get; }
        public int Percentuale { get; }

        public CAvanzamentoDownloadEventArgs(CRisorsaDownload pRisorsa, int pPercentuale)
        {
            Risorsa = pRisorsa;
            Percentuale = pPercentuale;
        }
    }

    /// <summary>
    /// The launcher's download queue (App.ModuloDownload): the files ordered through the CommandDownloader are fetched
    /// one at a time with an HTTP GET, in the background. The end of each one raises CurrentJobCompleteEvent before the
    /// job leaves the queue, so whoever waits on HaveUnfinishedDownloads has seen the event's handlers run.
    /// </summary>
    public class CModuloDownload
    {
        private readonly object _lock = new object();
        private readonly Queue<CRisorsaDownload> _coda = new Queue<CRisorsaDownload>();
        private CRisorsaDownload _jobCorrente;
        private CancellationTokenSource _ctsJobCorrente;
        private bool _inEsecuzione;

        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        /// <summary>Raised on the download thread at the end of every job, whatever its outcome.</summary>
        public event EventHandler<CDownloadCompletatoEventArgs> CurrentJobCompleteEvent;

        /// <summary>Raised on the download thread while a file is being received.</summary>
        public event EventHandler<CAvanzamentoDownloadEventArgs> AvanzamentoDownload;

        /// <summary>Raised when a job enters the queue.</summary>
        public event EventHandler<CRisorsaDownload> EnqueueEvent;

        /// <summary>Set when a job enters the queue, until ClearEnqueueEventFlag.</summary>
        public bool EnqueueEventFlag { get; private set; }

        public void ClearEnqueueEventFlag()
        {
            EnqueueEventFlag = false;
        }

        /// <summary>Puts a job in the queue and starts the download thread when idle.</summary>
        public void Accoda(CRisorsaDownload pRisorsa)
        {
            if (pRisorsa == null) throw new ArgumentNullException(nameof(pRisorsa));
            lock (_lock)
            {
                _coda.Enqueue(pRisorsa);
                EnqueueEventFlag = true;
                if (!_inEsecuzione)
                {
                    _inEsecuzione = true;
                    _ = Task.Run(EseguiCodaAsync);
                }
            }
            App?.LogService?.LogMessage($"Download accodato: {pRisorsa}", Varie.Logging.EnumGravita.OK);
            EnqueueEvent?.Invoke(this, pRisorsa);
        }

        /// <summary>True while a job waits in the queue or is being downloaded.</summary>
        public bool HaveUnfinishedDownloads()
        {
            lock (_lock)
            {
                return _coda.Count > 0 || _jobCorrente != null;
            }
        }

        /// <summary>Empties the queue and stops the download in progress (its end is reported as Cancellata).</summary>
        public void CancelAll()
        {
            lock (_lock)
            {
                _coda.Clear();
                _ctsJobCorrente?.Cancel();
            }
        }

        private async Task EseguiCodaAsync()
        {
            while (true)
            {
                CRisorsaDownload risorsa;
                CancellationToken token;
                lock (_lock)
                {
                    if (_coda.Count == 0)
                    {
                        _jobCorrente = null;
                        _inEsecuzione = false;
                        return;
                    }
                    risorsa = _coda.Dequeue();
                    _jobCorrente = risorsa;
                    _ctsJobCorrente?.Dispose();
                    _ctsJobCorrente = new CancellationTokenSource();
                    token = _ctsJobCorrente.Token;
                }

                CEsitoOperazione esito = await ScaricaAsync(risorsa, token).ConfigureAwait(false);
                try
                {
                    // Raised while the job still counts as unfinished (see the class summary).
                    CurrentJobCompleteEvent?.Invoke(this, new CDownloadCompletatoEventArgs(risorsa, esito));
                }
                catch (Exception ex)
                {
                    App?.LogService?.LogError($"Errore nella gestione del termine del download {risorsa}: {ex.Message}", ex: ex);
                }
            }
        }

        /// <summary>HTTP GET of the resource into LocalPath (through a ".part" file, so LocalPath is either whole or absent).</summary>
        private async Task<CEsitoOperazione> ScaricaAsync(CRisorsaDownload pRisorsa, CancellationToken pToken)
        {
            string temporaneo = pRisorsa.LocalPath + ".part";
            try
            {
                using (var client = new HttpClient())
                using (var risposta = await client.GetAsync(pRisorsa.Url, HttpCompletionOption.ResponseHeadersRead, pToken).ConfigureAwait(false))
                {
                    if (!risposta.IsSuccessStatusCode)
                    {
                        string testo = $"Download di '{pRisorsa.Url}' fallito: {(int)risposta.StatusCode} {risposta.ReasonPhrase}";
                        App?.LogService?.LogWarning(testo);
                        return new CEsitoOperazione(EsitoOperazioneEnum.Errore, testo);
                    }
                    long totale = risposta.Content.Headers.ContentLength ?? -1;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(temporaneo)));
                    using (var origine = await risposta.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var file = File.Create(temporaneo))
                    {
                        var buffer = new byte[81920];
                        long letti = 0;
                        int n, ultimaPercentuale = -1;
                        while ((n = await origine.ReadAsync(buffer, 0, buffer.Length, pToken).ConfigureAwait(false)) > 0)
                        {
                            await file.WriteAsync(buffer, 0, n, pToken).ConfigureAwait(false);
                            letti += n;
                            int percentuale = totale > 0 ? (int)(letti * 100 / totale) : -1;
                            if (percentuale >= 0 && percentuale != ultimaPercentuale)
                            {
                                ultimaPercentuale = percentuale;
                                AvanzamentoDownload?.Invoke(this, new CAvanzamentoDownloadEventArgs(pRisorsa, percentuale));
                            }
                        }
                    }
                }
                if (File.Exists(pRisorsa.LocalPath)) File.Delete(pRisorsa.LocalPath);
                File.Move(temporaneo, pRisorsa.LocalPath);
                App?.LogService?.LogMessage($"Download completato: {pRisorsa}", Varie.Logging.EnumGravita.OK);
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, pRisorsa.LocalPath);
            }
            catch (OperationCanceledException) when (pToken.IsCancellationRequested)
            {
                EliminaSeEsiste(temporaneo);
                return new CEsitoOperazione(EsitoOperazioneEnum.Cancellata, $"Download di '{pRisorsa.Nome}' annullato");
            }
            catch (Exception ex)
            {
                EliminaSeEsiste(temporaneo);
                App?.LogService?.LogWarning($"Download fallito: {pRisorsa} - {ex.Message}");
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Download di '{pRisorsa.Url}' fallito: {ex.Message}");
            }
        }

        private static void EliminaSeEsiste(string pPercorso)
        {
            try
            {
                if (File.Exists(pPercorso)) File.Delete(pPercorso);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Where parts of the launcher order their downloads (App.CommandDownloader): it checks the order and puts it in the
    /// download queue of App.ModuloDownload.
    /// </summary>
    public class CCommandDownloader
    {
        private readonly CModuloDownload _moduloDownload;

        public CCommandDownloader(CModuloDownload pModuloDownload)
        {
            _moduloDownload = pModuloDownload;
        }

        /// <summary>Queues the download of pUrl into pPercorsoLocale (its folder is created).</summary>
        public CEsitoOperazione AccodaDownload(string pNomeRisorsa, string pUrl, string pPercorsoLocale)
        {
            if (string.IsNullOrWhiteSpace(pUrl) || !Uri.TryCreate(pUrl, UriKind.Absolute, out _))
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Indirizzo di download non valido per '{pNomeRisorsa}': '{pUrl}'");
            if (string.IsNullOrWhiteSpace(pPercorsoLocale))
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Percorso locale mancante per '{pNomeRisorsa}'");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pPercorsoLocale)));
                _moduloDownload.Accoda(new CRisorsaDownload
                {
                    nomeRisorsa = pNomeRisorsa,
                    Nome = Path.GetFileName(pPercorsoLocale),
                    Url = pUrl,
                    LocalPath = pPercorsoLocale,
                });
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, $"Download di '{pNomeRisorsa}' accodato");
            }
            catch (Exception ex)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Impossibile accodare il download di '{pNomeRisorsa}': {ex.Message}");
            }
        }
    }
}
