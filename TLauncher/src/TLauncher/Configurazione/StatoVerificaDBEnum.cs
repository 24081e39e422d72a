namespace TLauncher.Configurazione
{
	/// <summary>
	/// Stato del test di creazione connessione al DB
	/// </summary>
	public enum StatoVerificaDBEnum
	{
		/// <summary>
		/// NonDefinito is 0, so an unset status means not yet checked.
		/// </summary>
		NonDefinito						= 0,
		/// <summary>The archive answers and holds data.</summary>
		Ok								= 1,
		aggiornato						= Ok,
		NonConfigurato					= 10,
		NonRaggiungibile				= 20,
		Inesistente						= 30,
		Vuoto							= 40,
		MancanoDatiLicenza				= 50,
		AccessoNonAutorizzato			= 60,
	}
}
