using Newtonsoft.Json;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.Applicazione.API;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using TLauncher.Varie;

namespace TLauncher.GestioneUtenti
{
    /// <summary>An account of the launcher: its login, tokens, customers and per-gestionale options. Saved in configurazione.json.</summary>
    public class CUtente
    {
        public string id { get; set; }
        public string Login { get; set; }

        /// <summary>Kept (encrypted) for the offline login when the sign-in server cannot be reached.</summary>
        [JsonEncrypt]
        public string Password { get; set; }

        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Email { get; set; }
        public EnumRuoloUtente Ruolo { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public bool MantieniAccesso { get; set; }
        public List<CCliente> listaClienti { get; set; } = new List<CCliente>();
        public List<COpzioniGestionale> OpzioniGestionali { get; set; } = new List<COpzioniGestionale>();

        [JsonIgnore] public string NomeUtente => string.IsNullOrWhiteSpace(Nome) ? Login : $"{Nome} {Cognome}".Trim();
        [JsonIgnore] public string NomeDaStampare => NomeUtente == Login ? Login : $"{NomeUtente} ({Login})";
        [JsonIgnore] public string NomePerLogin => Login;

        public CResult<CCliente> GetCliente(string pIdCliente)
        {
            var cliente = listaClienti?.FirstOrDefault(c => c.id == pIdCliente);
            return cliente != null
                ? new CSuccessResult<CCliente>(cliente)
                : new CErrorResult<CCliente>($"Cliente '{pIdCliente}' non trovato tra i clienti dell'account {NomeDaStampare}");
        }

        /// <summary>The account's options for a gestionale, created on first use.</summary>
        public COpzioniGestionale GetOpzioniGestionale(CConfigurazioneGestionale pGestionale)
        {
            var opzioni = OpzioniGestionali.FirstOrDefault(o => o.GestionaleId == pGestionale.Id.ToString());
            if (opzioni == null)
            {
                opzioni = new COpzioniGestionale { GestionaleId = pGestionale.Id.ToString() };
                OpzioniGestionali.Add(opzioni);
            }
            return opzioni;
        }

        /// <summary>
        /// The configured gestionali whose options of this account link them to the VoIP line pConfigVoip (in the
        /// order of the settings' list): the ones an incoming call of that line is looked up in and handed to.
        /// </summary>
        public List<CConfigurazioneGestionale> GetGestionaliAssociatiVoip(CConfigurazioneClientVoip pConfigVoip)
        {
            if (pConfigVoip == null) return new List<CConfigurazioneGestionale>();
            string idVoip = pConfigVoip.Id.ToString();
            var idGestionali = new HashSet<string>(
                OpzioniGestionali.Where(o => string.Equals(o.IdConfigurazioneVoipAssociata, idVoip, StringComparison.OrdinalIgnoreCase))
                                 .Select(o => o.GestionaleId));
            var gestionali = CContestoApplicazione.GetInstance()?.Configurazione?.ListaConfigurazioniGestionali ?? new List<CConfigurazioneGestionale>();
            // GetOpzioniGestionale keys the options by the gestionale's Id; its GestionaleGuid (the key that outlives
            // the run) is accepted too.
            return gestionali.Where(g => idGestionali.Contains(g.Id.ToString()) || idGestionali.Contains(g.GestionaleGuid.ToString())).ToList();
        }

        /// <summary>
        /// True when the saved session still holds: the sign-in server renews its tokens, or cannot be reached (the
        /// session is kept offline). False when the server refuses them.
        /// </summary>
        public async Task<bool> VerificaSeAutenticato()
        {
            if (string.IsNullOrEmpty(access_token) || string.IsNullOrEmpty(refresh_token)) return false;
            var rinnovo = await CApiServerFactory.getCrmApiHelper().DoRefreshToken(this, access_token, refresh_token);
            if (rinnovo.ErroreDiRete) return true;
            if (!rinnovo.IsSuccess) return false;
            var token = rinnovo.GetRispostaAPISingola();
            access_token = token.AccessToken;
            refresh_token = token.RefreshToken;
            return true;
        }

        public override string ToString() => NomeDaStampare;
    }
}
