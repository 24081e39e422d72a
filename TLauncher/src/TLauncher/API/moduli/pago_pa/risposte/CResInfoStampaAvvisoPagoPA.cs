namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>Where the notice and the payment slip of a position can be downloaded, and its amount in euro.</summary>
    public class CResInfoStampaAvvisoPagoPA : CResPagoPaBase
    {
        public string url_avviso_notifica { get; set; }
        public string url_bollettino { get; set; }
        public decimal importo { get; set; }
    }
}
