/*
 * Condominium list reply from the CRM JSON API, with a status code, a contents text and the
 * condominium records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CRispostaJsonApiCrmCondomini : CResponseApiBase
{
    /// <summary>
    /// Mapped to the JSON key return, which is a C# keyword and cannot be used as the property
    /// name.
    /// </summary>
    [JsonProperty("return")]
    public int return_code { get; set; }

    public string contents { get; set; }

    public List<CCondominiDaCrm> condomini { get; set; }
}
