/*
 * Adds nothing to CReqLogin and only gives the same login payload its own type.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqLoginGartevia : CReqLogin
{
}
