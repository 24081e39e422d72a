/*
 * Workstation record from the CRM that renders itself as one pipe-separated line for the
 * management program. Two computed properties reformat the activation and last access dates into a
 * day-month-year time layout, and each falls back to fixed text when parsing fails.
 * ConvertiFormatoGestionale builds the line with the prefix 02. CResGetDatiLicPostazioni calls it
 * once per workstation.
 */
using DalriVex;
using System;
using System.Globalization;
using TLauncher.varie;
using DalriVex;

namespace TLauncher.API.moduli.crm.risposte;

public class CPostazione
{
	/// <summary>
	/// The output layout shared by both date properties: two-digit day, month and four-digit year
	/// joined by dashes, then a space and the 24-hour time with colons.
	/// </summary>
	private readonly string _formatoDataPerGeco = "dd-MM-yyyy HH:mm:ss";

	public string codice_software { get; set; }

	public string nome_macchina { get; set; }

	public string codice_macchina { get; set; }

	public string data_attivazione { get; set; }

	/// <summary>
	/// A null or badly formatted value gives the fallback text.
	/// </summary>
	public string data_attivazione_for_geco => DateTime.TryParse(data_attivazione, out var attivazione) ? DateTimeExtensions.Formatta(attivazione, _formatoDataPerGeco, false, "Data non disponibile") : "Data non disponibile";

	public string data_ultimo_accesso { get; set; }

	public string ora_ultimo_accesso { get; set; }

	/// <summary>
	/// Joins the date and the time with a space before parsing. If either part is null, the text is
	/// incomplete and parsing fails.
	/// </summary>
	public string data_ultimo_accesso_for_geco
	{
		get
		{
			// Two forms are accepted, which differ only in the time separator: colons or dots.
			string[] formats = ["dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH.mm.ss"];
			// With a null provider the current culture applies, so '/' and ':' in the patterns
			// match that culture's date and time separators.
			if (DateTime.TryParseExact(data_ultimo_accesso + " " + ora_ultimo_accesso, formats, null, DateTimeStyles.None, out var result))
			{
				return DateTimeExtensions.Formatta(result, _formatoDataPerGeco, false, "Data non disponibile");
			}
			// On failure this returns a fixed placeholder in the same layout as a real value, not
			// the fallback text the activation date uses.
			return "01-01-1900 12:00:00";
		}
	}

	public string sistema_operativo { get; set; }

	public string versione_programma { get; set; }

	public string versione_db { get; set; }

	public bool attiva { get; set; }

	public bool debug { get; set; }

	public string posizione_archivio { get; set; }

	/// <summary>
	/// Fields follow the prefix 02 in this order: name, code, activation, last access, OS, program
	/// version, database version, active, debug, archive location. For example, attiva true and
	/// debug false give ...|1|0|... and a null string gives an empty field.
	/// </summary>
	public string ConvertiFormatoGestionale()
	{
		return $"02|{nome_macchina}|{codice_macchina}|{data_attivazione_for_geco}|{data_ultimo_accesso_for_geco}|{sistema_operativo}|{versione_programma}|{versione_db}|{((attiva ? true : false) ? 1 : 0)}|{((debug ? true : false) ? 1 : 0)}|{posizione_archivio}";
	}
}
