/*
 * Licence record from the CRM. It holds product and client ids, an optional version and
 * condominium id, activation and expiry dates, active and blocked flags, the configuration, and
 * the services and condominiums it covers. descrizione_versione turns the version id into a
 * readable edition name.
 */
using System;
using System.Collections.Generic;
using DalriVex.risposte;

namespace TLauncher.API.moduli.crm.risposte;

public class CResCrmLicenzaGartevia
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

	/// <summary>
	/// Kept as an untyped object, so whoever reads it must interpret its shape.
	/// </summary>
	public object info { get; set; }

	public CServizioConfigurazione configurazione { get; set; }

	public bool fatturazione_condominio { get; set; }

	public bool assegnato { get; set; }

	public string nome { get; set; }

	public string codice_prodotto { get; set; }

	public List<CServizioGartevia> servizi { get; set; }

	public List<CCondominioGartevia> condomini { get; set; }

	/// <summary>
	/// Only ids 1, 4, 5, 6 and 7 have a name. For example, 4 gives Professional, while null or any
	/// other id, such as 2, gives an empty string.
	/// </summary>
	public string descrizione_versione
	{
		get
		{
			if (versione_prodotto_id.HasValue)
			{
				switch (versione_prodotto_id.GetValueOrDefault())
				{
				case 1:
					return "Trial";
				case 4:
					return "Professional";
				case 5:
					return "Entry";
				case 6:
					return "Enterprise";
				case 7:
					return "Starter kit";
				}
			}
			return "";
		}
	}
}
