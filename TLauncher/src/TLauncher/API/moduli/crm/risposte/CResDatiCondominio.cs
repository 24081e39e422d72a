/*
 * Condominium data response with just a tax code and a name on the shared response base.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResDatiCondominio : CResponseApiBase
{
	public string codice_fiscale { get; set; }
	public string nome { get; set; }
}
