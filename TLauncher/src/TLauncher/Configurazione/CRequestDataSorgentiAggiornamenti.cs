using TLauncher.varie;

namespace TLauncher.Configurazione
{
    /// <summary>
    /// Where the launcher fetches the packages it installs besides the gestionali (e.g. the T-Box monitor): the
    /// download address of the settings (Ambiente.UrlDownloadInstallazioni) and the product name. Built from the
    /// settings on every read of CConfigurazione.RequestDataSorgentiAggiornamenti, so it follows their changes.
    /// </summary>
    public class CRequestDataSorgentiAggiornamenti
    {
        public string UrlDownloadInstallazioni { get; }
        public string NomeProdotto { get; }

        public CRequestDataSorgentiAggiornamenti(string pUrlDownloadInstallazioni, string pNomeProdotto)
        {
            UrlDownloadInstallazioni = pUrlDownloadInstallazioni ?? "";
            NomeProdotto = pNomeProdotto ?? "";
        }

        /// <summary>Address of a file under the download address, e.g. GetUrlRisorsa("MonitorTBoxGeco", "MonitorTBoxGeco.zip"); empty when no address is set.</summary>
        public string GetUrlRisorsa(params string[] pParti) =>
            string.IsNullOrWhiteSpace(UrlDownloadInstallazioni) ? "" : CUtility.ComponiUrl(new[] { UrlDownloadInstallazioni }.Concat(pParti).ToArray());
    }
}
