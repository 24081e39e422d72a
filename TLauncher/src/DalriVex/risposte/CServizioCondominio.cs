/*
 * Condominium-level service, written as an 03 line using its parent condominium's codice_fiscale
 * and name.
 */
using Newtonsoft.Json;

namespace DalriVex.risposte
{
    public class CServizioCondominio : CServizioBase
    {
        /// <summary>
        /// Kept out of JSON; it is set by CDatiLicenzeServizi.AggiungiServizioCondominio, and
        /// ConvertiInTracciatoVecchio throws if it is still null.
        /// </summary>
        [JsonIgnore]
        public CCondominio condominio { get; set; }

        // Non necessari
        public string id { get; set; }
        public string prodotto_id { get; set; }
        public string versione_prodotto_id { get; set; }
        public string cliente_id { get; set; }
        public string condominio_id { get; set; }
        public string cf_amministratore { get; set; }
        public string dati_aggiuntivi { get; set; }

        public override string ConvertiInTracciatoVecchio()
        {
            // Ends with two empty fields; the 03 parser reads only fields 1 to 8.
            return $"03|{condominio.codice_fiscale}|{condominio.nome_condominio}|{codice_servizio}|" +
                   $"{data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione)}|{anno_validita}|" +
                   $"{data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza)}|{(attivo ? 1 : 0)}|{(fattura_a_condominio ? 1 : 0)}||";
        }
    }
}
