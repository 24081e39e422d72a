namespace TLauncher.API.moduli.crm.richieste;

/// <summary>
/// The data controller of a condominium, as the privacy upload sends it.
/// </summary>
public class CResponsabile
{
	public string titolo { get; set; }
	public string nominativo { get; set; }
	public string presso { get; set; }
	public string indirizzo { get; set; }
	public string cap { get; set; }
	public string comune { get; set; }
	public string provincia { get; set; }
	public string codice_fiscale { get; set; }
	public string piva { get; set; }
	public string tel { get; set; }
	public string cell { get; set; }
	public string fax { get; set; }
	public string email { get; set; }
}
