/*
 * Shared fields and logic for every service type. Subclasses override ConvertiInTracciatoVecchio
 * to write their positional line. VerificaScadenza compares the current local time with
 * data_scadenza plus giorni_tolleranza and reports the result in a CEsitoOperazione.
 */
using DalriNixCommon;


namespace DalriVex.risposte
{
    // Ritornati dalla verifica partner/gestionali
    public abstract class CServizioBase
    {
        public string codice_servizio { get; set; }
        public string nome { get; set; }
        public DateTime data_attivazione { get; set; }
        public int anno_validita { get; set; }
        public DateTime data_scadenza { get; set; }
        public bool attivo { get; set; }
        public bool bloccato { get; set; }
        public bool fattura_a_condominio { get; set; }
        public string codice_crm { get; set; }
        public object info { get; set; }
        public CServizioConfigurazione configurazione { get; set; }

        public bool assegnato { get; set; }
        public bool sospeso { get; set; }
        public string versione_minima { get; set; }
        public int giorni_tolleranza { get; set; }
        public bool contratto { get; set; }
        public bool acconto { get; set; }
        public bool saldo { get; set; }
        public string rivenditore { get; set; }

        /// <summary>
        /// The base writes an empty line; each concrete service supplies its own layout.
        /// </summary>
        public virtual string ConvertiInTracciatoVecchio()
        {
            return "";
        }

        /// <summary>
        /// Three outcomes, shown with giorni_tolleranza 10: up to data_scadenza the service is
        /// active and esito stays in_corso, within the 10 days after it the result is
        /// completato_trovato_errori, and after that it is errore; a zero tolerance goes straight
        /// from active to errore.
        /// </summary>
        public CEsitoOperazione VerificaScadenza()
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.in_corso, "Verifica scadenza servizio");

            try
            {
                DateTime adesso = DateTime.Now;
                if (adesso > this.data_scadenza)
                {
                    DateTime data_tolleranza = data_scadenza.AddDays(this.giorni_tolleranza);
                    if (adesso <= data_tolleranza)
                    {
                        esito.esito = EsitoOperazioneEnum.completato_trovato_errori;
                        esito.descrizione = $"Il servizio è scaduto ma è ancora attivo fino a {data_tolleranza.ToString("dd/MM/yyyy")} (tolleranza {this.giorni_tolleranza} giorni).";
                    }
                    else
                    {
                        esito.esito = EsitoOperazioneEnum.errore;
                        // The date shown is the end of the tolerance period, not data_scadenza
                        // itself.
                        esito.descrizione = $"Il servizio è scaduto il " + data_tolleranza.ToString("dd/MM/yyyy") + ".";
                    }
                }
                else
                {
                    esito.descrizione = "Il servizio è attivo. (Scadenza " + this.data_scadenza.ToString("dd/MM/yyyy") + ")";
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as AddDays overflowing near DateTime.MaxValue, are handed to
                // AssegnaEsitoDaEccezione instead of leaving the method.
                esito.AssegnaEsitoDaEccezione(ex, "");
            }

            return esito;
        }
    }
}
