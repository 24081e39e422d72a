/*
 * A single asynchronous, cancellable call that sends a DURC request for a client user and returns
 * the DURC API answer wrapped in CResult.
 */
using MessaggiTrayGeco;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.API.moduli.durc
{
    public interface IApiDurc
    {
        public Task<CResult<TLauncher.API.moduli.durc.risposte.CRispostaDurcAPI>> GetDurc(CUtenteCliente pUtenteCliente, TLauncher.API.moduli.durc.richieste.CGetDurcRequest pRequest, CancellationToken pCancellationToken);
    }
}
