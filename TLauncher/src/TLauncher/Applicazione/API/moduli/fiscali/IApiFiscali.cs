/*
 * Fiscal file calls for a client user: send a file, ask for its state and get the CU totals. Each
 * call also takes the software type (Geco, Caronte or NonDefinito). Each call returns the reply
 * message directly rather than a CResult.
 */
using System.Threading.Tasks;

using MessaggiTrayGeco;
using MessaggiTrayGeco.Fiscali;

using DalriVex.richieste;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.Applicazione.API.moduli.fiscali
{
    public interface IApiFiscali
    {

        public Task<CMessaggioRispostaInvioFileFiscale> InvioFile(CUtenteCliente pUtenteCliente, CMessaggioRichiestaInvioFileFiscale pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken);

        public Task<CMessaggioRispostaStatoFiscali> ChiediStato(CUtenteCliente pUtenteCliente, CMessaggioRichiestaStatoFiscali pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken);

        public Task<CMessaggioRispostaTotaliCU> TotaliCU(CUtenteCliente pUtenteCliente, CMessaggioRichiestaTotaliCU pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken);
    }
}
