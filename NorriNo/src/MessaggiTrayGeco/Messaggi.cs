/*
 * Declares the typed messages of the pipe for licence, configuration, workstations, backup, CRM,
 * Caronte, tests and calls, each a CMessaggioNamedPipesBase with fields of its own. Request
 * classes fix their Action in a parameterless constructor, so a new object already names its
 * operation. The classes named Risposta, Invio or Res declare no constructor, so their Action
 * keeps the enum's zero value until someone sets it. Several requests have no fields and are told
 * apart by Action alone. Every Esito starts as a new object, while the condominium lists and
 * Dettagli start null.
 */
using DalriNixCommon;
using MessaggiTrayGeco.ClassiDati;

namespace MessaggiTrayGeco
{
    // Licence, configuration, workstations and backup of the gestionale (the request is also the reply where one class
    // serves both). Utente/Password of the envelope carry the licence code and password.

    public class CMessaggioDatiLicenza : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Besides the envelope's Utente and Password, this class also has its own fields for the
        /// licence code and password, next to the holder's personal and address data.
        /// </summary>
        public CMessaggioDatiLicenza() : base(TipoMessaggioEnum.RichiestaLicenza) { }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string RagioneSociale { get; set; }
        public string PartitaIva { get; set; }
        public string CodiceFiscale { get; set; }
        public string Presso { get; set; }
        public string Indirizzo { get; set; }
        public string NumeroCivico { get; set; }
        public string Comune { get; set; }
        public string Cap { get; set; }
        public string Provincia { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string CodiceLicenza { get; set; }
        public string PasswordLicenza { get; set; }
    }

