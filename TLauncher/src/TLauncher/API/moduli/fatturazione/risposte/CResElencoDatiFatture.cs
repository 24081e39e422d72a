/*
 * Holds the response of the received-invoices listing and converts it to pipe-delimited text. Each
 * result row carries sender and recipient identifiers, dates, the file name, an integer letta and
 * a nested type. That type's ToString yields its codice, which is how the type appears in the
 * text.
 */
using System.Collections.Generic;
using System.Text;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.fatturazione.risposte
{
	public class CResElencoDatiFatture : CResponseApiBase
	{
		public int error { get; set; }
		public string contents { get; set; }
		public List<CResElencoDatiFattureFattura> risultati_ricerca { get; set; } = new List<CResElencoDatiFattureFattura>();

		/// <summary>
		/// Outputs a 00|efatt line, then a 01 line with error and contents, then one 02 line per
		/// result in list order, each ending in Environment.NewLine. For example, error 0, contents
		/// "ok" and one row with idfattura "5", tipo codice "A" and letta 1 give 00|efatt, 01|0|ok
		/// and a line starting 02|5| with A in the seventh field and 1 in the tenth. Null strings
		/// and a null tipo print as empty fields.
		/// </summary>
		public string ConvertiListaFattureInFormatoGeco()
		{
			var lSb = new StringBuilder();
            lSb.AppendLine("00|efatt");
            lSb.AppendLine($"01|{error}|{contents}");
            foreach (var fattura in risultati_ricerca)
			{
				lSb.AppendLine($"02|{fattura.idfattura}|{fattura.cf_prestatore}|{fattura.piva_prestatore}|{fattura.data_fattura}|{fattura.numero_fattura}|{fattura.tipo}|{fattura.idflusso}|{fattura.filename}|{fattura.letta}|{fattura.data_ricezione}|{fattura.cf_committente}|{fattura.piva_committente}");
            }
			return lSb.ToString();
        }
    }

	public class CResElencoDatiFattureFattura : CResponseApiBase
	{
		public string idfattura { get; set; }
		public string idflusso { get; set; }
		public string data_ricezione { get; set; }
		public string cf_prestatore { get; set; }
		public string piva_prestatore { get; set; }
		public string ragsoc_prestatore { get; set; }
		public string cf_committente { get; set; }
		public string piva_committente { get; set; }
		public string ragsoc_committente { get; set; }
		public string data_fattura { get; set; }
		public string numero_fattura { get; set; }
		public string idtipo { get; set; }
		public string filename { get; set; }
		public int tentativiinvio { get; set; }
		public string hash { get; set; }
		public CResElencoDatiFattureTipo tipo { get; set; }
		public string w { get; set; }
		public int letta { get; set; }
	}

	public class CResElencoDatiFattureTipo
	{
		public string idtipo { get; set; }
		public string codice { get; set; }
		public string descr { get; set; }

		public override string ToString() => codice;
	}
}
