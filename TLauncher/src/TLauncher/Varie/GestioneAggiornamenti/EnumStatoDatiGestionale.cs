/*
 * Loading states of a management program's data, each with a display label. The value 20 is
 * skipped.
 */
using System.ComponentModel;

namespace TLauncher.varie.GestioneAggiornamenti
{
	public enum EnumStatoDatiGestionale
	{
		[Description("Dati non caricati")]
		DatiNonCaricati = 0,

		[Description("Caricamento dati in corso")]
		DatiInCaricamento = 10,
		
		[Description("Dati disponibili")]
		DatiDisponibili = 30
	}
}
