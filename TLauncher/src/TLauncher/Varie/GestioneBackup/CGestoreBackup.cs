/*
 * Runs a database backup for a management configuration and records where the file was written.
 * EffettuaBackup reads the connection parameters and, when no folder was given, asks for the
 * destination with a save dialog. It then passes the full path to doBackupAsync. That method calls
 * BackupPostgreSQL either inside a progress window, when a form was passed to the constructor, or
 * directly. The dialog may overwrite the path and file-name fields, so Percorso and NomeFileBackup
 * reflect the user's choice after the call. NomeFileBackupOutput is set only after a successful
 * backup, from the data the backup call returns.
 */
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.varie;
using DalriNixCommon;
using DalriVex;

namespace TLauncher.Varie.GestioneBackup
{
    public class CGestoreBackup
    {
        private CContestoApplicazione App => CContestoApplicazione.GetInstance();
        private CConfigurazioneGestionale _gestionale;
        private String _percorso;
        private String _nomeFileBackup;
        private String _nomeFileBackupOutput;
        /// <summary>
        /// Optional owner for the progress window; when null the backup runs with no progress UI.
        /// </summary>
        private Form? _formRef;
        public String Percorso => _percorso;
        public String NomeFileBackup => _nomeFileBackup;
        public String NomeFileBackupOutput => _nomeFileBackupOutput;
        public CGestoreBackup(CConfigurazioneGestionale pGestionale, String pPercorso, String pNomeFileBackup, Form? pForm = null)
        {
            this._gestionale = pGestionale;
            this._percorso = pPercorso;
            this._nomeFileBackup = pNomeFileBackup;
            _formRef = pForm;
        }
        /// <summary>
        /// Both branches turn the backup result into an outcome the same way: a failure becomes an
        /// error carrying the result's message, a success becomes OK, and in both cases the
        /// result's Data goes into datoAggiuntivo, which EffettuaBackup reads as the output file
        /// name.
        /// </summary>
        private async Task<DalriNixCommon.CEsitoOperazione> doBackupAsync(CDatabase db, String nomeFileBackupCompleto)
        {
            var esito = new DalriNixCommon.CEsitoOperazione();
            if (_formRef != null)
            {
                // With an owner form the backup runs inside the lambda given to
                // FrmProgress.MostraForm, and the outcome that lambda returns replaces the initial
                // one.
                esito = await FrmProgress.MostraForm("", "Backup dell'archivio...", _formRef, async () =>
                {
                    var esito = new DalriNixCommon.CEsitoOperazione();
                    var result = await db.BackupPostgreSQL(_gestionale, nomeFileBackupCompleto, false);
                    if (result.Failure == true)
                    {
                        esito = CEsitoOperazione.CreaEsitoErrore(result.GetMessage());
                        esito.datoAggiuntivo = result.Data;
                    }
                    else
                    {
                        esito = CEsitoOperazione.CreaEsitoOK(true);
                        esito.datoAggiuntivo = result.Data;
                    }
                    return esito;
                });
            }
            else
            {
                var result = await db.BackupPostgreSQL(_gestionale, nomeFileBackupCompleto, false);
                if (result.Failure == true)
                {
                    esito = CEsitoOperazione.CreaEsitoErrore(result.GetMessage());
                    esito.datoAggiuntivo = result.Data;
                }
                else
                {
                    esito = CEsitoOperazione.CreaEsitoOK(true);
                    esito.datoAggiuntivo = result.Data;
                }
            }
            return esito;
        }

        public async Task<CResult<Boolean>> EffettuaBackup()
        {
            try
            {
                // Without connection parameters no CDatabase can be built, so the method fails
                // before any dialog appears.
                var resParametri = _gestionale.GetParametriConnessioneDB();
                if (resParametri.Failure == true) return new CErrorResult<bool>($"Errore: impossibile ottenere i parametri di connessione al database per il gestionale {_gestionale}");
                var db = new Database.CDatabase(resParametri.Data.getConnectionString());

                // Only an empty folder triggers the dialog; a folder given in the constructor with
                // an empty file name skips it and then fails the check below.
                if (String.IsNullOrEmpty(_percorso))
                {
                    // convenzionalmente un file di backup porta estensione pgbak
                    var tDialog = new Thread(() =>
                    {
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "File di backup (*.pgbak)|*.pgbak";
                            saveFileDialog.Title = $"Salva il backup dell'archivio '{_gestionale.ParametriDB.Database}'";
                            // Suggested name is the database name, an underscore, the current time
                            // as yyyyMMdd_HHmm and the .pgbak extension.
                            saveFileDialog.FileName = $"{_gestionale.ParametriDB.Database}_{DateTime.Now.Formatta("yyyyMMdd_HHmm")}.pgbak";
                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                // Choosing C:\bk\x.pgbak sets _percorso to C:\bk and
                                // _nomeFileBackup to x.pgbak; cancelling leaves both unchanged.
                                _percorso = Path.GetDirectoryName(saveFileDialog.FileName);
                                _nomeFileBackup = Path.GetFileName(saveFileDialog.FileName);
                            }
                        }
                    });
                    // SaveFileDialog needs a single-threaded apartment, so it runs on its own STA
                    // thread; Join blocks the caller until the dialog closes, and only after that
                    // are the fields it sets read.
                    tDialog.SetApartmentState(ApartmentState.STA);
                    tDialog.Start();
                    tDialog.Join();
                }
                // Also reached when the dialog was cancelled, because _percorso is then still
                // empty.
                if (String.IsNullOrEmpty(_percorso) || String.IsNullOrEmpty(_nomeFileBackup))
                {
                    return new CErrorResult<bool>($"Errore: non indicato percorso dove creare backup");
                }
                var nomeFileBackupCompleto = Path.Combine(_percorso, _nomeFileBackup);

                var esito = await doBackupAsync(db, nomeFileBackupCompleto);
                if (!esito.IsOk)
                {
                    return new CErrorResult<bool>($"Errore durante il backup dell'archivio {_gestionale.ParametriDB} - {esito.descrizione}");
                }
                // The as cast yields null when the backup data is not a string, so
                // NomeFileBackupOutput can be null even on success.
                _nomeFileBackupOutput = esito.datoAggiuntivo as String;

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Exceptions raised in this method become an error result naming the calling
                // function and holding the exception text, so callers receive a CResult rather
                // than an exception.
                return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }
        }
    }
}
