/*
 * Licence services request that sends services, condominiums and version, all as strings.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CServiziLicenzaRequestTmax
{
    public string servizi { get; set; }

    public string condomini { get; set; }

    public string versione { get; set; }
}
