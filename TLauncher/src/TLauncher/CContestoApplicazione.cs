using TLauncher.Applicazione.Varie;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.Varie.Logging;

namespace TLauncher
{
    /// <summary>
    /// The application context: one instance for the whole run, made by Program.Main before anything else, holding
    /// the settings, the log, the connectivity state and the windows, and carrying out the start-up, the login and
    /// the exit.
    /// </summary>
    public partial class CContestoApplicazione
    {
        private static CContestoApplicazione _instance;

        /// <summary>The launcher's folder under the user's application data.</summary>
        public const string NomeCartellaUtente = "TLauncher";

        /// <summary>Key of the values that the settings file keeps encrypted.</summary>
        public static readonly string EncryptionKey = "<ENCRYPTION_KEY>";
        public static readonly string PasswordPassePartout = "<PASSWORD_PASSE_PARTOUT>";
        public static readonly string CodiceLicenzaDemo = "<CODICE_LICENZA_DEMO>";

        public static bool isDebugging { get; set; }
        public static bool isTestingAggiornamenti { get; set; }
        public static bool IsDeveloperMode { get; set; }
        public static bool AbilitaOperazioniAvanzate { get; set; }
        public static bool ModalitaSky => OpzioniDiAvvio?.ModalitaSky ?? false;
        public static bool EsecuzioneDaVisualStudio => System.Diagnostics.Debugger.IsAttached;
        public static int TimeoutConnessioneDB => _instance?.Configurazione?.TimeoutConnectGecoDB ?? 5000;
        public static COpzioniDiAvvio OpzioniDiAvvio { get; private set; } = new COpzioniDiAvvio();

        public static CContestoApplicazione GetInstance() => _instance;
        public static CContestoApplicazione Instance => _instance;

        public CConfigurazione Configurazione { get; private set; }
        public CLogService LogService { get; } = new CLogService();
        public CGestoreConnettivita GestoreConnettivita { get; } = new CGestoreConnettivita();
        public string NomeProdotto => "TLauncher";
        public string ChiaveSegreta => "<APP_SECRET>";

        private CContestoApplicazione() { }

        /// <summary>Makes the one instance for this run.</summary>
        public static CContestoApplicazione Crea(COpzioniDiAvvio pOpzioni)
        {
            OpzioniDiAvvio = pOpzioni ?? new COpzioniDiAvvio();
            isDebugging = OpzioniDiAvvio.Debug;
            _instance = new CContestoApplicazione();
            return _instance;
        }

        /// <summary>Folder of the data files the launcher ships beside its program.</summary>
        public static string GetPathDati() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dati");

        /// <summary>Reads configurazione.json (a new one on the first start), the distributor's theme and the server addresses, and saves them back.</summary>
        public CResult CaricaConfigurazione()
        {
            try
            {
                Configurazione = CConfigurazione.Load();
                CResult esito = Configurazione.Inizializza();
                if (esito.Failure) return esito;
                Configurazione.Save();
                return new CSuccessResult();
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione(ex, "Caricamento configurazione", GetType().Name);
            }
        }

        public int GetLunghezzaMinimaLoginPerBrand() => Configurazione.TemaDistributore.Brand == EnumBrandSoftware.Gartevia ? 5 : 3;

        public int GetLunghezzaMinimaPasswordPerBrand() => Configurazione.TemaDistributore.Brand == EnumBrandSoftware.Gartevia ? 8 : 4;

        /// <summary>
        /// Shows the login for pAccount (a new account when null). The account signed in is saved among the accounts
        /// of the settings and becomes the active one.
        /// </summary>
        public CResult<CUtente> EffettuaLogin(CUtente pAccount, bool pForzaOCambio)
        {
            using var form = new frmLogin { AccountSelezionato = pAccount };
            if (form.MostraForm(false) != DialogResult.OK || form.AccountSelezionato == null)
                return new CErrorResult<CUtente>("Login annullato dall'utente");

            CUtente account = form.AccountSelezionato;
            var lista = Configurazione.ListaAccountLicenza;
            int indice = lista.FindIndex(a => string.Equals(a.Login, account.Login, StringComparison.OrdinalIgnoreCase));
            if (indice >= 0)
            {
                if (!ReferenceEquals(lista[indice], account))
                {
                    account.OpzioniGestionali = lista[indice].OpzioniGestionali;
                    lista[indice] = account;
                }
            }
            else
            {
                lista.Add(account);
            }
            Configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);
            Configurazione.Save();
            return new CSuccessResult<CUtente>(account);
        }

        /// <summary>
        /// The account of this run: with no saved account the login of a new one; otherwise the choice among the saved
        /// ones, signed in again when its session cannot be kept (cancelling the choice signs in another account).
        /// </summary>
        public async Task<CResult<CUtente>> SceltaUtente()
        {
            if (Configurazione.ListaAccountLicenza.Count == 0)
                return EffettuaLogin(null, false);

            var scelta = frmSceltaAccount.MostraForm("Scegli l'account");
            CUtente account = scelta.DialogResult == DialogResult.OK ? scelta.AccountSelezionato : null;
            if (account == null)
                return EffettuaLogin(null, false);
            if (!account.MantieniAccesso || !await account.VerificaSeAutenticato())
                return EffettuaLogin(account, true);

            Configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);
            return new CSuccessResult<CUtente>(account);
        }

        /// <summary>Asks the active account's password again (check only).</summary>
        public CResult<bool> VerificaLogin(CUtente pAccount)
        {
            using var form = new frmLogin { AccountSelezionato = pAccount };
            return form.MostraForm(true) == DialogResult.OK
                ? new CSuccessResult<bool>(true)
                : new CErrorResult<bool>("Verifica credenziali annullata");
        }

        public void LogIfDebugging(string pMessaggio)
        {
            if (isDebugging) LogService.LogMessage(pMessaggio, EnumGravita.Testing);
        }

        /// <summary>Ends the run at once, without the checks of a normal exit.</summary>
        public void TerminaApplicazioneImmediatamente()
        {
            LogService.LogMessage("Chiusura immediata dell'applicazione", EnumGravita.OK);
            Serilog.Log.CloseAndFlush();
            Environment.Exit(0);
        }

        /// <summary>Ends the run after an error that leaves nothing to do (failed login, missing settings).</summary>
        public void UscitaForzata(bool pSalvaConfigurazione = true)
        {
            if (pSalvaConfigurazione) Configurazione?.Save();
            TerminaApplicazioneImmediatamente();
        }
    }
}
