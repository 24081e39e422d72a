/*
 * Runs the launcher's inter-process messaging. StartMessaging opens two named-pipe servers, named
 * per brand unless the caller passes names, and then starts VoIP without waiting for it. A message
 * on the links pipe is dispatched to one of three jobs: start a configured management program, run
 * a scheduled backup, or show the main window. Each job runs between the shared begin/end
 * operation calls. Outgoing messages go through the first pipe to a client chosen by process id,
 * so StartMessaging must run first. Generic helpers turn a fiscal request into a pre-check, an API
 * call and an OK or error reply, and others clean up and merge PagoPA PDF files.
 */
using System.Windows.Forms;
using MessaggiTrayGeco;
using TLauncher.Applicazione.API;
using TLauncher.Applicazione.API.moduli.fiscali;
using TLauncher.varie;
using DalriNixCommon;
using NorriNo;
using NorriNo.ClassiEventi;
using LorbeLor;

namespace TLauncher.Comunicazioni;

public partial class CGestoreComunicazioni : IDisposable
{
    private CNamedPipesServer? _namedPipeServer;
    private CNamedPipesServer? _serverNPLinks;

    /// <summary>
    /// Resolves the application context singleton on every access rather than caching it in the
    /// instance.
    /// </summary>
    public static CContestoApplicazione App => CContestoApplicazione.GetInstance();
    protected Varie.Logging.CLoggerHelper _logger { get; init; }
    private readonly int _numeroMassimoAnagraficheVoipDaMostrare = 5;
    private Dictionary<Guid, CZenveRo> _voipClients = new();
    public List<forms.CRigaLogChiamataVoIP> LogChiamateVoip { get; set; } = new List<forms.CRigaLogChiamataVoIP>();
    private readonly Dictionary<string, DateTime> _chiamateGestite = new();
    
    public CGestoreComunicazioni()
    {
	    // The logger is tagged with the runtime type name, so a subclass logs under its own name.
	    _logger = new Varie.Logging.CLoggerHelper(App, this.GetType().Name);
    }

    public CNamedPipesServer? NamedPipesServer => _namedPipeServer;
    public CNamedPipesServer? NamedPipesServerLinks => _serverNPLinks;

    public event VoipConnectionStateHandler? VoipConnectionStateChanged;

    /// <summary>
    /// Maps a brand to the main pipe name. An undefined brand, or any value without a case, throws
    /// NotImplementedException; inside StartMessaging the catch block turns that into an error
    /// result.
    /// </summary>
    public static string GetLauncherNPName(varie.tipiSoftware.EnumBrandSoftware pBrand)
    {
        switch (pBrand)
        {
            case varie.tipiSoftware.EnumBrandSoftware.NonDefinito:
                throw new NotImplementedException("Brand non definito/gestito");
            case varie.tipiSoftware.EnumBrandSoftware.DalriNixLab:
                return Utils.GetPipeName(Utils.CanaliComunicazione.NPLauncherServer_Tmaxlab);
            case varie.tipiSoftware.EnumBrandSoftware.Gartevia:
                return Utils.GetPipeName(Utils.CanaliComunicazione.NPLauncherServer_Gartevia);
            default:
                throw new NotImplementedException("Brand non definito/gestito");
        }
    }

    /// <summary>
    /// Same mapping as GetLauncherNPName but for the links pipe, with the same exceptions for
    /// unhandled brands.
    /// </summary>
    public static string GetLauncherLinksNPName(varie.tipiSoftware.EnumBrandSoftware pBrand)
    {
        switch (pBrand)
        {
            case varie.tipiSoftware.EnumBrandSoftware.NonDefinito:
                throw new NotImplementedException("Brand non definito/gestito");
            case varie.tipiSoftware.EnumBrandSoftware.DalriNixLab:
                return Utils.GetPipeName(Utils.CanaliComunicazione.NPLauncherServerLinks_Tmaxlab);
            case varie.tipiSoftware.EnumBrandSoftware.Gartevia:
                return Utils.GetPipeName(Utils.CanaliComunicazione.NPLauncherServerLinks_Gartevia);
            default:
                throw new NotImplementedException("Brand non definito/gestito");
        }
    }

