/*
 * Checks for and installs the WebView2 runtime as a setup module. The installation check asks
 * CoreWebView2Environment for the available browser version string: a non-blank string counts as
 * installed, and its first space-separated token becomes the reported version. The result carries
 * a CInfoWebView2 as its extra data, and a missing runtime marks it as a failure that forces the
 * program to close. Setup itself runs through the base class, and one specific exit code is
 * remapped to success.
 */
namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup
{
    using Microsoft.Web.WebView2.Core;
    using TLauncher.Applicazione.Varie.tipiSoftware;
    using DalriNixCommon;
    using TLauncher.varie;

    public class CSMWebView2 : CModuloSoftware
    {
        #region Public constructors

        /// <summary>
        /// These inherited fields describe the module to CModuloSoftware: its code, description,
        /// required version, download source and installer arguments.
        /// </summary>
        public CSMWebView2()
        {
            Codice = "WEBVIEW2";
            Descrizione = "Browser Microsoft WebView2";
            VersioneRichiesta = "104.0.1293.63";
            UrlDownload = "https://download.softwarehouse.example/MicrosoftEdgeWebview2Setup.exe";
            Arguments = "/silent /install";
        }

        #endregion Public constructors

        #region Public methods

        public override async Task<CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken)
        {
            // The status is set here only when the runtime is missing or an exception occurs;
            // otherwise the result keeps whatever the parameterless constructor gives it.
            CEsitoOperazione<CInfoWebView2> esito = new();

            try
            {
                CInfoWebView2 info = new()
                {
                    Installato = await IsWebView2Installed()
                };
                // The info object is attached before Versione and Percorso are filled, and because
                // it is a class instance, the later assignments still show up in the result.
                esito.datoAggiuntivo = info;

                if (info.Installato)
                {
                    // The version string is queried a second time here. If that call fails,
                    // Versione becomes empty while Installato stays true.
                    info.Versione = GetWebView2Version();
                    info.Percorso = string.Empty;
                }

                if (!info.Installato)
                {
                    esito.esito = EsitoOperazioneEnum.FallitoForzaChiudiProgramma;
                    esito.descrizione = "WebView2 non è installato.";
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}'. {ex}");
                // Any unexpected error, including one from IsWebView2Installed, ends up here, so
                // the caller gets a failed result rather than an exception.
                esito.AssegnaEsitoDaEccezione(ex);
            }

            return esito;
        }

        /// <summary>
        /// Avvia il programma setup
        /// </summary>
        public override async Task<CEsitoAvvioProcesso> AvviaSetup(string pPathSetup, CancellationToken pCancellationToken)
        {
            CEsitoAvvioProcesso lEstioSetup = await base.AvviaSetup(pPathSetup, pCancellationToken);

            // In base al ExitCode assegno l'esito
            if (lEstioSetup.GetdatoAggiuntivoTipizzato().ExitCode == -2147219416)
            {
                // Only this exact exit code is turned into Ok; every other code keeps the outcome
                // that base.AvviaSetup assigned.
                lEstioSetup.esito = EsitoOperazioneEnum.Ok;
            }

            return lEstioSetup;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Ottiene la versione corrente di WebView2 installata.
        /// </summary>
        /// <returns>La versione di WebView2 come stringa (es. "104.0.5112.81"), oppure stringa vuota se non disponibile.</returns>
        private string GetWebView2Version()
        {
            try
            {
                // Ottiene la versione del runtime WebView2 disponibile.
                string versione = CoreWebView2Environment.GetAvailableBrowserVersionString();
                // Only the first token is kept, so "104.0.1293.63 xyz" becomes "104.0.1293.63",
                // and a blank string gives an empty string.
                return string.IsNullOrWhiteSpace(versione) ? string.Empty : versione.Split(' ')[0];
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}'. {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Verifica se WebView2 è installato su questa macchina.
        /// </summary>
        /// <returns>
        /// Task contenente true se il runtime di WebView2 è installato; in caso contrario false.
        /// </returns>
        private Task<bool> IsWebView2Installed()
        {
            // The check runs synchronously and returns an already completed task, so the await in
            // VerificaInstallazione does not yield.
            try
            {
                // Ottiene la versione del runtime WebView2 disponibile.
                string versione = CoreWebView2Environment.GetAvailableBrowserVersionString();
                return Task.FromResult(!string.IsNullOrWhiteSpace(versione));
            }
            catch (WebView2RuntimeNotFoundException)
            {
                // A missing runtime is an expected case, so it returns false without logging,
                // while any other exception is logged first.
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}'. {ex}");
                return Task.FromResult(false);
            }
        }

        #endregion Private methods

        #region Private Records

        /// <summary>
        /// Percorso is never filled with a path; VerificaInstallazione sets it to an empty string.
        /// </summary>
        private class CInfoWebView2
        {
            public bool Installato { get; set; }
            public string Versione { get; set; } = String.Empty;
            public string Percorso { get; set; } = string.Empty;
        }

        #endregion Private Records
    }
}
