using System;
using System.Threading.Tasks;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.API.moduli.pago_pa.richieste;
using TLauncher.API.moduli.pago_pa.risposte;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;

namespace TLauncher.API.moduli.pago_pa
{
    /// <summary>
    /// Public-payment flow service. Every call returns CRisultatoApi, so the HTTP outcome can be
    /// checked next to the payload.
    /// </summary>
    public interface IApiPagoPA
    {
        /// <summary>
        /// Endpoint per invio flussi all'API di Lepida
        /// Il server usa il canale 2 (SOAP), in attesa di attivazione canale 1
        /// per chiamate dirette da Q-Launcher POST 
        /// Invio flusso documenti dal gestionale da utenti
        /// Gestione PagoPA
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CRisultatoApi<CResInvioFlusso>> InvioFlusso(CUtenteCliente pUtenteCliente, CReqInvioFlusso pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Endpoint per chiedere gli stati dei flussi inviati
        /// a Lepida. Il canale di accesso per Lepida all'endpoint è il 2 (SOAP)
        /// Il server usa il canale 2 (SOAP), in attesa di attivazione canale 1
        /// per chiamate dirette da Q-Launcher POST
        /// la pagina da cui richiamare questo endpoint è la tracking
        /// con lo stato dei flussi
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CRisultatoApi<CStatoDisposizione>> GetStatoFlussoPosizioni(CUtenteCliente pUtenteCliente, CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken);


        /// <summary>
        /// Returns the same CStatoDisposizione type as GetStatoFlussoPosizioni.
        /// </summary>
        public Task<CRisultatoApi<CStatoDisposizione>> GetEsitiAggiornati(CUtenteCliente pUtenteCliente, CReqEsitiAggiornati pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Endpoint per richiede il download del pdf delle posizioni. Questa chiamata deve 
        /// essere ripetuta piu volte nel caso di stato=5,11 o 12
        /// il canale di accesso per Lepida all'endpoint è il 2 (SOAP)
        /// Il server usa il canale 2 (SOAP), in attesa di attivazione canale 1
        /// per chiamate dirette da Q-Launcher POST
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CRisultatoApi<CResponseApiBase>> DownloadPdfDisposizioni(CUtenteCliente pUtenteCliente, CReqDownloadPdf pRequest, String pPercorsoFileZip, CancellationToken pCancellationToken);

		/// <summary>
		/// Endpoint per la cancellazione di flussi e posizioni debitorie (Sia singole che in bulk)
		/// </summary>
		/// <param name="pUtenteCliente"></param>
		/// <param name="pRequest"></param>
		/// <param name="pCancellationToken"></param>
		/// <returns></returns>
		public Task<CRisultatoApi<CResEliminaFlusso>> EliminaPosizioniDebitorie(CUtenteCliente pUtenteCliente, CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken);
        /// <summary>
        /// Takes a status request and returns the flows that match it.
        /// </summary>
        public Task<CRisultatoApi<CResGetFlussiStato>> FlussiStato(CUtenteCliente pUtenteCliente, CReqGetFlussiStato pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Confirms a flow that has already been sent.
        /// </summary>
        public Task<CRisultatoApi<CResConfermaFlusso>> ConfermaInvioFlusso(CUtenteCliente pUtenteCliente, CReqConfermaFlusso pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Flow of a condominium (creditor tax code, reference year, condominium code): its code, dates, files and
        /// the state of each position.
        /// </summary>
        public Task<CRisultatoApi<CResInfoFlussoPagoPA>> InfoFlusso(CUtenteCliente pUtenteCliente, CReqInfoFlussoPagoPA pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Printable notice of a position: the addresses of the notice and of the payment slip, and the amount.
        /// </summary>
        public Task<CRisultatoApi<CResInfoStampaAvvisoPagoPA>> InfoStampaAvviso(CUtenteCliente pUtenteCliente, CReqInfoStampaAvvisoPagoPA pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Payment state of a position of a condominium's flow.
        /// </summary>
        public Task<CRisultatoApi<CResInfoPagamentoPagoPA>> InfoPagamento(CUtenteCliente pUtenteCliente, CReqInfoPagamentoPagoPA pRequest, CancellationToken pCancellationToken);
    }
}