    /// <summary>Opens the two pipes (by default the brand's names; tests give their own), then starts VoIP.</summary>
    public CResult<bool> StartMessaging(string pNomePipe = null, string pNomePipeLinks = null)
    {
        try
        {
            // Avvia Named Pipes
            _namedPipeServer = StartNamedPipesServer(pNomePipe ?? GetLauncherNPName(App.Configurazione.TemaDistributore.Brand),
                _serverNP_OnMessaggioRicevuto);
            if (_namedPipeServer is null)
            {
                return new CErrorResult<bool>("Errore durante l'avvio del canale di comunicazione");
            }

            _serverNPLinks = StartNamedPipesServer(pNomePipeLinks ?? GetLauncherLinksNPName(App.Configurazione.TemaDistributore.Brand),
                _serverNPLinks_OnMessaggioRicevuto);
            if (_serverNPLinks is null)
            {
                return new CErrorResult<bool>("Errore durante l'avvio del canale di comunicazione per i collegamenti sul desktop");
            }

            // Forget discards the task, so a VoIP failure never changes the success result
            // returned below.
            StartVoip().Forget();
            // per il voip è sufficiente, in questo caso, lanciare la partenza 
            // ma senza "attendere" il risultato

            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<bool>(e, "", GetType().Name);
        }
    }
    
    /// <summary>
    /// Brackets a synchronous action between the shared operation manager's start and finish calls.
    /// The finish call sits in finally, so it is still made when the action throws; the exception
    /// then propagates to the caller.
    /// </summary>
    private static void EseguiOperazioneInterlocked(Action pAzione)
    {
	    _opManager.IniziaOperazione();
	    try
	    {
		    pAzione();
	    }
	    finally
	    {
		    _opManager.FinisciOperazione();
	    }
    }

    /// <summary>
    /// Async counterpart: the finish call runs only after the awaited task completes or faults, not
    /// when the task is merely created.
    /// </summary>
    private static async Task EseguiOperazioneInterlockedAsync(Func<Task> pAzioneAsync)
    {
	    _opManager.IniziaOperazione();
	    try
	    {
		    await pAzioneAsync();
	    }
	    finally
	    {
		    _opManager.FinisciOperazione();
	    }
    }

    private void _serverNPLinks_OnMessaggioRicevuto(CMessaggioNamedPipesBase pMessaggio, CDatiClient pDatiClient)
    {
	    // The returned task is not awaited because the event signature is void. That is why
	    // GestisciMessaggioRicevutoAsync catches and logs its own exceptions.
	    GestisciMessaggioRicevutoAsync(pMessaggio, pDatiClient);
    }

    private async Task GestisciMessaggioRicevutoAsync(CMessaggioNamedPipesBase pMessaggio, CDatiClient pDatiClient)
    {
	    try
	    {
		    string prefixMsg = "Ricezione messaggio named pipes per le operazioni in avvio: ";
		    // Every incoming message is logged, including actions that the switch below ignores.
		    _logger.LogMessage($"{prefixMsg}Ricevuto messaggio {pMessaggio} da {pDatiClient}");
		    
		    switch (pMessaggio.Action)
		    {
			    case TipoMessaggioEnum.AvvioGestionale:
				    // The Action lambda discards FaiAvvioGestionale's bool, so a failed start
				    // shows up only in the log. The "as" cast yields null if the payload type does
				    // not match the action.
				    EseguiOperazioneInterlocked(() => FaiAvvioGestionale(pMessaggio as CMessaggioAvviaGestionale, prefixMsg));
					break;
			    case TipoMessaggioEnum.EseguiBackupSchedulato:
				    await EseguiOperazioneInterlockedAsync(() => FaiBackupSchedulato(pMessaggio as MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaEseguiBackup));
				    break;
				case TipoMessaggioEnum.MostraLauncherDaLink:
					// The synchronous form display is wrapped in a completed task so it goes
					// through the same async start/finish bracket as the backup.
					await EseguiOperazioneInterlockedAsync(() =>
					{
						App.VisualizzaFormPrincipale();
						return Task.CompletedTask;
					});
					break;
				// Any other action received on this pipe is ignored after being logged.
				default: break;
		    }
	    }
	    catch (Exception e)
	    {
		    // The log names the event handler rather than this method, so errors are reported
		    // under the pipe handler's name.
		    _logger.LogError($"Errore imprevisto in '{nameof(_serverNPLinks_OnMessaggioRicevuto)}': {e}");
	    }
    }

