/*
 * Body of the sent-invoices search: a licence id and one entry per invoice. SearchFattura has
 * already turned each entry's date and number into strings.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.fatturazione.richieste
{
	public class CSearchFatturaRequestGartevia
	{
		public int licenza_id { get; set; }
		public List<CSearchFatturaRequestGarteviaFattura> fatture { get; set; } = new List<CSearchFatturaRequestGarteviaFattura>();
	}

	public class CSearchFatturaRequestGarteviaFattura
	{
		public string cf_prestatore { get; set; }
		public string data_fattura { get; set; }
		public string numero { get; set; }
		public string tipo { get; set; }
	}
}
