namespace TLauncher.API.moduli.pago_pa.richieste
{
    public class CReqEsitiAggiornati
    {
        public string chiave { get; set; }

        /// <summary>
        /// Da valorizzare in formato ISO 8601
        /// </summary>
        public string dataUltimaRichiesta { get; set; }
    }
}
