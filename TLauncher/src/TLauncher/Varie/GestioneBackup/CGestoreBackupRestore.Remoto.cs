/*
 * Sends a backup file made by pg_dump to the backup server and turns the server's reply into an
 * outcome that carries the server's id for the backup. InviaBackupRemoto sets the ref task that
 * InviaBackupRemotoAsync in the main file awaits. InviaAlServerBackupAsync checks that a remote
 * backup is possible, pairs the active account with the gestionale's customer, asks the server for
 * its file list, then uploads the file.
 */
using MessaggiTrayGeco.GestioneBackup;
using TLauncher.Applicazione.API;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using DalriNixCommon;

namespace TLauncher.Varie.GestioneBackup
{
    /// <summary>
    /// Remote backups: the file made by pg_dump is sent to the backup server (IApiBackup) in the name
    /// of the gestionale's customer. When the server already keeps as many files as it allows, the
    /// oldest goes with the upload to be deleted.
    /// </summary>
    public partial class CGestoreBackupRestore
    {
        partial void InviaBackupRemoto(CConfigurazioneGestionale pGestionale, string pFileBackup, ref Task<CEsitoOperazione<string>> pInvio)
        {
            pInvio = InviaAlServerBackupAsync(pGestionale, pFileBackup);
        }

        private static async Task<CEsitoOperazione<string>> InviaAlServerBackupAsync(CConfigurazioneGestionale pGestionale, string pFileBackup)
        {
            var disponibile = IsBackupRemotoDisponibile(pGestionale);
            if (!disponibile.IsOk)
                return CEsitoOperazione<string>.CreaEsitoErrore(disponibile.descrizione);
            var utenteCliente = new CUtenteCliente
            {
                utente = CContestoApplicazione.GetInstance().Configurazione.GestioneUtenti.AccountAttivo,
                cliente = disponibile.datoAggiuntivo as GestioneUtenti.CCliente,
            };
            var api = CApiServerFactory.getBackupApiHelper();

            string fileDaEliminare = null;
            var elenco = await api.ElencoFiles(utenteCliente, new CMessaggioRichiestaElencoFiles(), CancellationToken.None);
            // The ordinally smallest name is sent for deletion only when the server is full: with
            // MaxFilesBackupConservati 5 and NumFilesBackupPresenti 5, one name goes with the
            // upload. A failed or missing listing, or a maximum of 0, deletes nothing, and the
            // upload still runs.
            if (elenco?.Esito != null && !elenco.Esito.IsErrore && elenco.MaxFilesBackupConservati > 0 && elenco.NumFilesBackupPresenti >= elenco.MaxFilesBackupConservati)
                fileDaEliminare = elenco.ElencoFiles.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();

            var risposta = await api.InvioFile(utenteCliente, new CMessaggioRichiestaInviaBackup { PercorsoFileBackup = pFileBackup, FileDaEliminare = fileDaEliminare }, CancellationToken.None);
            // A missing reply or outcome counts as a failure, with a fixed text.
            if (risposta?.Esito == null || !risposta.Esito.IsOk)
                return CEsitoOperazione<string>.CreaEsitoErrore(risposta?.Esito?.descrizione ?? "nessuna risposta dal server dei backup");
            return CEsitoOperazione<string>.CreaEsitoOK(risposta.IdBackup);
        }
    }
}
