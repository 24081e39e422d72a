/*
 * Holds per-gestionale account options: identifier, software login, tags, the associated VoIP
 * configuration id, the PagoPA auth key and the last obsolete-DB-engine notification time.
 */
using System;
using System.Collections.Generic;
using TLauncher.Configurazione;

namespace TLauncher.GestioneAccount
{
    public class COpzioniGestionale
    {
        public string GestionaleId { get; set; }
        public CLoginSoftware LoginSoftware { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public string IdConfigurazioneVoipAssociata { get; set; }
        public string ChiaveAuthPagoPA { get; set; }
        /// <summary>
        /// Stays at DateTime.MinValue until a time is assigned.
        /// </summary>
        public DateTime UltimaNotificaMotoreDbObsoleto { get; set; } = DateTime.MinValue;

        public COpzioniGestionale()
        {
            // Ensures LoginSoftware is non-null after construction.
            if (LoginSoftware == null)
            {
                LoginSoftware = new CLoginSoftware();
            }
        }
    }
}
