/*
 * Licence workstation summary that ConvertiFormatoGestionale renders as line-based text. The text
 * is a 00 line, then a 01 line with the condominium count, workstation count and description, then
 * one line per CPostazione. Every line ends with the platform newline.
 */
using System;
using System.Collections.Generic;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.crm.risposte;

public class CResGetDatiLicPostazioni : CResponseApiBase
{
    public int numero_condomini { get; set; }

    public int numero_postazioni { get; set; }

    public string descrizione { get; set; }

    /// <summary>
    /// Starts as an empty list, so the loop below runs zero times when no workstations are added.
    /// </summary>
    public List<CPostazione> postazioni { get; set; } = new List<CPostazione>();

    public static readonly string _separatore = "|";
    public static readonly string _terminatore = Environment.NewLine;

    public string ConvertiFormatoGestionale()
    {
        string text = "";
        try
        {
            text += "00" + _terminatore;
            text += $"01{_separatore}{numero_condomini}{_separatore}{numero_postazioni}{_separatore}{descrizione}{_terminatore}";
            foreach (CPostazione postazione in postazioni)
            {
                text = text + postazione.ConvertiFormatoGestionale() + _terminatore;
            }
        }
        catch (Exception)
        {
            // Any exception discards the partial text and returns only Errore, so callers must
            // check for that word.
            text = "Errore";
        }
        return text;
    }
}
