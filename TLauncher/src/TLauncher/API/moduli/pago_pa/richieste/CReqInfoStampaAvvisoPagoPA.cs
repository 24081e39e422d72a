namespace TLauncher.API.moduli.pago_pa.richieste
{
    /// <summary>
    /// Printable notice of one position, asked by its sanitised clientDebtPositionId (InfoStampaAvviso).
    /// </summary>
    public class CReqInfoStampaAvvisoPagoPA
    {
        public string chiave { get; set; }
        public string id_pendenza_client { get; set; }
    }
}
