using MessaggiTrayGeco.ClassiDati;

namespace MessaggiTrayGeco.Varie
{
    /// <summary>Asks the CRM for the page where the notice's info is filled in for the file PercorsoFile; the launcher opens it in the browser.</summary>
    public class CMessaggioRichiestaAvvisiInviaFile : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaAvvisiInviaFile() : base(TipoMessaggioEnum.RichiestaPrivacyCompilaInfoAvviso) { }
        public string PercorsoFile { get; set; }
    }

    public class CMessaggioRichiestaAvvisoUrlDettaglio : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaAvvisoUrlDettaglio() : base(TipoMessaggioEnum.RichiestaAvvisiDettaglio) { }
        public string IdWeb { get; set; }
    }

    public class CMessaggioRispostaAvvisoUrlDettaglio : CMessaggioNamedPipesBase
    {
        public string url { get; set; }
    }

    /// <summary>Sends the condominiums' XML file to the CRM (Aggiorna: update the ones already there).</summary>
    public class CMessaggioRichiestaFileXmlCondomini : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaFileXmlCondomini() : base(TipoMessaggioEnum.RichiestaXmlCondomini) { }
        public string PercorsoFile { get; set; }
        public bool Aggiorna { get; set; } = true;
    }

    public class CMessaggioRichiestaDownloadFatture : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDownloadFatture() : base(TipoMessaggioEnum.RichiestaDownloadFatture) { }
        public List<string> ListaIdFatture { get; set; } = new List<string>();
        public bool DecodificaP7m { get; set; }
        public string NomeFileZip { get; set; }
    }

    public class CMessaggioRispostaDownloadFatture : CMessaggioNamedPipesBase
    {
        public string NomeFileZip { get; set; }
    }

    /// <summary>DURC of the suppliers with the given tax codes.</summary>
    public class CMessaggioRichiestaDurc : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDurc() : base(TipoMessaggioEnum.RichiestaDurc) { }
        public string applicativo { get; set; }
        public List<string> cod_fiscale { get; set; } = new List<string>();
    }

    public class CMessaggioRispostaDurc : CMessaggioNamedPipesBase
    {
        public CRispostaDurcAPI RispostaDurc { get; set; }
    }
}
