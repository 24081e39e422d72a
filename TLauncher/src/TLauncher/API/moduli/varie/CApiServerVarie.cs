using RestSharp;
using System.Diagnostics.CodeAnalysis;
using TLauncher.API.responses;
using TLauncher.Database;
using TLauncher.varie;

namespace TLauncher.API.moduli.varie
{
    public class CApiServerVarie : CApiServer
    {
        /// <summary>
        /// The base is created with empty values; each call sets the URL it is given as the base.
        /// </summary>
        public CApiServerVarie() : base("", "", "", "")
        {

        }

        public async Task<CResult<List<CAnagraficaGeco>>> GetAnagraficheDaTelefono(string urlBase, string pTelefono, CancellationToken pCancellationToken)
        {
            // The configured URL (e.g. http://host/anagrafiche/telefono) is the client's base and
            // the number its last path segment, escaped: a REST client needs a non-empty base.
            if (string.IsNullOrWhiteSpace(urlBase))
            {
                return new CErrorResult<List<CAnagraficaGeco>>("Indirizzo del servizio di ricerca anagrafiche non configurato");
            }
            BaseUrl = urlBase.TrimEnd('/');
            var api = CreaIstanzaApi();
            var url = Uri.EscapeDataString(pTelefono ?? "");

            var res = await api.EseguiApiConParametri(url, Method.Get, pCancellationToken);

            // Only an outcome marked Errore stops here; a Warning goes on to deserialisation.
            if (res.Esito.IsErrore)
            {
                return new CErrorResult<List<CAnagraficaGeco>>(res.Esito.descrizione);
            }

            // Deserializza in lista di CAnagraficaGeco
            CResult<List<CAnagraficaGeco>> ritorno = CApiClientRS.Deserializza<List<CAnagraficaGeco>>(res.Content);
            // A body that cannot be parsed becomes an error result carrying the parse message.
            if (ritorno.Failure)
            {
                return new CErrorResult<List<CAnagraficaGeco>>(ritorno.GetMessage());
            }
            return new CSuccessResult<List<CAnagraficaGeco>>(ritorno.Data);
        }
    }
}
