/*
 * Gets DURC data for a customer from a REST service by filling the request with the customer's
 * licence credentials and posting it to the "geco" endpoint under the configured server URL and
 * "v1" path, then wrapping the outcome as a success or error result.
 */
using TLauncher.API.moduli.durc.richieste;
using TLauncher.API.moduli.durc.risposte;
using TLauncher.GestioneAccount;
using TLauncher.varie;

namespace TLauncher.API.moduli.durc;

public class CRestApiHelperDurcTMaxLab : CRestApiHelperBase, IApiDurc
{
    public CRestApiHelperDurcTMaxLab() :base(
        pUrl: CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiDurc,
        pPath: "v1",
        pUser :"",
        pPassword : ""
        )
    {
        
    }
    
    public async Task<CResult<CRispostaDurcAPI>> GetDurc(CUtenteCliente pUtenteCliente, CGetDurcRequest pRequest, CancellationToken pCancellationToken)
    {
        var wApi = CreaIstanzaApi();

        // Overwrites any credentials the caller set, changing pRequest in place, so these two
        // fields always come from the customer.
        pRequest.cod_cliente=pUtenteCliente.cliente.codiceLicenzaGeco;
        pRequest.password=pUtenteCliente.cliente.passwordLicenzaGeco;
        
        var wRisultato = await wApi.EseguiApi<CGetDurcRequest, CRispostaDurcAPI> ("geco", global::RestSharp.Method.Post, pRequest, pCancellationToken);
        
        // On failure only the message is passed on, and no response body is returned.
        if (wRisultato.Failure)
        {
            return new CErrorResult<CRispostaDurcAPI> (wRisultato.GetMessage ());
        }
        
        return new CSuccessResult<CRispostaDurcAPI>(wRisultato.GetRispostaAPISingola ());
    }
}
