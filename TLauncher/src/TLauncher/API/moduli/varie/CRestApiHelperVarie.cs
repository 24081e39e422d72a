/*
 * Looks up CAnagraficaGeco records by telephone number at a base URL supplied on each call, then
 * parses the response body into a list.
 */
using System.Threading.Tasks;
using TLauncher.API.moduli.durc;
using System.Threading;
using TLauncher.API.responses;
using TLauncher.varie;
using System.Collections.Generic;
using TLauncher.Database;
using RestSharp;

namespace TLauncher.API.moduli.varie;

public class CRestApiHelperVarie : CRestApiHelperBase
{
	/// <summary>
	/// The base receives empty settings, so the address comes entirely from the urlBase argument at
	/// call time.
	/// </summary>
	public CRestApiHelperVarie() : base("", "", "", "")
	{
	}

	public async Task<CResult<List<CAnagraficaGeco>>> GetAnagraficheDaTelefono(
		string urlBase, string pTelefono, CancellationToken pCancellationToken)
	{
		CRestApiRestSharp api = CreaIstanzaApi();
		// The phone number is appended as a path segment, so urlBase "abc" and pTelefono "0123"
		// give "abc/0123".
		string endpoint = $"{urlBase}/{pTelefono}";
		CRisultatoApi<CResponseApiBase> risultatoApi = await api.EseguiApiConParametri(endpoint, Method.Get, pCancellationToken);
		// An error outcome returns its description. Otherwise, a body that fails to deserialize
		// yields the parse message.
		if (risultatoApi.Esito.IsErrore)
		{
			return new CErrorResult<List<CAnagraficaGeco>>(risultatoApi.Esito.descrizione);
		}

		CResult<List<CAnagraficaGeco>> resDeser =
			CRestApiRestSharp.Deserializza<List<CAnagraficaGeco>>(risultatoApi.Content);
		if (resDeser.Failure)
		{
			return new CErrorResult<List<CAnagraficaGeco>>(resDeser.GetMessage());
		}

		return new CSuccessResult<List<CAnagraficaGeco>>(resDeser.Data);
	}

}
