/*
 * Request that identifies a user by numeric id only.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqUtenteGartevia
{
    public int id { get; set; }
}