    public class CMessaggioAggiornaConfigurazione : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// No fields: this message is recognised only by the Action set here, like the workstation
        /// messages below.
        /// </summary>
        public CMessaggioAggiornaConfigurazione() : base(TipoMessaggioEnum.AggiornamentoConfigurazione) { }
    }

    public class CMessaggioRichiestaInfoServizi : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaInfoServizi() : base(TipoMessaggioEnum.InformazioniServizi) { }
        public bool servizi { get; set; }
        public bool condomini { get; set; }
    }

    public class CMessaggioRispostaInfoServizi : CMessaggioNamedPipesBase
    {
        /// <summary>Licence services in the old positional text of the gestionali.</summary>
        public string DatiServizi { get; set; }
    }

    public class CMessaggioRegistraPostazione : CMessaggioNamedPipesBase
    {
        public CMessaggioRegistraPostazione() : base(TipoMessaggioEnum.RegistraPostazione) { }
    }

    public class CMessaggioInfoPostazioni : CMessaggioNamedPipesBase
    {
        public CMessaggioInfoPostazioni() : base(TipoMessaggioEnum.RichiestaInformazioniPostazioni) { }
    }

    public class CMessaggioInvioPostazioni : CMessaggioNamedPipesBase
    {
        public string DatiPostazioni { get; set; }
    }

    /// <summary>Backup of the gestionale's archive; without AttendiRisposta the launcher answers at once and sends the
    /// outcome later as a notice of the same class.</summary>
    public class CMessaggioRichiestaBackup : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaBackup() : base(TipoMessaggioEnum.RichiestaBackup) { }
        public bool AttendiRisposta { get; set; }
        public string Percorso { get; set; }
        public string NomeFile { get; set; }
        public bool Online { get; set; }
    }

    // CRM: wrong tax codes, price list, notices, invoices

    public class CMessaggioRichiestaCfErrati : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaCfErrati() : base(TipoMessaggioEnum.RichiestaCfErrati) { }
    }

    public class CMessaggioInvioCfErrati : CMessaggioNamedPipesBase
    {
        public string DatiCfErrati { get; set; }
    }

    public class CMessaggioRichiestaListino : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaListino() : base(TipoMessaggioEnum.RichiestaListino) { }
    }

    public class CMessaggioRispostaListino : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// ContenutoRisposta appears as plain text in both the price-list and the software-notice
        /// replies; the separate reply types keep them apart.
        /// </summary>
        public string ContenutoRisposta { get; set; }
    }

    public class CMessaggioRichiestaElencoSw : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaElencoSw() : base(TipoMessaggioEnum.RichiestaAvvisiElencoSw) { }
        /// <summary>
        /// Left unset, DataDal is DateTime.MinValue, the same value that data_fine below uses to
        /// mean no end.
        /// </summary>
        public DateTime DataDal { get; set; }
        /// <summary>
        /// Starts as an empty string, so when no filter text is given it is sent as empty rather
        /// than null.
        /// </summary>
        public string FiltroTestoContenuto { get; set; } = "";
        public bool SoloInEvidenza { get; set; }
    }

    public class CMessaggioRispostaElencoSw : CMessaggioNamedPipesBase
    {
        public string ContenutoRisposta { get; set; }
    }

    public class CMessaggioRichiestaElencoFatture : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaElencoFatture() : base(TipoMessaggioEnum.RichiestaElencoFatture) { }
        public DateTime data_inizio { get; set; }
        /// <summary>DateTime.MinValue: no end.</summary>
        public DateTime data_fine { get; set; }
        /// <summary>
        /// This list and prestatori both start empty, so a caller can add to them without creating
        /// them first.
        /// </summary>
        public List<string> committenti { get; set; } = new List<string>();
        public List<string> prestatori { get; set; } = new List<string>();
    }

    public class CMessaggioRispostaElencoFatture : CMessaggioNamedPipesBase
    {
        public string DatiFatture { get; set; }
    }

    public class CMessaggioRichiestaSearchFattura : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaSearchFattura() : base(TipoMessaggioEnum.RichiestaSearchFattura) { }
        /// <summary>
        /// Only a path to the search XML travels here, not its content; cod_sinc is also used,
        /// under the same name, by SaveFattura.
        /// </summary>
        public string cod_sinc { get; set; }
        public string PercorsoXmlRicerca { get; set; }
    }

    public class CMessaggioRispostaSearchFattura : CMessaggioNamedPipesBase
    {
        public string DatiSearch { get; set; }
    }

    public class CMessaggioRichiestaSaveFattura : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaSaveFattura() : base(TipoMessaggioEnum.RichiestaSaveFattura) { }
        public string cod_sinc { get; set; }
        /// <summary>
        /// istest sits beside the envelope's UsaAmbienteTest; they are separate fields, and neither
        /// is derived from the other here.
        /// </summary>
        public bool istest { get; set; }
        public bool check_schema { get; set; }
        public string PercorsoXmlFattura { get; set; }
    }

    public class CMessaggioRispostaSaveFattura : CMessaggioNamedPipesBase
    {
        public string DatiSaveFattura { get; set; }
    }

    // Caronte: its customers and their condominiums

    public class CMessaggioRichiestaGetClientiCaronte : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaGetClientiCaronte() : base(TipoMessaggioEnum.InvioRichiestaCaronteClienti) { }
    }

    public class CMessaggioRispostaGetClientiCaronte : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Starts empty, so a reply with no customers still has a list to iterate; Esito reports
        /// the outcome.
        /// </summary>
        public List<CResGetAnaCliCaronte> Anagrafiche { get; set; } = new List<CResGetAnaCliCaronte>();
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    public class CMessaggioRichiestaAnaCliCaronte : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Asks for one customer by codice and password, whereas the GetClientiCaronte request
        /// above has no fields at all.
        /// </summary>
        public CMessaggioRichiestaAnaCliCaronte() : base(TipoMessaggioEnum.RichiestaAnaCaronteClienti) { }
        /// <summary>Licence code and password of the customer looked up.</summary>
        public string codice { get; set; }
        public string password { get; set; }
    }

    public class CMessaggioRispostaAnaCliCaronte : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Starts as a blank record, so readers see empty fields rather than null unless it is
        /// replaced.
        /// </summary>
        public CResGetAnaCliCaronte Anagrafica { get; set; } = new CResGetAnaCliCaronte();
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>A customer as the CRM gives it to Caronte.</summary>
    public class CResGetAnaCliCaronte
    {
        /// <summary>
        /// The lower-case, underscored names are used as they stand; the licence code and password
        /// are part of the customer record itself.
        /// </summary>
        public string codice_licenza { get; set; }
        public string password_licenza { get; set; }
        public string id { get; set; }
        public string ragione_sociale { get; set; }
        public bool attivo { get; set; }
        public int reseller_id { get; set; }
        public string email { get; set; }
        public string cf { get; set; }
        public string iva { get; set; }
        public string pec { get; set; }
        public string sdi { get; set; }
        public string indirizzo { get; set; }
        public string civico { get; set; }
        public string cap { get; set; }
        public string comune { get; set; }
        public string provincia { get; set; }
        public string telefono { get; set; }
        public string cellulare { get; set; }
        /// <summary>
        /// demo is an int while attivo is a bool; data_inserimento below is stored as a string and
        /// not parsed into a date.
        /// </summary>
        public int demo { get; set; }
        public string profilo { get; set; }
        public string data_inserimento { get; set; }
    }

    /// <summary>The condominiums of a licence (codice_licenza and the envelope's Password).</summary>
    public class CMessaggioRichiestaGetCondomini : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaGetCondomini() : base(TipoMessaggioEnum.RichiestaElencoCondomini) { }
        public string codice_licenza { get; set; }
    }

    /// <summary>
    /// Condomini is what ElaboraGetCondomini fills (the CRM's own records); condomini is what the newer copy of that
    /// handler in CGestoreComunicazioni.AnnullamentoPagoPA.cs fills (CCondominioMsg, without services). One goes with its handler.
    /// </summary>
    public class CMessaggioRispostaGetCondomini : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Neither condominium list has an initializer, so the one its handler does not fill stays
        /// null; check for null before iterating.
        /// </summary>
        public List<DalriVex.risposte.CCondominio> Condomini { get; set; }
        public List<CCondominioMsg> condomini { get; set; }
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    public class CCondominioMsg
    {
        public string condominio_id { get; set; }
        public string codice_fiscale { get; set; }
        public string nome_condominio { get; set; }
        public bool attivo { get; set; }
        public bool archiviato { get; set; }
        public bool modificabile { get; set; }
        /// <summary>
        /// Address and info reuse the DalriVex.risposte types and start null.
        /// </summary>
        public DalriVex.risposte.CCondominioIndirizzo indirizzo { get; set; }
        public DalriVex.risposte.CCondominioInfo info { get; set; }
    }

    // Test, links pipe, launcher -> gestionale

    public class CMsgRicTest : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// A request with no fields; the test reply carries only an Esito.
        /// </summary>
        public CMsgRicTest() : base(TipoMessaggioEnum.Test) { }
    }

    public class CMsgResTest : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    /// <summary>Links pipe: start the gestionale installed at PercorsoGestionale (its executable).</summary>
    public class CMessaggioAvviaGestionale : CMessaggioNamedPipesBase
    {
        public CMessaggioAvviaGestionale() : base(TipoMessaggioEnum.AvvioGestionale) { }
        public string PercorsoGestionale { get; set; }
    }

    /// <summary>Launcher -> gestionale: an incoming call, with the records found for the caller (also as JSON in Dati).</summary>
    public class CMessaggioRicezioneChiamataVoip : CMessaggioNamedPipesBase
    {
        public CMessaggioRicezioneChiamataVoip() : base(TipoMessaggioEnum.RicezioneChiamataVoip) { }
        /// <summary>
        /// No initializer: Dettagli is null until the sender fills it, and once created its
        /// Anagrafiche list starts empty.
        /// </summary>
        public CDatiRicezioneChiamataVoip Dettagli { get; set; }
    }
}
