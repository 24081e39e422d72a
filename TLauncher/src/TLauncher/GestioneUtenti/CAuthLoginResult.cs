/*
 * The outcome of a login: whether a login is required, plus the chosen CUtente account.
 */
namespace TLauncher.GestioneUtenti
{
    public class CAuthLoginResult
    {
        public bool NecessarioLogin { get; set; }

        public CUtente AccountScelto { get; set; }

        public CAuthLoginResult()
        {

        }
    }
}
