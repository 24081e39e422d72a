/*
 * Request body for the version check, carrying licence, software id and installed version.
 */
namespace TLauncher.API.moduli.aggiornamenti.richieste
{
    public class CVersioneSoftwareClienteReq
    {
     public string licenza {  get; set; }
     public int software_id { get; set; }
    public string versione_attuale { get; set; }
    }
}
