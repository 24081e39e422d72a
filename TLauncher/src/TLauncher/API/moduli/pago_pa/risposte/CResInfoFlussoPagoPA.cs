using System.Collections.Generic;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>
    /// A condominium's flow as InfoFlusso returns it: its code, dates, the names of its files, the creditor and the
    /// state of each position.
    /// </summary>
    public class CResInfoFlussoPagoPA : CResPagoPaBase
    {
        public string codiceFlusso { get; set; }
        public string dataUltimoAggiornamento { get; set; }
        public string dataOraUltimoAggiornamento { get; set; }
        public string dataCreazione { get; set; }
        public string dataOraCreazione { get; set; }
        public string nomeFileIstruzioni { get; set; }
        public string nomeFileRendicontazione { get; set; }
        public string codiceFiscaleCreditore { get; set; }
        public string codiceIpaCreditore { get; set; }
        public List<CResInfoFlussoPagoPADisposizione> statoDisposizioni { get; set; } = new List<CResInfoFlussoPagoPADisposizione>();
    }

    /// <summary>One position of the flow: the property unit it belongs to, its ids and the state of its payment.</summary>
    public class CResInfoFlussoPagoPADisposizione
    {
        public string nome_unita_immobiliare { get; set; }
        public string clientDebtPositionId { get; set; }
        public string clientDebtPositionId_Sanificato { get; set; }
        public string stato_pendenza { get; set; }
    }
}
