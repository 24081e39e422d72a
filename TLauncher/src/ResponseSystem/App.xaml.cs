using System;
using System.Collections.Generic;
using System.Windows;

using ResponseSystem.Model.Extras;
using System.Windows.Threading;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Helpers;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Threading;
using log4net;
using System.Windows.Automation;

namespace ResponseSystem
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Name of the single-instance channel. Every instance must use the same string for a
        /// second launch to be detected.
        /// </summary>
        private const string Unique = "B5328367-7133-40EF-A9D9-BDB9EB484567_PrivevanQ";
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
        public App()
        {
        }

        static App()
        {
            // Create the DispatcherHelper in the static ctor. This can also be done in App.OnStartup
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// A custom Main is needed so the single-instance check runs before any WPF App object is
        /// created.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();
                application.InitializeComponent();
                // The first instance processes its own arguments the same way as those forwarded
                // from later launches.
                application.SignalExternalCommandLineArgs(Environment.GetCommandLineArgs());
                application.Run();
                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
                // After Run returns, a show message is broadcast to all top-level windows.
                ChangeWindowFocus.PostMessage(new IntPtr(ChangeWindowFocus.HWND_BROADCAST), ChangeWindowFocus.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                // A second launch does not start the app; it only broadcasts a message that asks
                // the running instance to come forward.
                ChangeWindowFocus.PostMessage(new IntPtr(ChangeWindowFocus.HWND_BROADCAST), ChangeWindowFocus.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }

        }

        #region ISingleInstanceApp Members

        /// <summary>
        /// Gets called when a secondary instance gets executed.
        /// </summary>
        /// <param name="args">The command line args the secondary instance was
        /// started with.</param>
        /// <returns>True to indicate the secondary instance's command line
        /// args were successfully processed.</returns>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return new ViewModel.ViewModelLocator().ProcessCommandLineArgs(args);
        }

        #endregion

        /// <summary>
        /// The locator must be initialised before any view binds to it.
        /// </summary>
        void App_Startup(object sender, StartupEventArgs e)
        {
            // Add the event handler for handling background thread exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            var locator = new ViewModel.ViewModelLocator();

            locator.Init();
        }

        /// <summary>
        /// The process still terminates after this handler runs; it only logs.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Log ALL unhandled background exceptions
            Log.FatalFormat("A background exception occured : {0}", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Handled is not set, so WPF's default crash behaviour still applies after logging.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Log ALL unhandled UI exceptions
            Log.FatalFormat("A UI exception occured : {0}", e.Exception);
        }


    }
}
