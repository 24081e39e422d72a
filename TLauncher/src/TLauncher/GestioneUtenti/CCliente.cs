/*
 * Client account data with tokens, licence credentials and a cached licence-services object;
 * ToString builds a display label from id and name.
 */
using System;
using DalriVex.risposte;
using TLauncher.Configurazione;
using TLauncher.Varie;

namespace TLauncher.GestioneUtenti
{
    public class CCliente
    {
        private string _access_token;
        private string _refresh_token;

        public CDatiLicenzeServizi licenzeServizi { get; set; } = new CDatiLicenzeServizi();

        public CCliente()
        {
            attivo = true;
            licenzeServizi = new CDatiLicenzeServizi();
        }

		public string id { get; set; }
		public string nome { get; set; }
		public int reseller_id { get; set; }
		public bool attivo { get; set; }
		public string brand { get; set; }
		public string access_token
		{
			get => _access_token;
			// In debug mode a null or empty token is reported on the console, but it is still
			// stored.
			set
			{
				_access_token = value;
				if(CContestoApplicazione.isDebugging && string.IsNullOrEmpty(value))
				{
					Console.WriteLine("Access token null!!");
				}
			}
		}
		public string refresh_token { get => _refresh_token; set => _refresh_token = value; }

		[JsonEncrypt]
		public string codiceLicenzaGeco { get; set; }

		[JsonEncrypt]
		public string passwordLicenzaGeco { get; set; }

		/// <summary>
		/// Excluded from Newtonsoft.Json serialization, so it is not saved with the rest of the
		/// client.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool MantieniAccesso { get; set; }

        /// <summary>
        /// Keeps the given object by reference and stamps its data_versione_cache with the local
        /// time, so the caller's instance changes too; a null argument throws.
        /// </summary>
        public void AggiornaCacheServizi(CDatiLicenzeServizi servizi)
        {
            licenzeServizi = servizi;
			licenzeServizi.data_versione_cache = DateTime.Now;
        }

        /// <summary>
        /// Examples: id "42" and nome "Rossi" give "42 - Rossi"; id "42" and nome null give "42 -
        /// N.D."; both null give "N.D.".
        /// </summary>
        public override string ToString()
		{
			string result = string.Empty;

			if(id != null) 
			{ 
				result += id; 
			}

            if (nome != null)
            {
                result += (string.IsNullOrEmpty(result) ? nome ?? "" : " - " + nome);
            }
            else
            {
                result += (!string.IsNullOrEmpty(result) ? " - N.D." : "N.D.");
            }

            return result;
        }


    }



}
