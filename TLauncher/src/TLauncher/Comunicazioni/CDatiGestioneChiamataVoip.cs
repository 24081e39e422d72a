using MessaggiTrayGeco.ClassiDati;
using TLauncher.Database;
using ZenveRo.varie;

namespace TLauncher.Comunicazioni
{
    /// <summary>
    /// Dati dinamici per la gestione della chiamata VOIP
    /// E' una classe ausiliaria e specifica per il gestore delle comunicazioni Gecodesk
    /// </summary>
    public class CDatiGestioneChiamataVoip
    {
        /// <summary>
        /// One entry per management program that was searched, keyed by its id.
        /// </summary>
        public Dictionary<Guid, CDatiTrovatiPerGestionale> DictDatiGestionali { get; set; } = new Dictionary<Guid, CDatiTrovatiPerGestionale>();
        public CChiamante Chiamante { get; set; }

        /// <summary>
        /// Restituisce il numero totale di anagrafiche trovate su tutti i gestionali
        /// </summary>
        public int NumeroAnagraficheTrovate
        {
            // Sums across all programs, so the same contact found in two programs counts twice.
            get
            {
                int pTotale = 0;
                foreach (var item in DictDatiGestionali)
                {
                    pTotale += item.Value.Anagrafiche.Count;
                }
                return pTotale;
            }
        }

        /// <summary>
        /// Returns a new flattened list in dictionary enumeration order; duplicates across programs
        /// are kept.
        /// </summary>
        public List<CAnagraficaGeco> GetAllAnagrafiche()
        {
            var retval = new List<CAnagraficaGeco>();

            foreach (var item in DictDatiGestionali)
            {
                retval.AddRange(item.Value.Anagrafiche);
            }

            return retval;
        }

    }

    /// <summary>
    /// Dati trovati per gestionale
    /// </summary>
    public class CDatiTrovatiPerGestionale
    {
        /// <summary>
        /// Caller data for this program's lookup, next to the caller held by the parent object.
        /// </summary>
        public CChiamante Chiamante { get; set; }
        public List<CAnagraficaGeco> Anagrafiche { get; set; } = new List<CAnagraficaGeco>();

        public Guid ConfigVoipID { get; set; }
        public Guid GestionaleID { get; set; }

        /// <summary>
        /// Risposta da fornire al gestionale per questa gestione specifica
        /// </summary>
        public CDatiRicezioneChiamataVoip RispostaPerGestionale { get; set; }
    }
}
