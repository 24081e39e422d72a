/*
 * Condominium data model: an identity made of codice_fiscale and name, nested address and info
 * objects, status flags and the list of services bought for it. CDatiLicenzeServizi matches
 * condomini by codice_fiscale and appends CServizioCondominio entries to servizi_condomini.
 */
using System.Collections.Generic;

namespace DalriVex.risposte
{
    public class CCondominio
    {
        public string condominio_id { get; set; }

        public string codice_fiscale { get; set; }
        public string nome_condominio { get; set; }
        /// <summary>
        /// The nested objects start non-null, so callers can set indirizzo or info fields straight
        /// away.
        /// </summary>
        public CCondominioIndirizzo indirizzo { get; set; } = new CCondominioIndirizzo();
        public CCondominioInfo info { get; set; } = new CCondominioInfo();
        public bool archiviato { get; set; }
        /// <summary>
        /// A new instance is attivo and modificabile but not archiviato.
        /// </summary>
        public bool attivo { get; set; } = true;
        public bool modificabile { get; set; } = true;
        public List<CServizioCondominio> servizi_condomini { get; set; } = new List<CServizioCondominio>();
    }

    public class CCondominioIndirizzo
    {
        public string presso { get; set; }
        public string cap { get; set; }
        public string via { get; set; }
        public string civico { get; set; }
        public string comune { get; set; }
        public string codice_catastale_comune { get; set; }
        public string nazione { get; set; }
        public string localita { get; set; }
        public string provincia { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
    }

    public class CCondominioInfo
    {
        public string Iban { get; set; }
        public string tipo { get; set; }
        /// <summary>
        /// Left null until set, unlike the other collections here.
        /// </summary>
        public List<object> Edifici { get; set; }
        public string RappresentanteFiscale { get; set; }
    }
}
