// Stand-in for the distributor's postal-dispatch library (namespace Postalizzazione), which is not available.
// CPostalizzatore keeps its dispatch records and sessions in a JSON file under the user's application data
// (one file for production, one for the test environment), answers status lists and details from them and
// registers new dispatches; every answer is a DalriNixCommon.CEsitoOperazione.
using DalriNixCommon;
using Newtonsoft.Json;

namespace Postalizzazione
{
    public class CPostalizzatore
    {
        private static readonly object Blocco = new object();
        private static readonly TimeSpan DurataSessione = TimeSpan.FromHours(8);

        private sealed class CSessione
        {
            public string Token { get; set; }
            public string Utente { get; set; }
            public DateTime Scadenza { get; set; }
        }

        private sealed class CArchivio
        {
            public List<CSessione> Sessioni { get; set; } = new List<CSessione>();
            public List<CFlussoPostale> Flussi { get; set; } = new List<CFlussoPostale>();
        }

        private readonly CParametriPostalizzatore _parametri;
        private string _sessione;

        public TipoPostalizzatoreEnum Tipo { get; }
        public string PercorsoArchivio { get; }

        private CPostalizzatore(TipoPostalizzatoreEnum tipo, CParametriPostalizzatore parametri)
        {
            Tipo = tipo;
            _parametri = parametri;
            _sessione = parametri.SessionData;
            PercorsoArchivio = !string.IsNullOrEmpty(parametri.PercorsoArchivio)
                ? parametri.PercorsoArchivio
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Postalizzazione",
                    parametri.AmbienteTest ? "postalizzazione_test.json" : "postalizzazione.json");
        }

        /// <summary>Builds a dispatcher; the outcome carries it in datoAggiuntivo. The licence needs user name and password.</summary>
        public static CEsitoOperazione<CPostalizzatore> ConfiguraPostalizzatore(TipoPostalizzatoreEnum tipo, CParametriPostalizzatore parametri)
        {
            if (parametri == null)
                return CEsitoOperazione<CPostalizzatore>.CreaEsitoErrore("Parametri del postalizzatore non indicati");
            if (string.IsNullOrWhiteSpace(parametri.Licenza?.Username) || string.IsNullOrWhiteSpace(parametri.Licenza?.Password))
                return CEsitoOperazione<CPostalizzatore>.CreaEsitoErrore("Licenza del servizio di postalizzazione non valida: utente o password mancanti", TipoErroreEnum.Applicativo);
            var postalizzatore = new CPostalizzatore(tipo, parametri);
            parametri.Logger?.LogInfo($"Postalizzatore {tipo} configurato per '{parametri.Licenza.Username}'{(parametri.AmbienteTest ? " (test)" : "")}");
            return CEsitoOperazione<CPostalizzatore>.CreaEsitoOK(postalizzatore);
        }

        /// <summary>Same as above for a kind given as a number or a name (as the messages may carry it).</summary>
        public static CEsitoOperazione<CPostalizzatore> ConfiguraPostalizzatore(object tipo, CParametriPostalizzatore parametri) =>
            ConfiguraPostalizzatore(Converti(tipo, TipoPostalizzatoreEnum.Standard), parametri);

        /// <summary>Session token of the last call, to hand back in the next request.</summary>
        public string GetSessionData() => _sessione;

