/*
 * Search filters for received invoices, sent as the request body. GetElencoDatiFatture fills in
 * null lists and an unset data_fine; it never sets tipo_documento or gialette.
 */
using System;
using System.Collections.Generic;

namespace TLauncher.API.moduli.fatturazione.richieste
{
	public class CElencoDatiFattureRequest
	{
		public DateTime data_inizio { get; set; }
		public DateTime data_fine { get; set; }
		public List<string> committenti { get; set; } = new List<string>();
		public List<string> prestatori { get; set; } = new List<string>();
		public int licenza_id { get; set; }
		public int tipo_documento { get; set; }
		public int gialette { get; set; }
	}
}
