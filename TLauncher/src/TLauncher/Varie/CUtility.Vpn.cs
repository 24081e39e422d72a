using System.Net.Sockets;
using DalriNixCommon;
using DalriVex.risposte;
using Newtonsoft.Json;
using TLauncher.Applicazione.Varie.Vpn.OpenVpn;

namespace TLauncher.varie
{
    /// <summary>The V-Box and VPN helpers: OpenVPN Connect presence, wait for the V-Box, V-Box addresses from the settings.</summary>
    public static partial class CUtility
    {
        /// <summary>Port of the V-Box archive, the one the callers write in the gestionale's configuration.</summary>
        public const int PORTA_DB_VBOX = 5432;

        /// <summary>
        /// Ok when OpenVPN Connect is on this PC: its program (the OpenVpnConnectPath setting or the usual folders)
        /// exists, or the registry reports it. Progress goes from 0 to 100.
        /// </summary>
        public static async Task<CEsitoOperazione> VerificaSeOpenVpnConnectInstallato(CContestoApplicazione App, IProgress<int>? progress = null)
        {
            progress?.Report(0);
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Verifica installazione 'OpenVPN Connect'");
            try
            {
                var adapter = new COpenVpnConnectAdapter();
                bool installato = await Task.Run(() =>
                    adapter.GetPossibiliPercorsiExe().Any(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p)) || adapter.IsInstallatoInRegistry());
                if (!installato)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                        $"Il software 'OpenVPN Connect' non è installato ('{App?.Configurazione?.Ambiente?.OpenVpnConnectPath}' non trovato)"), true);
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex, GetFunzioneChiamante());
            }
            progress?.Report(100);
            return esito;
        }

        /// <summary>
        /// Waits until the V-Box archive (its address, port 5432) accepts connections, trying every second for at
        /// most timeoutSeconds: Ok once it answers, an error when the time runs out.
        /// </summary>
        public static async Task<CEsitoOperazione> WaitForVpnAsync(CContestoApplicazione App, CServizioVBOX pServizio, int timeoutSeconds)
        {
            string host = GetIndirizzoVBox(App, pServizio?.ip_db);
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, $"Attesa connessione al server V-Box '{host}'");
            if (string.IsNullOrWhiteSpace(host))
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Indirizzo del server V-Box non indicato"), true);
                return esito;
            }

            var fine = DateTime.Now.AddSeconds(Math.Max(0, timeoutSeconds));
            while (true)
            {
                if (await IsPortaRaggiungibile(host, PORTA_DB_VBOX, 2000).ConfigureAwait(false))
                {
                    App?.LogService?.LogTesting($"Server V-Box '{host}:{PORTA_DB_VBOX}' raggiungibile");
                    return esito;
                }
                if (DateTime.Now >= fine) break;
                await Task.Delay(1000).ConfigureAwait(false);
            }

            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore,
                $"Il server V-Box '{host}:{PORTA_DB_VBOX}' non è raggiungibile dopo {timeoutSeconds} secondi"), true);
            return esito;
        }

        /// <summary>True when a TCP connection to host:port opens within pTimeoutMs.</summary>
        public static async Task<bool> IsPortaRaggiungibile(string pHost, int pPorta, int pTimeoutMs)
        {
            using var client = new TcpClient();
            try
            {
                var connessione = client.ConnectAsync(pHost, pPorta);
                if (await Task.WhenAny(connessione, Task.Delay(pTimeoutMs)).ConfigureAwait(false) != connessione)
                {
                    _ = connessione.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    return false;
                }
                await connessione.ConfigureAwait(false);
                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The V-Box address of the settings (IpServerVBox) when set, else the given one.</summary>
        public static string GetIndirizzoVBox(CContestoApplicazione App, string pIndirizzo)
        {
            string impostato = App?.Configurazione?.Ambiente?.IpServerVBox;
            return string.IsNullOrWhiteSpace(impostato) ? pIndirizzo : impostato.Trim();
        }

        /// <summary>
        /// The V-Box service as the settings want it: a copy whose archive and share addresses are IpServerVBox and
        /// whose shared folder is CartellaSambaVBox, when those are set; the service itself otherwise.
        /// </summary>
        public static CServizioVBOX GetServizioVBoxDaImpostazioni(CServizioVBOX pServizio)
        {
            var ambiente = CContestoApplicazione.GetInstance()?.Configurazione?.Ambiente;
            if (pServizio == null || ambiente == null ||
                (string.IsNullOrWhiteSpace(ambiente.IpServerVBox) && string.IsNullOrWhiteSpace(ambiente.CartellaSambaVBox)))
            {
                return pServizio;
            }

            var copia = JsonConvert.DeserializeObject<CServizioVBOX>(JsonConvert.SerializeObject(pServizio));
            if (!string.IsNullOrWhiteSpace(ambiente.IpServerVBox))
            {
                copia.ip_db = ambiente.IpServerVBox.Trim();
                copia.ip_samba = ambiente.IpServerVBox.Trim();
            }
            if (!string.IsNullOrWhiteSpace(ambiente.CartellaSambaVBox))
            {
                copia.PercorsoSambaImpostato = ambiente.CartellaSambaVBox;
            }
            return copia;
        }
    }
}
