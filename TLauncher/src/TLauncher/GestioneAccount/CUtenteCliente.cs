/*
 * Pairs a CUtente with a CCliente; both start as null.
 */
using TLauncher.GestioneUtenti;

namespace TLauncher.GestioneAccount;

public class CUtenteCliente
{
    public CUtente utente { get; set; }
    public CCliente cliente { get; set; }

    public CUtenteCliente()
    {

    }
}
