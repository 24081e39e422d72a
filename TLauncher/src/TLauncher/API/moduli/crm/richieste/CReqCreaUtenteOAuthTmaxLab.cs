/*
 * Account creation request that carries only an email address.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqCreaUtenteOAuthDalrinixLab
{
    public string email { get; set; }
}
