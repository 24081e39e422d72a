/*
 * Search input: a sync code and the path of a local XML invoice list.
 */
namespace TLauncher.API.moduli.fatturazione.richieste
{
	public class CSearchFatturaRequest
	{
		public string cod_sinc { get; set; }
		public string PercorsoFileXml { get; set; }
	}
}
