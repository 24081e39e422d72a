using MessaggiTrayGeco;

using DalriVex.richieste;

using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.API.moduli.crm
{
    /// <summary>
    /// CRM service calls; most take the customer user whose session authenticates the request.
    /// </summary>
    public interface IApiCrm
    {
        // OAuth
        public Task<CRisultatoApi<CResLogin>> Login(CReqLogin pLoginRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Exchanges the expired token together with the refresh token for a new token pair.
        /// </summary>
        public Task<CRisultatoApi<CAuthTokens>> DoRefreshToken(CUtente pUtente, String pTokenScaduto, string pRefreshToken);


        #region Aggiornamenti 

        /// <summary>
        /// Recupera la lista delle licenze attive per i servizi configurati
        /// Viene richiamato per reperire quali servizi abilitare sul cliente
        /// 
        /// il metodo viene utilizzato se la chiamata ai servizzi esterni non è riuscita
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pServizi"></param>
        /// <param name="pCondomini"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CResult<String>> GetServiziLicenza(CUtenteCliente pUtenteCliente,
                                                          bool pServizi,
                                                          bool pCondomini,
                                                          String pVersione,
                                                          CancellationToken pCancellationToken);

        /// <summary>
        /// Same lookup as GetServiziLicenza but for a single configured management program, with no
        /// version argument.
        /// </summary>
        public Task<CResult<String>> GetServiziLicenzaPerGestionale(CUtenteCliente pUtenteCliente,
                                                          CConfigurazioneGestionale pGestionale,
                                                          bool pServizi,
                                                          bool pCondomini,
                                                          CancellationToken pCancellationToken);

		/// <summary>
		/// Registra la postazione, nome computer, etc
		/// </summary>
		/// <param name="pUtenteCliente"></param>
		/// <param name="pRequest"></param>
		/// <param name="pCancellationToken"></param>
		/// <returns></returns>
		public Task<CResult<string>> RegistraPostazione(CUtenteCliente pUtenteCliente,
                                                        CRegistraPostazioneRequest pRequest,
                                                        CancellationToken pCancellationToken);

        /// <summary>
        /// The licence id comes after the cancellation token in this signature, which differs from
        /// the other methods.
        /// </summary>
        public Task<CResult<string>> GetDatiLicenzaPostazioni(CUtenteCliente pUtenteCliente,
                                                              CancellationToken pCancellationToken,
                                                              string licenzaId);

        /// <summary>
        /// Invio la lista di condomini al server per provvedere
        /// all'aggiornamento del database sulla scheda cliente
        /// </summary>
        /// <param name="pUtenteCliente"></param>
        /// <param name="pRequest"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CResult<String>> AggiornaCondomini(CUtenteCliente pUtenteCliente, 
                                                      CFileXmlCondominiRequest pRequest, 
                                                      CConfigurazioneGestionale pGestionale, 
                                                      CancellationToken pCancellationToken);
        /// <summary>
        /// Returns the raw response text, which the caller has to parse.
        /// </summary>
        public Task<CResult<string>> GetListinoMrDoc(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken);

		/// <summary>
		/// Like most CRM methods here, returns the response body as a string rather than a typed
		/// object.
		/// </summary>
		public Task<CResult<String>> GetElencoNotizieAvvisi(CUtenteCliente pUtenteCliente, CAvvisiElencoSwRequest pRequest, CancellationToken pCancellationToken);

		/// <summary>
		/// Returns the raw response text for the caller to parse.
		/// </summary>
		public Task<CResult<string>> GetCfErrati(CUtenteCliente pUtenteCliente, CancellationToken pCancellationToken);

        /// <summary>
        /// pIdWeb identifies the notice whose detail page URL is wanted.
        /// </summary>
        public Task<CResult<String>> GetUrlDettaglioNotiziaAvviso(CUtenteCliente pUtenteCliente, String pIdWeb, CancellationToken pCancellationToken);

        /// <summary>
        /// Sends the filled-in information request form for a notice.
        /// </summary>
        public Task<CResult<String>> AvvisiCompilaModuloRichiestaInfo(CUtenteCliente pUtenteCliente, CAvvisiInviaFileRequest pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Returns the URL of the information already filled in for a notice.
        /// </summary>
        public Task<CResult<String>> AvvisiGetUrlInfoCompilate(CUtenteCliente pUtenteCliente, CAvvisiRichiestaInfoRequest pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// The request type is fully qualified to tell it apart from a type of the same name in
        /// another imported namespace.
        /// </summary>
        public Task<CResult<bool>> RecuperoPassword(TLauncher.API.moduli.crm.richieste.CReqRecuperoPassword pRequest, CancellationToken pCancellationToken);

        /// <summary>The personal data of the account signed in with pAccessToken.</summary>
        public Task<CResult<CCoreAccount>> getAccount(string pLogin, string pAccessToken);

        #endregion

        #region TrayGeco

        /// <summary>
        /// Authenticates with the account (CUtente), not with the customer user like the
        /// Aggiornamenti methods.
        /// </summary>
        public Task<CResult<CResGetAnaCliCaronte>> GetAnaCli(CUtente pAccount, CMessaggioRichiestaAnaCliCaronte pRequest, CancellationToken pCancellationToken);

        /// <summary>
        /// Richiama l'API di CRM per la ricerca dei clienti di Caronte
        /// </summary>
        /// <param name="pAccount"></param>
        /// <param name="pCancellationToken"></param>
        /// <returns></returns>
        public Task<CResult<List<CResGetAnaCliCaronte>>> GetClientiCaronte(CUtente pAccount, CancellationToken pCancellationToken);

        /// <summary>
        /// Needs the licence code and password as well as the user session.
        /// </summary>
        public Task<CResult<List<DalriVex.risposte.CCondominio>>> GetCondomini(CUtenteCliente pUtenteCliente, CConfigurazioneGestionale pGestionale, String pCodiceLicenza, String pPasswordLicenza, CancellationToken pCancellationToken);

        #endregion
    }
}
