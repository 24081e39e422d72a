namespace MessaggiTrayGeco
{
    /// <summary>
    /// Envelope of every message on the pipe between the launcher and a gestionale. A request carries in Dati the JSON
    /// of the whole request (CNamedPipesClient writes it); a reply has RispondeAId = the request's Id and carries in
    /// Dati the JSON of the typed reply. Utente/Password are the licence code and password that the launcher checks.
    /// </summary>
    public class CMessaggioNamedPipesBase
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid RispondeAId { get; set; }
        public TipoMessaggioEnum Action { get; set; }
        public string Dati { get; set; }
        public bool Errore { get; set; }
        public string MessaggioErrore { get; set; }
        public string Utente { get; set; }
        public string Password { get; set; }
        public bool UsaAmbienteTest { get; set; }

        public CMessaggioNamedPipesBase() { }
        /// <summary>Message classes of one action set it here, so that a new request already says what it asks.</summary>
        protected CMessaggioNamedPipesBase(TipoMessaggioEnum pAction) { Action = pAction; }

        public override string ToString() =>
            $"{Action} [{GetType().Name}] Id {Id}" + (RispondeAId != Guid.Empty ? $" risponde a {RispondeAId}" : "") + (Errore ? $" errore: {MessaggioErrore}" : "");
    }

    /// <summary>The launcher's reply to Hello: Errore/MessaggioErrore say whether it accepted the client.</summary>
    public class CMessaggioRispostaHello : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaHello() : base(TipoMessaggioEnum.Hello) { }
    }
}
