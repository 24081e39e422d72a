/*
 * Holds a registry record with its linked condominiums and renders it as text: a one-line label
 * for notifications, and a multi-line description from ToString.
 */
using System.Collections.Generic;

namespace TLauncher.Database;

public class CAnagraficaGeco
{
    public int id { get; set; }
    public string nome { get; set; }
    public string cognome { get; set; }
    public string ragione_sociale { get; set; }

    /// <summary>
    /// Picks one name: ragione_sociale; otherwise 'nome cognome' when both are set; otherwise
    /// whichever one exists. Condominiums are then added in parentheses: one or two are listed and
    /// three or more are counted, so three gives '(Associato a 3 condomini)'.
    /// </summary>
    public string GetTestoDaMostrateToast()
    {
        string lTeso = "";
        if (!string.IsNullOrEmpty(ragione_sociale))
        {
            lTeso += ragione_sociale;
        }
        else if (!string.IsNullOrEmpty(nome)
                && !string.IsNullOrEmpty(cognome))
        {
            lTeso += nome + " " + cognome;
        }
        else if (!string.IsNullOrEmpty(nome))
        {
            lTeso += nome;
        }
        else if (!string.IsNullOrEmpty(cognome))
        {
            lTeso += cognome;
        }

        if (condomini.Count > 0)
        {
            lTeso += " ";
            if (condomini.Count <= 2)
            {
                // The separator is ' ,', so condominiums X and Y give '(X ,Y)'.
                var lCondominiText = string.Join(" ,", condomini);
                lTeso += $"({lCondominiText})";
            }
            else
            {
                lTeso += $"(Associato a {condomini.Count} condomini)";
            }
        }

        return lTeso;
    }

    public override string ToString()
    {
        string text = "";
        if (!string.IsNullOrEmpty(nome))
        {
            text = text + nome + " ";
        }

        if (!string.IsNullOrEmpty(cognome))
        {
            text = text + cognome + " ";
        }

        // Skipped when it equals nome and cognome joined by a space, so the same name is not
        // printed twice.
        if (!string.IsNullOrEmpty(ragione_sociale)
            && ragione_sociale != nome + " " + cognome)
        {
            text = text + ragione_sociale + " ";
        }

        if (condomini.Count > 0)
        {
            text += "\n";
            if (condomini.Count <= 2)
            {
                var lCondominiText = string.Join(",", condomini);
                text += "Condomini: " + lCondominiText;
            }
            else
            {
                text += $"Associato a {condomini.Count} condomini";
            }
        }

        return text;
    }

    /// <summary>
    /// Starts as an empty list, so the Count checks work on a fresh record.
    /// </summary>
    public List<CCondominioGeco> condomini { get; set; } = new List<CCondominioGeco>();
}
