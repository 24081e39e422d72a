/*
 * Login payload with credentials, the workstation, a secret key and the ids of the clients to work
 * with.
 */
using System.Collections.Generic;
using TLauncher.GestioneUtenti;

namespace TLauncher.API.moduli.crm.richieste;

public class CReqLogin
{
    public string mail { get; set; }

    public string password { get; set; }

    public string postazione { get; set; }

    public string chiave_segreta { get; set; }

    public List<int> clienti_ids { get; set; }
}
