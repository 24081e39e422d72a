/*
 * Upload input: the invoice XML path, plus cod_sinc, istest and check_schema sent as query
 * parameters.
 */
namespace TLauncher.API.moduli.fatturazione.richieste
{
    public class CSaveFatturaRequest
	{
		public string PercorsoXmlFattura { get; set; }
		public string cod_sinc { get; set; }
		public bool istest { get; set; }
		public bool check_schema { get; set; }

    }
}
