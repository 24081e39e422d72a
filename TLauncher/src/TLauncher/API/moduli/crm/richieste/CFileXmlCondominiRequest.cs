/*
 * Request with the path of a condominium XML file and an update flag that stays true unless a
 * caller sets it.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CFileXmlCondominiRequest
{
    public string PercorsoFile { get; set; }

    public bool Aggiorna { get; set; } = true;
}
