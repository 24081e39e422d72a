/*
 * Property bag for one servizio in a CRM response. It carries product, cliente and condominio ids,
 * activation and expiry dates, state flags, a loosely typed info object and a
 * CServizioConfigurazione.
 */
using System;
using DalriVex.risposte;

namespace TLauncher.API.moduli.crm.risposte
{
    public class CResCrmServizioGartevia
    {
        public int id { get; set; }
        public string codice { get; set; }
        public int prodotto_id { get; set; }
        /// <summary>
        /// Nullable because a servizio may have no versione_prodotto or no condominio, so readers
        /// must check HasValue.
        /// </summary>
        public int? versione_prodotto_id { get; set; }
        public int cliente_id { get; set; }
        public int? condominio_id { get; set; }
        public DateTime data_prima_attivazione { get; set; }
        public DateTime data_scadenza { get; set; }
        public Boolean attivo { get; set; }
        public Boolean bloccato { get; set; }
        public Object info { get; set; }
        public CServizioConfigurazione configurazione { get; set; }
        public Boolean fatturazione_condominio { get; set; }
        public Boolean assegnato { get; set; }
        public string nome { get; set; }
        public string codice_prodotto { get; set; }
    }


}
