/*
 * Calls an invoicing server whose base URL comes from the application configuration. It searches
 * received invoices and converts them to a Geco-format string, downloads selected received
 * documents into a zip file, uploads an invoice XML file, and searches sent invoices listed in a
 * local XML file. Each call builds a fresh API instance from the base class. The two
 * received-document calls authenticate with the client's access and refresh tokens, while the
 * upload and the sent-invoice search pass the client's licence code as parameters. Failures come
 * back as error results, and the two received-document methods also turn exceptions into error
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.API.moduli.fatturazione.risposte;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using MessaggiTrayGeco;
using RestSharp;

namespace TLauncher.API.moduli.fatturazione;

public class CRestApiHelperFatturazioneGartevia : CRestApiHelperBase, IApiFatturazione
{
    public CRestApiHelperFatturazioneGartevia() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiFatturazione, "",
        "", "")
    {
    }

    public async Task<CResult<string>> GetElencoDatiFatture(CUtenteCliente pUtenteCliente,
        CMessaggioRichiestaElencoFatture pMessaggioRichiesta, CancellationToken pCancellationToken)
    {
        try
        {
            var api = CreaIstanzaApi();
            CCliente cliente = pUtenteCliente.cliente;
            api.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
            CElencoDatiFattureRequest request = new CElencoDatiFattureRequest
            {
                data_inizio = pMessaggioRichiesta.data_inizio,
                data_fine = pMessaggioRichiesta.data_fine,
                committenti = pMessaggioRichiesta.committenti,
                prestatori = pMessaggioRichiesta.prestatori,
                licenza_id = 1
            };
            // Null committenti or prestatori lists are replaced with empty lists, so the request
            // always carries a list for both filters.
            if (request.committenti == null)
            {
                request.committenti = new List<string>();
            }

            if (request.prestatori == null)
            {
                request.prestatori = new List<string>();
            }

            // An end date left at DateTime's default becomes DateTime.MaxValue, so a request with
            // only a start date has no upper bound.
            if (request.data_fine == default(DateTime))
            {
                request.data_fine = DateTime.MaxValue;
            }

            CRisultatoApi<CResElencoDatiFatture> resApi =
                await api.EseguiApi<CElencoDatiFattureRequest, CResElencoDatiFatture>(
                    "ricerca_documenti_ricevuti", Method.Post, request,
                    pCancellationToken);
            if (resApi.Failure)
            {
                return new CErrorResult<string>(
                    $"Errore durante {CUtility.GetFunzioneChiamante(nameof(GetElencoDatiFatture))} : {resApi.GetMessage()}");
            }

            // The single response object converts its invoice list to the Geco-format string,
            // which is logged and then returned as the data.
            string risultato = resApi.GetRispostaAPISingola().ConvertiListaFattureInFormatoGeco();

            this._logger.LogMessage($"Lista fatture convertite in formato 'Geco': {risultato}");

            return new CSuccessResult<string>(risultato);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<string>(e, "", GetType().Name);
        }
    }

    public async Task<CResult<string>> DownloadListaFatture(CUtenteCliente pUtenteCliente,
        CDownloadFattureRequest pRequest, CancellationToken pCancellationToken)
    {
        try
        {
            var api = CreaIstanzaApi();
            CCliente cliente = pUtenteCliente.cliente;
            api.SetBearerTokenERefreshToken(cliente.access_token, cliente.refresh_token);
            // Each id becomes a repeated "lista_fatture[]" query parameter, so ids "7" and "9"
            // give lista_fatture[]=7&lista_fatture[]=9.
            foreach (string idFattura in pRequest.ListaIdFatture)
            {
                api.AddParameter("lista_fatture[]", idFattura, ParameterType.QueryString);
            }

            api.AddParameter("unzip", pRequest.DecodificaP7m ? 0 : 1, ParameterType.QueryString);

            // The downloaded body is written to NomeFileZip, and on success that same path is
            // returned as the data rather than the file contents.
            CRisultatoApi<CResponseApiBase> resApi = await api.EseguiApiDownloadFile<string>("download_documenti_ricevuti", Method.Get,
                null,
                pRequest.NomeFileZip, pCancellationToken);
            if (resApi.Failure)
            {
                return new CErrorResult<string>(
                    $"Errore durante {CUtility.GetFunzioneChiamante(nameof(DownloadListaFatture))} : {resApi.GetMessage()}");
            }
            return new CSuccessResult<string>(pRequest.NomeFileZip);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<string>(e, "", GetType().Name);
        }
    }

    public async Task<CResult<string>> SaveFattura(CUtenteCliente pUtenteCliente,
        CSaveFatturaRequest pRequest, CancellationToken pCancellationToken)
    {
        var api = CreaIstanzaApi();
        // No bearer token is set here. The licence code, sync code and the two flags (sent as 1 or
        // 0) travel as query parameters with the uploaded file.
        api.AddParameter("licenza_id", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
        api.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.QueryString);
        api.AddParameter("check_schema",
            pRequest.check_schema ? 1 : 0, ParameterType.QueryString);
        api.AddParameter("istest",
            pRequest.istest ? 1 : 0, ParameterType.QueryString);
        // The file at PercorsoXmlFattura is uploaded. A failed result is handed back unchanged,
        // and exceptions are not caught in this method.
        CResult<string> resApi = await api.EseguiApiUploadFile("invio", Method.Post, pRequest.PercorsoXmlFattura,
            pCancellationToken);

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
        api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.GetOrPost);
        api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.GetOrPost);
        api.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.GetOrPost);

        // The XML file at PercorsoFileXml is read into CListaFatturePerSearchReq using the element
        // names declared on the nested classes below.
        XmlSerializer x = new XmlSerializer(typeof(CListaFatturePerSearchReq));
        CListaFatturePerSearchReq? objReq = null;
        using (StreamReader reader = new StreamReader(pRequest.PercorsoFileXml))
        {
         objReq = (CListaFatturePerSearchReq? )x.Deserialize(reader);   
        }

        // Each listed invoice is mapped for the server, with the date passed through ToIso8601 and
        // the integer number sent as text, so Numero 42 becomes "42".
        var newRequest = new CSearchFatturaRequestGartevia
        {
            licenza_id = 1,
            fatture = objReq.Fatture.Select(f =>
                    new CSearchFatturaRequestGarteviaFattura
                    {
                        cf_prestatore = f.CfPrestatore,
                        data_fattura = f.DataFattura.ToIso8601(),
                        numero = f.Numero.ToString(),
                        tipo = f.Tipo
                    })
                .ToList()
        };
        CRisultatoApi<CResSearchFattureGartevia> resApi = await api.EseguiApi<CSearchFatturaRequestGartevia,
            CResSearchFattureGartevia>("ricerca_documenti_inviati", Method.Post, newRequest, pCancellationToken);

        // On failure the message comes from the outcome's descrizione rather than from GetMessage.
        if (resApi.Failure)
        {
            return new CErrorResult<string>(resApi.Esito.descrizione);
        }

        return new CSuccessResult<string>(resApi.GetRispostaAPISingola().ConvertiRisultatoSearchInFormatoGeco());
    }

    /// <summary>
    /// XML shape read by SearchFattura: a lista_fatture root holds repeated fattura elements, each
    /// with cf_prestatore, data_fattura, numero and tipo children. XmlSerializer throws if
    /// data_fattura does not parse as a DateTime or numero does not parse as an int.
    /// </summary>
    [XmlRoot("lista_fatture")]
    public class CListaFatturePerSearchReq
    {
        [XmlElement("fattura")]
        public List<CFatturaPerSearchReq> Fatture { get; set; }
    }

    public class CFatturaPerSearchReq
    {
        [XmlElement("cf_prestatore")]
        public string CfPrestatore { get; set; }

        [XmlElement("data_fattura")]
        public DateTime DataFattura { get; set; }

        [XmlElement("numero")]
        public int Numero { get; set; }

        [XmlElement("tipo")]
        public string Tipo { get; set; }
    }
}
