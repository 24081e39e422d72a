/*
 * Login payload with a username, a password and a workstation. Unlike CReqLogin, it uses a
 * username instead of mail.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqLoginDalriNix
{
    public string username { get; set; }

    public string password { get; set; }

    public string postazione { get; set; }
}
