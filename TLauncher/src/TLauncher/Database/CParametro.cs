/*
 * Plain data holder for a parameter record: bookkeeping fields, group and subgroup, description,
 * and the class, object and property names it targets. The value is held in one of several typed
 * fields (number, string, boolean, time, date, path), alongside a default, an active flag and a
 * machine name.
 */
using System;

namespace TLauncher.Database;

public class CParametro
{
    public int id { get; set; }
    public string master_guid { get; set; }
    public DateTime data_agg { get; set; }
    public DateTime time_agg { get; set; }
    public string sysutils { get; set; }
    public string sys_long_desc { get; set; }
    public string sys_short_desc { get; set; }
    public int posizione { get; set; }
    public string id_oggetto_padre { get; set; }
    public string gruppo { get; set; }
    public string sotto_gruppo { get; set; }
    public string descrizione { get; set; }
    public string nome_classe { get; set; }
    public string nome_padre_oggetto { get; set; }
    public string nome_oggetto { get; set; }
    public string nome_proprieta { get; set; }
    public double? valore_numerico { get; set; }
    public string valore_stringa { get; set; }
    public string predefinito { get; set; }
    /// <summary>
    /// Kept as a string rather than bool, as is attivo.
    /// </summary>
    public string valore_booleano { get; set; }
    public DateTime? valore_ora { get; set; }
    public DateTime? valore_data { get; set; }
    public string valore_path { get; set; }
    public string attivo { get; set; }
    public string nome_macchina { get; set; }
}
