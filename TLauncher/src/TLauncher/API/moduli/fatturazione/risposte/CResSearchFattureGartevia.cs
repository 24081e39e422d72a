/*
 * Holds the response of the sent-invoices search and renders it in the same 00/01/02 text layout
 * as the received-invoice listing; it also defines a two-field save response. Each 02 line carries
 * code, date, number, supplier fiscal code, status, status date, notes and invoice id.
 */
using System.Collections.Generic;
using System.Text;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.fatturazione.risposte
{
	public class CResSearchFattureGartevia : CResponseApiBase
	{
		public int error { get; set; }
		public string contents { get; set; }
        public List<CResSearchFattureGarteviaFattura> risultati_ricerca { get; set; } = new List<CResSearchFattureGarteviaFattura>();

        /// <summary>
        /// An empty risultati_ricerca yields only the two header lines; for example, error 2 and
        /// contents "x" give 00|efatt then 01|2|x. Null string fields print as empty between the
        /// pipes, so every 02 line keeps nine fields.
        /// </summary>
        public string ConvertiRisultatoSearchInFormatoGeco()
		{
			var lSb = new StringBuilder();
            lSb.AppendLine("00|efatt");
            lSb.AppendLine($"01|{error}|{contents}");
            foreach (var fattura in risultati_ricerca)
            {
                lSb.AppendLine($"02|{fattura.codice}|{fattura.data_fattura}|{fattura.numero}|{fattura.cf_prestatore}|{fattura.stato}|{fattura.data_ingresso_stato}|{fattura.note}|{fattura.idfattura}");
            }
            return lSb.ToString();
        }
    }

	public class CResSearchFattureGarteviaFattura
	{
        public string codice { get; set; }
        public string data_fattura { get; set; }
        public string numero { get; set; }
        public string cf_prestatore { get; set; }
        public string stato { get; set; }
        public string data_ingresso_stato { get; set; }
        public string note { get; set; }
        public string idfattura { get; set; }

    }

	public class CSaveFatturaResponse
	{
		public string Codice { get; set; }
		public string IdFatturaWeb { get; set; }
	}
}
