/*
 * Contract for ticket creation. It returns an outcome that, on success, carries a
 * CDatiTicketCreato with the ticket's id, number and server message.
 */
using DalriNixCommon;
using TLauncher.GestioneAccount;

namespace TLauncher.Applicazione.API.moduli.ticket
{
    public sealed record CDatiTicketCreato(int IdTicket, string NumeroTicket, string Messaggio);

    internal interface IApiTicket
    {
        /// <summary>
        /// These defaults apply to calls made through the interface type, such as the object the
        /// factory returns.
        /// </summary>
        public Task<CEsitoOperazione<CDatiTicketCreato>> InviaTicketCrm(
            CUtenteCliente pUtenteCliente,
            string pOggetto,
            string pMessaggio,
            List<string> pAllegati,
            GruppiTicketEnum pCodiceGruppo,
            CancellationToken pCancellationToken,
            PrioritaTicketEnum pPriorita = PrioritaTicketEnum.Base,
            bool pTicketPresente = true,
            bool pVerificaTesto = false,
            bool pVisibileAlCliente = false
        );
    }
}
