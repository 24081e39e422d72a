using System.Diagnostics;
using TLauncher.Applicazione.Varie;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.Varie.GestioneApriBrowser;
using TLauncher.Varie.Logging;

namespace TLauncher
{
    /// <summary>The main window, the pipe server and the gestionali started by the launcher.</summary>
    public partial class CContestoApplicazione
    {
        private readonly List<CIstanzaGestionale> _istanzeInEsecuzione = new List<CIstanzaGestionale>();
        private CGestionaleLaunchService _gestionaleLaunchService;
        private NotifyIcon _iconaTray;

        public frmMain FormPrincipale { get; private set; }
        public CGestoreComunicazioni ModuloComunicazioni { get; private set; }
        public CCoordinatoreCaricamentoDatiAsincroni CoordinatoreDatiAsincroniCaricati { get; } = new CCoordinatoreCaricamentoDatiAsincroni();
        internal CGestionaleLaunchService GestionaleLaunchService => _gestionaleLaunchService ??= new CGestionaleLaunchService(this);
        public bool AggiornamentoInCorso { get; set; }
        public CLicenzaLocale LicenzaLocale { get; } = new CLicenzaLocale();
        public static frmNotificaChiamataVoip FormNotificaVoip { get; set; }

        /// <summary>The name of the Telerik theme in use.</summary>
        public (string ThemeName, string Brand) AppTheme => (Configurazione?.TemaDistributore?.NomeTemaTelerik, Configurazione?.TemaDistributore?.Brand.ToString());

        /// <summary>
        /// The run after the settings are loaded, inside the message loop of pContesto: the account, the pipe server
        /// for the gestionali, the tray icon and the main window, whose closing ends the loop.
        /// </summary>
        public async Task Avvia(ApplicationContext pContesto)
        {
            // A launcher already running (its links pipe answers) does what this start asks, and this one ends.
            if (await InoltraAlLauncherGiaAvviato())
            {
                pContesto.ExitThread();
                return;
            }
            var login = await SceltaUtente();
            if (login.Failure)
            {
                LogService.LogWarning("Avvio interrotto: " + login.GetMessage());
                pContesto.ExitThread();
                return;
            }

            ModuloComunicazioni = new CGestoreComunicazioni();
            var esitoPipe = ModuloComunicazioni.StartMessaging();
            if (esitoPipe.Failure) LogService.LogError(esitoPipe.GetMessage());

            _iconaTray = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = Configurazione.TemaDistributore?.TestoToolTipTrayApp ?? NomeProdotto,
                Visible = true,
            };
            _iconaTray.DoubleClick += (s, e) => VisualizzaFormPrincipale();
            pContesto.ThreadExit += (s, e) => { _iconaTray.Visible = false; ModuloComunicazioni.Dispose(); };

            FormPrincipale = new frmMain(new CGestioneAggiornamenti(CancellationToken.None));
            pContesto.MainForm = FormPrincipale;
            FormPrincipale.MostraForm();
            await OttieniServiziClienti(login.Data);
        }

        /// <summary>
        /// Sends to the launcher already running on this PC, over its links pipe, what this start was asked: the backup
        /// of --DoBackup, the gestionale to launch, else to show its main window. False when no launcher answers.
        /// </summary>
        internal async Task<bool> InoltraAlLauncherGiaAvviato()
        {
            var client = new NorriNo.CNamedPipesClient(CGestoreComunicazioni.GetLauncherLinksNPName(Configurazione.TemaDistributore.Brand), Guid.NewGuid());
            if (!(await client.Connetti()).IsOk) return false;
            MessaggiTrayGeco.CMessaggioNamedPipesBase messaggio = !string.IsNullOrEmpty(OpzioniDiAvvio.DoBackup)
                ? new MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaEseguiBackup { DoBackup = OpzioniDiAvvio.DoBackup, BackupFolder = OpzioniDiAvvio.BackupFolder, BackupMaxFilesRetain = OpzioniDiAvvio.BackupMaxFilesRetain, BackupType = OpzioniDiAvvio.BackupType }
                : !string.IsNullOrEmpty(OpzioniDiAvvio.SoftwarePathToLaunch)
                    ? new MessaggiTrayGeco.CMessaggioAvviaGestionale { PercorsoGestionale = OpzioniDiAvvio.SoftwarePathToLaunch }
                    : new MessaggiTrayGeco.CMessaggioNamedPipesBase { Action = MessaggiTrayGeco.TipoMessaggioEnum.MostraLauncherDaLink };
            // The links pipe does not answer its commands: the wait only lets the message go out.
            await client.InviaMessaggioEAttendiRisposta<MessaggiTrayGeco.CMessaggioNamedPipesBase>(messaggio, 1);
            await client.Disconnetti();
            LogService.LogMessage($"Richiesta {messaggio.Action} inoltrata al launcher già avviato", EnumGravita.OK);
            return true;
        }

        /// <summary>The main window is shown: the settings hold a window size and position since now.</summary>
        public void SegnalaFormPrincipalePronta() => LogService.LogMessage("Finestra principale pronta", EnumGravita.OK);

        /// <summary>What the command line asks at the start: launching a gestionale given by its path.</summary>
        public void CoseDaFareAlPrimoAvvio()
        {
            string percorso = OpzioniDiAvvio.SoftwarePathToLaunch;
            if (string.IsNullOrEmpty(percorso)) return;
            var gestionale = Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(g =>
                string.Equals(g.GetPathGestionale(), percorso, StringComparison.OrdinalIgnoreCase)
                || string.Equals(g.CartellaGestionale, percorso, StringComparison.OrdinalIgnoreCase));
            if (gestionale != null) AvviaGestionaleInThread(gestionale);
            else LogService.LogWarning($"Nessun gestionale configurato in '{percorso}'");
        }

