/*
 * Creates support tickets on the CRM for the DalriNixLab brand. InviaTicketCrm sends a form POST
 * with the customer's license credentials, the ticket text, a group code from
 * GetCodiceGruppoTicket, a priority, three 0/1 flags and any attachment files. It then reads the
 * reply into CRispostaCreaTicketDalriNixLab. Every outcome, including exceptions raised while
 * sending, is reported through the returned CEsitoOperazione instead of being thrown. On success
 * that outcome carries a CDatiTicketCreato with the server's ticket id, number and text.
 */
using DalriNixCommon;
using TLauncher;
using TLauncher.API;
using RestSharp;
using TLauncher.API.responses;
using TLauncher.varie;
using TLauncher.GestioneAccount;
using Newtonsoft.Json;

namespace TLauncher.Applicazione.API.moduli.ticket
{
    internal class CApiServerTicketDalriNixLab : CApiServer, IApiTicket
    {
        public CApiServerTicketDalriNixLab() : base(
            CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm,
            "",
            "",
            ""
            )
        {
        }

        public async Task<CEsitoOperazione<CDatiTicketCreato>> InviaTicketCrm(
            CUtenteCliente pUtenteCliente,
            string pOggetto,
            string pMessaggio,
            List<string> pAllegati,
            GruppiTicketEnum pCodiceGruppo,
            CancellationToken pCancellationToken,
            PrioritaTicketEnum pPriorita = PrioritaTicketEnum.Base,
            bool pTicketPresente = true,
            bool pVerificaTesto = false,
            bool pVisibileAlCliente = false
        )
        {
            // The initial BliccatoLogicamente state is replaced on every path through the try
            // block: by success, by one of three error checks, or by the caught exception.
            CEsitoOperazione<CDatiTicketCreato> esito = new CEsitoOperazione<CDatiTicketCreato>(EsitoOperazioneEnum.BliccatoLogicamente, TipoErroreEnum.Nessuno, "Invio ticket al CRM");

            try
            {
                CApiClientRS lAPIClient = CreaIstanzaApi();
                // The fixed caller tag "tlauncher" comes first, then the Geco license code and
                // password from the customer record.
                lAPIClient.AddParameter("whois", "tlauncher");
                lAPIClient.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
                lAPIClient.AddParameter("pwd", pUtenteCliente.cliente.passwordLicenzaGeco);
                lAPIClient.AddParameter("oggetto", pOggetto);
                lAPIClient.AddParameter("messaggio", pMessaggio);
                lAPIClient.AddParameter("codice_gruppo", GetCodiceGruppoTicket(pCodiceGruppo));
                // Priority is sent as its underlying integer value, not its name. The flags below
                // become "1" for true and "0" for false, so the defaults send ticket_presente=1,
                // verifica_testo=0 and visibile=0.
                lAPIClient.AddParameter("priorita", Convert.ToInt32(pPriorita).ToString());
                lAPIClient.AddParameter("ticket_presente", pTicketPresente == false ? "0" : "1");
                lAPIClient.AddParameter("verifica_testo", pVerificaTesto == false ? "0" : "1");
                lAPIClient.AddParameter("visibile", pVisibileAlCliente == false ? "0" : "1");

                // A null attachment list is treated as empty, so the loop sends no files instead
                // of throwing.
                if (pAllegati == null)
                    pAllegati = new List<string>();

                foreach (string lPERCORSO_FILE in pAllegati)
                {
                    // All files share the field name "allegato[]".
                    lAPIClient.AddFileParameter(lPERCORSO_FILE, "allegato[]");
                }

                CRisultatoApi<CRispostaCreaTicketDalriNixLab> risp = await lAPIClient.EseguiApiConParametri<CRispostaCreaTicketDalriNixLab>("/api/crea_ticket.php", RestSharp.Method.Post, pCancellationToken);

                // The checks run in order. A failed call reports its own description, and an
                // unreadable body reports a fixed text. A return code other than 1 reports the
                // server's contents, or a fallback when those are blank.
                if (risp.Esito.IsOk == false)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, risp.Esito.descrizione);
                    return esito;
                }

                CRispostaCreaTicketDalriNixLab? lRISPOSTA = risp.GetRispostaAPISingola();
                if (lRISPOSTA == null)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, "Risposta API vuota o non interpretabile");
                    return esito;
                }

                if (lRISPOSTA.return_code != 1)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, string.IsNullOrWhiteSpace(lRISPOSTA.contents) ? "Creazione ticket non riuscita" : lRISPOSTA.contents);
                    return esito;
                }

                // Only a return code of 1 reaches this point; the id, number and contents are
                // copied into the result record.
                esito.datoAggiuntivo = new CDatiTicketCreato(lRISPOSTA.idticket, lRISPOSTA.numero_ticket, lRISPOSTA.contents);
                esito.AssegnaEsito(EsitoOperazioneEnum.OperazioneRiuscita, TipoErroreEnum.Nessuno, "Ticket creato correttamente");
            }
            catch (Exception lEX)
            {
                // An exception from building the request, making the call or reading the reply is
                // turned into the outcome, so it is not thrown from here.
                esito.AssegnaEsitoDaEccezione(lEX);
            }

            return esito;
        }

        /// <summary>
        /// Maps each group to its CRM code; for example, SviluppoSoftware gives "TCK_TMX_TCN". Any
        /// value not listed falls back to the same code as AssistenzaClienti.
        /// </summary>
        private static string GetCodiceGruppoTicket(GruppiTicketEnum pCodiceGruppo)
        {
            switch (pCodiceGruppo)
            {
                case GruppiTicketEnum.Amministrazione:
                    {
                        return "TCK_TMX_AMMNE";
                    }
                case GruppiTicketEnum.AssistenzaCaf:
                    {
                        return "TCK_TMX_CAF";
                    }
                case GruppiTicketEnum.AssistenzaClienti:
                    {
                        return "TCK_TMX_ASSCLIENTI";
                    }
                case GruppiTicketEnum.AssistenzaTecnica:
                    {
                        return "TCK_TMX_ASS";
                    }
                case GruppiTicketEnum.AttivazioneServizi:
                    {
                        return "TCK_TMX_ATTSERVIZI";
                    }
                case GruppiTicketEnum.Commerciale:
                    {
                        return "TCK_TMX_COM";
                    }
                case GruppiTicketEnum.Reclamo:
                    {
                        return "TCK_TMX_RECLAMO";
                    }
                case GruppiTicketEnum.Segreteria:
                    {
                        return "TCK_TMX_SGR";
                    }
                case GruppiTicketEnum.SviluppoSoftware:
                    {
                        return "TCK_TMX_TCN";
                    }
                case GruppiTicketEnum.Vendita:
                    {
                        return "TCK_TMX_VENDITA";
                    }


                default:
                    return "TCK_TMX_ASSCLIENTI";
            }
        }



        private sealed class CRispostaCreaTicketDalriNixLab : CResponseApiBase
        {
            /// <summary>
            /// The JSON key "return" is a C# keyword, so it is bound to return_code; the success
            /// check compares that value with 1.
            /// </summary>
            [JsonProperty("return")]
            public int return_code { get; set; }

            [JsonProperty("contents")]
            public string contents { get; set; }

            [JsonProperty("idticket")]
            public int idticket { get; set; }

            [JsonProperty("numero_ticket")]
            public string numero_ticket { get; set; }
        }
    }
}
