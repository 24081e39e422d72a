/*
 * Pairs an operation name with a sync code as two strings.
 */
namespace TLauncher.API.moduli.fatturazione.richieste
{
	public class CResultFatturaRequest
	{
		public string op { get; set; }
		public string cod_sinc { get; set; }
	}
}
