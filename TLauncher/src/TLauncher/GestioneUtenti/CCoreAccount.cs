using System.Text;

namespace TLauncher.GestioneUtenti
{
	/// <summary>The personal data of an account as the sign-in server keeps them.</summary>
	public class CCoreAccount
	{
		public string id { get; set; }
		public string username { get; set; }
		public string email { get; set; }
		public string nome { get; set; }
		public string cognome { get; set; }
		public string ragione_sociale { get; set; }
		public string telefono { get; set; }
		public bool attivo { get; set; }

		public static CCoreAccount Da(API.moduli.crm.risposte.CResUser pUtente) => pUtente == null ? new CCoreAccount() : new CCoreAccount
		{
			id = pUtente.id, username = pUtente.username ?? pUtente.mail, email = pUtente.email ?? pUtente.mail, nome = pUtente.nome,
			cognome = pUtente.cognome, ragione_sociale = pUtente.ragione_sociale, telefono = pUtente.telefono, attivo = pUtente.attivo,
		};
	}

	/// <summary>Text forms of the CRM's records for the launcher's windows.</summary>
	public static class DorretiaCodificaCrm
	{
		/// <summary>One "Label: value" line a field; fields without a value are left out.</summary>
		public static string CreaCodificaPerVisualizzazione(CCoreAccount pAccount)
		{
			if (pAccount == null) return "";
			var testo = new StringBuilder();
			void Riga(string etichetta, string valore) { if (!string.IsNullOrWhiteSpace(valore)) testo.AppendLine($"{etichetta}: {valore}"); }
			Riga("Id", pAccount.id);
			Riga("Utente", pAccount.username);
			Riga("Email", pAccount.email);
			Riga("Nome", pAccount.nome);
			Riga("Cognome", pAccount.cognome);
			Riga("Ragione sociale", pAccount.ragione_sociale);
			Riga("Telefono", pAccount.telefono);
			testo.Append("Attivo: ").Append(pAccount.attivo ? "sì" : "no");
			return testo.ToString();
		}
	}
}
