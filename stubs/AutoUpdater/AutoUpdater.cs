// Stand-in for the AutoUpdater.NET library (package Autoupdater.NET.Official, not served by any registry):
// the static AutoUpdater entry point with the members the launcher calls. Start downloads the update XML
// (<item><version/><url/><changelog/><mandatory/></item>), compares its version with the installed one and
// raises CheckForUpdateEvent; ShowUpdateForm shows the update dialog (UpdateForm.cs).
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void ApplicationExitEventHandler();

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>How a mandatory update is carried out (kept for the XML's <c>mode</c> attribute).</summary>
    public enum Mode
    {
        Normal = 0,
        Forced = 1,
        ForcedDownload = 2,
    }

    /// <summary>The XML's <c>mandatory</c> element: its value and, if given, the lowest version it applies to.</summary>
    public class Mandatory
    {
        public bool Value { get; set; }
        public string MinimumVersion { get; set; }
        public Mode UpdateMode { get; set; }
    }

    /// <summary>Result of an update check.</summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        /// <summary>Version offered by the update XML, as written there.</summary>
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
        public string ChangelogURL { get; set; }
        public string InstallerArgs { get; set; }
        public Mandatory Mandatory { get; set; } = new Mandatory();
    }

    public static class AutoUpdater
    {
        /// <summary>Name shown in the dialogs; the entry assembly's title when not set.</summary>
        public static string AppTitle;
        /// <summary>Where "skip this version" and "remind me later" are kept; nothing is kept when null.</summary>
        public static IPersistenceProvider PersistenceProvider;
        /// <summary>True: Start checks on the calling thread and raises the event before it returns.</summary>
        public static bool Synchronous;
        public static bool TopMost;
        /// <summary>Installed version to compare with; the checked assembly's version when null.</summary>
        public static Version InstalledVersion;
        /// <summary>Folder the installer is downloaded to; %TEMP% when empty.</summary>
        public static string DownloadPath;
        /// <summary>Days "remind me later" waits.</summary>
        public static int RemindLaterDays = 2;

        public static event ApplicationExitEventHandler ApplicationExitEvent;
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        internal static Form Owner;
        private static int _inCorso;

        public static void SetOwner(Form form) => Owner = form;

        /// <summary>Checks the update XML at <paramref name="appCast"/>; the installed version is that of
        /// <paramref name="myAssembly"/> (the entry assembly when null) unless InstalledVersion is set.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(string appCast, Assembly myAssembly = null)
        {
            if (Interlocked.Exchange(ref _inCorso, 1) == 1)
                return;
            var assembly = myAssembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var installata = InstalledVersion ?? assembly.GetName().Version;
            if (string.IsNullOrEmpty(AppTitle))
                AppTitle = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name;

            if (Synchronous)
            {
                try { Concludi(Controlla(appCast, installata)); }
                finally { Volatile.Write(ref _inCorso, 0); }
                return;
            }

            var contesto = SynchronizationContext.Current;
            Task.Run(() => Controlla(appCast, installata)).ContinueWith(t =>
            {
                void Fine(object _)
                {
                    try { Concludi(t.Result); }
                    finally { Volatile.Write(ref _inCorso, 0); }
                }
                if (contesto != null) contesto.Post(Fine, null);
                else Fine(null);
            });
        }

        private static UpdateInfoEventArgs Controlla(string appCast, Version installata)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = installata };
            try
            {
                string xml;
                using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                    xml = client.DownloadString(appCast);
                }

                var doc = XDocument.Parse(xml);
                var item = doc.Root?.Name.LocalName == "item" ? doc.Root : doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "item");
                if (item == null)
                    throw new InvalidDataException("Il file di aggiornamento non contiene l'elemento <item>.");
                string Valore(string nome) => item.Elements().FirstOrDefault(e => e.Name.LocalName == nome)?.Value.Trim();

                args.CurrentVersion = Valore("version");
                if (string.IsNullOrEmpty(args.CurrentVersion))
                    throw new InvalidDataException("Il file di aggiornamento non indica la versione.");
                var offerta = new Version(args.CurrentVersion);

                var url = Valore("url");
                args.DownloadURL = string.IsNullOrEmpty(url) ? null : new Uri(new Uri(appCast), url).ToString();
                var changelog = Valore("changelog");
                args.ChangelogURL = string.IsNullOrEmpty(changelog) ? null : new Uri(new Uri(appCast), changelog).ToString();
                args.InstallerArgs = Valore("args");

                var mandatory = item.Elements().FirstOrDefault(e => e.Name.LocalName == "mandatory");
                if (mandatory != null)
                {
                    args.Mandatory.Value = bool.TryParse(mandatory.Value.Trim(), out var obbligatorio) && obbligatorio;
                    args.Mandatory.MinimumVersion = (string)mandatory.Attribute("minVersion");
                    if (int.TryParse((string)mandatory.Attribute("mode"), out var modo) && Enum.IsDefined(typeof(Mode), modo))
                        args.Mandatory.UpdateMode = (Mode)modo;
                    // With a minimum version the update is mandatory only for installations older than it.
                    if (args.Mandatory.Value && Version.TryParse(args.Mandatory.MinimumVersion, out var minima) && installata >= minima)
                        args.Mandatory.Value = false;
                }

                args.IsUpdateAvailable = offerta > installata;
                if (args.IsUpdateAvailable && !args.Mandatory.Value && PersistenceProvider != null)
                {
                    var saltata = PersistenceProvider.GetSkippedVersion();
                    var ricorda = PersistenceProvider.GetRemindLater();
                    if ((saltata != null && saltata == offerta) || (ricorda.HasValue && ricorda.Value > DateTime.Now))
                        args.IsUpdateAvailable = false;
                }
            }
            catch (Exception ex)
            {
                args.Error = ex;
                args.IsUpdateAvailable = false;
            }
            return args;
        }

        private static void Concludi(UpdateInfoEventArgs args)
        {
            var gestore = CheckForUpdateEvent;
            if (gestore != null)
            {
                gestore(args);
                return;
            }
            if (args.Error != null)
                MessageBox.Show(Owner, $"Impossibile verificare gli aggiornamenti di {AppTitle}: {args.Error.Message}",
                    "Aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else if (args.IsUpdateAvailable)
                ShowUpdateForm(args);
        }

        /// <summary>Shows the update dialog; returns true when the installer was started (the application
        /// is then asked to exit through ApplicationExitEvent, or Application.Exit without a handler).</summary>
        public static bool ShowUpdateForm(UpdateInfoEventArgs args) => MostraDialogo(args, false);

        /// <summary>Downloads and starts the installer at once, showing only the progress.</summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args) => MostraDialogo(args, true);

        private static bool MostraDialogo(UpdateInfoEventArgs args, bool scaricaSubito)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            if (Owner != null && Owner.InvokeRequired)
                return (bool)Owner.Invoke(new Func<bool>(() => MostraDialogo(args, scaricaSubito)));

            bool avviato;
            using (var form = new UpdateForm(args, scaricaSubito) { TopMost = TopMost })
            {
                var risultato = Owner != null && !Owner.IsDisposed && Owner.Visible ? form.ShowDialog(Owner) : form.ShowDialog();
                avviato = risultato == DialogResult.OK;
            }
            if (avviato)
            {
                var uscita = ApplicationExitEvent;
                if (uscita != null) uscita();
                else Application.Exit();
            }
            return avviato;
        }

        /// <summary>Starts the downloaded installer (msiexec for .msi files).</summary>
        internal static void AvviaInstaller(string file, string argomenti)
        {
            var msi = string.Equals(Path.GetExtension(file), ".msi", StringComparison.OrdinalIgnoreCase);
            var psi = msi
                ? new ProcessStartInfo("msiexec.exe", $"/i \"{file}\" {argomenti}".TrimEnd())
                : new ProcessStartInfo(file, argomenti ?? "");
            // The shell is needed on Windows for installers that ask for elevation; elsewhere the file is run directly.
            psi.UseShellExecute = Environment.OSVersion.Platform == PlatformID.Win32NT;
            psi.WorkingDirectory = Path.GetDirectoryName(file);
            Process.Start(psi);
        }
    }
}
