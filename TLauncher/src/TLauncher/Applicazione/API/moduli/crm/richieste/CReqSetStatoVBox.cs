/*
 * Request payload that pairs an integer id with a nullable configurata string; it carries data
 * only and has no behaviour.
 */
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;

namespace TLauncher.Applicazione.API.moduli.crm.richieste
{
    internal class CReqSetStatoVBox
    {
        public int id { get; set; }
        public string? configurata { get; set; }
        public CReqSetStatoVBox()
        {
        }
    }
}
