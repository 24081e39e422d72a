/*
 * Handles invoice operations against the server at UrlServerApiFatturazione: listing received
 * invoices, downloading them as a zip file, uploading an invoice XML, and checking the status of
 * sent invoices from a local XML list. Each method configures a client from CreaIstanzaApi, sends
 * one request and turns the reply into a CResult. The listing and status search return
 * pipe-delimited text built by their response classes. Listing and download authenticate with the
 * customer's tokens and turn exceptions into error results. Upload and search instead send licence
 * credentials as parameters.
 */
using MessaggiTrayGeco;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TLauncher.API.moduli.fatturazione.richieste;
using TLauncher.API.responses;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using DalriVex;
using TLauncher.GestioneAccount;
using TLauncher.API.moduli.fatturazione.risposte;

namespace TLauncher.API.moduli.fatturazione
{
	public class CApiServerFatturazioneGartevia : CApiServer, IApiFatturazione
	{
		public CApiServerFatturazioneGartevia() : base(UrlServerApi: CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiFatturazione)
		{
		}

		public async Task<CResult<string>> GetElencoDatiFatture(CUtenteCliente pUtenteCliente, CMessaggioRichiestaElencoFatture pMessaggioRichiesta, CancellationToken pCancellationToken)
		{
			try
			{
				var _ApiClient = CreaIstanzaApi();

				CCliente lCliente = pUtenteCliente.cliente;
				_ApiClient.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);

				var lRichiesta = new CElencoDatiFattureRequest()
				{
					data_inizio = pMessaggioRichiesta.data_inizio,
					data_fine = pMessaggioRichiesta.data_fine,
					committenti = pMessaggioRichiesta.committenti,
					prestatori = pMessaggioRichiesta.prestatori,
					licenza_id = 1
				};
				// Null filter lists become empty lists, so empty rather than null lists are sent.
				// An unset end date (DateTime.MinValue, the default) becomes DateTime.MaxValue, so
				// only data_inizio bounds the range.
				if (lRichiesta.committenti == null) { lRichiesta.committenti = new List<string>(); }
				if (lRichiesta.prestatori == null) { lRichiesta.prestatori = new List<string>(); }
				if (lRichiesta.data_fine == DateTime.MinValue) { lRichiesta.data_fine = DateTime.MaxValue; }

				var lRisultatoApi = await _ApiClient.EseguiApi<CElencoDatiFattureRequest, CResElencoDatiFatture>(
					pEndPoint: "ricerca_documenti_ricevuti",
					pHttpMethod: Method.Post,
					pDatiRequest: lRichiesta,
					pCancellationToken: pCancellationToken);
				// The error text names the calling function through CUtility.GetFunzioneChiamante,
				// followed by the API message.
				if (lRisultatoApi.Failure) { return new CErrorResult<string>("Errore durante " + CUtility.GetFunzioneChiamante() + " : " + lRisultatoApi.GetMessage()); }

				// The single response is rendered as pipe-delimited text and logged before it is
				// returned.
				var lRisultatoConvertito = lRisultatoApi.GetRispostaAPISingola().ConvertiListaFattureInFormatoGeco();
				_logger.LogMessage("Lista fatture convertite in formato 'Geco': " + lRisultatoConvertito, "GetElencoDatiFatture");
				return new CSuccessResult<string>(lRisultatoConvertito);
			}
			catch (Exception ex)
			{
				return CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name, "GetElencoDatiFatture");
			}
		}

		public async Task<CResult<string>> DownloadListaFatture(CUtenteCliente pUtenteCliente, CDownloadFattureRequest pRequest, CancellationToken pCancellationToken)
		{
			try
			{
				var _ApiClient = CreaIstanzaApi();

				CCliente lCliente = pUtenteCliente.cliente;
				_ApiClient.SetBearerTokenERefreshToken(lCliente.access_token, lCliente.refresh_token);

				// Each id becomes a repeated lista_fatture[] query parameter; for example, ids 7
				// and 9 give two such parameters, 7 then 9. DecodificaP7m true sends unzip=0 and
				// false sends unzip=1.
				foreach (var lIdFattura in pRequest.ListaIdFatture) { _ApiClient.AddParameter("lista_fatture[]", lIdFattura, ParameterType.QueryString); }
				_ApiClient.AddParameter("unzip", pRequest.DecodificaP7m ? 0 : 1, ParameterType.QueryString);

				// No request body is sent. NomeFileZip is passed as the destination path, and on
				// success that same path is the result.
				CRisultatoApi<CResponseApiBase> lRisultatoApi = await _ApiClient.EseguiApiDownloadFile<string>(
					pEndPoint: "download_documenti_ricevuti",
					pHttpMethod: Method.Get,
					pDatiRequest: null,
					pPercorsoFileDestinazione: pRequest.NomeFileZip,
					pCancellationToken: pCancellationToken);
				if (lRisultatoApi.Failure) { return new CErrorResult<string>("Errore durante " + CUtility.GetFunzioneChiamante() + " : " + lRisultatoApi.GetMessage()); }
				// Nota Bene : l'API non torna (in Response.Content) nessun errore nè 'file .zip non trovato'/'Il servizio ha riscontrato errori nell'unzip del file' nè altri errori...
				return new CSuccessResult<string>(pRequest.NomeFileZip);
			}
			catch (Exception ex)
			{
				return CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name, "DownloadListaFatture");
			}
		}

		public async Task<CResult<string>> SaveFattura(CUtenteCliente pUtenteCliente, CSaveFatturaRequest pRequest, CancellationToken pCancellationToken)
		{
			// Upload identifies the customer by licence code in the query string instead of a
			// token. check_schema and istest are sent as 1 or 0.
			var _ApiClient = CreaIstanzaApi();
			_ApiClient.AddParameter("licenza_id", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.QueryString);
			_ApiClient.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.QueryString);
			_ApiClient.AddParameter("check_schema", pRequest.check_schema ? 1 : 0, ParameterType.QueryString);
			_ApiClient.AddParameter("istest", pRequest.istest ? 1 : 0, ParameterType.QueryString);

			var lRisultatoApi = await _ApiClient.EseguiApiUploadFile("invio", Method.Post, pRequest.PercorsoXmlFattura, pCancellationToken);
			// A failed result is returned unchanged; on success its Data string is rewrapped.
			if (lRisultatoApi.Failure) { return lRisultatoApi; }

			return new CSuccessResult<string>(lRisultatoApi.Data);
		}

		/// <summary>
		/// XML shape of the local search file: a lista_fatture root with fattura elements, each
		/// holding cf_prestatore, data_fattura, numero and tipo.
		/// </summary>
		[XmlRoot("lista_fatture")]
		public class CListaFatturePerSearchReq
		{
			[XmlElement("fattura")]
			public List<CFatturaPerSearchReq> Fatture { get; set; }
		}
		
		/// <summary>
		/// Deserialize throws unless data_fattura is an XML dateTime value and numero is an
		/// integer.
		/// </summary>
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

		public async Task<CResult<string>> SearchFattura(CUtenteCliente pUtenteCliente, CSearchFatturaRequest pRequest, CancellationToken pCancellationToken)
		{
			var _ApiClient = CreaIstanzaApi();

			// Note : si passa cod_cliente,ecc come parametro nell'URL e non nel body (altrimenti da errore...)
			_ApiClient.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco, ParameterType.GetOrPost);
			_ApiClient.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco, ParameterType.GetOrPost);
			_ApiClient.AddParameter("cod_sinc", pRequest.cod_sinc, ParameterType.GetOrPost);

            // Reads the caller's file into CListaFatturePerSearchReq, then maps each fattura to
            // the request shape. The date goes through ToIso8601 and the number through ToString.
            // File or XML errors are not caught here.
            var serializer = new XmlSerializer(typeof(CListaFatturePerSearchReq));
            CListaFatturePerSearchReq lRequestSerializzata;
            using (var reader = new StreamReader(pRequest.PercorsoFileXml)) { lRequestSerializzata = (CListaFatturePerSearchReq)serializer.Deserialize(reader); }
            var lRichiestaConvertita = new CSearchFatturaRequestGartevia()
            {
            	licenza_id = 1,
            	fatture = lRequestSerializzata.Fatture.Select(f => new CSearchFatturaRequestGarteviaFattura()
            	{
            		cf_prestatore = f.CfPrestatore,
            		data_fattura = f.DataFattura.ToIso8601(),
            		numero = f.Numero.ToString(),
            		tipo = f.Tipo,
            	}).ToList(),
            };
            var lRisultatoApi = await _ApiClient.EseguiApi<CSearchFatturaRequestGartevia, CResSearchFattureGartevia>(
            	"ricerca_documenti_inviati", Method.Post, lRichiestaConvertita, pCancellationToken);
            // Unlike the other methods, failure returns Esito.descrizione rather than
            // GetMessage().
            if (lRisultatoApi.Failure) { return new CErrorResult<string>(lRisultatoApi.Esito.descrizione); }

            var lRispostaConvertita = lRisultatoApi.GetRispostaAPISingola().ConvertiRisultatoSearchInFormatoGeco();
            return new CSuccessResult<string>(lRispostaConvertita);
        }
	}
}
