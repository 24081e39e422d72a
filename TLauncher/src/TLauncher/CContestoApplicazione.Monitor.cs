using System.Runtime.CompilerServices;
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.varie.download;

// The tests of the T-Box monitoring reach the launcher's internal T-Box classes.
[assembly: InternalsVisibleTo("TLauncher.Tests")]

namespace TLauncher
{
    /// <summary>
    /// The application context's part of the monitoring (the performance of the gestionali and the T-Box appliances)
    /// and of the downloads the launcher makes besides the gestionali' updates (e.g. the T-Box monitor's package).
    /// </summary>
    public partial class CContestoApplicazione
    {
        private CCommandDownloader _commandDownloader;

        /// <summary>Performance and T-Box monitoring.</summary>
        internal readonly CMonitorPrestazioniManager _monitorManager = new CMonitorPrestazioniManager();

        /// <summary>The download queue.</summary>
        public CModuloDownload ModuloDownload { get; } = new CModuloDownload();

        /// <summary>Where downloads are ordered (they go into ModuloDownload).</summary>
        public CCommandDownloader CommandDownloader => _commandDownloader ??= new CCommandDownloader(ModuloDownload);
    }
}
