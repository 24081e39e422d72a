/*
 * Ticket priority levels, each with display text in a Description attribute; numbering starts at
 * 1, so default(PrioritaTicketEnum) is 0 and names no level.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.GestioneAccount;
using DalriNixCommon;

namespace TLauncher.Applicazione.API.moduli.ticket {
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
