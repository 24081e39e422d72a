/*
 * Pairs a wrong tax code with its corrected form and an error text.
 */
namespace DalriVex.risposte
{
    public class CCFErratiResponse
    {
        public string cf_corretto { get; set; }
        public string cf_errato { get; set; }
        public string errore { get; set; }
    }
}
