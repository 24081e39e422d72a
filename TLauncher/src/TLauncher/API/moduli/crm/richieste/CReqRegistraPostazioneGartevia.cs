/*
 * Workstation registration payload tied to a software code and a licence id. It carries the
 * machine identity, the last access date and time as separate strings, the OS, the versions and
 * the database path. Unlike CRegistraPostazioneRequestTMax, debug here is a real boolean.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqRegistraPostazioneGartevia
{
	public string codice_software { get; set; }

	public string licenza_id { get; set; }

	public string nome_macchina { get; set; }

	public string codice_macchina { get; set; }

	public string data_ultimo_accesso { get; set; }

	public string ora_ultimo_accesso { get; set; }

	public string sistema_operativo { get; set; }

	public string versione_programma { get; set; }

	public string versione_db { get; set; }

	public string path_db { get; set; }

	public bool debug { get; set; }

	public string versione_postgres { get; set; }
}
