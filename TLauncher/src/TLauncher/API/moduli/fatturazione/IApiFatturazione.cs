/*
 * Invoice calls for a client user: list invoice data, save an invoice, search invoices and
 * download an invoice list. Each call is asynchronous and cancellable and returns CResult<String>,
 * so the caller gets the answer as a string inside the result wrapper.
 */
using System;
using System.Threading.Tasks;

using MessaggiTrayGeco;

using DalriVex.richieste;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.API.moduli.fatturazione
{
    public interface IApiFatturazione
    {
        public Task<CResult<String>> GetElencoDatiFatture(CUtenteCliente pUtenteCliente, CMessaggioRichiestaElencoFatture pMessaggioRichiesta, CancellationToken pCancellationToken);

        public Task<CResult<String>> SaveFattura(CUtenteCliente pUtenteCliente, CSaveFatturaRequest pRequest, CancellationToken pCancellationToken);

        public Task<CResult<String>> SearchFattura(CUtenteCliente pUtenteCliente, CSearchFatturaRequest pRequest, CancellationToken pCancellationToken);

        public Task<CResult<String>> DownloadListaFatture(CUtenteCliente pUtenteCliente, CDownloadFattureRequest pRequest, CancellationToken pCancellationToken);

    }
}
