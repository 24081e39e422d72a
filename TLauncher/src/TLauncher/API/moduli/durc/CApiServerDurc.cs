/*
 * Implements the DURC lookup twice behind IApiDurc. Each version posts the caller's fiscal codes
 * to the server at the configured UrlServerApiDurc and wraps the single CRispostaDurcAPI response
 * in a CResult. CApiServerDurcGartevia authenticates with the customer's access and refresh tokens
 * and sends the data in a different request shape. CApiServerDurcDalriNixLab writes the customer's
 * licence code and password into the caller's request, posts that request, and passes "v1" as a
 * second base argument.
 */
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.durc.richieste;
using TLauncher.API.moduli.durc.risposte;
using TLauncher.GestioneAccount;
using TLauncher.varie;

namespace TLauncher.API.moduli.durc
{
	public class CApiServerDurcGartevia : CApiServer, IApiDurc
	{
		public CApiServerDurcGartevia() : base(UrlServerApi: CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiDurc)
		{
		}

		public async Task<CResult<CRispostaDurcAPI>> GetDurc(CUtenteCliente pUtenteCliente, CGetDurcRequest pRequest, CancellationToken pCancellationToken)
		{
			// The fiscal codes move to cod_fiscale_fornitori. The caller's cod_cliente and
			// password are not carried over to the typed request.
			var lRequestTipizzata = new TLauncher.API.moduli.durc.richieste.CGetDurcRequestGartevia()
			{
				cod_fiscale_fornitori = pRequest.cod_fiscale,
				applicativo = pRequest.applicativo,
			};

			var _ApiClient = CreaIstanzaApi();
			var lCliente = pUtenteCliente.cliente;
			_ApiClient.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);
			var lRisultatoApi = await _ApiClient.EseguiApi<TLauncher.API.moduli.durc.richieste.CGetDurcRequestGartevia, CRispostaDurcAPI>(
				"servizi/get_durc", RestSharp.Method.Post,
				lRequestTipizzata,
				pCancellationToken);

			// On failure, only the API message is passed on. On success, the single deserialized
			// response becomes the result.
			if (lRisultatoApi.Failure) { return new CErrorResult<CRispostaDurcAPI>(lRisultatoApi.GetMessage()); }
			return new CSuccessResult<CRispostaDurcAPI>(lRisultatoApi.GetRispostaAPISingola());
		}
	}

	public class CApiServerDurcDalriNixLab : CApiServer, IApiDurc
	{
        public CApiServerDurcDalriNixLab() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiDurc, "v1") { }

        public async Task<CResult<CRispostaDurcAPI>> GetDurc(CUtenteCliente pUtenteCliente, CGetDurcRequest pRequest, CancellationToken pCancellationToken)
		{
			var _ApiClient = CreaIstanzaApi();
			// The licence credentials overwrite any values already on pRequest, so the caller's
			// object is changed after this call.
			pRequest.cod_cliente = pUtenteCliente.cliente.codiceLicenzaGeco;
			pRequest.password = pUtenteCliente.cliente.passwordLicenzaGeco;

			var lRisultatoApi = await _ApiClient.EseguiApi<CGetDurcRequest, CRispostaDurcAPI>(
				"geco", RestSharp.Method.Post,
				pRequest,
				pCancellationToken);

			if (lRisultatoApi.Failure) { return new CErrorResult<CRispostaDurcAPI>(lRisultatoApi.GetMessage()); }
			return new CSuccessResult<CRispostaDurcAPI>(lRisultatoApi.GetRispostaAPISingola());
		}
	}
}
