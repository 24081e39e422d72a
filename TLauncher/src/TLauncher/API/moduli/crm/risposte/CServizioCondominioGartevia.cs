using System;
using DalriVex.risposte;

namespace TLauncher.API.moduli.crm.risposte;

/// <summary>
/// Licence-like entry for a service bound to a single condominium; same fields as
/// CResCrmLicenzaGartevia but without nested lists or the version label.
/// </summary>
public class CServizioCondominioGartevia
{
	public int id { get; set; }

	public string codice { get; set; }

	public int prodotto_id { get; set; }

	public int? versione_prodotto_id { get; set; }

	public int cliente_id { get; set; }

	public int? condominio_id { get; set; }

	public DateTime data_prima_attivazione { get; set; }

	public DateTime data_scadenza { get; set; }

	public bool attivo { get; set; }

	public bool bloccato { get; set; }

	public object info { get; set; }

	public CServizioConfigurazione configurazione { get; set; }

	public bool fatturazione_condominio { get; set; }

	public bool assegnato { get; set; }

	public string nome { get; set; }

	public string codice_prodotto { get; set; }
}
