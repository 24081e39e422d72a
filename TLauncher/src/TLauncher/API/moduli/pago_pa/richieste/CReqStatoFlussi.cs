/*
 * Holds a licence code and a list of flow codes, which starts empty.
 */
namespace TLauncher.API.moduli.pago_pa.richieste
{
    public class CReqStatoFlussi
    {
        public string codice_licenza { get; set; }
        public List<string> codici_flussi { get; set; } = [];
    }
}
