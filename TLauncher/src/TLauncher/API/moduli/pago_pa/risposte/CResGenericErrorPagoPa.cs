using Newtonsoft.Json.Linq;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>
    /// Classe speciale per la deserializzazione delle risposte
    /// d'errore delle API di PagoPa. Il metodo di gestione
    /// non presuppone la presenza di uno standard.
    /// </summary>
    public class CResGenericErrorPagoPa : CResPagoPaBase
    {
        public string codice { get; set; }
        public string descrizione { get; set; }
        /// <summary>
        /// The details are kept as a raw token because they arrive as an array, an object, a string
        /// or null.
        /// </summary>
        public JToken? dettagli { get; set; }

    }
}
