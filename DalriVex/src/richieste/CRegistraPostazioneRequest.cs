/*
 * Plain property bag with no behaviour: callers set string, DateTime and bool values such as
 * licenza_id, the two dataora_ timestamps, path_db and debug, and nothing is validated here.
 */
namespace DalriVex.richieste
{
    public class CRegistraPostazioneRequest
    {
        public string licenza_id { get; set; }
        public string nome_macchina { get; set; }
        public string codice_macchina { get; set; }
        public DateTime dataora_attivazione { get; set; }
        public DateTime dataora_ultimo_accesso { get; set; }
        public string sistema_operativo { get; set; }
        public string versione_programma { get; set; }
        public string versione_db { get; set; }
        public string path_db { get; set; }
        public bool debug { get; set; }
        public string versione_postgres { get; set; }
    }
}
