/*
 * Holds PostgreSQL connection parameters and builds connection strings, either for the named
 * database or for the postgres system database with the same credentials. It also offers a pair of
 * static helpers that encode and decode a code. They shift each character one place along a fixed
 * character list, optionally swapping hyphens with a substitute character.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TLauncher.Database;

public class CParametriConnessioneDB
{
    public string Server { get; set; }
    public string Database { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string Port { get; set; }
   
    public string getConnectionString()
    {
        // Pooling=false, so every connection opened with this string is a new physical connection
        // that closes on dispose.
        return $"Host={Server};Port={Port};Database={Database};Username={User};Password={Password};Pooling=false";
    }
    
    public string getConnectionStringForSystemDB()
    {
        return $"Host={Server};Port={Port};Database=postgres;Username={User};Password={Password};Pooling=false";
    }

    private static string CARATTERE_SOSTITUTIVO_TRE = ";";

    /// <summary>
    /// Inverse of CodificaCodice. Each character found in the list is replaced by the one before
    /// it, with index 0 wrapping to the last entry; characters not in the list, such as '-', are
    /// copied unchanged. With the flag set, the substitute character is turned back into '-' after
    /// the shift.
    /// </summary>
    public  static string DecodificaCodice(string vCodiceCodificato, bool vSostituisciTrattino)
    {
        var lListaCaratteri = new List<string>(SplitInList("i,O,a,n,H,J,u,N,Q,h,C,E,v,l,y,Y,o,Z,0,1,G,S,g,T,4,k,V,x,K,t,I,f,L,2,3,s,7,F,m,d,R,D,r,W,X,e,8,5,w,6,U,P,c,A,z,B,p,q,M,b,9,j", ","));

        var sb = new StringBuilder();
        for (var i = 0; i < vCodiceCodificato.Length; i++)
        {
            var sCarattere = vCodiceCodificato.Substring(i, 1);
            var nCarattere = lListaCaratteri.IndexOf(sCarattere);
            if (nCarattere >= 0)
            {
                nCarattere -= 1;
                if (nCarattere < 0)
                {
                    nCarattere += lListaCaratteri.Count;
                }

                sCarattere = lListaCaratteri[nCarattere];
            }

            sb.Append(sCarattere);
        }

        if (vSostituisciTrattino)
        {
            sb.Replace(CARATTERE_SOSTITUTIVO_TRE, "-");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Each listed character moves one place forward, the last entry wrapping to index 0.
    /// DecodificaCodice(CodificaCodice(s, f), f) returns s whenever f is false, or s does not
    /// already contain the substitute character.
    /// </summary>
    public static string CodificaCodice(string vCodiceDaCodificare, bool vSostituisciTrattino)
    {
        var lListaCaratteri = new List<string>(SplitInList("i,O,a,n,H,J,u,N,Q,h,C,E,v,l,y,Y,o,Z,0,1,G,S,g,T,4,k,V,x,K,t,I,f,L,2,3,s,7,F,m,d,R,D,r,W,X,e,8,5,w,6,U,P,c,A,z,B,p,q,M,b,9,j", ","));
        var csb = new StringBuilder();
        for (var i = 0; i < vCodiceDaCodificare.Length; i++)
        {
            var C = vCodiceDaCodificare.Substring(i, 1);
            var p = lListaCaratteri.IndexOf(C);
            if (p >= 0)
            {
                p++;
                if (p >= lListaCaratteri.Count)
                {
                    p -= lListaCaratteri.Count;
                }

                C = lListaCaratteri[p];
            }

            csb.Append(C);
        }

        if (vSostituisciTrattino == true)
        {
            csb.Replace("-", CARATTERE_SOSTITUTIVO_TRE);
        }

        return csb.ToString();
    }

    /// <summary>
    /// Splits on every character of separator, keeping empty entries.
    /// </summary>
    static List<string> SplitInList(string text, string separator)
    {
        return text.Split(separator.ToCharArray()).ToList();
    }

    /// <summary>
    /// Describes the target without user or password.
    /// </summary>
    public override string ToString()
    {
        return $"archivio '{Database}' sul server '{Server}:{Port}'";
    }

    public string DescrizioneCompatta()
    {
        return $"'{Database}' '{Server}:{Port}'";
    }
}
