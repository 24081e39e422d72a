/*
 * Searches client records by phone number in a PostgreSQL database, and opens a client's profile
 * page in the default browser. The connection string is built in code, and each search opens and
 * disposes its own connection.
 */
using Npgsql;
using System.Collections.Generic;
using ZenveRo.varie;

namespace TLauncher.Database
{
    public class CDatabaseCrm
    {
        
        private static string getConnectionString()
        {
          
          return "Host=192.168.0.101;" +
               "Port=5432;" +
               "Database=servizicrm;" +
               "User ID=postgres;" +
               "Password=<password>;";
        }

        static void ApriPaginaCrm(CClienteCrm pCliente)
        {
            var url = $"https://servizi.fornitore.example/amministrazione/profilocliente.php?idcliente={pCliente.id}";     
            // UseShellExecute must be true for Process.Start to hand a URL to the default browser
            // on .NET Core and later.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        
        /// <summary>
        /// Calls the database function ricerca_anagrafica_per_numero_telefono with the number bound
        /// as a parameter, and maps each row by column position. Column 0 is read as a non-null
        /// integer id; columns 1 to 3 are nome, cognome and ragione_sociale, with NULL becoming
        /// null. No match gives an empty list.
        /// </summary>
        private static List<CClienteCrm> CercaClienteCrmDaDB(string pNumeroTelefono)
        {
            var lClientiCrm = new List<CClienteCrm>();
            
            using (var conn = new NpgsqlConnection(getConnectionString()))
            {
                conn.Open();
                using (var command =
                       new NpgsqlCommand("SELECT * FROM public.ricerca_anagrafica_per_numero_telefono(@value);", conn))
                {
                    command.Parameters.AddWithValue("value", pNumeroTelefono);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var lClienteCrm = new CClienteCrm
                            {
                                id = reader.GetInt32(0), 
                                nome = reader.IsDBNull(1) ? null : reader.GetString(1),
                                cognome = reader.IsDBNull(2) ? null : reader.GetString(2),
                                ragione_sociale = reader.IsDBNull(3) ? null : reader.GetString(3)
                            };
                            lClientiCrm.Add(lClienteCrm);
                        }
                    }
                }
            }
            
            return lClientiCrm;
        }
    }
}
