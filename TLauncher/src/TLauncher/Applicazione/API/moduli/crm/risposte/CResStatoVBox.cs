/*
 * Response payload that adds only a nullable configurata string to the fields inherited from
 * CResponseApiBase, with no logic of its own.
 */
using TLauncher.API.responses;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.GestioneAccount;
using TLauncher.varie;

namespace TLauncher.Applicazione.API.moduli.crm.risposte
{
    internal class CResStatoVBox : CResponseApiBase
    {
        //false, se non configurata, true, se configurata
        public string? configurata { get; set; }
        public CResStatoVBox()
        {
        }
    }
}
