/*
 * One client account returned at login, with its ids, mail, name, active flag and brand, its own
 * tokens, and a licence code and password. The id is a string while reseller_id is an int.
 * CResLogin and CResLoginGartevia hold lists of these.
 */
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResCliente : CResponseApiBase
{
    public string id { get; set; }

    public int reseller_id { get; set; }

    public string mail { get; set; }

    public string nome { get; set; }

    public bool attivo { get; set; }

    public string brand { get; set; }

    public string access_token { get; set; }

    public string refresh_token { get; set; }

    public string codice_licenza { get; set; }

    public string password_licenza { get; set; }
}
