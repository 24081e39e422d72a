/*
 * Backup calls for a client user: send a file, delete a file and list files. Each call returns its
 * reply message type directly, with no CResult wrapper around it.
 */
using MessaggiTrayGeco.GestioneBackup;

using TLauncher.GestioneAccount;

namespace TLauncher.API.moduli.gestione_backup
{
    public interface IApiBackup
    {
        public Task<CMessaggioRispostaInviaBackup> InvioFile(CUtenteCliente pUtenteCliente, CMessaggioRichiestaInviaBackup pRequest, CancellationToken pCancellationToken);
        public Task<CMessaggioRispostaEliminaBackup> EliminaFile(CUtenteCliente pUtenteCliente, CMessaggioRichiestaEliminaBackup pRequest, CancellationToken pCancellationToken);
        public Task<CMessaggioRispostaElencoFiles> ElencoFiles(CUtenteCliente pUtenteCliente, CMessaggioRichiestaElencoFiles pRequest, CancellationToken pCancellationToken);

    }
}