    private static async Task FaiBackupSchedulato(MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaEseguiBackup pMessaggio)
    {
	    // Builds a backup manager whose notification callback maps each outcome to a self-closing
	    // popup shown for 3000 ms.
	    Varie.GestioneBackup.CGestoreBackupRestore gestore = new()
	    {
		    CallBacks = new Varie.GestioneBackup.CGestoreBackupRestore.CBackupRestoreCallbacks()
		    {
			    OnNotifica = new Varie.GestioneBackup.CGestoreBackupRestore.CBackupRestoreCallbacks.NotificaHandler(
				    (esito, titolo, messaggio, chiusuraSuClick) =>

				    {
					    switch (esito)
					    {
						    case EsitoOperazioneEnum.Ok:
							    forms.Notifiche.frmNotificaScomparsa.MostraSuccesso(
								    pTitoloIntestazione: titolo,
								    pCorpoMessaggio: messaggio,
								    pDurataMillisecondi: 3000, pChiusuraSuClick: chiusuraSuClick);
							    break;
						    case EsitoOperazioneEnum.Attenzione:
							    forms.Notifiche.frmNotificaScomparsa.MostraAvviso(
								    pTitoloIntestazione: titolo,
								    pCorpoMessaggio: messaggio,
								    pDurataMillisecondi: 3000, pChiusuraSuClick: chiusuraSuClick);
							    break;
						    case EsitoOperazioneEnum.Errore:
							    forms.Notifiche.frmNotificaScomparsa.MostraErrore(
								    pTitoloIntestazione: titolo,
								    pCorpoMessaggio: messaggio,
								    pDurataMillisecondi: 3000, pChiusuraSuClick: chiusuraSuClick);
							    break;
						    // Any outcome other than Ok, Attenzione or Errore falls back to the
						    // warning popup, the same one used for Attenzione.
						    default:
							    forms.Notifiche.frmNotificaScomparsa.MostraAvviso(
								    pTitoloIntestazione: titolo,
								    pCorpoMessaggio: messaggio,
								    pDurataMillisecondi: 3000, pChiusuraSuClick: chiusuraSuClick);
							    break;
					    }
				    }
				    )
		    },
	    };

	    // All settings come from the message. The backup type arrives as an int and is converted
	    // to the manager's enum before the call.
	    await gestore.EseguiBackupPostgresSchedulato(
		    doBackup: pMessaggio.DoBackup,
		    backupFolder: pMessaggio.BackupFolder,
		    backupMaxFilesRetain: pMessaggio.BackupMaxFilesRetain,
		    backupType: Varie.GestioneBackup.CGestoreBackupRestore
			    .ConvertiIntAETipoBackup(
				    pMessaggio.BackupType));
    }

    private bool FaiAvvioGestionale(CMessaggioAvviaGestionale pMessaggio, string prefixMsg)
    {
	    // A missing file is only logged; execution continues and the configuration lookup below
	    // decides whether to start.
	    if (!File.Exists(pMessaggio.PercorsoGestionale))
	    {
		    _logger.LogMessage(
			    message:
			    prefixMsg + $"Il file {pMessaggio.PercorsoGestionale} non esiste. " +
			    $"Impossibile eseguire questo gestionale.");
	    }
	    // Only the directory of the executable is used to find the configuration, so the file name
	    // itself does not affect the match.
	    string soloPath = Path.GetDirectoryName(pMessaggio.PercorsoGestionale);
	    
	    // Exact string equality against CartellaGestionale: a path that differs only in case or in
	    // a trailing separator does not match, and the first match wins when several share the
	    // folder.
	    Configurazione.CConfigurazioneGestionale confGest =   
		    App.Configurazione.ListaConfigurazioniGestionali
				    .Where(x=>x.CartellaGestionale == soloPath).FirstOrDefault();
	    
	    if(confGest is null)
	    {
		    _logger.LogError(
			    message:
			    $"{prefixMsg}tentativo di avviare gestionale " +
			    $"'{pMessaggio.PercorsoGestionale}' che non è stato trovato tra i gestionali configurati.");
		    return false;
	    }
	    _logger.LogMessage(message:
		    $"{prefixMsg}Avvia '{pMessaggio.PercorsoGestionale}'.");
	    
	    // Starts the program configured for that folder, not necessarily the executable path named
	    // in the message.
	    App.AvviaGestionaleInThread(confGest);
	    return true;
    }
    
