/*
 * Mailing calls for a client user: ask for the state of the flows and get the details of one flow.
 * Both calls take the software type and return the reply message without a CResult wrapper.
 */
using System.Threading.Tasks;

using MessaggiTrayGeco;

using DalriVex.richieste;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.Applicazione.API.moduli.postalizzazione
{
    public interface IApiPostalizzazione
    {

		public Task<CMsgRispostaFlussi> ChiediStato(CUtenteCliente pUtenteCliente, CMsgGetFlussi pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken);

		public Task<CMsgRispostaDettaglioFlusso> GetDettagliFlusso(CUtenteCliente pUtenteCliente, CMsgGetDettagliFlusso pRequest, EnumTipoSoftware pTipoSoftware, CancellationToken pCancellationToken);
    }
}
