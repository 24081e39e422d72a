/*
 * Wraps an invoicing server's PHP endpoints. Callers use it to list invoice data, to upload an
 * invoice XML for saving or searching, and to download a zip of invoices to disk. Each method
 * builds a fresh request object with CreaIstanzaApi, sends the customer's license code and
 * password with the call, and turns a failed call into an error result. Successful calls return
 * the response text or a file path, not parsed objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using MessaggiTrayGeco;
using RestSharp;

namespace TLauncher.API.moduli.fatturazione;

public class CRestApiHelperFatturazioneTMaxLab : CRestApiHelperBase, IApiFatturazione
{
    /// <summary>
    /// The server URL is read from the application context's environment configuration when the
    /// instance is constructed.
    /// </summary>
    public CRestApiHelperFatturazioneTMaxLab() : base(
        CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiFatturazione, "",
        "", "")
    {
    }

    /// <summary>
    /// Copies the caller's filters into a request, fills in defaults, and sends everything as
    /// parameters of a GET. The raw response body is returned on success.
    /// </summary>
    public async Task<CResult<string>> GetElencoDatiFatture(CUtenteCliente pUtenteCliente,
        CMessaggioRichiestaElencoFatture pMessaggioRichiesta, CancellationToken pCancellationToken)
    {
        CRestApiRestSharp api = CreaIstanzaApi();

        // The same defaults as the other provider apply: empty filter lists and an open end date.
        CElencoDatiFattureRequest request = new CElencoDatiFattureRequest
        {
            data_inizio = pMessaggioRichiesta.data_inizio,
            data_fine = pMessaggioRichiesta.data_fine,
            committenti = pMessaggioRichiesta.committenti,
            prestatori = pMessaggioRichiesta.prestatori
        };
        if (request.committenti == null)
        {
            request.committenti = new List<string>();
        }

        if (request.prestatori == null)
        {
            request.prestatori = new List<string>();
        }

        // An unset end date is DateTime's default, 01-01-0001 00:00:00. It is replaced by the
        // maximum value, which is sent as 31-12-9999 23:59:59, so the range has no upper limit.
        if (request.data_fine == default(DateTime))
        {
            request.data_fine = DateTime.MaxValue;
        }

        // The credentials come from the customer record and travel in the URL query string.
        api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
        api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.QueryString);
        // Dates are sent as text in day-month-year order, for example 05-03-2024 14:30:00.
        api.AddParameter("data_inizio", request.data_inizio.Formatta("dd-MM-yyyy HH:mm:ss"), ParameterType.QueryString);
        api.AddParameter("data_fine", request.data_fine.Formatta("dd-MM-yyyy HH:mm:ss"), ParameterType.QueryString);
        // Filters are sent only when non-empty, as a parenthesised comma list, for example
        // "(A,B)".
        if (request.committenti.Count > 0)
        {
            string committentiString = "(" + string.Join(",", request.committenti) + ")";
            // This uses GetOrPost rather than QueryString, but on a GET request RestSharp still
            // places these values in the query string.
            api.AddParameter("committenti", committentiString, ParameterType.GetOrPost);
        }

        if (request.prestatori.Count > 0)
        {
            string prestatoriString = "(" + string.Join(",", request.prestatori) + ")";
            api.AddParameter("prestatori", prestatoriString, ParameterType.GetOrPost);
        }

        CRisultatoApi<CResponseApiBase> resApi = await api.EseguiApiConParametri("download_dati_fatture.php", Method.Get,
            pCancellationToken);
        // Only the message is kept from a failed call, and it is wrapped as a string error result.
        if (resApi.Failure)
        {
            return new CErrorResult<string>(resApi.GetMessage());
        }

        // The raw response body is returned unchanged; this provider already answers in the
        // expected format.
        return new CSuccessResult<string>(resApi.Content);
    }

    /// <summary>
    /// Uploads the XML file at PercorsoXmlFattura to savefattura.php. The boolean flags are sent as
    /// 1 or 0; for example, check_schema true becomes check_schema=1.
    /// </summary>
    public async Task<CResult<string>> SaveFattura(CUtenteCliente pUtenteCliente,
        CSaveFatturaRequest pRequest, CancellationToken pCancellationToken)
    {
        var api = CreaIstanzaApi();
        api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
        api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.QueryString);
        api.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.QueryString);
        api.AddParameter("check_schema",
            pRequest.check_schema ? 1 : 0, ParameterType.QueryString);
        api.AddParameter("istest",
            pRequest.istest ? 1 : 0, ParameterType.QueryString);
        CResult<string> resApi = await api.EseguiApiUploadFile("savefattura.php", Method.Post, pRequest.PercorsoXmlFattura,
            pCancellationToken);

        // A failed upload result is already of the right type, so it is returned unchanged.
        if (resApi.Failure)
        {
            return resApi;
        }

        return new CSuccessResult<string>(resApi.Data);
    }

    public async Task<CResult<string>> SearchFattura(CUtenteCliente pUtenteCliente,
        CSearchFatturaRequest pRequest, CancellationToken pCancellationToken)
    {
        var api = CreaIstanzaApi();
        // On this POST upload, GetOrPost parameters travel as form fields in the request body
        // rather than in the URL, unlike the query parameters in SaveFattura.
        api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.GetOrPost);
        api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.GetOrPost);
        api.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.GetOrPost);
        // The XML file is uploaded as is; no local parsing happens with this provider.
        CResult<string> resApi = await api.EseguiApiUploadFile("search.php", Method.Post, pRequest.PercorsoFileXml,
            pCancellationToken);

        if (resApi.Failure)
        {
            return resApi;
        }

        return new CSuccessResult<string>(resApi.Data);
    }

    /// <summary>
    /// Requests a zip of the listed invoices, writes it to NomeFileZip, and returns that path.
    /// </summary>
    public async Task<CResult<string>> DownloadListaFatture(CUtenteCliente pUtenteCliente,
        CDownloadFattureRequest pRequest, CancellationToken pCancellationToken)
    {
        CRestApiRestSharp api = CreaIstanzaApi();
        // A target path is required because the body is written to disk.
        if (string.IsNullOrEmpty(pRequest.NomeFileZip))
        {
            return new CErrorResult<string>("Nome file zip non specificato");
        }

        // A null list is replaced on the caller's request object itself.
        if (pRequest.ListaIdFatture == null)
        {
            pRequest.ListaIdFatture = new List<string>();
        }

        string listaFatture = "";
        if (pRequest.ListaIdFatture.Count > 0)
        {
            // Ids are joined with commas into one parameter; an empty list sends an empty value.
            listaFatture = String.Join(",", pRequest.ListaIdFatture);
        }

        string codCliente = pUtenteCliente.cliente.codiceLicenzaGeco;
        string password = pUtenteCliente.cliente.passwordLicenzaGeco;
        // The query string is built by hand with escaped values, and null credentials become empty
        // strings. The unzip flag is the inverse of DecodificaP7m, so DecodificaP7m true sends
        // unzip=0.
        var urlDownload = "download_lista_fatture.php" +
                          $"?cod_cliente={Uri.EscapeDataString(codCliente ?? "")}&password={Uri.EscapeDataString(password ?? "")}&lista_fatture={Uri.EscapeDataString(listaFatture)}&unzip={(pRequest.DecodificaP7m ? "0" : "1")}";
        
        // Success is judged by the content type check below rather than by the call's result flag.
        CRisultatoApi<CResponseApiBase> resApi =
            await api.EseguiApiConParametri(urlDownload,
                Method.Post,
                pCancellationToken);


        // The content type is checked before writing because errors come back as non-zip bodies;
        // both the zip and generic binary types are accepted.
        if (resApi.ContentType != "application/zip" && resApi.ContentType != "application/octet-stream")
        {
            return new CErrorResult<string>("La risposta non contiene un file .zip");
        }
        
        try
        {
            // Overwrites any existing file at that path.
            File.WriteAllBytes(pRequest.NomeFileZip, resApi.RawBytes);
        }
        catch (Exception e)
        {
            // A write error, such as an invalid path or denied access, becomes an error result
            // that carries this class's name.
            return CUtility.CreaErroreDaEccezione<string>(e, "", GetType().Name);
        }
        
        // On success the result data is the path of the written zip file.
        return new CSuccessResult<string>(pRequest.NomeFileZip);
    }
}
