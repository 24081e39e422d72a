/*
 * Two password recovery requests that differ only in their key name, mail in one and email in the
 * other.
 */
namespace TLauncher.API.moduli.crm.richieste;

public class CReqRecuperoPassword
{
    public string mail { get; set; }
}

public class CReqRecuperoPasswordDalriNixLab
{
    public string email { get; set; }
}
