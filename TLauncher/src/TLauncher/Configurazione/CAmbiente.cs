/*
 * Resolves the service addresses for each brand and environment. A static three-level table maps
 * brand, then environment, then URL kind to a default address. Inizializza walks every URL kind,
 * keeps any address already set in the instance's properties and fills the empty ones from the
 * table. GetUrlByTipoUrl and UrlPropertySetters are the read and write sides of the same eight
 * properties. IsUrlOfTipo compares a current property against the table entry of any environment,
 * and like the fill step it depends on the brand that Inizializza stores, so Inizializza must run
 * first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.Configurazione
{
   
    public partial class CAmbiente
    {
       /// <summary>
       /// Excluded from JSON, so a loaded instance does not carry its environment; Inizializza
       /// assigns it each time, and the table lookups in ImpostaUrlSeNonValorizzato read it.
       /// </summary>
       [JsonIgnore]
        public AmbienteEnum TipoAmbiente { get; set; }

        /// <summary>
        /// The URL properties are public and settable, so values set beforehand (for example from
        /// configuration) reach Inizializza as they are; only null or empty ones are replaced with
        /// table defaults.
        /// </summary>
        public string UrlServerApiCrm { get; set; }
        public string UrlServerApiPagoPA { get; set; }
        public string UrlServerApiFatturazione { get; set; }
        public string UrlServerApiDurc { get; set; }
        public string UrlServerApiAggiornamenti { get; set; }
        public string UrlDownloadInstallazioni { get; set; }
        public string UrlServerApiFiscali { get; set; }
        public string UrlOAuth { get; set; }

        public string Versione { get; set; }

        /// <summary>
        /// Defaults indexed as Urls[brand][environment][kind]. Both brands list the same three
        /// environments, and each environment lists the same eight kinds. Any enum value missing
        /// from the table makes the direct indexers in ImpostaUrlSeNonValorizzato and IsUrlOfTipo
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EnumBrandSoftware, Dictionary<AmbienteEnum, Dictionary<TipoUrlEnum, string>>>
            Urls = new()
            {
                {
                    EnumBrandSoftware.DalriNixLab, new()
                    {
                        {
                            AmbienteEnum.Produzione, new()
                            {
                                { TipoUrlEnum.Crm, "https://servizi.fornitore.example/" },
                                { TipoUrlEnum.Download, "https://download.fornitore.example/" },
                                { TipoUrlEnum.Fatturazione, "https://servizi.fornitore.example/api/" },
                                { TipoUrlEnum.Durc, "https://durc.fornitore.example/" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitore.example/" },
                                { TipoUrlEnum.OAuth, "https://oauth.fornitore.example/api" },
                                { TipoUrlEnum.Fiscali, "https://servizi.fornitore.example/api" }
                            }
                        },
                        {
                            AmbienteEnum.Staging, new()
                            {
                                { TipoUrlEnum.Crm, "http://www.sviluppo.example/servizicrm/" },
                                { TipoUrlEnum.Download, "https://download.fornitore.example/" },
                                { TipoUrlEnum.Fatturazione, "http://www.sviluppo.example/servizicrm/api/" },
                                { TipoUrlEnum.Durc, "https://durc.fornitore.example/" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitorecom.example/" },
                                { TipoUrlEnum.OAuth, "https://oauth.fornitore.example/api" },
                                { TipoUrlEnum.Fiscali, "http://192.168.0.106/servizicrm/api" }
                            }
                        },
                        {
                            AmbienteEnum.Debug, new()
                            {
                                { TipoUrlEnum.Crm, "http://www.sviluppo.example/servizicrm/" },
                                { TipoUrlEnum.Download, "https://download.fornitore.example/" },
                                { TipoUrlEnum.Fatturazione, "http://www.sviluppo.example/servizicrm/api/" },
                                { TipoUrlEnum.Durc, "https://durc.fornitore.example/" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitorecom.example/" },
                                { TipoUrlEnum.OAuth, "https://oauth.fornitore.example/api" },
                                { TipoUrlEnum.Fiscali, "http://192.168.0.106/servizicrm/api" }
                            }
                        }
                    }
                },
                {
                    EnumBrandSoftware.Gartevia, new()
                    {
                        {
                            AmbienteEnum.Produzione, new()
                            {
                                { TipoUrlEnum.Crm, "https://api.partner.example/" },
                                { TipoUrlEnum.Download, "https://download.partner.example/" },
                                { TipoUrlEnum.Fatturazione, "https://api.partner.example/servizi/fatturazione/" },
                                { TipoUrlEnum.Durc, "https://api.partner.example/" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitore.example/" },
                                { TipoUrlEnum.OAuth, "" },
                                { TipoUrlEnum.Fiscali, "" }
                            }
                        },
                        {
                            AmbienteEnum.Staging, new()
                            {
                                { TipoUrlEnum.Crm, "https://staging.partner.example/api" },
                                { TipoUrlEnum.Download, "https://staging.partner.example/download" },
                                { TipoUrlEnum.Fatturazione, "https://staging.partner.example/api/servizi/fatturazione" },
                                { TipoUrlEnum.Durc, "https://staging.partner.example/api/" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitorecom.example/" },
                                { TipoUrlEnum.OAuth, "" },
                                { TipoUrlEnum.Fiscali, "" }
                            }
                        },
                        {
                            AmbienteEnum.Debug, new()
                            {
                                { TipoUrlEnum.Crm, "http://172.21.0.99/api" },
                                { TipoUrlEnum.Download, "https://staging.partner.example/download" },
                                { TipoUrlEnum.Fatturazione, "http://172.21.0.99/api/servizi/fatturazione" },
                                { TipoUrlEnum.Durc, "http://172.21.0.99/api" },
                                { TipoUrlEnum.Aggiornamenti, "https://aggiornamenti.fornitore.example/" },
                                { TipoUrlEnum.PagoPA, "https://apipagopa.fornitorecom.example/" },
                                { TipoUrlEnum.OAuth, "" },
                                { TipoUrlEnum.Fiscali, "" }
                            }
                        }
                    }
                }
            };

        /// <summary>
        /// Static lookup that needs no initialized instance. It descends the three levels with
        /// TryGetValue and returns only when all three succeed; a missing brand, environment or
        /// kind at any level ends in the same KeyNotFoundException message.
        /// </summary>
        public static string GetUrl(EnumBrandSoftware brand, AmbienteEnum ambiente, TipoUrlEnum tipoUrl)
        {
            if (Urls.TryGetValue(brand, out var ambienti) &&
                ambienti.TryGetValue(ambiente, out var urls) &&
                urls.TryGetValue(tipoUrl, out var url))
            {
                return url;
            }

            throw new KeyNotFoundException("Combinazione di brand, ambiente e tipo URL non trovata.");
        }

        /// <summary>
        /// Write side of the properties, keyed by URL kind. Inizializza iterates these keys, so a
        /// kind absent here is never initialized, and a kind present here also needs a case in
        /// GetUrlByTipoUrl or Inizializza throws.
        /// </summary>
        private static readonly Dictionary<TipoUrlEnum, Action<CAmbiente, string>> UrlPropertySetters = new()
        {
            { TipoUrlEnum.Crm, (ambiente, url) => ambiente.UrlServerApiCrm = url },
            { TipoUrlEnum.PagoPA, (ambiente, url) => ambiente.UrlServerApiPagoPA = url },
            { TipoUrlEnum.Fatturazione, (ambiente, url) => ambiente.UrlServerApiFatturazione = url },
            { TipoUrlEnum.Durc, (ambiente, url) => ambiente.UrlServerApiDurc = url },
            { TipoUrlEnum.Aggiornamenti, (ambiente, url) => ambiente.UrlServerApiAggiornamenti = url },
            { TipoUrlEnum.Download, (ambiente, url) => ambiente.UrlDownloadInstallazioni = url },
            { TipoUrlEnum.OAuth, (ambiente, url) => ambiente.UrlOAuth = url },
            { TipoUrlEnum.Fiscali, (ambiente, url) => ambiente.UrlServerApiFiscali = url }
        };

        /// <summary>
        /// _brand and TipoAmbiente are stored before the loop because ImpostaUrlSeNonValorizzato
        /// reads both. For each kind the current value is read, replaced only if null or empty, and
        /// written back. Example: in Staging, with UrlServerApiCrm empty and UrlOAuth already set,
        /// Crm receives the brand's Staging Crm entry and OAuth keeps its value.
        /// </summary>
        public void Inizializza(EnumBrandSoftware brand, AmbienteEnum ambiente)
        {
            _brand = brand;
            TipoAmbiente = ambiente;
            foreach (var tipoUrl in UrlPropertySetters.Keys)
            {
                var url = GetUrlByTipoUrl(tipoUrl);
                // Passed by ref so the helper can swap in the default while leaving a non-empty
                // value untouched.
                ImpostaUrlSeNonValorizzato(tipoUrl, ref url);

                UrlPropertySetters[tipoUrl](this, url);
            }
        }

        private void ImpostaUrlSeNonValorizzato(TipoUrlEnum tipoUrl, ref string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                // Indexes with the stored brand and environment rather than arguments, so it gives
                // the intended default only after Inizializza has assigned them.
                url = Urls[_brand][TipoAmbiente][tipoUrl];
            }
        }

        /// <summary>
        /// Read side of the properties, mirroring UrlPropertySetters; an enum value with no case
        /// raises KeyNotFoundException instead of returning null.
        /// </summary>
        public string GetUrlByTipoUrl(TipoUrlEnum tipoUrl)
        {
            return tipoUrl switch
            {
                TipoUrlEnum.Crm => UrlServerApiCrm,
                TipoUrlEnum.PagoPA => UrlServerApiPagoPA,
                TipoUrlEnum.Fatturazione => UrlServerApiFatturazione,
                TipoUrlEnum.Durc => UrlServerApiDurc,
                TipoUrlEnum.Aggiornamenti => UrlServerApiAggiornamenti,
                TipoUrlEnum.Download => UrlDownloadInstallazioni,
                TipoUrlEnum.OAuth => UrlOAuth,
                TipoUrlEnum.Fiscali => UrlServerApiFiscali,
                _ => throw new KeyNotFoundException("TipoUrlEnum non trovato.")
            };
        }
        
        /// <summary>
        /// Tells whether the current address of a kind equals the table default of the given
        /// environment, which need not be TipoAmbiente; the brand comes from _brand.
        /// </summary>
        public bool IsUrlOfTipo(TipoUrlEnum pTipoUrl, AmbienteEnum pAmbiente)
        {
            var lUrlEffettiva = GetUrlByTipoUrl(pTipoUrl);
            var lUrlDelAmbiente = Urls[_brand][pAmbiente][pTipoUrl];

            // Trailing slashes are dropped on both sides, so an address ending in '/' still
            // matches a table entry written without it; a null current address stays null and
            // compares unequal.
            lUrlEffettiva = lUrlEffettiva?.TrimEnd('/');
            lUrlDelAmbiente = lUrlDelAmbiente?.TrimEnd('/');

            
            // Ordinal comparison, so any difference in letter case makes the result false.
            return lUrlDelAmbiente.Equals(lUrlEffettiva, StringComparison.Ordinal);
        }

        /// <summary>
        /// Default executable path of the VPN client; public and settable, so it can be replaced.
        /// </summary>
        public string OpenVpnConnectPath { get; set; } = @"C:\Program Files\OpenVPN Connect\OpenVPNConnect.exe";

        /// <summary>
        /// Brand used by the instance lookups; it has no property and only Inizializza assigns it.
        /// </summary>
        private EnumBrandSoftware _brand;

    }
}
