/*
 * Wraps one e-invoicing provider's PHP endpoints for listing invoices, uploading one, searching by
 * file and downloading a zip of chosen invoices. Each method builds its request from the
 * CreaIstanzaApi client and adds the licence code and password from the customer as parameters.
 * List and save results are passed back as the server's raw text. The download writes the returned
 * bytes to the caller's zip path and reports that path. No state is kept between calls.
 */
using MessaggiTrayGeco;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.API.responses;
using TLauncher.varie;
using DalriVex;
using TLauncher.GestioneAccount;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.VisualBasic.Logging;
using RestSharp;
using System.Linq;
using TLauncher.API.moduli.fatturazione.risposte;

namespace TLauncher.API.moduli.fatturazione
{
    /// <summary>
    /// Client for the second provider. It authenticates with the licence code and password as
    /// request parameters, not with tokens.
    /// </summary>
    public class CApiServerFatturazioneDalriNixLab : CApiServer, IApiFatturazione
    {
        /// <summary>
        /// The server URL is read from the application context's configured environment when the
        /// instance is built.
        /// </summary>
        public CApiServerFatturazioneDalriNixLab() : base(UrlServerApi: CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiFatturazione) { }

        public async Task<CResult<string>> GetElencoDatiFatture(CUtenteCliente pUtenteCliente, CMessaggioRichiestaElencoFatture pMessaggioRichiesta, CancellationToken pCancellationToken)
        {
            // The parameters below are added to this instance, so they must all be set before
            // EseguiApiConParametri runs.
            var _ApiClient = CreaIstanzaApi();

            var lRichiesta = new CElencoDatiFattureRequest()
            {
                data_inizio = pMessaggioRichiesta.data_inizio,
                data_fine = pMessaggioRichiesta.data_fine,
                committenti = pMessaggioRichiesta.committenti,
                prestatori = pMessaggioRichiesta.prestatori
            };
            // Null lists become empty so the Count checks further down never meet null.
            if (lRichiesta.committenti == null) { lRichiesta.committenti = new List<string>(); }
            if (lRichiesta.prestatori == null) { lRichiesta.prestatori = new List<string>(); }
            // Same open-ended rule as the other provider: DateTime.MinValue is treated as "no
            // end", so the range runs to DateTime.MaxValue.
            if (lRichiesta.data_fine == DateTime.MinValue) { lRichiesta.data_fine = DateTime.MaxValue; }

            // The licence code and password go in the URL query string on every call.
            _ApiClient.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
            _ApiClient.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.QueryString);
            // Dates are sent as "dd-MM-yyyy HH:mm:ss", for example 05-03-2024 14:30:00.
            _ApiClient.AddParameter("data_inizio", lRichiesta.data_inizio.Formatta("dd-MM-yyyy HH:mm:ss", false, "Data non disponibile"), ParameterType.QueryString);
            // An open end that was set to DateTime.MaxValue goes out as that value in the same
            // format.
            _ApiClient.AddParameter("data_fine", lRichiesta.data_fine.Formatta("dd-MM-yyyy HH:mm:ss", false, "Data non disponibile"), ParameterType.QueryString);
            if (lRichiesta.committenti.Count > 0)
            {
                // Lists are sent as a parenthesised, comma-separated value, for example "(A,B)".
                // An empty list leaves the parameter out entirely.
                string lCommittenti = "(" + string.Join(",", lRichiesta.committenti) + ")";
                // With a GET request RestSharp sends GetOrPost parameters in the query string, so
                // these travel in the URL like the others.
                _ApiClient.AddParameter("committenti", lCommittenti, ParameterType.GetOrPost);
            }
            if (lRichiesta.prestatori.Count > 0)
            {
                string lPrestatori = "(" + string.Join(",", lRichiesta.prestatori) + ")";
                _ApiClient.AddParameter("prestatori", lPrestatori, ParameterType.GetOrPost);
            }

            var lRisultatoApi = await _ApiClient.EseguiApiConParametri(
                pEndPoint: "download_dati_fatture.php",
                pHttpMethod: Method.Get,
                pCancellationToken: pCancellationToken);

            // The failure message comes only from the API result, with no caller-name prefix.
            if (lRisultatoApi.Failure) { return new CErrorResult<string>(lRisultatoApi.GetMessage()); }

            // The raw response body is passed back as is, on the assumption that it is already in
            // the host's format.
            return new CSuccessResult<string>(lRisultatoApi.Content);
        }

