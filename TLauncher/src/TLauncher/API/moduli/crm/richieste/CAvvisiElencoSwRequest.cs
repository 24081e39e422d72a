/*
 * Filters for a notice list request: a start date, a flag to list only highlighted notices, and a
 * content text filter.
 */
using System;

namespace TLauncher.API.moduli.crm.richieste;

public class CAvvisiElencoSwRequest
{
    public DateTime DataDal { get; set; }

    public bool SoloInEvidenza { get; set; }

    /// <summary>
    /// Starts as an empty string, so an unset filter is never null.
    /// </summary>
    public string FiltroTestoContenuto { get; set; } = "";
}
