using TLauncher.varie;

namespace TLauncher
{
    /// <summary>
    /// The application context's part of the launcher's own update: where AutoUpdater.NET reads the update XML.
    /// </summary>
    public partial class CContestoApplicazione
    {
        /// <summary>
        /// {UrlDownloadInstallazioni}/{NomeProdotto}/autoupdater.xml (<c>&lt;item&gt;&lt;version/&gt;&lt;url/&gt;&lt;mandatory/&gt;&lt;/item&gt;</c>).
        /// Empty when no download site is configured.
        /// </summary>
        public string GetUrlAggiornamentiLauncher()
        {
            string urlDownload = Configurazione?.Ambiente?.UrlDownloadInstallazioni;
            return string.IsNullOrEmpty(urlDownload) ? "" : CUtility.ComponiUrl(urlDownload, NomeProdotto, "autoupdater.xml");
        }
    }
}
