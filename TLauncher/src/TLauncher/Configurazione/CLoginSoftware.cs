/*
 * Holds login credentials and a remember flag, which is true unless the three-argument constructor
 * sets it otherwise.
 */
using System;

namespace TLauncher.Configurazione
{
    public class CLoginSoftware
    {
        public string login { get; set; }

        public string password { get; set; }

        public bool ricorda { get; set; } = true;

        public CLoginSoftware() { }

        public CLoginSoftware(string login, string password, bool ricorda)
        {
            this.login = login;
            this.password = password;
            this.ricorda = ricorda;
        }

        public bool IsEmpty()
        {
            // True when either value is null or empty, so a login without a password still counts
            // as empty.
            return String.IsNullOrEmpty(login) || String.IsNullOrEmpty(password);
        }
    }
}
