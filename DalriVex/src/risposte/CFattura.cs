using System;

namespace DalriVex.risposte
{
    /// <summary>
    /// Response model for one invoice exchanged with the web invoicing system. The DateTime fields
    /// are non-nullable, so a missing date in the payload stays at DateTime.MinValue rather than
    /// null. Every string field may be null.
    /// </summary>
    public class CFattura
    {
        //id_fattura_web:
        //Contiene l'ID della fattura, corrispondente all'ID della fattura nel sistema di Fatturazione Web,
        //in cui la fattura è stata upload oppure scaricata.
        public string? id_fattura_web { get; set; }
        //    cf_prestatore:
        //Codice Fiscale della Ditta Fornitrice che ha trasmesso la fattura
        public string? cf_prestatore { get; set; }
        //piva_prestatore
        //Partita Iva che ha trasmesso la fattura.
        public string? piva_prestatore { get; set; }
        //Data di emissione della fattura.
        public DateTime data { get; set; }
        //Numero della fattura.
        public string? numero { get; set; }
        //Tipo della fattura
        public string? tipo { get; set; }
        //Contiene l’identificativo univoco del messaggio in cui la fattura è stata upload
        //    * oppure scaricata
        public string? id_flusso_web { get; set; }
        //Contiene il nome del file upload oppure scaricato.
        public string? nome_file { get; set; }
        //letta : Identifica se la fattura è stata letta.
        //        true= letta
        //false = non letta.
        public bool letta { get; set; }
        //data_flusso: Contiene la data e l’ora del messaggio in cui la fattura è stata upload oppure scaricata.
        public DateTime data_flusso { get; set; }
        //Codice Fiscale della Ditta Committente che ha ricevuto la fattura.
        public string? cf_committente { get; set; }
        //piva_committente
        //Partita Iva che ha ricevuto la fattura.
        public string? piva_committente { get; set; }
    }
}
