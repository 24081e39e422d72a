/*
 * Update states, each with a Description label for display. The numbers are not contiguous. The
 * unchecked state (45) and the checking state (48) sit below InCorso (50), and both error states
 * sit between InCorso and Completato. Any code that orders states by number sees them in that
 * order.
 */
using System.ComponentModel;

namespace TLauncher.varie.GestioneAggiornamenti
{
	public enum EnumTipoAggiornamento
	{
		[Description("Nessun aggiornamento")]
		NessunAggiornamento						= 0,

		[Description("Aggiornamento disponibile")]
		AggiornamentoDisponibile				= 10,

        [Description("Aggiornamento non verificato")]
        AggiornamentoNonControllato = 45,

        [Description("Verifica aggiornamento")]
        AggiornamentoInVerifica = 48,

        [Description("Aggiornamento In corso")]
		InCorso									= 50,

		[Description("Errore ricerca aggiornamento")]
        ErroreDuranteRicercaAggiornamento		= 60,

		[Description("Errore esecuzione aggiornamento")]
        ErroreDuranteEsecuzioneAggiornamento	= 70,

		[Description("Completato")]
		Completato								= 100

    }
}
