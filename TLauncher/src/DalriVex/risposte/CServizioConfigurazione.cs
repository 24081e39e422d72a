/*
 * Holds the condomini_max and postazioni_max limits; ToString prints both inside an Italian
 * sentence.
 */
namespace DalriVex.risposte
{
    public class CServizioConfigurazione
    {
        public int condomini_max { get; set; }

        public int postazioni_max { get; set; }

        public override string ToString()
        {
            return $"licenza da {condomini_max} condomini e {postazioni_max} postazioni";
        }
    }
}
