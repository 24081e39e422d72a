/*
 * Login response with access and refresh tokens and a client list that starts empty. Unlike
 * CResLogin, it has no user record.
 */
using System.Collections.Generic;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResLoginGartevia : CResponseApiBase
{
    public string access_token { get; set; }

    public string refresh_token { get; set; }

    public List<CResCliente> clienti { get; set; } = new List<CResCliente>();
}
