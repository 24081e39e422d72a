/*
 * Two DURC request bodies: one carries licence credentials, the application and fiscal codes; the
 * other carries only the application and supplier fiscal codes. Both lists start empty.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.durc.richieste
{
	public class CGetDurcRequest
	{
		public string cod_cliente { get; set; }
		public string password { get; set; }
		public string applicativo { get; set; }
		public List<string> cod_fiscale { get; set; } = new List<string>();
	}

	public class CGetDurcRequestGartevia
	{
		public string applicativo { get; set; }
		public List<string> cod_fiscale_fornitori { get; set; } = new List<string>();
	}

}
