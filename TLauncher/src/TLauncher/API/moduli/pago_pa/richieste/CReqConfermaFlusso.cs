namespace TLauncher.API.moduli.pago_pa.richieste
{
    /// <summary>
    /// CReqConfermaFlusso: 
    /// identificativo del flusso restituito dall'invio del flusso
    /// chiave di licenza dell'applicativo chiamante
    /// </summary>
    public class CReqConfermaFlusso
    {
        /// <summary>
        /// The id returned by the batch submission.
        /// </summary>
        public int idFlusso { get; set; }

        /// <summary>
        /// Chiave di licenza dell'applicativo chiamante verso PagoPA
        /// </summary>
        public string chiave { get; set; }
        public bool conferma { get; set; }

        /// <summary>
        /// Usata per convertire il messaggio del namedpipes in un messaggio
        /// usabile nella chiamata delle API di PagoPA
        /// </summary>
        public static CReqConfermaFlusso? CreaDaMessaggioNamedPipes(MessaggiTrayGeco.CMessaggioRichiestaConfermaFlussoPagoPA pMessaggio)
        {
            CContestoApplicazione mCA = CContestoApplicazione.GetInstance();

            try
            {
                CReqConfermaFlusso result = new ();

                result.idFlusso = pMessaggio.IdFlusso;
                result.chiave = "";
                result.conferma = true;
                
                return result;
            }
            catch(Exception ex)
            {
                // Any failure is logged and returns null, so callers must check for null before
                // sending.
                mCA.LogService.LogError("CReqConfermaFlusso.CreateFromNamedPipeMessage", "", ex);
                return null;
            }
        }
    }
}
