/*
 * Plain data for one extra responsible person: a name, a role, notes and an integer that sets its
 * order.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CAltroResponsabile
{
	public string nominativo { get; set; }

	public string ruolo { get; set; }

	public string note { get; set; }

	public int ordine { get; set; }
}
