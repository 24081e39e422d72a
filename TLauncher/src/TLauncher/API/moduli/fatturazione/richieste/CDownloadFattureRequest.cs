/*
 * Options for downloading invoices: the ids to fetch, the .p7m flag mapped to unzip, and the zip
 * destination path.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.fatturazione.richieste
{
	public class CDownloadFattureRequest
	{
		public List<string> ListaIdFatture { get; set; } = new List<string>();
		public bool DecodificaP7m { get; set; }
		public string NomeFileZip { get; set; }
	}
}
