/*
 * Condominium entry from the Gartevia list with nested address and info types, which ToCondominio
 * converts into the program's CCondominio model. The conversion copies the identity and flags and
 * always marks the result as not archived. It always creates the info and address objects before
 * filling them, so callers get non-null parts even when the response had none. The cadastral code
 * is read from info but written into the address.
 */
using System.Collections.Generic;
using DalriVex.risposte;

namespace TLauncher.API.moduli.crm.risposte;

public class CResGetCondominiGartevia_Condominio
{
	public int id { get; set; }

	public int licenza_id { get; set; }

	public string codice_fiscale { get; set; }

	public string nome { get; set; }

	public bool attivo { get; set; }

	public bool modificabile { get; set; }

	public CResGetCondominiGartevia_Indirizzo indirizzo { get; set; }

	public CResGetCondominiGartevia_Info info { get; set; }

	public CCondominio ToCondominio()
	{
		CCondominio cCondominio = new CCondominio();
		// The numeric id becomes a string, for example 42 becomes "42".
		cCondominio.condominio_id = id.ToString();
		cCondominio.codice_fiscale = codice_fiscale;
		cCondominio.nome_condominio = nome;
		cCondominio.attivo = attivo;
		// The response has no archived field, so every converted condominium is set as not
		// archived.
		cCondominio.archiviato = false;
		cCondominio.modificabile = modificabile;
		// Declared outside both null checks, because it is read from info and written into the
		// address. When info is null, the address gets an empty string here, not null.
		string codice_catastale_comune = "";
		// Created before the null check, so the result's info is never null even when the response
		// had no info.
		cCondominio.info = new CCondominioInfo();
		if (info != null)
		{
			cCondominio.info.Iban = info.Iban;
			cCondominio.info.tipo = info.tipo;
			cCondominio.info.Edifici = info.Edifici;
			cCondominio.info.RappresentanteFiscale = info.RappresentanteFiscale;
			codice_catastale_comune = info.codice_catastale;
		}
		cCondominio.indirizzo = new CCondominioIndirizzo();
		// With no address in the response, the new address keeps its default values and the
		// cadastral code read above goes unused.
		if (indirizzo != null)
		{
			cCondominio.indirizzo.cap = indirizzo.cap;
			cCondominio.indirizzo.via = indirizzo.via;
			cCondominio.indirizzo.civico = indirizzo.civico;
			cCondominio.indirizzo.comune = indirizzo.comune;
			cCondominio.indirizzo.codice_catastale_comune = codice_catastale_comune;
			cCondominio.indirizzo.nazione = indirizzo.nazione;
			cCondominio.indirizzo.localita = indirizzo.localita;
			cCondominio.indirizzo.provincia = indirizzo.provincia;
		}
		return cCondominio;
	}

	/// <summary>
	/// Address shape as sent in the response. It has no cadastral code, because that arrives in the
	/// info part.
	/// </summary>
	public class CResGetCondominiGartevia_Indirizzo
	{
		public string cap { get; set; }

		public string via { get; set; }

		public string civico { get; set; }

		public string comune { get; set; }

		public string nazione { get; set; }

		public string localita { get; set; }

		public string provincia { get; set; }
	}

	/// <summary>
	/// Info shape from the response. Edifici stays a list of untyped objects and is handed over as
	/// is.
	/// </summary>
	public class CResGetCondominiGartevia_Info
	{
		public string Iban { get; set; }

		public string tipo { get; set; }

		public List<object> Edifici { get; set; }

		public string codice_catastale { get; set; }

		public string RappresentanteFiscale { get; set; }
	}
}
