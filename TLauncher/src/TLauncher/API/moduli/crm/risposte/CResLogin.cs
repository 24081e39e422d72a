/*
 * Login response with the user record and its client list, which starts empty rather than null.
 */
using System.Collections.Generic;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResLogin : CResponseApiBase
{
    public CResUser utente { get; set; }

    public List<CResCliente> clienti { get; set; } = new List<CResCliente>();
}
