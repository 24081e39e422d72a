namespace TLauncher.Varie
{
    /// <summary>
    /// I valori in basso permettono di decidere quale comportamento tenere quando la form viene chiusa (tipicamente quando si fa Alt+F4)
    /// </summary>
    public class ComportamentoChiusuraForm
    {
        /// <summary>
        /// minimizza invece che chiudere
        /// </summary>
        public bool MinimizzaInveceDiChiudere { get; set; }

        /// <summary>
        /// chiudi la form
        /// </summary>
        public bool ChiudiLaForm { get; set; }

        /// <summary>
        /// Chiudi anche se forzo la fine del processo
        /// </summary>
        public bool ChiudiLaFormSuUscitaGenerale { get; set; }
    }
}
