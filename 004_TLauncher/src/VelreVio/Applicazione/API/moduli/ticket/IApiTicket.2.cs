using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.GestioneAccount;
using DalriNixCommon;

namespace TLauncher.Applicazione.API.moduli.ticket {
    internal interface IApiTicket {
        /// <summary>
        /// Priority defaults to Base, duplicate check is on and text check and customer visibility
        /// are off unless the caller passes otherwise.
        /// </summary>
        Task<CEsitoOperazione<CDatiTicketCreato>> InviaTicketCrm(CUtenteCliente pUtenteCliente, string pOggetto, string pMessaggio, List<string> pAllegati, GruppiTicketEnum pCodiceGruppo, CancellationToken pCancellationToken, PrioritaTicketEnum pPriorita = PrioritaTicketEnum.Base, bool pVerificaSeGiaPresente = true, bool pVerificaTesto = false, bool pVisibileAlCliente = false);
    }

    /// <summary>
    /// Values start at 1, so a default-initialised field holds 0, which matches no member.
    /// </summary>
    public enum PrioritaTicketEnum
    {
        [Description("Base")]
        Base = 1,
        [Description("Media")]
        Media = 2,
        [Description("Alta")]
        Alta = 3,
    }
}
