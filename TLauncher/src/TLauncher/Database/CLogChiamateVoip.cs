/*
 * One VoIP call log entry: call type and time, caller number, an optional registry id with the
 * matched names, and the receiving client's id, OS user, PC name, IP address and extension.
 */
using System;
using ZenveRo;

namespace TLauncher.Database;

public class CLogChiamateVoip
{
    public int id { get; set; }
    public EnumTipoChiamataVoip tipo { get; set; }
    public DateTime data_ora { get; set; }

    public string numero_chiamante { get; set; }
    public int? id_anagrafica { get; set; }
    public string nome { get; set; }
    public string cognome { get; set; }
    public string ragione_sociale { get; set; }
    public string id_client { get; set; }
    public string os_user { get; set; }
    public string pc_name { get; set; }
    public string ip_receiver { get; set; }
    public string interno { get; set; }
}
