/*
 * User profile response with identity fields and both a mail and an email field. It also holds
 * personal or company names, tax and VAT numbers, the address, phone numbers, tokens and a role of
 * type EnumRuoloUtente. info is untyped, so its content is left to the reader.
 */
using TLauncher.API.responses;
using TLauncher.GestioneUtenti;

namespace TLauncher.API.moduli.crm.risposte;

public class CResUser : CResponseApiBase
{
    /// <summary>
    /// Held as a string, like CResCliente.id.
    /// </summary>
    public string id { get; set; }

    public string mail { get; set; }

    public string nome { get; set; }

    public object info { get; set; }

    public bool attivo { get; set; }

    public string username { get; set; }

    public string cognome { get; set; }

    public string ragione_sociale { get; set; }

    public string cf { get; set; }

    public string p_iva { get; set; }

    /// <summary>
    /// Separate from mail above, and nothing here keeps the two in step.
    /// </summary>
    public string email { get; set; }

    public string presso { get; set; }

    public string indirizzo { get; set; }

    public string civico { get; set; }

    public string comune { get; set; }

    public string cap { get; set; }

    public string provincia { get; set; }

    public string telefono { get; set; }

    public string cellulare { get; set; }

    public string access_token { get; set; }

    public string refresh_token { get; set; }

    public EnumRuoloUtente ruolo { get; set; }
}