        public async Task<CResult<string>> SaveFattura(CUtenteCliente pUtenteCliente, CSaveFatturaRequest pRequest, CancellationToken pCancellationToken)
        {
            var _ApiClient = CreaIstanzaApi();
            _ApiClient.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
            _ApiClient.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.QueryString);
            
            _ApiClient.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.QueryString);
            // Booleans become 1 or 0, so check_schema true sends check_schema=1.
            _ApiClient.AddParameter("check_schema", pRequest.check_schema ? 1 : 0, ParameterType.QueryString);
            _ApiClient.AddParameter("istest", pRequest.istest ? 1 : 0, ParameterType.QueryString);

            // The XML at PercorsoXmlFattura is uploaded as a file, and the parameters above ride
            // in the query string.
            var lRisultatoApi = await _ApiClient.EseguiApiUploadFile("savefattura.php", Method.Post, pRequest.PercorsoXmlFattura, pCancellationToken);
           
            // A failed result is returned unchanged, keeping its own message.
            if (lRisultatoApi.Failure) { return lRisultatoApi; }

            return new CSuccessResult<string>(lRisultatoApi.Data);
        }

        public async Task<CResult<string>> SearchFattura(CUtenteCliente pUtenteCliente, CSearchFatturaRequest pRequest, CancellationToken pCancellationToken)
        {
            var _ApiClient = CreaIstanzaApi();

            // Unlike SaveFattura, these use GetOrPost, so with this POST RestSharp sends them
            // alongside the uploaded file rather than in the URL.
            _ApiClient.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.GetOrPost);
            _ApiClient.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.GetOrPost);
            _ApiClient.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.GetOrPost);

            var lRisultatoApi = await _ApiClient.EseguiApiUploadFile("search.php", Method.Post, pRequest.PercorsoFileXml, pCancellationToken);
            if (lRisultatoApi.Failure) { return lRisultatoApi; }

            return new CSuccessResult<string>(lRisultatoApi.Data);
        }

        public async Task<CResult<string>> DownloadListaFatture(CUtenteCliente pUtenteCliente, CDownloadFattureRequest pRequest, CancellationToken pCancellationToken)
        {
           var _ApiClient = CreaIstanzaApi();

            // A zip path is required before any request is made, since the bytes are written to
            // that path.
            if (string.IsNullOrEmpty(pRequest.NomeFileZip)) return new CErrorResult<string>("Nome file zip non specificato");
            // A null id list is replaced on the caller's request object, and the request then goes
            // out with an empty list.
            if (pRequest.ListaIdFatture == null) { pRequest.ListaIdFatture = new List<string>(); }

            // With no ids the parameter is still sent, as an empty lista_fatture value.
            var lStringaIdFatture = "";
            if (pRequest.ListaIdFatture.Count > 0)
            {
                lStringaIdFatture = string.Join(",", pRequest.ListaIdFatture);
            }

            string lCodCliente = pUtenteCliente.cliente.codiceLicenzaGeco;
            string lPassword = pUtenteCliente.cliente.passwordLicenzaGeco;

            // The query is built by hand, with each value escaped. For example, ids A and B become
            // "A,B" and go out as A%2CB. Null credentials are sent as empty strings. DecodificaP7m
            // true sends unzip=0, and false sends unzip=1.
            string lUrl = $"download_lista_fatture.php" +
                          $"?cod_cliente={Uri.EscapeDataString(lCodCliente ?? "")}&password={Uri.EscapeDataString(lPassword ?? "")}&lista_fatture={Uri.EscapeDataString(lStringaIdFatture)}&unzip={(pRequest.DecodificaP7m ? "0" : "1")}";

            // The endpoint string already holds the whole query, so no separate parameters are
            // added.
            CRisultatoApi<CResponseApiBase> lResult = await _ApiClient.EseguiApiConParametri(lUrl, Method.Post, pCancellationToken);
            // A response that is not zip or octet-stream is rejected whatever its status, so an
            // error page is never saved as a zip.
            if (lResult.ContentType != "application/zip" && lResult.ContentType != "application/octet-stream")
            {
                return new CErrorResult<string>("La risposta non contiene un file .zip");
            }

            try
            {
                // Any existing file at NomeFileZip is overwritten.
                await File.WriteAllBytesAsync(pRequest.NomeFileZip, lResult.RawBytes, pCancellationToken);
            }
            catch (Exception ex)
            {
                // A write failure, such as a bad path or cancellation, becomes an error result
                // instead of an exception.
                return CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name, "DownloadListaFatture");
            }

            // Success returns the path the caller gave, now holding the downloaded bytes.
            return new CSuccessResult<string>(pRequest.NomeFileZip);
        }
    }
}
