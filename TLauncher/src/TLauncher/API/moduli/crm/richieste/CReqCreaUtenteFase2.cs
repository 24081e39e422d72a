/*
 * Second step of account creation: the email code, the password, the name and the coupon code.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqCreaUtenteFase2
{
    public string codice_email { get; set; }

    public string password { get; set; }

    public string nome { get; set; }

    public string codice_coupon { get; set; }
}
