namespace TLauncher.API.moduli.pago_pa.richieste
{
    /// <summary>
    /// Payment state of one position (IdPendenza: its clientDebtPositionId) of a condominium's flow (InfoPagamento).
    /// </summary>
    public class CReqInfoPagamentoPagoPA
    {
        public string chiave { get; set; }
        public string codice_fiscale { get; set; }
        public int? anno_riferimento { get; set; }
        public string cod_condominio { get; set; }
        public string IdPendenza { get; set; }
    }
}