    private CNamedPipesServer? StartNamedPipesServer(string pipeName, Action<CMessaggioNamedPipesBase, CDatiClient> onMessageReceived)
    {
        var serverNP = new CNamedPipesServer(pipeName);
        // An already-open pipe means another instance holds the name. The error is shown, the
        // application is terminated, and null is returned so StartMessaging stops.
        if (serverNP.IsNamedPipeOpen())
        {
            // ATTENZIONE!
            // https://stackoverflow.com/a/13041875
            // su windows 10 con server named pipes con 100% di relaiblity e problemi casuali
            // il problema veniva fuori avviando, opunzionando il "No" e usando la finestra di dialog
            // la quale mi lanciava "MessageBox.Show()" Windows 10 sembra indicare alle librerie dei named pipes
            // che la named pipe è chiusa e non risponde, quindi la libreria asumerebbe che è aperta
            // ma effettivamente siumra essere "spenta" (non lo è)
            // secondo il link, usare "ShowDialog()" dovrebbe risolvere il problema

            string message = "Errore durante l'apertura del canale di comunicazione\n" +
                "verificare che " + App.NomeProdotto + " non sia già in esecuzione";
            string messageDebugText = "\n\nCanale named pipes " + pipeName + " risulta già aperto";
            // The pipe name is appended to the user-facing text only in debug mode, but the log
            // line below always includes it.
            if (CContestoApplicazione.isDebugging)
            {
                message += messageDebugText;
            }
            _logger.LogWarning(message + messageDebugText);
            // Modal box so the user sees why the process is about to end.
            MessageBox.Show(message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            App.TerminaApplicazioneImmediatamente();
            return null;
        }
        // Connect and disconnect handlers are shared by both pipes; only the message handler
        // differs per pipe.
        serverNP.OnClientConnesso += _serverNP_OnClientConnesso;
        serverNP.OnClientDisconnesso += _serverNP_OnClientDisconnesso;

        serverNP.OnMessaggioRicevuto += onMessageReceived;

        // Exceptions raised inside the pipe library are both logged and shown to the user with
        // their context and origin.
        serverNP.OnVerificataEccezione += (datiEccezione, origine) =>
        {
            _logger.LogError("[NamedPipesServer] Si è verificato un errore imprevisto " + datiEccezione.Messaggio + origine);
            MessageBox.Show($"Si è verificato un errore imprevisto:\n\n" +
                               $"Messaggio:  {datiEccezione.Messaggio}\n" +
                               $"Contesto:  {datiEccezione.Contesto}\n" +
                               $"Exception:  {datiEccezione.Exception}\n" +
                               $"Generato da named pipes: {origine}",
                "Errore su messaggi named pipes", MessageBoxButtons.OK, MessageBoxIcon.Error);
        };

        // The connecting handler approves every client, so no connection is refused at this stage.
        serverNP.OnClientConnecting += _serverNP_OnClientConnecting;
        // Library log output goes to the testing log level only.
        serverNP.OnLogEvent += (string pTesto) => { _logger.LogTesting(pTesto); };

        // On a start failure the application is told to terminate, but the server object is still
        // returned, so the caller sees a non-null value.
        var result = serverNP.AvviaServer();
        if (!result.IsOk)
        {
            MessageBox.Show("Errore durante l'avvio del modulo di comunicazione con il gestionale (Server Named Pipes: " + result.descrizione + ")", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            App.TerminaApplicazioneImmediatamente();
        }

        return serverNP;
    }
    
    public CResult<bool> InviaMessaggioAlClient(CMessaggioNamedPipesBase pMessaggio, int pClientPid)
    {
        try
        {
            // messaggio sempre scritto
            _logger.LogMessage($"Invio messaggio {pMessaggio} al client id: {pClientPid}");
            // The extra log line only marks configuration updates; the message is sent the same
            // way as any other.
            if (pMessaggio.Action == TipoMessaggioEnum.AggiornaConfigurazione)
            {
	            _logger.LogMessage($"Invio messaggio di aggiornamento configurazione");
            }

            // Goes through the main pipe only. If StartMessaging has not set it, the resulting
            // exception is caught below and returned as an error result.
            _namedPipeServer!.InviaMessaggioAClient(pClientPid, pMessaggio);
            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<bool>(e, "", GetType().Name);
        }
    }

    public string GetDiagnosticStatus()
    {
        // Returns an empty string until the main pipe server exists.
        return _namedPipeServer?.GetDiagnosticStatus() ?? "";
    }

    #region EventHandler
    private void _serverNP_OnClientDisconnesso(CDatiClient obj)
    {
        _logger.LogMessage($"Disconnesso client {obj}");
    }

    private CEsitoOperazione _serverNP_OnClientConnecting(CDatiClient pDatiClient)
    {
        // Always accepts: the result is OK with no payload for every connecting client.
        return CEsitoOperazione.CreaEsitoOK(null);
    }
    private void _serverNP_OnClientConnesso(CDatiClient pDatiClient)
    {
        _logger.LogMessage($"Connesso client {pDatiClient}");
    }
    #endregion
    
    #region IDisposable Support

    /// <summary>
    /// Logs and forwards to the virtual overload, then suppresses finalization so any derived
    /// finalizer does not run again.
    /// </summary>
    public void Dispose()
    {
        _logger.LogWarning($"{nameof(CGestoreComunicazioni)} dispose");
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// In this class the overload only writes a warning; subclasses can override it to release
    /// their own resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
	    _logger.LogWarning(message:
		    $"{nameof(CGestoreComunicazioni)} virtual dispose");
    }
    #endregion

    #region Gestore comunicazioni fiscali
    /// <summary>
    /// Shared pipeline for fiscal requests. If VerifichePreElaborazione fails, it returns with no
    /// reply sent from here. Otherwise it builds the fiscal API for the test or production
    /// environment named in the message, runs the supplied call and sends its response as OK. Any
    /// exception becomes an error reply on the same response message.
    /// </summary>
    private async Task ElaboraGenericoFiscali<TRichiesta, TRisposta>(
	    CMessaggioNamedPipesBase pMessaggio
	    , CDatiClient pClientData
	    , Func<IApiFiscali, CRisultatoPreVerifica<TRichiesta, TRisposta>, Task<TRisposta>> metodoApi)
	    where TRichiesta : CMessaggioNamedPipesBase, new()
	    where TRisposta : CMessaggioNamedPipesBase, new()
    {
	    var ret = await VerifichePreElaborazione<TRichiesta, TRisposta>(pMessaggio, pClientData);
	    if (ret.Failure)
	    {
		    return;
	    }

	    var parametri = ret.Data;
	    try
	    {
		    // A new API helper is created for each request, so the environment flag is read per
		    // message.
		    IApiFiscali apiFiscali = CApiServerFactory.getFiscaliApiHelper(pMessaggio.UsaAmbienteTest);
		    var msgRisposta = await metodoApi(apiFiscali, parametri);
            InviaMessaggioRispostaOK(parametri.msgRisposta, pClientData, msgRisposta);
	    }
	    catch (Exception e)
	    {
		    // The error text names the calling function and includes the full exception, stack
		    // trace included, as it is sent to the client.
		    string msgErrore = $"Errore imprevisto in '{varie.CUtility.GetFunzioneChiamante()}' - '{e}'";
		    InviaMessaggioRispostaErrore(parametri.msgRisposta, pClientData, msgErrore);
	    }
    }
    
    /// <summary>
    /// Sends a fiscal file through the generic pipeline. The response goes through object and is
    /// then cast to TRisposta; a mismatched runtime type throws InvalidCastException, which the
    /// pipeline turns into an error reply.
    /// </summary>
    private async Task ElaboraRichiestaInvioFileFiscale<TRichiesta, TRisposta>(
		CMessaggioNamedPipesBase pMessaggio
		, CDatiClient pClientData)
		where TRichiesta : MessaggiTrayGeco.Fiscali.CMessaggioRichiestaInvioFileFiscale, new()
		where TRisposta : MessaggiTrayGeco.Fiscali.CMessaggioRispostaInvioFileFiscale, new()
    {
	    await ElaboraGenericoFiscali<TRichiesta, TRisposta>(pMessaggio, pClientData,
		    async (api, parametri) => 
				(TRisposta)(object)await api.InvioFile
					(parametri.utenteCliente
					 	, parametri.msgRichiesta
					 	, parametri.gestionale.Software.TipoSoftware, CancellationToken.None));
    }
    
    /// <summary>
    /// Asks the fiscal API for a status, with the same cast-through-object pattern and
    /// CancellationToken.None, so the call cannot be cancelled from here.
    /// </summary>
    private async Task ElaboraRichiestaStatoFiscali<TRichiesta, TRisposta>(
	    CMessaggioNamedPipesBase pMessaggio
	    , CDatiClient pClientData)
	    where TRichiesta : MessaggiTrayGeco.Fiscali.CMessaggioRichiestaStatoFiscali, new()
	    where TRisposta : MessaggiTrayGeco.Fiscali.CMessaggioRispostaStatoFiscali, new()
    {
	    await ElaboraGenericoFiscali<TRichiesta, TRisposta>(pMessaggio, pClientData,
		    async (api, parametri) => 
				(TRisposta)(object)await api.ChiediStato
					(parametri.utenteCliente
						, parametri.msgRichiesta
						, parametri.gestionale.Software.TipoSoftware, CancellationToken.None));
    }
    /// <summary>
    /// Requests CU totals through the generic pipeline, passing the client user, the request and
    /// the software type of the matched program.
    /// </summary>
    private async Task ElaboraRichiestaTotaliCU<TRichiesta, TRisposta>(
	    CMessaggioNamedPipesBase pMessaggio
	    , CDatiClient pClientData)
	    where TRichiesta : MessaggiTrayGeco.Fiscali.CMessaggioRichiestaTotaliCU, new()
	    where TRisposta : MessaggiTrayGeco.Fiscali.CMessaggioRispostaTotaliCU, new()
    {
	    await ElaboraGenericoFiscali<TRichiesta, TRisposta>(pMessaggio, pClientData,
		    async (api, parametri) => 
				(TRisposta)(object)await api.TotaliCU
					(parametri.utenteCliente
						, parametri.msgRichiesta
						, parametri.gestionale.Software.TipoSoftware, CancellationToken.None));
    }
    #endregion

    #region Gestore comunicazioni PagoPA

    /// <summary>
    /// Always returns Ok with an empty message, whatever user is passed.
    /// </summary>
    private static CEsitoOperazione VerificaPermessoUtentePagoPA(GestioneUtenti.CUtente pUtente)
    {
	    // nessun permesso ulteriore da verificare
	    return new CEsitoOperazione(EsitoOperazioneEnum.Ok, "");
    }

     /// <summary>
     /// Each path is removed only if it is non-empty and advanced operations are off; with advanced
     /// operations on, the zip and the unzipped folder are both kept. The folder is deleted
     /// recursively.
     /// </summary>
     private static void PuliziaFilesTemporaneiDownloadPdfPagoPa(string zipFilePath, string tempFolderUnzip)
    {
	    if (!string.IsNullOrEmpty(zipFilePath) && !CContestoApplicazione.AbilitaOperazioniAvanzate)
	    {
		    // cancello il file zip scaricato dalla chiamata successiva alla richiesta pagina
		    varie.CUtility.EliminaFile(zipFilePath);
	    }

	    if (!string.IsNullOrEmpty(tempFolderUnzip) && !CContestoApplicazione.AbilitaOperazioniAvanzate)
	    {
		    // cancello il path temporaneo scompattato dalla chiamata successiva alla richiesta pagina
		    varie.CUtility.EliminaCartella(tempFolderUnzip, true);
	    }
    }

    /// <summary>
    /// Each key is an output file and its value is the list of input PDFs merged into it,
    /// overwriting any existing file. The loop stops at the first failed merge and returns its
    /// message, and outputs written before it are left in place. For example, with {"a.pdf": [x,
    /// y], "b.pdf": [z]}, a failure on b.pdf leaves a.pdf already merged.
    /// </summary>
    private static CResult<bool> MergeAndSortPdf(Dictionary<string, List<string>> dictDocumentiPdf)
    {
	    try
	    {
		    foreach (var kvp in dictDocumentiPdf)
		    {
			    var result = TLauncher.varie.CUtilityPdf
				    .MergePdfDocuments(pElencoPdfTemp: kvp.Value,
					    pOutputFileName: kvp.Key, pSovrascrivi: true);

			    if (result.Failure)
			    {
				    return new CErrorResult<bool>(result.GetMessage());
			    }
		    }

		    return new CSuccessResult<bool>(true);
	    }
	    catch (Exception e)
	    {
		    // Exceptions thrown during a merge, not only reported failures, become an error result
		    // rather than propagating.
		    return CUtility.CreaErroreDaEccezione<bool>(e);
	    }
    }
    #endregion
}
