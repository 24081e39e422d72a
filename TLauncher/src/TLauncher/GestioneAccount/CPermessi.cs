/*
 * A per-user permission record that links an id and a user id to a CUtente; PagoPA access defaults
 * to false.
 */
using TLauncher.GestioneUtenti;

namespace TLauncher.GestioneAccount
{
    public class CPermessi
    {
        public string id { get; set; }
        public string utente_id { get; set; }

        public CUtente Utente { get; set; }

        public bool PagoPA { get; set; }

        public CPermessi()
        {
            PagoPA = false;
        }
    }
}
