/*
 * Request that carries only a file name for a notice information query.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CAvvisiRichiestaInfoRequest
{
    public string filename { get; set; }
}
