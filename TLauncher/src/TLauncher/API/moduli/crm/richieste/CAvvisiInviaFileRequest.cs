/*
 * Request that carries a single file path for a notice file upload.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CAvvisiInviaFileRequest
{
    public string PercorsoFile { get; set; }
}
