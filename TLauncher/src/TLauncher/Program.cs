using CommandLine;
using Serilog;
using TLauncher.Applicazione.Migrations;
using TLauncher.Applicazione.Varie;
using TLauncher.varie;
using TLauncher.Varie.Logging;

namespace TLauncher
{
    internal static class Program
    {
        /// <summary>The log events of this run, shown by the log window.</summary>
        public static List<CEventoLog> CustomLog { get; } = new List<CEventoLog>();

        [STAThread]
        private static void Main(string[] args)
        {
            var opzioni = Parser.Default.ParseArguments<COpzioniDiAvvio>(args).MapResult(o => o, _ => new COpzioniDiAvvio());

            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug()
                .WriteTo.Sink(new CCustomLogSink(CustomLog, null))
                .WriteTo.File(Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "log", "launcher.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var app = CContestoApplicazione.Crea(opzioni);
            CGestioneEccezioni.Initialize();
            var esito = app.CaricaConfigurazione();
            if (esito.Failure)
            {
                MessageBox.Show(esito.GetMessage(), app.NomeProdotto, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            new CGestoreMigrations().EseguiMigrationsSeNecessario();
            CGestioneEccezioni.NotificaCrashPrecedenteSePresente();
            if (!opzioni.AprireFormPrincipaleInAvvio)
            {
                bool riuscito = app.EseguiBackupDaRigaDiComando().GetAwaiter().GetResult();
                Log.CloseAndFlush();
                // The exit code tells the scheduler how the backup went.
                Environment.Exit(riuscito ? 0 : 1);
            }

            // The start runs inside the message loop, so that its awaits come back to this (UI) thread: Mono installs the
            // WinForms synchronization context only with the first control, so it is installed here.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var contesto = new ApplicationContext();
            void AlPrimoIdle(object s, EventArgs e)
            {
                Application.Idle -= AlPrimoIdle;
                app.Avvia(contesto).Forget();
            }
            Application.Idle += AlPrimoIdle;
            Application.Run(contesto);
            Log.CloseAndFlush();
        }
    }
}
