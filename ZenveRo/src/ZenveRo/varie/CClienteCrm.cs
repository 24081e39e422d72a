/*
 * Plain data holder with an integer id and three string properties.
 */
namespace ZenveRo.varie
{
    public class CClienteCrm
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string ragione_sociale { get; set; }
    }
}
