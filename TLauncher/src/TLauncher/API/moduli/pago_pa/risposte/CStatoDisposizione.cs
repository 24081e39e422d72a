/*
 * Holds the state of one debt position as read by GetStatoFlussoPosizioni and GetEsitiAggiornati,
 * with dates kept as raw strings. ToRispostaInfoDisposizionePagoPA copies it into a
 * CRispostaInfoDisposizionePagoPA: it converts the state text to an enum, parses the payment and
 * transfer dates, and turns the presence or absence of errore into a negative or positive
 * CEsitoOperazione.
 */
using MessaggiTrayGeco;
using System;
using TLauncher.API.responses;
using DalriNixCommon;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CStatoDisposizione : CResPagoPaBase
    {
        public string codiceFlusso { get; set; }
        public string identificativoPd { get; set; }
        public string codicePosizioneDebitoria { get; set; }
        public string iuv { get; set; }
        public string stato { get; set; }
        public string dataPagamento { get; set; }
        public string ricevutaPagamento { get; set; }
        public string dataRiversamento { get; set; }
        public string codiceRiversamento { get; set; }
        public string dataCancellazione { get; set; }
        public CResGenericErrorPagoPa errore { get; set; }

        /// <summary>
        /// Converte una risposta di posizione debitoria nella risposta
        /// statica. Impiegato quando OUT prevede un elemento di tipo
        /// DisposizionePagoPA.
        /// </summary>
        public CRispostaInfoDisposizionePagoPA? ToRispostaInfoDisposizionePagoPA()
        {
            CRispostaInfoDisposizionePagoPA result = new ();

            result.clientDebtPositionId = identificativoPd;
            result.codice_posizione_debitoria = codicePosizioneDebitoria;

            // The raw stato text is still used later, in the positive description beside the
            // converted value.
            result.stato = CUtilityPagoPA.DescrizioneStatoToEnum(stato);

            // TryParse uses the current culture. On null, empty or unreadable text it returns
            // false, and data_pagamento keeps its default with no exception; the transfer date
            // below follows the same rule.
            if(DateTime.TryParse(dataPagamento, out DateTime conversioneData))
            {
                result.data_pagamento = conversioneData;
            }

            result.ricevuta_pagamento = ricevutaPagamento;

            if (DateTime.TryParse(dataRiversamento, out DateTime conversioneDataRiversamento))
            {
                result.data_riversamento = conversioneDataRiversamento;
            }

            result.codice_riversamento = codiceRiversamento;

            // Any errore object makes the outcome negative, and its codice fills both
            // CodiceErroreString and identificativo.
            if(errore != null)
            {
                result.Esito = new CEsitoOperazione()
                {
                    esito = EsitoOperazioneEnum.EsitoNegativo,
                    descrizione = errore.descrizione,
                    CodiceErroreString = errore.codice,
                    identificativo = errore.codice
                };
            }
            else
            {
                // Example: codicePosizioneDebitoria PD1 with stato paid yields 'Disposizione PD1
                // in stato paid (…)', ending with the converted enum value.
                result.Esito = new CEsitoOperazione()
                {
                    esito = EsitoOperazioneEnum.EsitoPositivo,
                    descrizione = $"Disposizione {this.codicePosizioneDebitoria} in stato {stato} ({result.stato})",
                    CodiceErroreString = String.Empty,
                    identificativo = String.Empty
                };
            }

            return result;
        }
    }
}
