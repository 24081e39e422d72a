/*
 * Request that carries only the path of the privacy data file.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CInviaDatiPrivacyRequest
{
    public string PercorsoFile { get; set; }
}
