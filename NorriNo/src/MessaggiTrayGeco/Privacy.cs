using DalriNixCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MessaggiTrayGeco.Privacy
{
    /// <summary>Uploads the privacy file at PercorsoFile.</summary>
    public class CMessaggioRichiestaUploadDatiPrivacy : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaUploadDatiPrivacy() : base(TipoMessaggioEnum.RichiestaUploadDatiPrivacy) { }
        public string PercorsoFile { get; set; }
    }

    public class CMessaggioRispostaUploadDatiPrivacy : CMessaggioNamedPipesBase
    {
        public string RispostaUploadDatiPrivacy { get; set; }
    }

    /// <summary>Second form: the privacy data of each condominium, sent on to the privacy service one by one.</summary>
    public class CMsgReqInviaDatiPrivacy : CMessaggioNamedPipesBase
    {
        public CMsgReqInviaDatiPrivacy() : base(TipoMessaggioEnum.RichiestaUploadDatiPrivacyV2) { }
        public List<CDatiPrivacyCondominio> Condomini { get; set; } = new List<CDatiPrivacyCondominio>();
    }

    /// <summary>A condominium's privacy data: its tax code, and whatever other fields the gestionale sends, passed on unchanged.</summary>
    public class CDatiPrivacyCondominio
    {
        public string codiceFiscale { get; set; }
        [JsonExtensionData]
        public IDictionary<string, JToken> AltriDati { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>Esito has one sub-outcome per condominium (identified by its tax code).</summary>
    public class CMsgResInviaDatiPrivacy : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }
}
