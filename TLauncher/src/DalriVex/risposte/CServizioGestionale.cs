/*
 * Licence-level service that owns its non-condominium services and its condomini, and writes
 * itself as a 13-field 02 line.
 */
using System.Collections.Generic;

namespace DalriVex.risposte
{
    public class CServizioGestionale : CServizioBase
    {
        /// <summary>
        /// Both lists start empty, and CDatiLicenzeServizi adds to them directly.
        /// </summary>
        public List<CServizioNonCondominiale> servizi { get; set; } = new List<CServizioNonCondominiale>();
        public List<CCondominio> condomini { get; set; } = new List<CCondominio>();

        // Non necessari
        public string id { get; set; }
        public string versione_prodotto_id { get; set; }
        public string descrizione_versione { get; set; }
        public string cliente_id { get; set; }

        public override string ConvertiInTracciatoVecchio()
        {
            // OttieniServiziGestionali reads fields 1 to 12 back in this order; the trailing pipe
            // adds an empty 14th part.
            return $"02|{codice_servizio}|{data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione)}|{anno_validita}|" +
                   $"{data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza)}|{(attivo ? 1 : 0)}|{rivenditore}|{(sospeso ? 1 : 0)}|" +
                   $"{versione_minima}|{giorni_tolleranza}|{(contratto ? 1 : 0)}|{(acconto ? 1 : 0)}|{(saldo ? 1 : 0)}|";
        }

        public string DescrizionePerUtente()
        {
            // Short label made of the code, the activation date and the expiry date, each as
            // yyyy-MM-dd, joined with dashes.
            return $"{codice_servizio} - {data_attivazione.Formatta("yyyy-MM-dd")} - {data_scadenza.Formatta("yyyy-MM-dd")}";
        }
    }
}
