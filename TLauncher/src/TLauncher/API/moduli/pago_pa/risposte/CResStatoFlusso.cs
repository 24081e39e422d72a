using Newtonsoft.Json;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>
    /// RITORNO DATI "STATO FLUSSO": Stato previsto:
    ///   Valori possibili: 
    ///   new (Prima ancora di aver inviato i dati in modalità asincrona il flusso può già risulatare in stato new quando l'invio viene elaborato in modalità asincrona, il suo stato non subisce ulteriori cambiamenti)
    ///   processing (il flusso sta venendo elaborato da api-payment)
    ///   done (il flusso è complentamente acquisito da api-payment)
    ///   failed (il flusso è in errore, errore restituito contenente la descrizione)
    /// </summary>
    public class CResStatoFlusso : CResPagoPaBase
    {
        public string codice_flusso { get; set; }
        public string stato { get; set; }
        public CErrorDettaglioPagoPA errore { get; set; }

        public CResStatoFlusso() { }
    }
}
