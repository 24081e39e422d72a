/*
 * Data shape for a condominio in a CRM response, with its id, nome, codice_fiscale and servizi
 * list.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.crm.risposte
{
    public class CResCrmCondominioGartevia
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string codice_fiscale { get; set; }
        public List<CResCrmServizioGartevia> servizi { get; set; }
    }


}
