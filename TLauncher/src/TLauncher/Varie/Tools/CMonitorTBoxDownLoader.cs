using DalriNixCommon;
using TLauncher.forms;
using TLauncher.varie.download;

namespace TLauncher.varie.tools
{
    /// <summary>
    /// The T-Box monitor's update as one piece of work for FrmProgress: first its saved settings are read, then the
    /// update (download and unpacking) runs, while the percent of the package's download goes to the progress window.
    /// The result is the settings read, or the first failure.
    /// </summary>
    public class CMonitorTBoxDownLoader
    {
        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        public Func<CancellationToken, IProgress<CProgressoElaborazione>, Task<CEsitoOperazione<CInfoMonitorTBoxFile>>> Componi(
            Func<CancellationToken, IProgress<CProgressoElaborazione>, Task<CEsitoOperazione<CInfoMonitorTBoxFile>>> pLeggiInfo,
            Func<CancellationToken, IProgress<CProgressoElaborazione>, Task<CEsitoOperazione>> pAggiorna)
        {
            return async (ct, progress) =>
            {
                var esitoInfo = await pLeggiInfo(ct, progress);
                if (esitoInfo == null || !esitoInfo.IsOk)
                    return esitoInfo ?? CEsitoOperazione<CInfoMonitorTBoxFile>.CreaEsitoErrore("Impostazioni del monitor T-Box non disponibili");

                var moduloDownload = App?.ModuloDownload;
                EventHandler<CAvanzamentoDownloadEventArgs> avanzamento = (s, e) =>
                {
                    if (string.Equals(e.Risorsa?.nomeRisorsa, CManagerMonitorTBoxGecoInstaller.NomeRisorsa, StringComparison.OrdinalIgnoreCase))
                        progress?.Report(new CProgressoElaborazione(e.Percentuale, 100, "", $"Download {e.Risorsa.Nome}: {e.Percentuale}%"));
                };
                if (moduloDownload != null) moduloDownload.AvanzamentoDownload += avanzamento;
                try
                {
                    var esitoAggiornamento = await pAggiorna(ct, progress);
                    if (esitoAggiornamento == null || !esitoAggiornamento.IsOk)
                        return new CEsitoOperazione<CInfoMonitorTBoxFile>(esitoAggiornamento?.esito ?? EsitoOperazioneEnum.Errore,
                            esitoAggiornamento?.codiceErrore ?? TipoErroreEnum.Generico,
                            esitoAggiornamento?.descrizione ?? "Aggiornamento del monitor T-Box non riuscito");
                }
                finally
                {
                    if (moduloDownload != null) moduloDownload.AvanzamentoDownload -= avanzamento;
                }
                return esitoInfo;
            };
        }
    }
}
