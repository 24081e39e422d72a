/*
 * Talks to a PagoPA service under a "v1" path at a caller-supplied URL. It sends flows of debt
 * positions, reads their status and updated outcomes, downloads their PDFs into a zip file and
 * deletes positions. Status lookup and deletion either target the listed position identifiers with
 * a request body or address a whole flow through flow and licence code parameters. Error responses
 * are reinterpreted by an override of the base class's error hook, which treats 400 validation
 * errors apart from other error bodies. A separate method returns the auth key stored in the
 * user's management-software options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.pago_pa.richieste;
using TLauncher.API.moduli.pago_pa.risposte;
using TLauncher.API.responses;
using TLauncher.varie;
using DalriNixCommon;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using RestSharp;

namespace TLauncher.API.moduli.pago_pa;

public class CRestApiHelperPagoPa : CRestApiHelperBase, IApiPagoPA
{
    /// <summary>
    /// Only the URL comes from the caller; the version path, key value and header name passed to
    /// the base are fixed.
    /// </summary>
    public CRestApiHelperPagoPa(string pUrlAmbiente, bool pAmbienteStaging = false)
        : base(pUrlAmbiente, "v1", "<PAGOPA_API_KEY>",
            "X-API-KEY-BRAND")
    {
    }

    public async Task<CRisultatoApi<CResInvioFlusso>> InvioFlusso(CUtenteCliente pUtenteCliente,
        CReqInvioFlusso pRequest, CancellationToken pCancellationToken)
    {
        var risposta = new CRisultatoApi<CResInvioFlusso>();

        // In debug runs, every position whose codice_fiscale is empty or shorter than 11
        // characters gets "00000000000" instead, so "1234" would be replaced. This changes the
        // caller's request object before it is sent.
        if (CContestoApplicazione.isDebugging)
        {
            foreach (CReqInvioFlussoPos pos in pRequest.posizioni_debitorie)
            {
                if (string.IsNullOrEmpty(pos.codice_fiscale) || pos.codice_fiscale.Length < 11)
                {
                    pos.codice_fiscale = "00000000000";
                }
                }
        }

        // The API outcome is returned as is, with no remapping.
        CRisultatoApi<CResInvioFlusso> resInvio =
            await CreaIstanzaApi().EseguiApi<CReqInvioFlusso, CResInvioFlusso>("flusso", Method.Post, pRequest,
                pCancellationToken);
        
        return resInvio;

    }

    public async Task<CRisultatoApi<CStatoDisposizione>> GetStatoFlussoPosizioni(CUtenteCliente pUtenteCliente,
        CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken)
    {
        CRestApiRestSharp api = CreaIstanzaApi();
        // With at least one identificativi_pd entry, only those positions are queried by POSTing
        // the whole request. With an empty list, the whole flow is queried by codice_flusso and
        // codice_licenza. The list must be non-null.
        if (pRequest.flusso.identificativi_pd.Count > 0)
        {
            return await api.EseguiApi<CReqGetStatoPosDeb, CStatoDisposizione>(
                "posizioni-debitorie/esiti", Method.Post,
                pRequest, pCancellationToken);
        }
        else
        {
            api.AddParameter("codice_flusso", pRequest.flusso.codice_flusso, ParameterType.GetOrPost);
            api.AddParameter("codice_licenza", pRequest.codice_licenza, ParameterType.GetOrPost);
            return await api.EseguiApiConParametri<CStatoDisposizione>(
                "flusso/posizioni-debitorie", Method.Get,
                pCancellationToken);
        }
    }

    /// <summary>
    /// Asks for outcomes for one licence since data_ultima_richiesta, sending both values as
    /// request parameters rather than as a body.
    /// </summary>
    public async Task<CRisultatoApi<CStatoDisposizione>> GetEsitiAggiornati(CUtenteCliente pUtenteCliente,
        CReqEsitiAggiornati pRequest, CancellationToken pCancellationToken)
    {
        CRestApiRestSharp api = CreaIstanzaApi();
        api.AddParameter("codice_licenza", pRequest.codice_licenza, ParameterType.GetOrPost);
        api.AddParameter("data_ultima_richiesta", pRequest.data_ultima_richiesta, ParameterType.GetOrPost);
        return await api.EseguiApiConParametri<CStatoDisposizione>(
            "posizioni-debitorie/esiti-aggiornati", Method.Get,
            pCancellationToken);
    }

    public async Task<CRisultatoApi<CResponseApiBase>> DownloadPdfDisposizioni(CUtenteCliente pUtenteCliente,
        CReqDownloadPdf pRequest, string pPercorsoFileZip, CancellationToken pCancellationToken)
    {
        // The request is sent as the POST body, and the returned file is saved at
        // pPercorsoFileZip.
        return await CreaIstanzaApi().EseguiApiDownloadFile<CReqDownloadPdf>(
            "posizioni-debitorie/pdf", Method.Post, pRequest, pPercorsoFileZip,
            pCancellationToken);
    }

    public async Task<CRisultatoApi<CResEliminaFlusso>> EliminaPosizioniDebitorie(CUtenteCliente pUtenteCliente,
        CReqGetStatoPosDeb pRequest, CancellationToken pCancellationToken)
    {
        CRestApiRestSharp api = CreaIstanzaApi();
        // Follows the same split as GetStatoFlussoPosizioni. Listed identifiers are deleted with a
        // DELETE that carries the request body, while an empty list deletes through the "flusso"
        // endpoint using the flow and licence codes.
        if (pRequest.flusso.identificativi_pd.Count > 0)
        {
            return await api.EseguiApi<CReqGetStatoPosDeb, CResEliminaFlusso>(
                "posizioni-debitorie", Method.Delete,
                pRequest, pCancellationToken);
        }
        else
        {
            api.AddParameter("codice_flusso", pRequest.flusso.codice_flusso, ParameterType.GetOrPost);
            api.AddParameter("codice_licenza", pRequest.codice_licenza, ParameterType.GetOrPost);
            return await api.EseguiApiConParametri<CResEliminaFlusso>(
                "flusso", Method.Delete, pCancellationToken);
        }
    }

    /// <summary>
    /// Starts from the base interpretation and overwrites its fields. For 400 Bad Request the body
    /// is read as a validation error; each detail entry becomes an error sub-outcome, and the
    /// summary names the resource and status. Any other status is read as a generic error whose
    /// codice and descrizione are copied in. If the body cannot be parsed, the description falls
    /// back to the resource and status (plus the raw content for 400), the problem is logged and
    /// the outcome is returned early.
    /// </summary>
    protected override CEsitoOperazione InterpretaRispostaErrori(RestResponse response)
    {
        CEsitoOperazione errore;

        errore = base.InterpretaRispostaErrori(response);

        System.Net.HttpStatusCode statusCode = response.StatusCode;

        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
        {
            CResult<CResValidationError> resAppErr = CRestApiRestSharp.Deserializza<CResValidationError>(response.Content);
            if (resAppErr.Failure)
            {
                errore.codiceErrore = TipoErroreEnum.APIError;
                errore.esito = EsitoOperazioneEnum.Errore;
                errore.descrizione = $"Richiesta: {response.Request.Resource}"
                                     + $" Status: {statusCode} Content: {response.Content}";
                this._logger.LogError(errore.descrizione + " (Errore nella deserializzazione" +
                                      $" in {nameof(CResGenericErrorPagoPa)} - {resAppErr.GetMessage()})");
                return errore;
            }

            CResValidationError appErr = resAppErr.Data;
            if (appErr.detail != null)
            {
                foreach (CErrorDettaglioPagoPA details in appErr.detail)
                {
                    errore.listaSottoEsiti.Add(new CEsitoOperazione
                    {
                        esito = EsitoOperazioneEnum.Errore,
                        descrizione = details.ToString()
                    });
                }
            }
            errore.esito = EsitoOperazioneEnum.Errore;
            errore.codiceErrore = TipoErroreEnum.APIError;
            errore.descrizione = $"Errore API '{response.Request.Resource}': {response.StatusCode}";
        }
        else
        {
            CResult<CResGenericErrorPagoPa> resAppErr =
                CRestApiRestSharp.Deserializza<CResGenericErrorPagoPa>(response.Content);
            if (resAppErr.Failure)
            {
                errore.codiceErrore = TipoErroreEnum.APIError;
                errore.esito = EsitoOperazioneEnum.Errore;
                errore.descrizione = $"Errore restituito dalla chiamata API: {response.Request.Resource}" +
                                     $" - {response.StatusCode}";
                this._logger.LogError(errore.descrizione + $" (response content: {response.Content}" +
                                      $" - errore nella deserializzazione" +
                                      $" in {nameof(CResGenericErrorPagoPa)} dettaglio errore: {resAppErr.GetMessage()})");
                return errore;
            }

            CResGenericErrorPagoPa appErr = resAppErr.Data;
            errore.esito = EsitoOperazioneEnum.Errore;
            errore.codiceErrore = TipoErroreEnum.APIError;
            errore.CodiceErroreString = appErr.codice;
            errore.descrizione = appErr.descrizione;
        }

        return errore;
    }

    /// <summary>
    /// Returns ChiaveAuthPagoPA from the user's options for pGestionale. Missing options and an
    /// empty key each produce their own error result.
    /// </summary>
    public CResult<string> OttieniAuthKey(CUtenteCliente pUtenteCliente,
        CConfigurazioneGestionale pGestionale, string pCodiceFiscaleCondominio, string pCodiceFiscaleAmministratore = "")
    {
        COpzioniGestionale? opzioniGestionale = pUtenteCliente.utente.GetOpzioniGestionale(pGestionale);
        if (opzioniGestionale == null)
        {
            return new CErrorResult<string>("Opzioni gestionale non trovate per l'utente");
        }
        if (string.IsNullOrEmpty(opzioniGestionale.ChiaveAuthPagoPA))
        {
            return new CErrorResult<string>("Chiave auth PagoPA non impostata per il gestionale");
        }
        else
        {
            return new CSuccessResult<string>(opzioniGestionale.ChiaveAuthPagoPA);
        }
    }
}
