using Newtonsoft.Json;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.Applicazione.API;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using DalriNixCommon;
using DalriVex.risposte;
using TLauncher.Applicazione.Varie;
using TLauncher.varie;
using TLauncher.varie.viewModels;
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
        public string RagioneSociale { get; set; }
        public EnumRuoloUtente Ruolo { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public bool MantieniAccesso { get; set; }
        public List<CCliente> listaClienti { get; set; } = new List<CCliente>();
        public List<COpzioniGestionale> OpzioniGestionali { get; set; } = new List<COpzioniGestionale>();

        [JsonIgnore] public string NomeUtente => string.IsNullOrWhiteSpace(Nome) ? Login : $"{Nome} {Cognome}".Trim();
        [JsonIgnore] public string NomeDaStampare => NomeUtente == Login ? Login : $"{NomeUtente} ({Login})";
        [JsonIgnore] public string NomePerLogin => Login;

        /// <summary>The account's user on the V-Box servers (database and shares).</summary>
        [JsonIgnore] public string LoginVBox => Login;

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
            var opzioni = OpzioniGestionali.FirstOrDefault(o => o.GestionaleId == pGestionale.GestionaleGuid.ToString());
            if (opzioni == null)
            {
                opzioni = new COpzioniGestionale { GestionaleId = pGestionale.GestionaleGuid.ToString() };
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
            // GetOpzioniGestionale keys the options by the gestionale's GestionaleGuid (the key that outlives the run);
            // its Id is accepted too.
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

        /// <summary>
        /// The licence check of a gestionale for this account: the licence of the gestionale's customer must hold its
        /// service, active, neither blocked nor suspended, and not expired beyond its days of tolerance. The errors
        /// found are the additional datum, and each one is also a sub-outcome.
        /// </summary>
        public CEsitoOperazione<List<ErroreGestionale>> PuoUsareGestionale(CConfigurazioneGestionale pGestionale)
        {
            var esito = new CEsitoOperazione<List<ErroreGestionale>>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Verifica licenza gestionale")
            { datoAggiuntivo = new List<ErroreGestionale>() };
            var servizio = pGestionale.GetServizioLicenzaSoftware(this);
            string errore = null;
            if (servizio.Failure)
                errore = servizio.GetMessage();
            else if (!servizio.Data.attivo || servizio.Data.bloccato || servizio.Data.sospeso)
                errore = $"La licenza del gestionale '{pGestionale.Descrizione}' non è attiva";
            else
            {
                var scadenza = servizio.Data.VerificaScadenza();
                if (scadenza.esito == EsitoOperazioneEnum.info || scadenza.IsErrore) errore = scadenza.descrizione;
            }
            if (errore != null)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, errore), true);
                esito.GetdatoAggiuntivoTipizzato().Add(new ErroreAccessoNonAutorizzato(errore));
            }
            return esito;
        }

        /// <summary>The V-Box service that the licence of the gestionale's customer holds, as the additional datum.</summary>
        public CEsitoOperazione<CServizioVBOX> GetServizioVBox(CConfigurazioneGestionale pGestionale)
        {
            var cliente = listaClienti?.FirstOrDefault(c => c.id == pGestionale?.ClienteId);
            var servizio = cliente?.licenzeServizi?.licenze_gestionali.SelectMany(l => l.servizi).OfType<CServizioVBOX>().FirstOrDefault();
            return servizio != null
                ? new CEsitoOperazione<CServizioVBOX>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Servizio V-Box") { datoAggiuntivo = CUtility.GetServizioVBoxDaImpostazioni(servizio) }
                : new CEsitoOperazione<CServizioVBOX>(EsitoOperazioneEnum.nessunRisultato, TipoErroreEnum.Nessuno, $"Nessun servizio V-Box per il gestionale '{pGestionale?.Descrizione}'");
        }

        /// <summary>Saves in Windows' credentials this account's access to the V-Box share; with pSostituisci false an existing one stays.</summary>
        public CEsitoOperazione SalvaCredenzialiWindowsVBox(CServizioVBOX pServizio, bool pSostituisci = true)
        {
            if (string.IsNullOrEmpty(pServizio?.ip_samba))
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Cartella condivisa della V-Box non indicata");
            if (!pSostituisci && CWinCredentialsManager.ReadCredential(pServizio.ip_samba, out _, out _).IsOk)
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Credenziali già presenti");
            return CWinCredentialsManager.WriteCredential(pServizio.ip_samba, LoginVBox, Password);
        }

        /// <summary>Whether the V-Box share can be reached; its path is the additional datum.</summary>
        public static async Task<CEsitoOperazione<string>> VerificaAccessibilitaCartellaSamba(CServizioVBOX pServizio, CConfigurazioneGestionale pGestionale)
        {
            string percorso = pServizio?.PercorsoSamba;
            bool raggiungibile = !string.IsNullOrEmpty(percorso) && await Task.Run(() => Directory.Exists(percorso));
            return raggiungibile
                ? new CEsitoOperazione<string>(EsitoOperazioneEnum.Ok, TipoErroreEnum.Nessuno, "Cartella raggiungibile") { datoAggiuntivo = percorso }
                : new CEsitoOperazione<string>(EsitoOperazioneEnum.Errore, TipoErroreEnum.Nessuno, $"La cartella condivisa '{percorso}' del gestionale '{pGestionale?.Descrizione}' non è raggiungibile");
        }

        /// <summary>Drops the options of gestionali that are no longer configured.</summary>
        public void PulisciOpzioniGestionali()
        {
            var configurati = CContestoApplicazione.GetInstance().Configurazione.ListaConfigurazioniGestionali.Select(g => g.GestionaleGuid.ToString()).ToList();
            OpzioniGestionali.RemoveAll(o => !configurati.Contains(o.GestionaleId));
        }

        public override string ToString() => NomeDaStampare;
    }
}
