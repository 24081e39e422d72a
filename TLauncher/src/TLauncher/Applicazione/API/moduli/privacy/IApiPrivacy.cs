/*
 * Privacy data calls. The interface has no access modifier, so it is internal to its assembly.
 */
using System;
using System.Threading.Tasks;
using MessaggiTrayGeco;
using MessaggiTrayGeco.Privacy;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.Applicazione.API.moduli.privacy
{
    interface IApiPrivacy
    {
		public Task<CResult<String>> InviaDatiPrivacy(CUtenteCliente pUtenteCliente, CInviaDatiPrivacyRequest pRequest, CancellationToken pCancellationToken);

		/// <summary>
		/// Unlike InviaDatiPrivacy, this call takes a message request and returns a message reply
		/// instead of CResult&lt;String&gt;.
		/// </summary>
		public Task<CMsgResInviaDatiPrivacy> InviaDatiPrivacyNew(CUtenteCliente pUtenteCliente, CMsgReqInviaDatiPrivacy pRequest, CancellationToken pCancellationToken);
	}
}
