/*
 * Service entry with database and Samba share addresses and names, a cloud flag, a configuration
 * state and an expiry flag. configurata is a string, while cloud and scaduta are booleans.
 */
namespace TLauncher.API.moduli.crm.risposte;

public class CServizioGartevia
{
	public string servizio { get; set; }

	public int id { get; set; }

	public string ip_db { get; set; }

	public string nome_db { get; set; }

	public string ip_samba { get; set; }

	public string samba { get; set; }

	public bool cloud { get; set; }

	public string configurata { get; set; }

	public bool scaduta { get; set; }
}
