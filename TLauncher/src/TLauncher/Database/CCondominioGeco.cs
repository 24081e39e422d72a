/*
 * Holds a condominium's id and name; ToString returns the name, or an empty string when it is
 * null.
 */
namespace TLauncher.Database;

public class CCondominioGeco
{
    public int id { get; set; }
    public string nome { get; set; }
    public override string ToString()
    {
       return nome ?? "";
    }
}
