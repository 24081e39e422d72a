/*
 * Context-menu handlers on the main form that act on one selected installation: editing its
 * archive connection settings, opening its folder, backing up and restoring its PostgreSQL
 * archive, setting its startup login, copying the default settings.ini and reassigning the
 * archive's licence. Every handler starts from GetGestionaleMenuContestuale(sender) and returns
 * without a message when that gives null. The async handlers run their body through
 * FireAndForgetSafeAsync with App.LogService, so the click returns at once. Backup and restore
 * both drive a CGestoreBackupRestore inside FrmProgress.MostraFormCancellable and share one
 * reporting rule. After a change, the list is redrawn with AggiornaDatiListaGestionaliCompleta or
 * the configuration is refreshed through AggiornaConfigurazioneGestionale.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Serilog;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.API;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.risposte;
using TLauncher.API.responses;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie.GestioneBackup;
using DalriNixCommon;

namespace TLauncher.forms;

public partial class frmMain : frmBase
{

    #region Eventi menu contestuale         

    /// <summary>
    /// Opens the archive configuration dialog for the selected installation. Confirming with OK
    /// redraws the installation list and passes the installation to
    /// App.AggiornaConfigurazioneGestionale. In developer mode, the licence is first synchronised
    /// with the CRM.
    /// </summary>
    private void ConfiguraParametriDb_Click(object sender, EventArgs e)
    {
        this.FireAndForgetSafeAsync(async () =>
        {
            CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;

            // An empty configuration file name marks software whose archive settings cannot be
            // edited here, so the handler warns and stops before building the view model.
            if (string.IsNullOrEmpty(gestionale.Software.NomeFileConfigurazione))
            {
                MessageBox.Show("Per il software '" + gestionale.Software.Descrizione + "' non è possibile modificare la configurazione dell'archivio.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The view model is seeded from the installation, and the dialog opens in the
            // Gestionale launch mode. Only an OK result goes on to the refresh steps.
            CConfiguraDbVModel modelloDaPassare = new();
            modelloDaPassare.InizializzaDaGestionale(gestionale);
            if (frmConfiguraDb.MostraForm(modelloDaPassare, frmConfiguraDb.EnumTipoLancioFrmConfiguraDB.Gestionale).DialogResult == DialogResult.OK)
            {
                // The developer sync runs before the list refresh and the App update, so the
                // ClienteId and LicenzaId it assigns are already on the object they receive.
                if (CContestoApplicazione.IsDeveloperMode)
                    await AggiornaGestionalePerSviluppo( gestionale);
                
                AggiornaDatiListaGestionaliCompleta();
                App.AggiornaConfigurazioneGestionale(gestionale);
            }
        }, App.LogService);
    }

    /// <summary>
    /// Reads the licence stored in the archive and copies its customer code into the installation's
    /// ClienteId and LicenzaId. It registers that code and its password with the CRM OAuth endpoint
    /// and makes sure the active user's client list holds an entry for the code. It then loads that
    /// client's services under a progress form. Every exception is caught and shown in a message
    /// box, so nothing propagates to the caller.
    /// </summary>
    private async Task AggiornaGestionalePerSviluppo( CConfigurazioneGestionale pGestionale)
    {
        // Repeats the caller's developer-mode check, so the method does nothing outside that mode
        // whoever calls it.
        if (!CContestoApplicazione.IsDeveloperMode)
            return;
        // Only the DalriNix Lab brand has the CRM endpoints used below; other brands get a warning
        // and no change.
        if (App.Configurazione.TemaDistributore.Brand != varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
        {
            MessageBox.Show("La funzionalità di aggiornamento gestionale\nper 'Modalità sviluppatori' è disponibile\nper ora solo per il brand DalriNix Lab.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }


        try
        {
            // Prelevo licenza da archivio
            CResult<CDatiLicenzaGestionale> xRisultato = await pGestionale.GetDatiLicenzaGestionale();

            // The values below are read from pGestionale.DatiLicenzaGestionale, not from
            // xRisultato.Data. They are used only after a successful load.
            if (xRisultato.Failure)
            {
                MessageBox.Show($"Errore durante il caricamento dati licenza del gestionale {pGestionale} - {xRisultato.GetMessage()}", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string codiceLicenza = pGestionale.DatiLicenzaGestionale.CodiceCliente;
            string passwordLicenza = pGestionale.DatiLicenzaGestionale.CodiceControlloOnline;
            CUtente utente = App.Configurazione.GestioneUtenti.AccountAttivo;
            // Both ids get the same customer code. CambiaLicenza later compares LicenzaId with the
            // archive's code, so after this sync the two match.
            pGestionale.ClienteId = codiceLicenza;
            pGestionale.LicenzaId = codiceLicenza;

            CApiServerCrmDalriNixLab api = new CApiServerCrmDalriNixLab();
            CRisultatoApi<CResponseApiBase> xResult = await api.SalvaLicenzaOAuthDalriNixLab(utente, new CReqClienteDalriNixLab()
            {
                codice_cliente = codiceLicenza,
                codice_password = passwordLicenza
            }, CancellationToken.None);
            // A 409 Conflict answer is not reported, and any other failure only shows a message.
            // In both cases the method goes on to the client list and the service fetch.
            if (!xResult.Esito.IsOk && xResult.HttpStatusCode != System.Net.HttpStatusCode.Conflict)
                MessageBox.Show($"Errore in salvataggio cliente ({codiceLicenza}/{passwordLicenza}) in oAuth:\n\n{xResult.Esito.descrizione}", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Clients are matched to the licence code without regard to case. If several share a
            // code, the first one in the list is used.
            CCliente xCliente = utente.listaClienti.FirstOrDefault(c => c.codiceLicenzaGeco.EqualsIgnoreCase(codiceLicenza));

            if (xCliente == null)
            {
                // The new client's id is LicenzaId, which was just set to codiceLicenza, so id and
                // licence code are the same value. The access and refresh tokens are copied from
                // the active user.
                xCliente = new CCliente
                {
                    id = pGestionale.LicenzaId,
                    codiceLicenzaGeco = codiceLicenza,
                    passwordLicenzaGeco = passwordLicenza,
                    access_token = CGestioneUtenti.GetAccessToken(utente),
                    refresh_token = CGestioneUtenti.GetRefreshToken(utente),
                    nome = pGestionale.DatiLicenzaGestionale.DescrizioneLicenza,
                    brand = "DalriNix LAB",
                };
                // The entry is added to the list before the company-name request, so it exists
                // even if that request fails. Its nome starts as the licence description and is
                // overwritten just below.
                utente.listaClienti.Add(xCliente);

                // carico ragionesociale
                // il crm deve rispondere con la ragione sociale e risultato Ok mentre la licenza non
                // è presente nel sistema crm. 
                //  E' una chiamata bloccante e se non è in grado di ottenerla vado avanti senzai interrompere il login
                string ragioneSociale = "N.D.";

                CResult<string> xResult2 = await api.GetRagioneSocialeClienteDaCrm(codiceLicenza,
                    passwordLicenza, CancellationToken.None);
                // On failure, the "N.D." placeholder is kept. Nome then becomes "N.D." and
                // replaces the licence description given at creation.
                ragioneSociale = xResult2.Failure ? ragioneSociale : xResult2.Data;

                xCliente.nome = ragioneSociale;
            }

            // Only the services of this single client are fetched here, whether it was found in
            // the list or just created.
            await FrmProgress.MostraForm("", $"Prelievo dati licenze/servizi per cliente {codiceLicenza}...",
                this,
                async () =>
                {
                    return await App.OttieniServiziCliente(utente, xCliente);
                }, false);
        }
        catch (Exception ex)
        {
            // The report carries the calling function's name and the full exception text.
            MessageBox.Show($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex}", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Starts Explorer on the installation folder directly, without an async wrapper or a check
    /// that the folder exists.
    /// </summary>
    private void ApriCartella_Click(object sender, EventArgs e)
    {
        CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);

        if (gestionale == null)
            return;

        Process.Start("explorer.exe", gestionale.CartellaGestionale);
    }

    /// <summary>
    /// Backup flow: check that the software supports it, read the archive version for the default
    /// file name, let the user pick local or remote when remote is available, ask where to save,
    /// run the backup under a cancellable progress form, then report.
    /// </summary>
    private void EffettuaBackup_Click(object sender, EventArgs e)
    {
        this.FireAndForgetSafeAsync(async () =>
        {
            CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;
            if (string.IsNullOrEmpty(gestionale.Software.NomeFileConfigurazione))
            {
                MessageBox.Show("Per il software '" + gestionale.Software.Descrizione + "' non è attualmente disponibile il servizio di backup.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            /// Elimino l'eventuale id finale dal numero versione ( ex: 3421.1)
            CResult<CDatiVersioneGestionale> xRisultatoVersioneGestionale = await gestionale.GetDatiVersioneGestionale();
            // The version is needed only to build the default file name. If it cannot be read, the
            // backup stops before any dialog appears.
            if (xRisultatoVersioneGestionale.Failure)
            {
                MessageBox.Show("Impossibile leggere la versione attuale dell'archivio collegato al gestionale '" + gestionale.Software.Descrizione + "'.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // All dots are removed from the version's string form. For example, "3421.1" becomes
            // "34211" in the proposed file name.
            string versioneGestionale = xRisultatoVersioneGestionale.Data.VersioneAttualeDB.ToString().Replace(".", "");

            // The backup stays local unless remote backup is reported as available and the user
            // picks another type in the dialog below.
            ETipoBackup tipoBackup = ETipoBackup.Locale;

            if (CGestoreBackupRestore.IsBackupRemotoDisponibile(gestionale).IsOk) // Se abilitiato backup remoto
            {
                // The dialog opens with Remote preselected. Closing it with anything other than OK
                // cancels the whole backup.
                frmTipoBackup.CRisultatoSelezioneTipoBackup xSceltaTipoBackup = frmTipoBackup.MostraForm(gestionale, ETipoBackup.Remoto, this); // Chiederò all'utente quale tipo di backup effettuare
                if (xSceltaTipoBackup.DialogResult != DialogResult.OK)
                    return;
                tipoBackup = xSceltaTipoBackup.TipoBackupSelezionato;
            }
            // The save dialog appears for both backup types. Its folder and file name are passed
            // to EseguiBackupPostgres together with tipoBackup.
            SaveFileDialog saveFileDialog = new SaveFileDialog(); // Creo il dialog per chiedere àdove salvare il backup
            saveFileDialog.Filter = CGestoreBackupRestore.GetFileFilterForDialog();
            saveFileDialog.Title = "Salva il backup dell'archivio '" + gestionale.ParametriDB.Database + "'";
            saveFileDialog.FileName = CGestoreBackupRestore.GetDefaultBackupName(gestionale.ParametriDB.Database, versioneGestionale);
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;
            // Imposto le variabili passanti al file di backup
            string percorsoBackup = Path.GetDirectoryName(saveFileDialog.FileName);
            string nomeFileBackup = Path.GetFileName(saveFileDialog.FileName);

            CGestoreBackupRestore gestoreBackup = new CGestoreBackupRestore();
            
            // Mostro il form di caricamento    
            CEsitoOperazione<CGestoreBackupRestore.CBackupResult> resultEsito = await FrmProgress.MostraFormCancellable(
                "Backup archivio", "Backup archivio",
                App.FormPrincipale,
                async (CancellationToken ct, IProgress<CProgressoElaborazione> progress) =>
                {
                    // The callbacks are assigned inside the lambda so the backup reports to the
                    // progress object of this progress form. Only Progress is set, because a
                    // backup needs none of the confirmation callbacks that restore uses.
                    gestoreBackup.CallBacks = new CGestoreBackupRestore.CBackupRestoreCallbacks
                    {
                        Progress = progress,
                    };

                    return await gestoreBackup.EseguiBackupPostgres(gestionale, percorsoBackup, nomeFileBackup, false, tipoBackup);
                });


            // The log form appears when the backup failed or when advanced operations are enabled.
            // For example, a successful backup with advanced operations on shows the extended log
            // instead of the "open folder" prompt.
            if (!resultEsito.IsOk || CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                string dettaglioMessaggio = "";

                // se il metodo di esecuzione è fallito processo il risultato di errore
                if (!resultEsito.IsOk)
                {
                    dettaglioMessaggio = resultEsito.descrizione;
                }
                else
                {
                    // Se invece è andato tutto bene allora raccolgo i dati ottenuti dall'esecuzione e genero la stringa del dettaglio
                    dettaglioMessaggio = CGestoreBackupRestore.GetMessaggiLogEstesi(resultEsito.GetdatoAggiuntivoTipizzato());
                }

                string messaggio = "";

                // se il metodo di esecuzione è fallito processo il risultato di errore
                if (!resultEsito.IsOk)
                {
                    messaggio = $"Errore durante backup di {gestionale.ParametriDB}";
                }
                else
                {
                    messaggio = $"Backup di {gestionale.ParametriDB}";
                }
                // Mostro il form di esito con log estesi (se richiesto / se necessario)             
                frmEsitoConLog.MostraForm(
                    "Attenzione",
                    messaggio,
                    dettaglioMessaggio,
                    resultEsito.GetIconaPerMessageBox());
            }
            else
            {
                if (resultEsito.IsOk)
                {
                    // Only a local backup offers to open the folder that holds
                    // NomeFileBackupCompleto. A remote backup just confirms that it completed.
                    if (tipoBackup == ETipoBackup.Locale)
                    {
                        if (MessageBox.Show(
                            $"Backup dell'archivio {gestionale.ParametriDB} completato con successo in:\n\n" +
                            $"{resultEsito.GetdatoAggiuntivoTipizzato().NomeFileBackupCompleto}\n\n" +
                            $"Vuoi aprire la cartella contenente il backup prodotto?",
                                              "Backup completato",
                                              MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            Process.Start("explorer.exe", Path.GetDirectoryName(resultEsito.GetdatoAggiuntivoTipizzato().NomeFileBackupCompleto));
                    }
                    else
                    {
                        MessageBox.Show(
                                        $"Backup dell'archivio e copia sul server remoto\n\n" +
                                        $"   {gestionale.ParametriDB} \n\n" +
                                        $"completati con successo.",
                                        "Backup completato",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }, App.LogService);
    }

    /// <summary>
    /// Lets the user set the login used at software start. It applies only to software with
    /// PrevedeLoginAvvio set and runs synchronously on the click.
    /// </summary>
    private void ImpostaCredenzialiAccesso_Click(object sender, EventArgs e)
    {
        CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);

        if (gestionale == null)
            return;

        if (!gestionale.Software.PrevedeLoginAvvio)
        {
            MessageBox.Show("Il software '" + gestionale.Software.Descrizione + "'\nnon prevede l'impostazione delle credenziali di accesso.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The options are stored per installation on the active account. The form receives their
        // LoginSoftware, and App.Configurazione.Save runs only when the form returns true.
        COpzioniGestionale opzioni = App.Configurazione.GestioneUtenti.AccountAttivo.GetOpzioniGestionale(gestionale);

        if (frmLoginGestionale.MostraForm(gestionale, opzioni.LoginSoftware))
        {
            App.Configurazione.Save();
        }
    }

    /// <summary>
    /// Restore flow: check that the software supports it, read the connection parameters, then
    /// outside developer mode show a warning and ask for login again. Next the user picks the
    /// backup file and confirms, the restore runs under a cancellable progress form, the result is
    /// reported, and on success the installation configuration is refreshed.
    /// </summary>
    private void EffettuaRestoreDb_Click(object sender, EventArgs e)
    {
        this.FireAndForgetSafeAsync(async () =>
        {
            CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;
            if (string.IsNullOrEmpty(gestionale.Software.NomeFileConfigurazione))
            {
                MessageBox.Show(this, "Per il software '" + gestionale.Software.Descrizione + "' non è attualmente disponibile il servizio di ripristino da backup.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The connection parameters are read before any prompt, so an installation with
            // unusable settings stops before the user is asked anything.
            CResult<CParametriConnessioneDB> xRisultato = gestionale.GetParametriConnessioneDB();

            if (xRisultato.Failure)
            {
                MessageBox.Show(this, "Errore: impossibile ottenere i parametri di connessione " +
                                      $"al database per il gestionale {gestionale}", "Attenzione",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Developer mode skips the first warning and the login check. The final confirmation
            // that names the database and the file is still shown in every mode.
            if (!CContestoApplicazione.IsDeveloperMode)
            {
                if (MessageBox.Show(
                        "Attenzione: La procedura di ripristino del database è un'operazione critica che comporta la sovrascrittura dei dati esistenti.\n\n" +
                        "Assicurati di avere un backup aggiornato del database prima di procedere.\n\n" +
                        "Se continui, tutti i dati attuali verranno persi\ne sostituiti con quelli del backup selezionato.\n\n" +
                        "Per ulteriore sicurezza ti verrà chiesto di effettuare nuovamente il login.\n\n" +
                        "Vuoi davvero procedere con il ripristino del database?",
                        "Avviso di Ripristino Database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) !=
                    DialogResult.Yes) return;

                // The active account's credentials are verified again, and any failure ends the
                // restore before a file is chosen.
                CResult<bool> xRisultatoLogin = App.VerificaLogin(App.Configurazione.GestioneUtenti.AccountAttivo);
                if (xRisultatoLogin.Failure)
                {
                    MessageBox.Show(this,"" +
                        $"Errore durante verifica credenziali per ripristino database {gestionale.ParametriDB} - {xRisultatoLogin.GetMessage()}",
                        "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = CGestoreBackupRestore.GetFileFilterForDialog();
            openFileDialog.Title = "Seleziona il file di backup da cui ripristinare l'archivio " +
                                   $"'{gestionale.ParametriDB}'";

            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;

            CDatabase db = new(xRisultato.Data.getConnectionString());

            // Second confirmation, naming both the target database and the selected file. Any
            // answer other than Yes ends the handler.
            if (MessageBox.Show(this, "Attenzione\n\n" +
                                      "L'operazione di ripristino sovrascriverà i dati " +
                                      "presenti nel database\n\n" +
                                      $" {gestionale.ParametriDB}\n\n" +
                                      $"con i dati del file di backup\n" +
                                      $" {openFileDialog.FileName}\n\n" +
                                      $"Vuoi procedere con il ripristino?", "Conferma ripristino",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;


            // Ripristino il backup
            CGestoreBackupRestore gestoreRestore = new CGestoreBackupRestore();
            CEsitoOperazione<CGestoreBackupRestore.CResultRestoreBackup> resultEsito =
                await FrmProgress.MostraFormCancellable(
                    "Ripristino archivio",
                    $"Ripristino {gestionale.ParametriDB}",
                    App.FormPrincipale,
                    async (CancellationToken ct, IProgress<CProgressoElaborazione> progress) =>
                    {
                        // The two callbacks let the restore ask the user whether to create the
                        // target database and whether to go ahead despite a version conflict. Each
                        // one returns true only when the user answers Yes.
                        gestoreRestore.CallBacks = new CGestoreBackupRestore.CBackupRestoreCallbacks
                        {
                            OnConfermaRestoreCreaDB = async (_, titolo, messaggio) =>
                                MessageBox.Show(
                                    messaggio,
                                    titolo,
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning) == DialogResult.Yes,

                            OnConfermaRestoreVersConflict = async (_, titolo, messaggio) =>
                                MessageBox.Show(
                                    messaggio,
                                    titolo,
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning) == DialogResult.Yes
                        };

                        return await gestoreRestore.EseguiRestorePostgres(gestionale, openFileDialog.FileName);
                    });

            // Same reporting rule as the backup: the extended log form appears on failure or when
            // advanced operations are enabled, and otherwise a plain success box.
            if (!resultEsito.IsOk || CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                string dettaglioMessaggio = "";

                // se il metodo di esecuzione è fallito processo il risultato di errore
                if (!resultEsito.IsOk)
                {
                    dettaglioMessaggio = resultEsito.descrizione;
                }
                else
                {
                    // Se invece è andato tutto bene allora raccolgo i dati ottenuti dall'esecuzione e genero la stringa del dettaglio
                    dettaglioMessaggio = CGestoreBackupRestore.GetMessaggiLogEstesi( resultEsito.GetdatoAggiuntivoTipizzato());
                }
                string messaggio = "";

                // se il metodo di esecuzione è fallito processo il risultato di errore
                if (!resultEsito.IsOk)
                {
                    messaggio = $"Errore durante ripristino di {gestionale.ParametriDB}";
                }
                else
                {
                    messaggio = $"Ripristino di {gestionale.ParametriDB}";
                }
                // Mostro il form di esito con log estesi (se richiesto / se necessario)     
                frmEsitoConLog.MostraForm(
                    "Attenzione",
                    messaggio,
                    dettaglioMessaggio,
                    resultEsito.GetIconaPerMessageBox());
            }
            else
            {
                MessageBox.Show(this, "Ripristino del database\n\n" +
                                      $" {gestionale.ParametriDB}\n\n" +
                                      $"con i dati del file di backup\n" +
                                      $" {openFileDialog.FileName}\n\n" +
                                      $"Completato con successo.", "Ripristino completato", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // The configuration is refreshed only after a successful restore. A failed or
            // cancelled restore leaves it as it was.
            if (resultEsito.IsOk)
            {
                await AggiornaConfigurazioneGestionale(gestionale);
                if (CContestoApplicazione.IsDeveloperMode)
                    Debugger.Break();
            }
        }, App.LogService);

    }
    #endregion


    #region Eventi generali

    /// <summary>
    /// Changes the licence of an installation's archive. Only the DalriNix Lab brand does anything
    /// here; for other brands the method returns without a message.
    /// </summary>
    private async Task CambiaLicenza(CConfigurazioneGestionale gestionale)
    {
        if (App.Configurazione.TemaDistributore.Brand != varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
            return;

        // The database object obtained here is the one that later receives the new licence through
        // SetDatiLicenzaGeco. Failure stops the method before the licence is read.
        CResult<CDatabase> xRisultatoDb = gestionale.Software.GetDatabase(gestionale);

        if (xRisultatoDb.Failure)
        {
            MessageBox.Show("Impossibile procedere:\n\n" + xRisultatoDb.GetMessage(), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return;
        }

        CDatabase db = xRisultatoDb.Data;

        // Loads the archive's licence into gestionale.DatiLicenzaGestionale, which the comparison
        // below reads.
        CResult<CDatiLicenzaGestionale> xRisultatoLicenza = await gestionale.GetDatiLicenzaGestionale();

        if (xRisultatoLicenza.Failure)
        {
            MessageBox.Show("Errore nel reperire i dati di licenza dall'archivio\n\n" +
                            $" {gestionale.ParametriDB}\n\n" +
                            $"Dettaglio: {xRisultatoLicenza.GetMessage()}",
                "Attenzione",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // A mismatch between LicenzaId and the archive's customer code only triggers a warning
        // listing both codes; OK goes on to the client choice and Cancel stops. When the codes
        // match, no prompt appears.
        if (gestionale.LicenzaId != gestionale.DatiLicenzaGestionale.CodiceCliente)
        {
            if (MessageBox.Show(
                    "Attenzione\n\n" +
                    "Anomalie/differenze tra la licenza del gestionale e la licenza dell'archivio\n\n" +
                    $"Codice licenza dell'archivio ({gestionale.ParametriDB.DescrizioneCompatta()}):\n" +
                    $"  {gestionale.DatiLicenzaGestionale.CodiceCliente}\n\n" +
                    $"Codice licenza del gestionale ({gestionale.Descrizione}):\n" +
                    $"  {gestionale.LicenzaId}\n\n" +
                    "Ti chiediamo di scegliere a quale licenza associare il gestionale.",
                    "Anomalia licenza archivio", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) !=
                DialogResult.OK) return;

        }

        // The new owner is picked from the active account's client list. Any result other than OK
        // stops the method.
        var res = frmSelezionaElementoBase.MostraForm<frmSceltaCliente, CCliente>(App.Configurazione.GestioneUtenti.AccountAttivo.listaClienti, "Scelta cliente", "Scegli cliente", FormStartPosition.CenterParent);
        if (res.DialogResult != DialogResult.OK)
            return;

        CCliente cliente = res.ElementoSelezionato;

        // The entry form is opened with the chosen client's licence code to ask for its password.
        // The code and password applied afterwards come from ClienteAggiunto, not from the
        // selected client, and the method goes on only with OK and a non-null ClienteAggiunto.
        frmInserimentoClienteDalriNixLab.CInserimentoClienteResult eIns = frmInserimentoClienteDalriNixLab.MostraForm(App.Configurazione.GestioneUtenti.AccountAttivo,
            cliente.codiceLicenzaGeco, pTitolo: "Inserimento password licenza");

        if (eIns.DialogResult == DialogResult.OK && eIns.ClienteAggiunto != null)
        {
            if (MessageBox.Show(
                    $"Attenzione: stai per modificare la licenza associata all'archivio\n\n{gestionale.ParametriDB.DescrizioneCompatta()}\n\n" +
                    $"Questa operazione è rischiosa.\n\n" +
                    $"Cambiando il titolare della licenza, i dati dell'archivio verranno associati al cliente " +
                    $"({eIns.ClienteAggiunto.codiceLicenzaGeco}) \"{eIns.ClienteAggiunto.nome}\".\n\n" +
                    $"Procedere solo se sei assolutamente sicuro. Vuoi continuare?",
                    "Conferma Cambio Licenza",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return; // Annullato dall'utente

            // The answer becomes the third argument of SetDatiLicenzaGeco: Yes passes true, and
            // any other answer passes false.
            DialogResult rQueryCondomini = System.Windows.Forms.MessageBox.Show("Vuoi che tutti i condomini in archivio siano inviati al crm\nper comunicare che adesso sono gestiti da questa nuova licenza ?", "Inviare i condomini al cmr", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);

            CResult<bool> xRisultatoOperazioneDb = await db.SetDatiLicenzaGeco(eIns.ClienteAggiunto.codiceLicenzaGeco,
                eIns.ClienteAggiunto.passwordLicenzaGeco, rQueryCondomini == System.Windows.Forms.DialogResult.Yes);

            // A failed database update is shown and logged, but execution still continues to the
            // configuration update below.
            if (xRisultatoOperazioneDb.Failure)
            {
                MessageBox.Show(xRisultatoOperazioneDb.GetMessage(), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                App.LogService.LogError(xRisultatoOperazioneDb.GetMessage());
            }

            // Aggiorno e salvo la conf
            gestionale.LicenzaId = eIns.ClienteAggiunto.codiceLicenzaGeco;
            // All four fields take the new code and password, so LicenzaId equals the stored
            // customer code and the mismatch prompt does not reappear on the next change.
            gestionale.ClienteId = eIns.ClienteAggiunto.codiceLicenzaGeco;
            gestionale.DatiLicenzaGestionale.CodiceCliente = eIns.ClienteAggiunto.codiceLicenzaGeco;
            gestionale.DatiLicenzaGestionale.CodiceControlloOnline = eIns.ClienteAggiunto.passwordLicenzaGeco;
            await AggiornaConfigurazioneGestionale(gestionale);

            // Unlike the developer sync, which loads a single client, this reloads the services of
            // every client of the active account.
            await FrmProgress.MostraForm("", "Prelievo dati licenze...",
                this,
                async () =>
                {
                    return await App.OttieniServiziClienti(App.Configurazione.GestioneUtenti.AccountAttivo);
                }, false);

            // The list is redrawn last, after the configuration update and the service reload.
            AggiornaDatiListaGestionaliCompleta();
        }

    }

    /// <summary>
    /// Builds a progress reporter for the OpenVPN Connect download that drives the form's global
    /// progress bar. Progress&lt;int&gt; runs its handler on the synchronization context captured
    /// when it is created, so it should be built on the UI thread.
    /// </summary>
    private IProgress<int> GetProgressOpenVpnConnect()
    {
        var xProgress = new Progress<int>();
        xProgress.ProgressChanged += (s, i) =>
        {
            // The reported integer is shown both as the percentage text and as the bar value.
            AggiornaProgressGlobale(ElementVisibility.Visible, true, $"{i}% Download 'OpenVpn Connect'", i);
        };

        return xProgress;
    }
    #endregion

    /// <summary>
    /// Runs only AggiornaConfigurazioneGestionale for the selected installation. This is the same
    /// refresh used after a successful restore and after a licence change.
    /// </summary>
    private void clickTestGestionale(object sender, EventArgs e)
    {
        this.FireAndForgetSafeAsync(async () =>
        {
            CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;

            await AggiornaConfigurazioneGestionale(gestionale);

        }, App.LogService);
    }


    /// <summary>
    /// Copies the software's default settings.ini for the selected installation through
    /// Software.CopiaSettings. It runs synchronously and reports both failure, with the message,
    /// and success in a message box.
    /// </summary>
    private void clickCopiaSettingsIniDefault(object sender, EventArgs e)
    {
        CConfigurazioneGestionale gestionale = GetGestionaleMenuContestuale(sender);
        if (gestionale == null)
            return;

        CResult<bool> xRisultato = gestionale.Software.CopiaSettings(gestionale);
        if (xRisultato.Failure)
        {
            MessageBox.Show("Errore durante la copia del file settings.ini di default.\n\n" +
                            $"Dettagli: {xRisultato.GetMessage()}", "Copia settings.ini", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        MessageBox.Show("Copia del file settings.ini di default avvenuta con successo.", "Copia settings.ini", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

}
