/*
 * VBOX variant of the non-condominium service that adds database and share settings plus two
 * computed properties.
 */
using System.ComponentModel.Design;

namespace DalriVex.risposte
{
    // Ritornati dalla verifica partner/gestionali
    // Non necessari
    public class CServizioVBOX : CServizioNonCondominiale
    {
        public int id_vbox { get; set; }
        public string ip_db { get; set; }
        public string nome_db { get; set; }
        public string ip_samba { get; set; }
        public string samba { get; set; }
        public bool cloud { get; set; }
        public string configurata { get; set; }
        public bool scaduta { get; set; }

        /// <summary>
        /// Kept out of JSON; maps the exact, case-sensitive configurata text to an enum value, and
        /// null, empty or any other text gives non_definito.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public StatoVboxEnum statoVboxEnum
        {
            get
            {
                if (string.IsNullOrEmpty(this.configurata))
                {
                    return StatoVboxEnum.non_definito;
                }

                if (this.configurata == "da_configurare") return StatoVboxEnum.da_configurare;
                if (this.configurata == "in_configurazione") return StatoVboxEnum.in_configurazione;
                if (this.configurata == "configurata") return StatoVboxEnum.configurata;
                return StatoVboxEnum.non_definito;
            }
        }

        /// <summary>
        /// Builds a UNC path: host ip_samba and share samba give \\host\share; returns null when
        /// either part is null or empty.
        /// </summary>
        public string PercorsoSamba
        {
            get
            {
                if (string.IsNullOrEmpty(this.ip_samba) || string.IsNullOrEmpty(this.samba))
                {
                    return null;
                }
                return @"\\" + this.ip_samba + @"\" + this.samba;
            }
        }
    }
}
