/*
 * Defines the DURC response tree. For each requester it holds a fiscal code and a request with an
 * outcome, a request date, and the certificate file with its name and expiry date.
 * ConvertiInRispostaPerGeco copies this tree field by field into the same-named types of
 * MessaggiTrayGeco.ClassiDati.
 */
using MessaggiTrayGeco.ClassiDati;
using System.Collections.Generic;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.durc.risposte
{
	public class CRichiedentiDurcApi
	{
		public string cf { get; set; }
		public CRichiestaDurc richiesta { get; set; } = new CRichiestaDurc();
	}

	public class CRispostaDurcAPI : CResponseApiBase
	{
		public List<CRichiedentiDurcApi> richiedenti { get; set; } = new List<CRichiedentiDurcApi>();

		/// <summary>
		/// Builds one output requester per input requester, in list order; an empty richiedenti
		/// gives an empty list. The method writes into lRichiedente.richiesta.durc without creating
		/// those objects, so it depends on the target types initializing them. On the input side,
		/// the initializers below keep richiesta and durc non-null when they are not overwritten.
		/// </summary>
		public MessaggiTrayGeco.ClassiDati.CRispostaDurcAPI ConvertiInRispostaPerGeco()
		{
			var lRispostaConvertita = new MessaggiTrayGeco.ClassiDati.CRispostaDurcAPI();
			foreach (var lRichiedenteApi in richiedenti)
			{
				var lRichiedente = new MessaggiTrayGeco.ClassiDati.CRichiedentiDurcApi();
                lRichiedente.cf = lRichiedenteApi.cf;
                lRichiedente.richiesta.esito = lRichiedenteApi.richiesta.esito;
                lRichiedente.richiesta.data_richiesta = lRichiedenteApi.richiesta.data_richiesta;
                lRichiedente.richiesta.durc.data_scadenza = lRichiedenteApi.richiesta.durc.data_scadenza;
                lRichiedente.richiesta.durc.file = lRichiedenteApi.richiesta.durc.file;
                lRichiedente.richiesta.durc.nome_file = lRichiedenteApi.richiesta.durc.nome_file;
                lRispostaConvertita.richiedenti.Add(lRichiedente);
            }
            return lRispostaConvertita;
        }
	}

	public class CRichiestaDurc
	{
		public int esito { get; set; }
		public string data_richiesta { get; set; }
		public CDurc durc { get; set; } = new CDurc();
	}

	public class CDurc
	{
		public string file { get; set; }
		public string data_scadenza { get; set; } // "2024-02-23"
		public string nome_file { get; set; }
	}
}
