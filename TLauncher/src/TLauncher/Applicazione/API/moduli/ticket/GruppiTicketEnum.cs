/*
 * Ticket groups numbered 10 to 100 in steps of ten. Each group carries a Description attribute
 * with its display label, which can be read through System.ComponentModel.
 */
using System.ComponentModel;

namespace TLauncher.Applicazione.API.moduli.ticket
{
	public enum GruppiTicketEnum
	{
		[Description("Amministrazione")]
		Amministrazione						= 10,
		[Description("Assistenza CAF")]
		AssistenzaCaf						= 20,
		[Description("Assistenza Clienti")]
		AssistenzaClienti					= 30,
		[Description("Assistenza Tecnica")]
		AssistenzaTecnica					= 40,
		[Description("Attivazione Servizi")]
		AttivazioneServizi					= 50,
		[Description("Commerciale")]
		Commerciale							= 60,
		[Description("Reclamo")]
		Reclamo								= 70,
		[Description("Segreteria")]
		Segreteria							= 80,
		[Description("Sviluppo Software")]
		SviluppoSoftware					= 90,
		[Description("Vendita")]
		Vendita								= 100
	}
}
