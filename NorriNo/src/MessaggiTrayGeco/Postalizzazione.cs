using DalriNixCommon;
using MessaggiTrayGeco.Postalizzazione;

namespace MessaggiTrayGeco
{
    // Postal flows: state of the flows sent through a postal service, detail of one. The request carries the
    // gestionale's licence of that service; the reply gives back its session data for the next request.

    public class CMsgRicBase : CMessaggioNamedPipesBase
    {
        public CMsgRicBase() { }
        protected CMsgRicBase(TipoMessaggioEnum pAction) : base(pAction) { }
        public CLicenzaPostalizzazione Licenza { get; set; }
    }

    public class CMsgGetFlussi : CMsgRicBase
    {
        public CMsgGetFlussi() : base(TipoMessaggioEnum.RichiestaStatoFlussi) { }
        public DateTime Dal { get; set; }
        public DateTime Al { get; set; }
        public string StatoInvio { get; set; }
        public string TipoCanale { get; set; }
        public string CodiceFiscaleCondominio { get; set; }
    }

    public class CMsgGetDettagliFlusso : CMsgRicBase
    {
        public CMsgGetDettagliFlusso() : base(TipoMessaggioEnum.RichiestaDettaglioFlusso) { }
        public string IdInvio { get; set; }
    }

    /// <summary>Esito.datoAggiuntivo: the flows as JSON text.</summary>
    public class CMsgRispostaFlussi : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string SessionData { get; set; }
    }

    /// <summary>Esito.datoAggiuntivo: the flow's detail as JSON text.</summary>
    public class CMsgRispostaDettaglioFlusso : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string SessionData { get; set; }
    }
}

namespace MessaggiTrayGeco.Postalizzazione
{
    /// <summary>The gestionale's licence of a postal service, and the session data of its previous request.</summary>
    public class CLicenzaPostalizzazione
    {
        public string TipoPostalizzatore { get; set; }
        public string ApiKey { get; set; }
        public string NomeApplicativo { get; set; }
        public string Utente { get; set; }
        public string Password { get; set; }
        public string PrefissoXml { get; set; }
        public bool AmbienteTest { get; set; }
        public string SessionData { get; set; }
    }
}
