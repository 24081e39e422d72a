/*
 * A pair of credentials: a client code and a password code.
 */
namespace TLauncher.API.moduli.crm.risposte;

public class CReqClienteDalriNixLab
{
	public string codice_cliente { get; set; }

	public string codice_password { get; set; }
}
