/*
 * Response that adds a form URL to the inherited success flag and error list.
 */
namespace DalriVex.risposte
{
    public class CAvvisiCompilaModuloInfoResponse : CRispostaConEsito
    {
        public string url_modulo { get; set; }
    }
}
