using DalriNixCommon;

namespace MessaggiTrayGeco
{
    // PagoPA: flows of debt positions ("disposizioni") of a condominium, their notices in PDF, their state.

    /// <summary>Sends a flow of debt positions (amounts in euro).</summary>
    public class CMessaggioRichiestaInvioFlussoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaInvioFlussoPA() : base(TipoMessaggioEnum.ElencoFlussiPA) { }
        public string codice_fiscale_condominio { get; set; }
        public string descrizione { get; set; }
        public bool doppia_conferma { get; set; }
        public List<CDisposizionePagoPA> disposizioni { get; set; } = new List<CDisposizionePagoPA>();
    }

    public class CDisposizionePagoPA
    {
        public decimal amount { get; set; }
        public DateTime dueDate { get; set; }
        public string description { get; set; }
        public string taxCodeOrVATNumber { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public bool isLegalEntity { get; set; }
        public bool switchToExpired { get; set; }
        public string category { get; set; }
        public string clientDebtPositionId { get; set; }
        public string iban { get; set; }
        public string codice_pdf { get; set; }
    }

    /// <summary>Esito InProgramma with one sub-outcome per position sent (its id in datoAggiuntivo) when the flow was accepted.</summary>
    public class CMessaggioRispostaInvioFlussoPA : CMessaggioNamedPipesBase
    {
        public string SubmissionID { get; set; }
        public int IdFlusso { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>Confirms a flow already sent, by the IdFlusso that its sending returned.</summary>
    public class CMessaggioRichiestaConfermaFlussoPagoPA : CMessaggioNamedPipesBase
    {
        public int IdFlusso { get; set; }
    }

    /// <summary>State of flows, asked by condominium (tax code, year, code).</summary>
    public class CMessaggioRichiestaStatoPagoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaStatoPagoPA() : base(TipoMessaggioEnum.InvioStatoPagoPA) { }
        public List<CStatoFlussoPagoPA> flussi { get; set; } = new List<CStatoFlussoPagoPA>();
    }

    /// <summary>Esito starts InProgramma: Ok once every flow is answered, NonOk when one failed.</summary>
    public class CMessaggioRispostaStatoPagoPA : CMessaggioNamedPipesBase
    {
        public List<CStatoFlussoPagoPA> flussi { get; set; } = new List<CStatoFlussoPagoPA>();
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione(EsitoOperazioneEnum.InProgramma);
    }

    /// <summary>A flow of a condominium: in the request its keys, in the reply also its state and positions.</summary>
    public class CStatoFlussoPagoPA
    {
        public CStatoFlussoPagoPA() { }
        public CStatoFlussoPagoPA(EsitoOperazioneEnum pEsito, string pCodiceFlussoApi, string pCodFiscaleCondominio, int? pAnnoRiferimento, string pCodCondominio)
        {
            Esito = new CEsitoOperazione(pEsito);
            codice_flusso_api = pCodiceFlussoApi;
            cod_fiscale_condominio = pCodFiscaleCondominio;
            anno_riferimento = pAnnoRiferimento;
            cod_condominio = pCodCondominio;
        }

        public string cod_fiscale_condominio { get; set; }
        public int? anno_riferimento { get; set; }
        public string cod_condominio { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string codice_flusso_api { get; set; }
        public string data_ultimo_aggiornamento { get; set; }
        public string data_ora_ultimo_aggiornamento { get; set; }
        public string data_creazione { get; set; }
        public string data_ora_creazione { get; set; }
        public string nome_file_istruzioni { get; set; }
        public string nome_file_rendicontazione { get; set; }
        public List<CStatoFlussoDisposizionePagoPA> disposizioni { get; set; } = new List<CStatoFlussoDisposizionePagoPA>();
    }

    public class CStatoFlussoDisposizionePagoPA
    {
        public string id_unita_immobiliare { get; set; }
        public string clientDebtPositionId_Sanificato { get; set; }
        public string url_avviso { get; set; }
        public string url_bollettino { get; set; }
        public decimal importo { get; set; }
        /// <summary>descrizione: the payment state; datoAggiuntivo: the position id when the lookup failed.</summary>
        public CEsitoOperazione esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>Positions whose state changed since data_ultima_richiesta.</summary>
    public class CMessaggioRichiestaStatoPagoPAUpdate : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaStatoPagoPAUpdate() : base(TipoMessaggioEnum.InvioStatoPagoPAUpdate) { }
        public DateTime data_ultima_richiesta { get; set; }
    }

    public class CMessaggioRispostaStatoPagoPAUpdate : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public List<CRispostaInfoDisposizionePagoPA> stati_aggiornati { get; set; } = new List<CRispostaInfoDisposizionePagoPA>();
    }

    public class CRispostaInfoDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        public string codice_posizione_debitoria { get; set; }
        public eFlussoTelematicoStatoDisposizionePagoPA stato { get; set; }
        public DateTime? data_pagamento { get; set; }
        public string ricevuta_pagamento { get; set; }
        public DateTime? data_riversamento { get; set; }
        public string codice_riversamento { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>State of a debt position. Callers name only none; the launcher maps the service's state text onto the others.</summary>
    public enum eFlussoTelematicoStatoDisposizionePagoPA
    {
        none = 0,
        in_attesa,
        pagata,
        riversata,
        scaduta,
        annullata,
        errore,
    }

    /// <summary>Downloads the notices (PDF) of the positions of some flows into each flow's folder.</summary>
    public class CMessaggioRichiestaDownloadPdfPagoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDownloadPdfPagoPA() : base(TipoMessaggioEnum.ElencoDownloadPdfPagoPA) { }
        public List<CDisposizioniPdfPagoPA> flussi { get; set; } = new List<CDisposizioniPdfPagoPA>();
    }

    public class CDisposizioniPdfPagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public string nome_cartella_pdf { get; set; }
        public List<CDownloadDisposizionePagoPA> disposizioni { get; set; } = new List<CDownloadDisposizionePagoPA>();
    }

    public class CDownloadDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        /// <summary>Name of the PDF in the flow's folder; empty: "{codice fiscale}_{clientDebtPositionId}.pdf".</summary>
        public string nome_file_pdf { get; set; }
    }

    public class CMessaggioRispostaDownloadPdfPagoPA : CMessaggioNamedPipesBase
    {
        public List<CRispostaPdfDisposizioniPagoPA> flussi { get; set; } = new List<CRispostaPdfDisposizioniPagoPA>();
    }

    public class CRispostaPdfDisposizioniPagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public List<CRispostaPdfDisposizionePagoPA> disposizioni { get; set; } = new List<CRispostaPdfDisposizionePagoPA>();
    }

    public class CRispostaPdfDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        public string path_pdf { get; set; }
        public CEsitoOperazione esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>Cancels flows: one not yet confirmed (no submission_id) by its IdFlusso, else its positions (all when the list is empty).</summary>
    public class CMessaggioRichiestaAnnullaPagoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaAnnullaPagoPA() : base(TipoMessaggioEnum.AnnullaPdfPagoPA) { }
        public List<CFlussoDaAnnullarePagoPA> flussi { get; set; } = new List<CFlussoDaAnnullarePagoPA>();
    }

    public class CFlussoDaAnnullarePagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public int IdFlusso { get; set; }
        public List<string> lista_clientDebtPositionId { get; set; } = new List<string>();
    }

    public class CMessaggioRispostaAnnullaPagoPA : CMessaggioNamedPipesBase
    {
        public List<CResAnnullaFlussoPagoPA> flussi { get; set; } = new List<CResAnnullaFlussoPagoPA>();
    }

    public class CResAnnullaFlussoPagoPA
    {
        public string codice_fiscale_condominio { get; set; }
        public string submission_id { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public List<CResAnnullaDisposizionePagoPA> disposizioni { get; set; } = new List<CResAnnullaDisposizionePagoPA>();
    }

    public class CResAnnullaDisposizionePagoPA
    {
        public string clientDebtPositionId { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>Submission code of flows known by their id, and whether they were deleted.</summary>
    public class CMessaggioRichiestaCodiciFlussoPagoPA : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaCodiciFlussoPagoPA() : base(TipoMessaggioEnum.RichiestaCodiciFlussoPagoPA) { }
        public List<int> ListaIdFlussi { get; set; } = new List<int>();
    }

    public class CMessaggioRispostaCodiciFlussoPagoPA : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public List<CInfoFlussoPagoPA> Flussi { get; set; } = new List<CInfoFlussoPagoPA>();
    }

    public class CInfoFlussoPagoPA
    {
        public int IdFlusso { get; set; }
        public string SubmissionId { get; set; }
        public bool Eliminato { get; set; }
    }
}
