/*
 * Condominium record as the CRM returns it: id, tax code and VAT number, name, address parts,
 * coordinates and status.
 */
namespace TLauncher.API.moduli.crm.risposte;

public class CCondominiDaCrm
{
    public int idcondominio { get; set; }

    public string cf { get; set; }

    public string piva { get; set; }

    public string nome { get; set; }

    public string indirizzo { get; set; }

    public string civico { get; set; }

    public string cap { get; set; }

    public string localita { get; set; }

    public string comune { get; set; }

    public string provincia { get; set; }

    public string presso { get; set; }

    /// <summary>
    /// Latitude and longitude are kept as strings, not as parsed numbers.
    /// </summary>
    public string lat { get; set; }

    public string lng { get; set; }

    /// <summary>
    /// The flags attivo and archiviato are integers here. By contrast, modificabile is a boolean
    /// that stays true unless it is set.
    /// </summary>
    public int attivo { get; set; }

    public int archiviato { get; set; }

    public bool modificabile { get; set; } = true;
}
