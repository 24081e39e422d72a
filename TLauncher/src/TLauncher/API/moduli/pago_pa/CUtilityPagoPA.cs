using MessaggiTrayGeco;

namespace TLauncher.API.moduli.pago_pa
{
    /// <summary>Helpers for the PagoPA service's answers.</summary>
    public static class CUtilityPagoPA
    {
        /// <summary>
        /// The state of a position as the service writes it (VALID, PAID, REPORTED, EXPIRED, INVALID ..., or the same
        /// in Italian) as the state that the gestionali know; an empty text is none, an unknown one errore.
        /// </summary>
        public static eFlussoTelematicoStatoDisposizionePagoPA DescrizioneStatoToEnum(string pStato)
        {
            switch ((pStato ?? "").Trim().ToUpperInvariant())
            {
                case "":
                    return eFlussoTelematicoStatoDisposizionePagoPA.none;
                case "VALID":
                case "DRAFT":
                case "CREATED":
                case "PUBLISHED":
                case "IN_ATTESA":
                case "DA_PAGARE":
                    return eFlussoTelematicoStatoDisposizionePagoPA.in_attesa;
                case "PAID":
                case "PAGATA":
                    return eFlussoTelematicoStatoDisposizionePagoPA.pagata;
                case "REPORTED":
                case "RIVERSATA":
                    return eFlussoTelematicoStatoDisposizionePagoPA.riversata;
                case "EXPIRED":
                case "SCADUTA":
                    return eFlussoTelematicoStatoDisposizionePagoPA.scaduta;
                case "INVALID":
                case "CANCELLED":
                case "ANNULLATA":
                    return eFlussoTelematicoStatoDisposizionePagoPA.annullata;
                default:
                    return eFlussoTelematicoStatoDisposizionePagoPA.errore;
            }
        }
    }
}
