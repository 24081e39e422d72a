/*
 * Response with a client code and a password code on the shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResClienteDalriNixLab : CResponseApiBase
{
	public string codice_cliente { get; set; }

	public string codice_password { get; set; }
}
