using TLauncher.API.moduli.crm.risposte;
using TLauncher.varie;

namespace TLauncher.GestioneUtenti
{
    /// <summary>The accounts saved in the settings and the one in use.</summary>
    public class CGestioneUtenti
    {
        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        public CUtente AccountAttivo { get; private set; }

        public void SetLoginAccountAttivo(string pLogin) =>
            AccountAttivo = App.Configurazione.ListaAccountLicenza.FirstOrDefault(a => string.Equals(a.Login, pLogin, StringComparison.OrdinalIgnoreCase));

        public bool IsAccountAttivo(CUtente pAccount) => AccountAttivo != null && string.Equals(AccountAttivo.Login, pAccount?.Login, StringComparison.OrdinalIgnoreCase);

        public CResult<CUtente> GetAccountAttivo() =>
            AccountAttivo != null ? new CSuccessResult<CUtente>(AccountAttivo) : new CErrorResult<CUtente>("Nessun account attivo");

        public static string GetAccessToken(CUtente pUtente) => pUtente?.access_token;

        public static string GetRefreshToken(CUtente pUtente) => pUtente?.refresh_token;

        /// <summary>The account's access token read as a JWT (header and payload; the signature is not checked here).</summary>
        public static CJwt GetAccessTokenAsJwt(CUtente pUtente) => CJwt.Leggi(GetAccessToken(pUtente));

        /// <summary>A JSON Web Token's payload: its grants and the other claims. A token that is not a JWT has an empty payload.</summary>
        public class CJwt
        {
            public CPayload Payload { get; private set; } = new CPayload();

            public class CPayload
            {
                public string sub { get; set; }
                public long exp { get; set; }
                public Newtonsoft.Json.Linq.JToken Grants { get; set; }
            }

            public static CJwt Leggi(string pToken)
            {
                var jwt = new CJwt();
                var parti = (pToken ?? "").Split('.');
                if (parti.Length != 3) return jwt;
                string base64 = parti[1].Replace('-', '+').Replace('_', '/');
                base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
                try
                {
                    jwt.Payload = Newtonsoft.Json.JsonConvert.DeserializeObject<CPayload>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64))) ?? new CPayload();
                }
                catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException)
                {
                    App?.LogService.LogWarning("Token non leggibile come JWT: " + ex.Message);
                }
                return jwt;
            }
        }

        /// <summary>The account that a successful sign-in describes, with its customers.</summary>
        public static CResult<CUtente> OttieniOggettoUtenteDaLogin(string pLogin, string pPassword, bool pMantieniAccesso, CResLogin pRisposta)
        {
            if (pRisposta?.utente == null)
                return new CErrorResult<CUtente>("La risposta del server di autenticazione non contiene l'utente");
            var utente = pRisposta.utente;
            return new CSuccessResult<CUtente>(new CUtente
            {
                id = utente.id,
                Login = pLogin,
                Password = pPassword,
                Nome = utente.nome,
                Cognome = utente.cognome,
                Email = utente.email ?? utente.mail,
                Ruolo = utente.ruolo,
                access_token = utente.access_token,
                refresh_token = utente.refresh_token,
                MantieniAccesso = pMantieniAccesso,
                listaClienti = pRisposta.clienti.Select(c => new CCliente
                {
                    id = c.id, nome = c.nome, reseller_id = c.reseller_id, attivo = c.attivo, brand = c.brand,
                    access_token = c.access_token, refresh_token = c.refresh_token,
                    codiceLicenzaGeco = c.codice_licenza, passwordLicenzaGeco = c.password_licenza, MantieniAccesso = pMantieniAccesso,
                }).ToList(),
            });
        }
    }
}
