using System.Diagnostics;
using DalriNixCommon;
using NorriNo.ClassiEventi;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.Configurazione;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;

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

        /// <summary>
        /// The configured gestionale that a client of the pipe belongs to: the one the launcher started in the client's
        /// process, else one installed in the folder of that process's program (with more than one there, the one whose
        /// customer has pUtente, the request's licence code or customer id).
        /// </summary>
        public static CResult<CConfigurazioneGestionale> GetGestionaleAssociatoAlClient(CDatiClient pClientData, string pUtente)
        {
            try
            {
                var gestionali = App.Configurazione.ListaConfigurazioniGestionali;
                var istanza = App.GetIstanzeGestionaliInEsecuzione().FirstOrDefault(i => i.ProcessID == pClientData.Pid);
                var gestionale = istanza != null ? gestionali.FirstOrDefault(g => g.Id == istanza.ConfigId) : null;
                if (gestionale == null)
                {
                    string cartella;
                    try { cartella = Path.GetDirectoryName(GetProgrammaDelProcesso(pClientData.Pid)); }
                    catch (Exception) { cartella = null; }
                    var installati = gestionali.Where(g => cartella != null && !string.IsNullOrEmpty(g.CartellaGestionale)
                        && string.Equals(Path.GetFullPath(g.CartellaGestionale).TrimEnd('\\', '/'), cartella.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)).ToList();
                    gestionale = installati.FirstOrDefault(g => g.ClienteId == pUtente
                        || App.Configurazione.GestioneUtenti?.AccountAttivo?.listaClienti.FirstOrDefault(c => c.id == g.ClienteId)?.codiceLicenzaGeco == pUtente)
                        ?? installati.FirstOrDefault();
                }
                return gestionale != null
                    ? new CSuccessResult<CConfigurazioneGestionale>(gestionale)
                    : new CErrorResult<CConfigurazioneGestionale>($"Il client {pClientData} non appartiene a nessun gestionale configurato");
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<CConfigurazioneGestionale>(ex, "", nameof(CGestioneUtenti));
            }
        }

        /// <summary>
        /// The program file of a process. Under Mono a .NET program runs inside the mono host, so its program is the
        /// first .exe of the host's command line.
        /// </summary>
        private static string GetProgrammaDelProcesso(int pPid)
        {
            string programma = Process.GetProcessById(pPid).MainModule.FileName;
            string rigaDiComando = $"/proc/{pPid}/cmdline";
            if (Path.GetFileName(programma).StartsWith("mono", StringComparison.OrdinalIgnoreCase) && File.Exists(rigaDiComando))
                programma = File.ReadAllText(rigaDiComando).Split('\0').FirstOrDefault(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) ?? programma;
            return programma;
        }

        /// <summary>
        /// The active account, when it may use pGestionale: the gestionale's customer is one of the account's and that
        /// customer's licences (those last downloaded; downloaded now when there are none) hold the gestionale's service,
        /// active, neither blocked nor suspended, and not expired beyond its days of tolerance. A Caronte-type service
        /// without a customer of its own serves every customer of the account, so for it the account is enough.
        /// </summary>
        public async Task<CResult<CUtente>> AccountAttivoPuoUsareGestionale(CConfigurazioneGestionale pGestionale)
        {
            var account = AccountAttivo;
            if (account == null) return new CErrorResult<CUtente>("Nessun account attivo");
            if (pGestionale == null) return new CErrorResult<CUtente>("Gestionale non indicato");
            if (string.IsNullOrEmpty(pGestionale.ClienteId))
                return pGestionale.Software?.TipoSoftware == EnumTipoSoftware.Caronte
                    ? new CSuccessResult<CUtente>(account)
                    : new CErrorResult<CUtente>($"Il gestionale '{pGestionale.Descrizione}' non ha un cliente associato");

            var cliente = account.GetCliente(pGestionale.ClienteId);
            if (cliente.Failure) return new CErrorResult<CUtente>(cliente.GetMessage());
            if (!(cliente.Data.licenzeServizi?.licenze_gestionali?.Count > 0))
            {
                var scaricate = await App.OttieniServiziCliente(account, cliente.Data);
                if (scaricate.Failure) return new CErrorResult<CUtente>($"Licenze del cliente {cliente.Data} non disponibili: {scaricate.GetMessage()}");
            }

            var verifica = account.PuoUsareGestionale(pGestionale);
            return verifica.IsOk ? new CSuccessResult<CUtente>(account) : new CErrorResult<CUtente>(verifica.descrizione);
        }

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
                RagioneSociale = utente.ragione_sociale,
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
