/*
 * Declares the tax-file messages of the pipe. Three requests each fix their Action in their
 * constructor. Three replies add nothing to a shared base, so each request has a reply type of its
 * own while all carry the same outcome object and positional text. The kind of file travels as
 * TipoFileFiscaleEnum, next to its path and tax year.
 */
using DalriNixCommon;

namespace MessaggiTrayGeco.Fiscali
{
    // Tax files (F24, CU, CS, 770, circulars): sending, state, CU totals. The replies carry the service's answer as
    // the gestionali's positional text ("00|tipo", "01|codice|messaggio", "02"/"03" rows).

    public enum TipoFileFiscaleEnum
    {
        /// <summary>
        /// The members after it take the implicit values 1 to 5 in order, so inserting one before
        /// ZIP_BACKUP renumbers every later member. A Tipo that is never set stays NON_DEFINITO.
        /// </summary>
        NON_DEFINITO = 0,
        CU,
        CS,
        TR_770,
        CIRCOLARE,
        ZIP_BACKUP,
    }

    public class CMessaggioRichiestaInvioFileFiscale : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaInvioFileFiscale() : base(TipoMessaggioEnum.InvioFileF24) { }
        public string PercorsoFile { get; set; }
        public TipoFileFiscaleEnum Tipo { get; set; }
        public int AnnoFiscale { get; set; }
    }

    public class CMessaggioRichiestaStatoFiscali : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Same three fields as the sending request, so a state request can be built from the data
        /// of a file already sent.
        /// </summary>
        public CMessaggioRichiestaStatoFiscali() : base(TipoMessaggioEnum.RichiestaStatoF24) { }
        public string PercorsoFile { get; set; }
        public TipoFileFiscaleEnum Tipo { get; set; }
        public int AnnoFiscale { get; set; }
    }

    public class CMessaggioRichiestaTotaliCU : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaTotaliCU() : base(TipoMessaggioEnum.RichiestaTotaliCU) { }
        public int AnnoFiscale { get; set; }
        public string CodiceFiscaleCondominio { get; set; }
        public string NomeCondominio { get; set; }
    }

    /// <summary>
    /// Esito starts as a new object, so a reply always has one unless it is replaced.
    /// </summary>
    public class CMessaggioRispostaFiscaleBase : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string RispostaFormatoTesto { get; set; }
    }

    public class CMessaggioRispostaInvioFileFiscale : CMessaggioRispostaFiscaleBase { }

    public class CMessaggioRispostaStatoFiscali : CMessaggioRispostaFiscaleBase { }

    public class CMessaggioRispostaTotaliCU : CMessaggioRispostaFiscaleBase { }
}
