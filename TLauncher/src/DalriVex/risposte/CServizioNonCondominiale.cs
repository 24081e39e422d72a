/*
 * Service not tied to a condominium; CDatiLicenzeServizi adds it to the servizi list of every
 * licence.
 */
namespace DalriVex.risposte
{
    public class CServizioNonCondominiale : CServizioBase
    {
        // Non necessari
        public string id { get; set; }
        public string prodotto_id { get; set; }
        public string versione_prodotto_id { get; set; }
        public string cliente_id { get; set; }
        public string dati_aggiuntivi { get; set; }

        /// <summary>
        /// Same layout as the licence 02 line, so DaFormatoGestionale reads it back with the same
        /// field indexes.
        /// </summary>
        public override string ConvertiInTracciatoVecchio()
        {
            return $"02|{codice_servizio}|{data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione)}|{anno_validita}|{data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza)}|" +
                $"{(attivo ? 1 : 0)}|{rivenditore}|{(sospeso ? 1 : 0)}|{versione_minima}|{giorni_tolleranza}|{(contratto ? 1 : 0)}|{(acconto ? 1 : 0)}|{(saldo ? 1 : 0)}|";
        }
    }
}
