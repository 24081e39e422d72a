/*
 * Condominium with an id, a name and a tax code, plus the services bound to it, each one a
 * CServizioCondominioGartevia.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.crm.risposte;

public class CCondominioGartevia
{
	public int id { get; set; }

	public string nome { get; set; }

	public string codice_fiscale { get; set; }

	public List<CServizioCondominioGartevia> servizi { get; set; }
}
