// Stand-in for the distributor's postal-dispatch library (namespace Postalizzazione), which is not available:
// the parameters a dispatcher is configured with, its licence, the logger it writes to and the dispatch
// records ("flussi") it answers with.
namespace Postalizzazione
{
    /// <summary>Dispatch provider. This stand-in has one archive for all of them and records the kind asked for.</summary>
    public enum TipoPostalizzatoreEnum
    {
        NonDefinito = 0,
        Standard = 1,
    }

    public enum StatoInvioEnum
    {
        Accettato = 1,
        InLavorazione = 2,
        Spedito = 3,
        Consegnato = 4,
        NonConsegnato = 5,
        Annullato = 6,
        Errore = 7,
    }

    public enum TipoCanaleEnum
    {
        PostaOrdinaria = 1,
        PostaPrioritaria = 2,
        Raccomandata = 3,
        RaccomandataAR = 4,
        Pec = 5,
    }

    /// <summary>Where the dispatcher writes what it does; the launcher hands in an adapter of its own logger.</summary>
    public interface IPostalizzazioneLogger
    {
        void LogInfo(string messaggio);
        void LogWarning(string messaggio);
        void LogError(string messaggio, Exception eccezione = null);
    }

    public class CParametriPostalizzatore
    {
        public string ApiKey { get; set; }
        /// <summary>Name of the program that sends; written on the dispatches it registers.</summary>
        public string NomeApplicativo { get; set; }
        public Licenze.CLicenzaServizioPostalizzazione Licenza { get; set; }
        /// <summary>Prefix of the dispatch identifiers this dispatcher gives out.</summary>
        public string PrefissoXml { get; set; }
        public IPostalizzazioneLogger Logger { get; set; }
        /// <summary>True: the test archive (a separate file) is used.</summary>
        public bool AmbienteTest { get; set; }
        /// <summary>Session token of an earlier call, reused while it is valid.</summary>
        public string SessionData { get; set; }
        /// <summary>Archive file; %APPDATA%\Postalizzazione\postalizzazione[_test].json when empty.</summary>
        public string PercorsoArchivio { get; set; }
    }

    /// <summary>One recipient of a dispatch and what became of the letter sent to it.</summary>
    public class CDestinatarioFlusso
    {
        public string Nominativo { get; set; }
        public string Indirizzo { get; set; }
        public string Cap { get; set; }
        public string Citta { get; set; }
        public string Provincia { get; set; }
        public string CodiceTracciatura { get; set; }
        public StatoInvioEnum Stato { get; set; } = StatoInvioEnum.Accettato;
        public DateTime? DataConsegna { get; set; }
    }

    /// <summary>A dispatch: one sending of documents to the recipients of a condominium.</summary>
    public class CFlussoPostale
    {
        public string IdInvio { get; set; }
        public string Utente { get; set; }
        public string NomeApplicativo { get; set; }
        public string CodiceFiscaleCondominio { get; set; }
        public string Descrizione { get; set; }
        public DateTime DataInvio { get; set; }
        public StatoInvioEnum StatoInvio { get; set; } = StatoInvioEnum.Accettato;
        public TipoCanaleEnum TipoCanale { get; set; } = TipoCanaleEnum.PostaOrdinaria;
        public int NumeroPagine { get; set; }
        public decimal Costo { get; set; }
        public DateTime DataUltimoAggiornamento { get; set; }
        public List<CDestinatarioFlusso> Destinatari { get; set; } = new List<CDestinatarioFlusso>();
    }
}

namespace Postalizzazione.Licenze
{
    /// <summary>Credentials of the postal service.</summary>
    public class CLicenzaServizioPostalizzazione
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
