/*
 * Fetches DURC data for a client. It copies the caller's fiscal code and application into the
 * request shape this server expects, authenticates with the client's stored access and refresh
 * tokens, and posts to "servizi/get_durc" on the configured DURC server URL. The API outcome is
 * then mapped to a success or error result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.durc.richieste;
using TLauncher.API.moduli.durc.risposte;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using RestSharp;

namespace TLauncher.API.moduli.durc;

public class CRestApiHelperDurcGartevia : CRestApiHelperBase, IApiDurc
{
    public CRestApiHelperDurcGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiDurc,
        "",
        "", "")
    {
    }

    public async Task<CResult<CRispostaDurcAPI>> GetDurc(CUtenteCliente pUtenteCliente, CGetDurcRequest pRequest,
        CancellationToken pCancellationToken)
    {
        // The generic request's single cod_fiscale goes into cod_fiscale_fornitori, and only these
        // two fields are copied.
        CGetDurcRequestGartevia requestBuff = new CGetDurcRequestGartevia
        {
            cod_fiscale_fornitori = pRequest.cod_fiscale,
            applicativo = pRequest.applicativo
        };

        var api = CreaIstanzaApi();
        CCliente cliente = pUtenteCliente.cliente;
        api.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
        CRisultatoApi<CRispostaDurcAPI> resApi =
            await api.EseguiApi<CGetDurcRequestGartevia, CRispostaDurcAPI>(
                "servizi/get_durc", Method.Post, requestBuff,
                pCancellationToken);
        // On failure only the API message is passed on; otherwise the single response object
        // becomes the result data.
        if (resApi.Failure)
        {
            return new CErrorResult<CRispostaDurcAPI>(resApi.GetMessage());
        }

        return new CSuccessResult<CRispostaDurcAPI>(resApi.GetRispostaAPISingola());
    }
}
