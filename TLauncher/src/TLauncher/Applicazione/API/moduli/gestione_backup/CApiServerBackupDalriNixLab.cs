/*
 * Calls the backup scripts on the CRM API server to upload a backup file, list the stored backups
 * and delete one, and turns each reply into a tray response message. Each method creates a fresh
 * client with CreaIstanzaApi and sends the license code and password as parameters. Upload and
 * delete both target managebck.php and also send the PC name and the user login. Every reply is
 * plain text split on '|', and a reply with fewer than three fields is rejected as invalid. Upload
 * and delete read field 0 as a status code, where "00" means success.
 */
using TLauncher.API;
using TLauncher.API.moduli.gestione_backup;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using TLauncher.Varie;

namespace TLauncher.Applicazione.API.moduli.gestione_backup
{
    /// <summary>
    /// Api server dedicata alla gestione API del modulo Gestione Backup
    /// </summary>
    public class CApiServerBackupDalriNixLab : CApiServer, IApiBackup
    {
        /// <summary>
        /// Uses the environment's CRM API URL as the base address and passes empty strings for the
        /// other three base arguments.
        /// </summary>
        public CApiServerBackupDalriNixLab() : base(TLauncher.CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiCrm, "", "", "")
        {
        }

        public async Task<global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaInviaBackup> InvioFile(CUtenteCliente pUtenteCliente, global::MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaInviaBackup pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS api = this.CreaIstanzaApi();
            // Raises the timeout to 3600 seconds (one hour) for large backup uploads; the change
            // affects only this call, because each call builds its own client.
            api.TimeoutInSeconds = 3600;

            var codiceCliente = pUtenteCliente.cliente.codiceLicenzaGeco;
            var passwordCliente = pUtenteCliente.cliente.passwordLicenzaGeco;

            api.AddParameter("cod_cliente", codiceCliente);
            api.AddParameter("password", passwordCliente);
            api.AddParameter("pcname", CUtilityOsHwInfo.GetNomePC());
            api.AddParameter("utentegeco", pUtenteCliente.utente.Login);

            // The parameter is sent only when the request names a file; when the name is null or
            // empty it is left out.
            if (!string.IsNullOrEmpty(pRequest.FileDaEliminare))
            {
                api.AddParameter("file_da_eliminare", pRequest.FileDaEliminare);
            }

            var risposta = await api.EseguiApiUploadFile("servizi/backup/script/managebck.php", RestSharp.Method.Post, pRequest.PercorsoFileBackup, pCancellationToken);

            var msgRisposta = new global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaInviaBackup();

            // On a transport failure the error outcome is kept, but parsing still runs when Data
            // is not null and can replace that outcome with the one read from the reply.
            if (risposta.Failure)
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, risposta.GetMessage());
                if (risposta.Data == null)
                    return msgRisposta;
            }
            else
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Ok, "Risposta api ok.");
            }

            // Controllo formato risposta
            string[] parti = risposta.Data.Split('|');
            // A reply such as "00|abc" has only two fields, so it is rejected even though its code
            // means success.
            if (parti.Length <= 2)
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, "Risposta api non valida.");
                return msgRisposta;
            }
            // For example, "00|42|ok" gives Ok with IdBackup "42", while "05|x|quota superata"
            // gives an error whose message is the third field.
            if (parti[0] == "00")
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Ok, "File di backup inviato correttamente");
                msgRisposta.IdBackup = parti[1];
            }
            else
            {
                string messaggioErrore = parti.Length >= 3 ? parti[2] : "Errore generico durante l'invio del file di backup";
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, messaggioErrore);
            }

            return msgRisposta;
        }

        /// <summary>
        /// Lists backups with a GET that sends only the code and password. The reply is read as
        /// field 1 = the maximum number of backups kept, field 2 = the number present, and fields 3
        /// onward = file names; field 0 is not checked. For example, "00|5|2|a.zip|b.zip|" gives 5,
        /// 2 and the files a.zip and b.zip.
        /// </summary>
        public async Task<global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaElencoFiles> ElencoFiles(CUtenteCliente pUtenteCliente, global::MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaElencoFiles pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS api = this.CreaIstanzaApi();
            api.AddParameter("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
            api.AddParameter("password", pUtenteCliente.cliente.passwordLicenzaGeco);

            var r = await api.EseguiApiConParametri("servizi/backup/script/elenco_file.php", RestSharp.Method.Get, pCancellationToken);
            var risposta = new global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaElencoFiles();

            // Copies the client's outcome; on error it returns before any parsing.
            risposta.Esito = r.Esito;
            if (risposta.Esito.IsErrore)
            {
                return risposta;
            }

            // Controllo formato risposta
            var parti = r.Content.Split('|');
            if (parti.Length <= 2)
            {
                risposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, "Risposta api non valida.");
                return risposta;
            }

            // Convert.ToInt32 throws FormatException on a non-numeric field, and nothing here
            // catches it, so the exception reaches the caller.
            risposta.MaxFilesBackupConservati = Convert.ToInt32( parti[1] );
            risposta.NumFilesBackupPresenti = Convert.ToInt32(parti[2]);

            for( int i = 3; i < parti.Length; i++)
            {
                // Skips the empty entries produced by a trailing '|' or by two separators in a
                // row.
                if (!string.IsNullOrEmpty(parti[i]))
                    risposta.ElencoFiles.Add(parti[i]);
            }

            return risposta;
        }

        /// <summary>
        /// Deletes a backup with a POST to the same script used for upload, with no file attached
        /// and file_da_eliminare always set.
        /// </summary>
        public async Task<global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaEliminaBackup> EliminaFile(CUtenteCliente pUtenteCliente, global::MessaggiTrayGeco.GestioneBackup.CMessaggioRichiestaEliminaBackup pRequest, CancellationToken pCancellationToken)
        {
            CApiClientRS api = this.CreaIstanzaApi();

            var codiceCliente = pUtenteCliente.cliente.codiceLicenzaGeco;
            var passwordCliente = pUtenteCliente.cliente.passwordLicenzaGeco;

            api.AddParameter("cod_cliente", codiceCliente);
            api.AddParameter("password", passwordCliente);
            api.AddParameter("pcname", CUtilityOsHwInfo.GetNomePC());
            api.AddParameter("utentegeco", pUtenteCliente.utente.Login);
            api.AddParameter("file_da_eliminare", pRequest.FileDaEliminare);

            var risposta = await api.EseguiApiConParametri("servizi/backup/script/managebck.php", RestSharp.Method.Post, pCancellationToken);

            var msgRisposta = new global::MessaggiTrayGeco.GestioneBackup.CMessaggioRispostaEliminaBackup();

            if (risposta.Failure)
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, risposta.GetMessage());
            }
            else
            {
                msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Ok, "Risposta api ok.");
            }

            // Controllo formato risposta
            string[] parti = risposta.Content?.Split('|');
            // An empty or null reply skips parsing, so the outcome reflects only the transport
            // result.
            if( !string.IsNullOrEmpty(risposta.Content) )
            {
                if (parti.Length <= 2)
                {
                    msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, "Risposta api non valida.");
                    return msgRisposta;
                }
                // Any code other than "00" becomes an error whose message is the third field.
                if (parti[0] != "00")
                {
                    msgRisposta.Esito = new DalriNixCommon.CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.Errore, parti[2]);
                }
            }
            return msgRisposta;
        }
    }
}
