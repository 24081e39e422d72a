namespace TLauncher.API.moduli.pago_pa.risposte
{
    /// <summary>The payment state of a position.</summary>
    public class CResInfoPagamentoPagoPA : CResPagoPaBase
    {
        public string stato_pendenza { get; set; }
    }
}
