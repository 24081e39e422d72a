#region

using System;
using System.Collections.Generic;

#endregion

namespace TLauncher.Configurazione
{
    /// <summary>
    /// One softphone profile; Id is new per instance and JSON restores the saved value over it.
    /// </summary>
    public class CConfigurazioneClientVoip
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Sola descrizione, nessuna validazione
        /// Vedi anche Tags
        /// </summary>
        public string Descrizione { get; set; }
        public string NumeroInterno { get; set; }
        public string Server { get; set; }

        /// <summary>
        /// Porta del server che esegue l'API per andare a leggere i campi anagrafici dal numero telefonico
        /// </summary>
        public string Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool UsaOutboundProxy { get; set; }
        public string OutboundProxy { get; set; }
        public string OutboundProxyPort { get; set; }

        /// <summary>
        /// Es.
        /// MicroSIP.exe per Microsip
        /// linphone.exe per Linphone
        /// ExoTalkClassic.exe per Exotel
        /// Zoiper.exe per Zoiper
        /// </summary>
        public string SoftPhoneApp { get; set; }

        /// <summary>
        /// Action da eseguire quando arriva la chiamata
        /// </summary>
        public EnumAzioneChiamataVoip AzioneChiamataInArrivo { get; set; } = EnumAzioneChiamataVoip.ApriGestionale;

        public string Parametri { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        /// <summary>
        /// Registration expiry in seconds.
        /// </summary>
        public int RegistrationExpiry { get; set; } = 180;
        public string UrlAPIGetDatiAnagraficiDaNumero { get; set; }
        /// <summary>
        /// Computed and read-only, so it carries no saved state; an empty URL turns the lookup off.
        /// </summary>
        public bool OttieniAnagraficaDaAPI => !string.IsNullOrEmpty(UrlAPIGetDatiAnagraficiDaNumero);
        public CConfigurazioneDatabaseLog ConfigurazioneDatabaseLog { get; set; }

        public CConfigurazioneClientVoip()
        {
            Id = Guid.NewGuid();
            // Port stays a string; the default 5060 is the standard SIP port.
            Port = "5060"; //Per la massima semplicità d'uso si imposta da default la porta 5060
            AzioneChiamataInArrivo = EnumAzioneChiamataVoip.ApriGestionale;
        }

        public override string ToString()
        {
            // Example: "Office (pbx.local:5060 Interno 201)".
            return $"{Descrizione} ({Server}:{Port} Interno {NumeroInterno})";
        }
    }
}
