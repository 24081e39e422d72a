/*
 * Update payload for one condominium: its id, the owning administrator id, the names, the tax
 * code, an active flag, and nested address and info objects.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqAggiornaCondGartevia
{
	public int id { get; set; }

	public int amministratore_id { get; set; }

	public string denominazione { get; set; }

	public string nome { get; set; }

	public string codice_fiscale { get; set; }

	public bool attivo { get; set; }

	public CRegAggiornaCondIndirizzo indirizzo { get; set; }

	public CRegAggiornaCondInfo info { get; set; }
}