        /// <summary>Dispatches of this licence's user sent between <paramref name="dal"/> and <paramref name="al"/>
        /// (days included), filtered by state, channel and condominium when given; newest first.</summary>
        public Task<CEsitoOperazione<List<CFlussoPostale>>> GetFlussiAsync(DateTime? dal, DateTime? al, StatoInvioEnum? statoInvio, TipoCanaleEnum? tipoCanale, string codiceFiscaleCondominio)
        {
            // DateTime.MinValue / MaxValue (a date the request left unset) mean no bound.
            if (dal == DateTime.MinValue || dal == DateTime.MaxValue) dal = null;
            if (al == DateTime.MinValue || al >= DateTime.MaxValue.Date) al = null;
            return Task.Run(() => Esegui<List<CFlussoPostale>>("GetFlussi", archivio => archivio.Flussi
                .Where(f => Proprio(f)
                    && (!dal.HasValue || f.DataInvio >= dal.Value.Date)
                    && (!al.HasValue || f.DataInvio < al.Value.Date.AddDays(1))
                    && (!statoInvio.HasValue || f.StatoInvio == statoInvio.Value)
                    && (!tipoCanale.HasValue || f.TipoCanale == tipoCanale.Value)
                    && (string.IsNullOrWhiteSpace(codiceFiscaleCondominio) || string.Equals(f.CodiceFiscaleCondominio, codiceFiscaleCondominio.Trim(), StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(f => f.DataInvio)
                .ToList()));
        }

        /// <summary>Same as above for state and channel given as numbers or names; null or empty means any.</summary>
        public Task<CEsitoOperazione<List<CFlussoPostale>>> GetFlussiAsync(DateTime? dal, DateTime? al, object statoInvio, object tipoCanale, string codiceFiscaleCondominio) =>
            GetFlussiAsync(dal, al, ConvertiFiltro<StatoInvioEnum>(statoInvio), ConvertiFiltro<TipoCanaleEnum>(tipoCanale), codiceFiscaleCondominio);

        /// <summary>The dispatch <paramref name="idInvio"/> with its recipients; an error when this user has none with that id.</summary>
        public Task<CEsitoOperazione<CFlussoPostale>> GetFlussoAsync(string idInvio)
        {
            return Task.Run(() => Esegui<CFlussoPostale>("GetFlusso", archivio =>
            {
                var flusso = archivio.Flussi.FirstOrDefault(f => Proprio(f) && string.Equals(f.IdInvio, idInvio?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (flusso == null)
                    throw new KeyNotFoundException($"Invio '{idInvio}' non trovato");
                return flusso;
            }));
        }

        public Task<CEsitoOperazione<CFlussoPostale>> GetFlussoAsync(long idInvio) => GetFlussoAsync(idInvio.ToString());

        /// <summary>Registers a new dispatch for this licence's user: it gets an id (PrefissoXml + progressive),
        /// the date, the state Accettato and the sending program's name.</summary>
        public Task<CEsitoOperazione<CFlussoPostale>> InviaFlussoAsync(CFlussoPostale flusso)
        {
            return Task.Run(() => Esegui<CFlussoPostale>("InviaFlusso", archivio =>
            {
                if (flusso == null) throw new ArgumentNullException(nameof(flusso));
                if (flusso.Destinatari == null || flusso.Destinatari.Count == 0)
                    throw new InvalidOperationException("L'invio non ha destinatari");
                var prefisso = _parametri.PrefissoXml ?? "";
                int progressivo = archivio.Flussi.Count + 1;
                while (archivio.Flussi.Any(f => f.IdInvio == prefisso + progressivo.ToString("D6"))) progressivo++;
                flusso.IdInvio = prefisso + progressivo.ToString("D6");
                flusso.Utente = _parametri.Licenza.Username;
                flusso.NomeApplicativo = _parametri.NomeApplicativo;
                flusso.DataInvio = flusso.DataUltimoAggiornamento = DateTime.Now;
                flusso.StatoInvio = StatoInvioEnum.Accettato;
                archivio.Flussi.Add(flusso);
                return flusso;
            }, salva: true));
        }

        private bool Proprio(CFlussoPostale f) => string.Equals(f.Utente, _parametri.Licenza.Username, StringComparison.OrdinalIgnoreCase);

        /// <summary>Opens the archive, checks or opens the session, runs the operation and writes the archive back.</summary>
        private CEsitoOperazione<T> Esegui<T>(string operazione, Func<CArchivio, T> azione, bool salva = false)
        {
            try
            {
                T risultato;
                lock (Blocco)
                {
                    var archivio = Leggi();
                    var adesso = DateTime.Now;
                    archivio.Sessioni.RemoveAll(s => s.Scadenza <= adesso);
                    var sessione = archivio.Sessioni.FirstOrDefault(s => s.Token == _sessione && string.Equals(s.Utente, _parametri.Licenza.Username, StringComparison.OrdinalIgnoreCase));
                    if (sessione == null)
                    {
                        sessione = new CSessione { Token = Guid.NewGuid().ToString("N"), Utente = _parametri.Licenza.Username };
                        archivio.Sessioni.Add(sessione);
                    }
                    sessione.Scadenza = adesso + DurataSessione;
                    _sessione = sessione.Token;

                    risultato = azione(archivio);
                    Scrivi(archivio);
                }
                _parametri.Logger?.LogInfo($"Postalizzazione {operazione}: completata");
                return CEsitoOperazione<T>.CreaEsitoOK(risultato);
            }
            catch (KeyNotFoundException ex)
            {
                _parametri.Logger?.LogWarning($"Postalizzazione {operazione}: {ex.Message}");
                return CEsitoOperazione<T>.CreaEsitoErrore(ex.Message, TipoErroreEnum.Applicativo);
            }
            catch (Exception ex)
            {
                _parametri.Logger?.LogError($"Postalizzazione {operazione}: {ex.Message}", ex);
                return CEsitoOperazione<T>.CreaEsitoErrore($"Errore in {operazione}: {ex.Message}");
            }
        }

        private CArchivio Leggi() =>
            File.Exists(PercorsoArchivio)
                ? JsonConvert.DeserializeObject<CArchivio>(File.ReadAllText(PercorsoArchivio)) ?? new CArchivio()
                : new CArchivio();

        private void Scrivi(CArchivio archivio)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(PercorsoArchivio)));
            var temporaneo = PercorsoArchivio + ".tmp";
            File.WriteAllText(temporaneo, JsonConvert.SerializeObject(archivio, Formatting.Indented));
            if (File.Exists(PercorsoArchivio)) File.Delete(PercorsoArchivio);
            File.Move(temporaneo, PercorsoArchivio);
        }

        /// <summary>Any kind is accepted: one this stand-in does not know becomes the default.</summary>
        private static TEnum Converti<TEnum>(object valore, TEnum predefinito) where TEnum : struct
        {
            try { return ConvertiFiltro<TEnum>(valore) ?? predefinito; }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException) { return predefinito; }
        }

        /// <summary>Enum of this library, another enum (by name, else by number), a name or a number; null, empty
        /// or 0 means "any".</summary>

        private static TEnum? ConvertiFiltro<TEnum>(object valore) where TEnum : struct
        {
            switch (valore)
            {
                case null: return null;
                case TEnum e: return e;
                case string s when string.IsNullOrWhiteSpace(s): return null;
                case string s: return Enum.TryParse(s.Trim(), true, out TEnum p) ? p : throw new ArgumentException($"Valore '{s}' non valido per {typeof(TEnum).Name}");
                case Enum altro when Enum.TryParse(altro.ToString(), true, out TEnum q): return q;
                default:
                    int n = Convert.ToInt32(valore);
                    return n == 0 ? null : (TEnum)Enum.ToObject(typeof(TEnum), n);
            }
        }
    }
}
