/*
 * First step of account creation: an email address and a coupon code.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqCreaUtenteFase1
{
    public string mail { get; set; }

    public string coupon_codice { get; set; }
}