        public void VisualizzaFormPrincipale() => FormPrincipale?.UpdateThreadSafe(() =>
        {
            FormPrincipale.Show();
            if (FormPrincipale.WindowState == FormWindowState.Minimized) FormPrincipale.WindowState = FormWindowState.Normal;
            FormPrincipale.Activate();
        });

        public void MostraToolTipNotifica(string pTesto, string pTitolo, int pTimeout, ToolTipIcon pIcona)
        {
            if (_iconaTray == null) return;
            _iconaTray.ShowBalloonTip(pTimeout, pTitolo, pTesto, pIcona);
        }

        /// <summary>Before the main window closes: with gestionali still running the user confirms.</summary>
        public bool ControlliPrimaChiusuraForm()
        {
            if (!EsistonoGestionaliInEsecuzione()) return true;
            return MessageBox.Show(FormPrincipale, "Ci sono gestionali in esecuzione avviati dal launcher.\nChiudere comunque il launcher?",
                NomeProdotto, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        public List<CIstanzaGestionale> GetIstanzeGestionaliInEsecuzione() => _istanzeInEsecuzione;

        public List<CIstanzaGestionale> GetIstanzeInEsecuzione(CConfigurazioneGestionale pGestionale) =>
            _istanzeInEsecuzione.Where(i => i.ConfigId == pGestionale.Id).ToList();

        public void AggiungiAGestionaliInEsecuzione(CIstanzaGestionale pIstanza) => _istanzeInEsecuzione.Add(pIstanza);

        public bool EsistonoGestionaliInEsecuzione()
        {
            _istanzeInEsecuzione.RemoveAll(i => !ProcessoAttivo(i.ProcessID));
            return _istanzeInEsecuzione.Count > 0;
        }

        private static bool ProcessoAttivo(int pPid)
        {
            try { return !Process.GetProcessById(pPid).HasExited; }
            catch (ArgumentException) { return false; }
        }

        /// <summary>Starts a gestionale after the launch checks, without blocking the caller.</summary>
        public void AvviaGestionaleInThread(CConfigurazioneGestionale pGestionale) =>
            FormPrincipale.FireAndForgetSafeAsync(() => GestionaleLaunchService.AvviaGestionaleInThreadCoreAsync(pGestionale), LogService);

        /// <summary>Reloads a gestionale's row in the main window (on its UI thread).</summary>
        public void AggiornaConfigurazioneGestionale(CConfigurazioneGestionale pGestionale) =>
            FormPrincipale?.UpdateThreadSafe(() => FormPrincipale.AggiornaConfigurazioneGestionale(pGestionale).Forget());

        /// <summary>Downloads the licences and services of one customer of the account.</summary>
        public async Task<CResult<bool>> OttieniServiziCliente(CUtente pUtente, CCliente pCliente)
        {
            var esito = await Applicazione.API.CApiServerFactory.getCrmApiHelper()
                .GetServiziLicenza(new CUtenteCliente { utente = pUtente, cliente = pCliente }, true, true, CUtility.GetVersioneLauncherString(), CancellationToken.None);
            return esito.Failure ? new CErrorResult<bool>($"{pCliente}: {esito.GetMessage()}") : new CSuccessResult<bool>(true);
        }

        /// <summary>Downloads the licences and services of every customer of the account; the errors are joined.</summary>
        public async Task<CResult<bool>> OttieniServiziClienti(CUtente pUtente)
        {
            var errori = new List<string>();
            foreach (var cliente in pUtente?.listaClienti ?? new List<CCliente>())
            {
                var esito = await OttieniServiziCliente(pUtente, cliente);
                if (esito.Failure) errori.Add(esito.GetMessage());
            }
            CoordinatoreDatiAsincroniCaricati.SetLicenzeLoaded();
            return errori.Count == 0 ? new CSuccessResult<bool>(true) : new CErrorResult<bool>(string.Join(Environment.NewLine, errori));
        }

        /// <summary>The account's dashboard on the distributor's site.</summary>
        public void ApriDashBoard(CUtente pUtente, CConfigurazioneGestionale pGestionale = null, object pDati = null)
        {
            string url = CUtility.ComponiUrl(Configurazione.Ambiente.UrlServerApiCrm, "dashboard") + "?utente=" + Uri.EscapeDataString(pUtente?.Login ?? "");
            if (pGestionale != null) url += "&gestionale=" + Uri.EscapeDataString(pGestionale.Descrizione ?? "");
            var esito = CGestoreApriBrowser.ApriUrlInBrowser(url);
            if (esito.Failure) LogService.LogError(esito.GetMessage());
        }

        /// <summary>Saves in Windows' credentials the account's access to the V-Box shares of its gestionali.</summary>
        public void ImpostaCredenzialiWindowsSamba(CUtente pUtente)
        {
            foreach (var gestionale in Configurazione.ListaConfigurazioniGestionali)
            {
                if (pUtente.GetServizioVBox(gestionale).datoAggiuntivo is not DalriVex.risposte.CServizioVBOX servizio) continue;
                var esito = pUtente.SalvaCredenzialiWindowsVBox(servizio, false);
                if (!esito.IsOk) LogService.LogWarning(esito.descrizione);
            }
        }
    }
}
