/*
 * Plain data holder for a licence registry record. It holds bookkeeping fields (guid, separate
 * update date and time, position), the holder's name, tax codes and birth data, customer and
 * online control codes, and texts for page header, footer and privacy notice; it has no behaviour.
 */
using System;

namespace TLauncher.Database;

public class CAnagraficaLicenze
{
    public int id { get; set; }
    public string master_guid { get; set; }
    public DateTime data_agg { get; set; }
    public DateTime time_agg { get; set; }
    public string sysutils { get; set; }
    public string sys_long_desc { get; set; }
    public string sys_short_desc { get; set; }
    public int posizione { get; set; }
    /// <summary>
    /// Nullable, like id_sesso and data_nascita, so these values can be absent.
    /// </summary>
    public int? id_titolo { get; set; }
    public string ragione_sociale { get; set; }
    public string nome { get; set; }
    public string cognome { get; set; }
    public string cf { get; set; }
    public string piva { get; set; }
    public int? id_sesso { get; set; }
    public DateTime? data_nascita { get; set; }
    public string luogo_nascita { get; set; }
    public string provincia_nascita { get; set; }
    public string codice_cliente { get; set; }
    public string codice_controllo_online { get; set; }
    public string note_fondo_pagina { get; set; }
    public string note_intestazione { get; set; }
    public string dicitura_informativa_privacy { get; set; }
    public string usa_luogo_stampa { get; set; }
}
