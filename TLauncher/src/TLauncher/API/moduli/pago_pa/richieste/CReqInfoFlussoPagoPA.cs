namespace TLauncher.API.moduli.pago_pa.richieste
{
    /// <summary>
    /// Flow of a condominium, asked by the creditor's tax code, the reference year and the condominium's code
    /// (InfoFlusso). Here the client key is numeric.
    /// </summary>
    public class CReqInfoFlussoPagoPA
    {
        public long chiave { get; set; }
        public string codice_fiscale { get; set; }
        public int? anno_riferimento { get; set; }
        public string cod_condominio { get; set; }
    }
}
