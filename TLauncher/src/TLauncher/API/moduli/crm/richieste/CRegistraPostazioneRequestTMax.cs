/*
 * Workstation registration payload with machine name and code, OS, program, database and
 * PostgreSQL versions, database path, and activation and last access dates. Every field is a
 * string, the dates and the debug flag included, so the caller must format each value before
 * assigning it.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CRegistraPostazioneRequestTMax
{
    public string nome_macchina { get; set; }

    public string codice_macchina { get; set; }

    public string data_attivazione { get; set; }

    public string so { get; set; }

    public string versione_programma { get; set; }

    public string versione_db { get; set; }

    public string data_ultimo_accesso { get; set; }

    public string path_db { get; set; }

    public string debug { get; set; }

    public string versione_postgres { get; set; }
}
