/*
 * Runs a modal wizard that moves a management program's database from a local or LAN server to a
 * V-Box cloud server, then points the program at the new copy. MostraForm builds the form, fills
 * the welcome text and shows it; each change of page starts that page's Ingresso method. Each
 * Ingresso method records its outcome in a boolean flag, and the Next handler turns that flag into
 * a validation rule that lets the wizard advance or blocks it. The connection parameters read in
 * step 1 and the V-Box service data are shared by every later step and by Rollback. When the
 * dialog closes without Finish, Rollback renames the archive back, restores the old configuration
 * and resets the CRM state.
 */
using Telerik.WinControls;
using Telerik.WinControls.Localization;
using Telerik.WinControls.UI;
using TLauncher.API.moduli.crm;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.forms;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie.GestioneBackup;
using TLauncher.varie.tipiSoftware;
using DalriNixCommon;
using DalriVex;
using DalriVex.risposte;

namespace TLauncher;

public partial class frmWizardVboxMigration : frmBase
{
    /// <summary>
    /// Must be set before Inizializzazione runs, because the welcome text dereferences it with the
    /// null-forgiving operator.
    /// </summary>
    private CUtente _utente;
    private CCliente _cliente;
    private CConfigurazioneGestionale _gestionale;
    /// <summary>
    /// Filled by step 1 and read by steps 3 and 4, Rollback and the returned result. It stays null
    /// if the wizard is left before step 1 reads the service.
    /// </summary>
    private CServizioVBOX _servizioVBOX;
    /// <summary>
    /// Filled in step 3 and reused in step 4 to write the new connection, so step 4 depends on step
    /// 3 having run in the same session.
    /// </summary>
    private string _passwordVBOX = "";

    /// <summary>
    /// Each flag is set only at the successful end of its step and is read by the matching
    /// validator on Next. _archivioRinominato and _gestionaleRiconfigurato also tell Rollback which
    /// changes to undo.
    /// </summary>
    private bool _connessioneVpnVerificata = false;
    private bool _backupArchivioFatto = false;
    private bool _archivioRinominato = false;
    private bool _restoreArchivioFatto = false;
    private bool _gestionaleRiconfigurato = false;
    private bool _credenzialiSambaSalvate = false;
    /// <summary>
    /// Set only in WizMigrazione_Finish. MostraForm runs Rollback whenever this is still false
    /// after the dialog closes.
    /// </summary>
    private bool _wizardCompletato = false;

    /// <summary>
    /// The original local connection, read in step 1. The renamed copy is built from it, and
    /// Rollback uses it to rename the archive back and rewrite the configuration.
    /// </summary>
    private CParametriConnessioneDB? _parametriConnessioneDB;
    /// <summary>
    /// Always None, so the CRM state calls here cannot be cancelled.
    /// </summary>
    private CancellationToken cancellationToken = CancellationToken.None;

    /// <summary>
    /// Filled in step 1 before anything is changed, so the caller still gets the old shared-folder
    /// location even after a rollback.
    /// </summary>
    private string _percorsoSambaPreMigrazione = "";
    /// <summary>
    /// Image path lists read from the local archive in step 1. They are handed back through
    /// CWizardResult unchanged.
    /// </summary>
    private List<string> _percorsiFirme = new List<string>();
    private List<string> _percorsiCopertineCondomini = new List<string>();
    /// <summary>
    /// Chosen in the save dialog of step 2. Step 3 restores from this same file.
    /// </summary>
    private string _percorsoBackup = "";

    /// <summary>
    /// Risultato del wizard
    /// </summary>
    public class CWizardResult
    {
        public DialogResult dialogResult { get; set; }
        public string PercorsoSambaOrigine { get; set; }
        /// <summary>
        /// Null when step 1 never obtained the V-Box service.
        /// </summary>
        public string? PercorsoSambaDestinazione { get; set; }
        public List<string> PercorsiFirme { get; set; }
        public List<string> PercorsiCopertineCondomini { get; set; }
    }

    /// <summary>
    /// The member names are written straight into a CSS color style by AggiornaLabelConEsito. green
    /// prints as "color:green", so every member must also be a valid color name.
    /// </summary>
    internal enum ColoriMessaggiEnum
    {
        green = 0,
        orange = 1,
        red = 2,
        blue = 3,
    }

    /// <summary>
    /// Every wizard event is wired here, once, so page changes, Next and Finish drive the whole
    /// flow without any other caller.
    /// </summary>
    public frmWizardVboxMigration()
    {
        InitializeComponent();

        this.BackColor = Color.White;
        MinimizeBox = false;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        WindowState = FormWindowState.Normal;

        Shown += frmWizardVboxMigration_Shown;
        wizMigrazione.Next += WizMigrazione_Next;
        wizMigrazione.Previous += WizMigrazione_Previous;
        wizMigrazione.Finish += WizMigrazione_Finish;
        wizMigrazione.Cancel += WizMigrazione_Cancel;
        wizMigrazione.Help += WizMigrazione_Help;
        wizMigrazione.SelectedPageChanged += WizMigrazione_SelectedPageChanged;

        ApplicaStile();
    }

    /// <summary>
    /// Mostra la form
    /// </summary>
    public static async Task<CWizardResult?> MostraForm(CUtente? pUtente, CConfigurazioneGestionale pGestionale, string pTitolo = "")
    {
        // Rollback runs inside the using block, after ShowDialog returns but before the form is
        // disposed, so it can still read the form's fields.
        using (var form = new frmWizardVboxMigration())
        {
            form._utente = pUtente;
            form._gestionale = pGestionale;
            if (!string.IsNullOrEmpty(pTitolo))
            {
                form.Text = pTitolo;
            }
            // Must run after _utente and _gestionale are assigned, because the welcome text reads
            // both.
            form.Inizializzazione();
            // Blocks until the wizard closes through Finish, Cancel or the window's close box. All
            // migration steps run while this call is open.
            var risultato = form.ShowDialog();

            // Il ripristino della situazione pre-migrazione viene fatto
            // solo se non è stata completata la migrazione.
            if (!form._wizardCompletato)
            {
                // Awaited before the result is built, so the caller sees the state after any undo.
                await form.Rollback();
            }

            // Built in every case, including cancel, so callers must check dialogResult before
            // trusting the destination path.
            return new CWizardResult()
            {
                dialogResult = risultato,
                PercorsoSambaOrigine = form._percorsoSambaPreMigrazione,
                PercorsoSambaDestinazione = form._servizioVBOX?.PercorsoSamba, // dove sta attualmente la cartella di samba.
                PercorsiFirme = form._percorsiFirme,
                PercorsiCopertineCondomini = form._percorsiCopertineCondomini
            };
        }
    }

    /// <summary>
    /// Inizializza i vari step del wizard
    /// </summary>
    private void Inizializzazione()
    {
        // Keeps the family and style of the designer font but forces size 9. The same instance is
        // then shared by every step label.
        var font = new Font(lblTestoIniziale.Font.FontFamily, 9, lblTestoIniziale.Font.Style);

        // CurrentProvider is static, so the custom button texts apply to every RadWizard in the
        // process, not only this one.
        LocalizationProvider<RadWizardLocalizationProvider>.CurrentProvider = new MyWizardLocalizationProvider();

        lblTestoStep1.Text = "";
        lblTestoStep2.Text = "";
        lblTestoStep3.Text = "";
        lblTestoStep4.Text = "";
        lblPassoFinale.Text = "";

        _connessioneVpnVerificata = false;

        lblTestoIniziale.Font = font;
        lblTestoStep1.Font = font;
        lblTestoStep2.Font = font;
        lblTestoStep3.Font = font;
        lblTestoStep4.Font = font;
        lblPassoFinale.Font = font;

        pagPasso1.Title = "Passo 1 - Verifica connessione Vpn";
        pagPasso2.Title = "Passo 2 - Rinomina dell'archivio locale e Copia di backup dell'archivio attuale";
        pagPasso3.Title = "Passo 3 - Ripristino dell'archivio sul server VBox";
        pagPasso4.Title = "Passo 4 - Aggiornamento dei parametri di connessione e impostazione cartella Samba";

        // Testo iniziale
        lblTestoIniziale.Text =
            $"<html>" +
            $"Benvenuto <b>{_utente!.NomeDaStampare}</b> nel Wizard di Migrazione al Cloud (<b>V-BOX</b>)\n\n" +
            $"<b>È importante eseguire questa procedura in un momento in cui nessun altro utente sta lavorando</b>\n\n" +
            $"Questo wizard è pensato per i clienti che attualmente utilizzano il proprio archivio" +
            $" gestionale su un PC locale o in rete LAN e desiderano migrare l'archivio al nostro servizio cloud," +
            $" chiamato V-BOX.\n\n" +
            $"Per completare questa procedura, è necessario che il nostro server cloud V-BOX sia raggiungibile tramite " +
            $"una connessione VPN, che dovrebbe essere già configurata.\n\n" +
            $"I passi che saranno eseguiti durante la migrazione:\n\n" +
            $"<b>1.\tVerifica della connessione</b>: Controlleremo che la connessione al server V-BOX sia attiva e funzionante" +
            $" e che non vi siano altri utenti connessi all'archivio.\n" +
            $"<b>2.\tRinomina dell'archivio locale</b>: L'archivio attuale (<b>{GetNomeArchivio()}</b>) " +
            $"verrà rinominato in <b>{GetNomeArchivioRinominato()}</b> per evitare che altri utenti " +
            $"possano accedervi anche accidentalmente.\n" +
            $"<b>3.\tCopia di Backup dell'archivio attuale</b>: Verrà creato un backup completo del database esistente" +
            $" per garantire la sicurezza dei dati.\n" +
            $"<b>4.\tRipristino sul server V-BOX</b>: Il database verrà ripristinato sul nostro server cloud.\n" +
            $"<b>5.\tAggiornamento dei parametri di connessione</b>: Il gestionale verrà configurato per connettersi " +
            $"al nuovo database sul server V-BOX e sarà impostato l'accesso alla condivisione Samba.\n\n" +
            $"Nota importante:\n\n" +
            $"Assicurati che tutti gli utenti siano informati e che nessuno stia utilizzando il gestionale durante " +
            $"questa procedura. Questo garantirà che la migrazione avvenga senza perdita di dati," +
            $" interruzioni o problemi.\n\n" +
            $"Premi <b>Avanti</b> per iniziare la migrazione." +
            $"</html>";

    }

    /// <summary>
    /// Abilita/disabilita il tasto 'NextButton'.
    /// </summary>
    private void AbilitaDisabilitaNext(bool pAbilita)
    {
        // Each step disables Next on entry and enables it only on success, so a failed step leaves
        // the user unable to advance except by a retry through page changes.
        wizMigrazione.NextButton.Enabled = pAbilita;
    }

    /// <summary>
    /// Abilita/disabilita il tasto 'BackwardButton'.
    /// </summary>
    private void AbilitaDisabilitaBack(bool pAbilita)
    {
        wizMigrazione.BackButton.Enabled = pAbilita;
    }

    /// <summary>
    /// Appends one bold, colored line to a label's existing text rather than replacing it. Each
    /// step can therefore build a running log.
    /// </summary>
    private void AggiornaLabelConEsito(RadLabel label, string messaggio, ColoriMessaggiEnum colore )
    {
        // Labels are touched through UpdateThreadSafe because callers may continue on another
        // thread after an await or from restore output events.
        this.UpdateThreadSafe(() =>
        {
            // Limita la lunghezza del messaggio
            if (messaggio.Length > 500)
            {
                // Caps the shown text. A 600-character message keeps its first 500 characters
                // followed by "...".
                messaggio = messaggio[..500] + "...";
            }

            // Creiamo il nuovo messaggio con l'aggiunta in grassetto
            var messaggioAggiornato = $"<b><span style='color:{colore};'>{messaggio}</span></b><br/>";

            // Aggiungiamo il nuovo messaggio alla label
            label.Text += messaggioAggiornato;

            // Inseriamo il tag <html> all'inizio e alla fine per assicurarci che la formattazione venga applicata correttamente
            label.Text = "<html>" + label.Text + "</html>";
        });
    }

    /// <summary>
    /// Text for display only. Database "Studio", server "srv" and port 5432 give "'Studio' sul
    /// server 'srv:5432'".
    /// </summary>
    private string GetNomeArchivio()
    {
        CParametriConnessioneDB paramsDB = _gestionale.ParametriDB;        
        return $"'{paramsDB.Database}' sul server '{paramsDB.Server}:{paramsDB.Port}'";
    }

    private string GetNomeArchivioRinominato()
    {
        // Appends the suffix and lowercases the whole name, so 'Studio' becomes
        // 'studio_migratovbox'. Rename, backup and rollback all rely on getting the same name from
        // here: once step 1 has read the connection, from that name, since step 4 points the
        // configuration at the V-Box archive.
        return ((_parametriConnessioneDB ?? _gestionale.ParametriDB).Database + "_migratovbox").ToLowerInvariant();
    }

    /// <summary>
    /// Same server, port and credentials as the step 1 connection, but aimed at the renamed
    /// archive. This needs _parametriConnessioneDB, so it only works after step 1 has succeeded.
    /// </summary>
    private CParametriConnessioneDB GetParametriConnessioneDBRinominato()
    {
        var dbParamsRinominato = new CParametriConnessioneDB()
        {
            Server = _parametriConnessioneDB.Server,
            Port = _parametriConnessioneDB.Port,
            User = _parametriConnessioneDB.User,
            Password = _parametriConnessioneDB.Password,
            Database = GetNomeArchivioRinominato()
        };

        return dbParamsRinominato;
    }

    /// <summary>
    /// Returns an Ok result unless a check fails. Each failure adds an error sub-result and returns
    /// at once, and IngressoStep1 reads IsOk and GetEsitiErrore from it.
    /// </summary>
    private async Task<CEsitoOperazione> VerificaUtentiConnessi()
    {
        var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Verifica eventuali utenti connessi al db");

        try
        {
            // Connects to the archive itself, not to the system database, because it asks who is
            // connected to this archive.
            var dbCliente = new CDatabase(_parametriConnessioneDB!.getConnectionString());
            var eDbInUso = await dbCliente.IsDbInUsoDaAltriUtenti();

            if (eDbInUso.Failure)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Fallita verifica se db " + _parametriConnessioneDB.Database + " in uso da altri utenti."), true);
                return esito;
            }

            // Data is true when other sessions are open. In that case the user must agree before
            // their connections are ended, and a No stops step 1.
            if (eDbInUso.Data)
            {
                if (MessageBox.Show("Ci sono attualmente altri utenti connessi al db " + _parametriConnessioneDB.Database + ".\n\nVuoi disconnetterli? ", "Conferma disconnessione utenti", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Ci sono attualmente altri utenti connessi al db " + _parametriConnessioneDB.Database + "."), true);
                    return esito;
                }

                // Se l'utente acconsente termina le connessioni
                var eTermina = await dbCliente.TerminaConnessioni();

                // Failing to end the other sessions also stops the step, because renaming an
                // archive that is still in use is not attempted.
                if( eTermina.Failure)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Fallita terminazione delle connessioni al db " + _parametriConnessioneDB.Database + "."), true);
                    return esito;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception becomes an error sub-result carrying the calling function's name, so
            // step 1 reports it in its label instead of throwing.
            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - {ex}"), true);
            return esito;
        }

        return esito;
    }

    /// <summary>
    /// Ingresso del primo passo
    /// </summary>
    private async Task<bool> IngressoStep1()
    {
        // Clears the previous log so a re-entry into the page starts clean.
        lblTestoStep1.Text = "";
        AbilitaDisabilitaNext(false);

        // Cliente
        var eCliente = _gestionale.GetClienteAssociato(_utente);

        // A missing associated client ends the step with the error text from the lookup.
        if (eCliente.GetdatoAggiuntivoTipizzato() == null)
        {
            AggiornaLabelConEsito(lblTestoStep1, eCliente.GetEsitiErrore(), ColoriMessaggiEnum.red);
            return false;
        }

        _cliente = eCliente.GetdatoAggiuntivoTipizzato();

        // Servizio Vbox
        AggiornaLabelConEsito(lblTestoStep1, $"Ottieni dati servizio V-BOX...", ColoriMessaggiEnum.orange);

        // Reads the V-Box service data (host, database name, Samba details, id). Steps 3 and 4 and
        // the CRM calls depend on this.
        var risposta_Schedule = _utente.GetServizioVBox(_gestionale);
        if (!risposta_Schedule.IsOk)
        {
            frmBase.App!.LogService.LogError("Errore: " + risposta_Schedule.GetEsitiErrore(), "", null);
            AggiornaLabelConEsito(lblTestoStep1, "Impossibile ottenere i dati del servizio V-Box", ColoriMessaggiEnum.red);
            return false;
        }

        _servizioVBOX = risposta_Schedule.GetdatoAggiuntivoTipizzato();

        AggiornaLabelConEsito(lblTestoStep1, $"Ottieni dati servizio VBOX completato con successo", ColoriMessaggiEnum.green);

        AggiornaLabelConEsito(lblTestoStep1, $"Inizio verifica connettività con il server V-Box...", ColoriMessaggiEnum.orange);

        // Reset before the checks so that a failed retry cannot keep the result of an earlier
        // success.
        _connessioneVpnVerificata = false;

        var eParamsDB = _gestionale.GetParametriConnessioneDB();
        if( eParamsDB.Failure)
        {
            AggiornaLabelConEsito(lblTestoStep1, $"Impossibile ottenere i parametri di connessione al database per il gestionale {_gestionale}.", ColoriMessaggiEnum.red);
            return false;
        }
        // Stored for the whole wizard. Rename, backup, user check and Rollback all build on this
        // copy.
        _parametriConnessioneDB = eParamsDB.Data;
        var db = new CDatabase(_parametriConnessioneDB.getConnectionString());

        // Reads, from the local archive, the shared-folder entry recorded for this machine's name.
        // The value is kept for the result before any change is made.
        var ePercorsoSamba = await db.GetPercorsoCartellaCondivisa(Environment.MachineName);
        if (!ePercorsoSamba.Success)
        {
            AggiornaLabelConEsito(lblTestoStep1, $"Impossibile ottenere il percorso della condivisione samba per il gestionale {_gestionale}.", ColoriMessaggiEnum.red);
            return false;
        }

        // il percorso di samba potrebbe essere nel formato: 'tmaxlegalhub_30-09-2024', ma va trasformato in 'C:\cartella_condivisa\tmaxlegalhub_30-09-2024'
        _percorsoSambaPreMigrazione = ePercorsoSamba.Data.Replace("_", "\\");

        // Both image lists are read now because the archive is renamed in step 2.
        var elencoFirme = await db.GetImmaginiFirmeAmministratori();
        if (!elencoFirme.Success)
        {
            AggiornaLabelConEsito(lblTestoStep1, $"Impossibile ottenere le immagini delle firme degli amministratori per il gestionale {_gestionale}.", ColoriMessaggiEnum.red);
            return false;
        }
        _percorsiFirme = elencoFirme.Data;

        var elencoCopertine = await db.GetImmaginiCopertineCondomini();
        if (!elencoCopertine.Success)
        {
            AggiornaLabelConEsito(lblTestoStep1, $"Impossibile ottenere le immagini delle copertine dei condomini per il gestionale {_gestionale}.", ColoriMessaggiEnum.red);
            return false;
        }
        _percorsiCopertineCondomini = elencoCopertine.Data;

        AggiornaLabelConEsito(lblTestoStep1, $"Verifica utenti connessi al db " + GetNomeArchivio() + ".", ColoriMessaggiEnum.orange);

        // Runs before the VPN checks. If the user refuses to disconnect other sessions, step 1
        // stops here.
        var esitoVerificaUtenti = await VerificaUtentiConnessi();

        if (!esitoVerificaUtenti.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep1, esitoVerificaUtenti.GetEsitiErrore(), ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep1, $"Verifica utenti connessi al db completata con successo.", ColoriMessaggiEnum.green);

        AggiornaLabelConEsito(lblTestoStep1, $"Inizio verifica presenza 'OpenVPN Connect'...", ColoriMessaggiEnum.orange);

        // Confirms that the VPN client is installed before waiting for the tunnel.
        var esitoVerifica = await CUtility.VerificaSeOpenVpnConnectInstallato(frmBase.App);
        if( !esitoVerifica.IsOk)
        {
            frmBase.App!.LogService.LogError(esitoVerifica.GetEsitiErrore(), "", null);
            AggiornaLabelConEsito(lblTestoStep1, $"Il software 'OpenVPN Connect' non è installato.", ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep1, $"Verifica presenza 'OpenVPN Connect' completata con successo.", ColoriMessaggiEnum.green);

        AggiornaLabelConEsito(lblTestoStep1, $"Inizio verifica connessione VPN...", ColoriMessaggiEnum.orange);
        // Verifica connessione alla VPN
        int timeoutInSecondi = 60;
        // Shows a progress form while waiting up to 60 seconds for the V-Box server to answer over
        // the VPN.
        var result = await FrmProgress.MostraForm<CEsitoOperazione>("", "Verifica connessione V-BOX...", this, async () => await CUtility.WaitForVpnAsync(frmBase.App, _servizioVBOX, timeoutInSecondi), false);

        if (!result.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep1, $"Il server V-BOX ({_servizioVBOX.ip_db}) non è raggiungibile. Ripristinare connessione Vpn", ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep1, "Connessione V-BOX verificata con successo.", ColoriMessaggiEnum.green);
        // Set last, only after every earlier check has passed, so the step 1 validator lets Next
        // through only after a full successful run.
        _connessioneVpnVerificata = true;

        AbilitaDisabilitaNext(true);

        return true;
    }

    /// <summary>
    /// Inizio passo del backup dell'archivio.
    /// </summary>
    private async Task<bool> IngressoStep2()
    {
        // Clears backup and restore flags on every entry, so a stale success cannot let the user
        // skip a fresh backup.
        lblTestoStep2.Text = "";

        _backupArchivioFatto = false;
        _restoreArchivioFatto = false;

        AbilitaDisabilitaNext(false);

        // Ottiene i dati di versione del gestionale
        var ris = await _gestionale.GetDatiVersioneGestionale();
        // The archive version is needed only to build the suggested backup file name.
        if (ris.Failure)
        {
            AggiornaLabelConEsito(lblTestoStep2, $"Impossibile leggere la versione attuale dell'archivio collegato al gestionale '{_gestionale.Software.Descrizione}'.", ColoriMessaggiEnum.red);
            return false;
        }

        var dati = ris.Data;
        // Drops the dots, so a version that prints as 3.2.1 becomes 321 in the file name.
        string versionString = dati.VersioneAttualeDB.ToString().Replace(".", "");

        // Rinomina il db
        AggiornaLabelConEsito(lblTestoStep2, $"Tentativo di rinominare il db {_parametriConnessioneDB.Database} in {GetNomeArchivioRinominato()}.", ColoriMessaggiEnum.orange);

        // Uses the system-database connection string, since an archive is not renamed through a
        // connection to itself.
        var dbCliente = new CDatabase(_parametriConnessioneDB!.getConnectionStringForSystemDB());

        // The rename happens before the backup, so from this point the archive is closed to anyone
        // using the old name.
        var esitoRinominaDb = await dbCliente.RinominaDatabase(_parametriConnessioneDB.Database, GetNomeArchivioRinominato());
        if (esitoRinominaDb.Failure)
        {
            AggiornaLabelConEsito(lblTestoStep2, $"Fallita rinomina del db {_parametriConnessioneDB.Database} in {GetNomeArchivioRinominato()}.\n\n" +
                        $"Dettaglio: {esitoRinominaDb.GetMessage()}.", ColoriMessaggiEnum.red);
            return false;
        }
        AggiornaLabelConEsito(lblTestoStep2, $"Tentativo di rinominare il db {_parametriConnessioneDB.Database} in {GetNomeArchivioRinominato()} " +
            $"effettuato con successo.", ColoriMessaggiEnum.green);

        // Set straight after the rename succeeds, so Rollback undoes it even if the backup that
        // follows fails or is cancelled.
        _archivioRinominato = true;

        // The backup must read from the renamed archive because the original name no longer
        // exists.
        var dbParamsRinominato = GetParametriConnessioneDBRinominato();
        var dbRinominato = new CDatabase(dbParamsRinominato!.getConnectionString());

        // Seleziona dove salvare il backup
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = CGestoreBackupRestore.GetFileFilterForDialog();
        saveFileDialog.Title = $"Salva il backup dell'archivio '{_gestionale.ParametriDB.Database}'";
        // The suggested name is the original archive name, a yyyyMMdd_HHmm timestamp and the
        // version digits, ending in "_pgbak", for example "Studio_<timestamp>.321_pgbak".
        saveFileDialog.FileName = $"{_gestionale.ParametriDB.Database}_{DateTime.Now.Formatta("yyyyMMdd_HHmm")}.{versionString}_pgbak";

        // Controlla se l'utente ha selezionato un percorso e ha cliccato su "OK"
        if (saveFileDialog.ShowDialog() != DialogResult.OK)
        {
            AggiornaLabelConEsito(lblTestoStep2, $"Annullato il backup di '{_gestionale.Software.Descrizione}'.", ColoriMessaggiEnum.red);
            return false;
        }
        // The full path is kept because step 3 restores from this file.
        _percorsoBackup = saveFileDialog.FileName;

        // Fa il backup
        AggiornaLabelConEsito(lblTestoStep2, $"Avvio del backup dell'archivio {_gestionale.Software.Descrizione}", ColoriMessaggiEnum.orange);

        // Runs the backup behind a progress form and turns the backup result into a
        // CEsitoOperazione error or success.
        var esito = await FrmProgress.MostraForm<CEsitoOperazione>("", "Backup dell'archivio...", this, async () =>
        {
            var esito = new CEsitoOperazione();

            var backupRestore = new CGestoreBackupRestore();
            // Directory and file name are passed separately, both split from the path chosen in
            // the dialog.
            var risbackup = await backupRestore.EseguiBackupPostgres(GetNomeArchivioRinominato(), dbParamsRinominato.User, dbParamsRinominato.Password,
                                                 dbParamsRinominato.Server, dbParamsRinominato.Port, Path.GetDirectoryName(_percorsoBackup), Path.GetFileName(_percorsoBackup), false);

            // Elaborazione dell'esito del backup
            if (risbackup.IsErrore)
            {
                esito = CEsitoOperazione.CreaEsitoErrore(risbackup.descrizione);
            }
            else
            {
                esito = CEsitoOperazione.CreaEsitoOK(true);
            }

            return esito;
        }, false);

        if (!esito.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep2, $"Errore durante backup del gestionale {_gestionale} - {esito.descrizione}", ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep2, $"Backup di {dbParamsRinominato} completato con successo in:\n\n{_percorsoBackup}", ColoriMessaggiEnum.green);

        // Set only after a successful backup. Together with _archivioRinominato it satisfies the
        // step 2 validator.
        _backupArchivioFatto = true;

        // Creo lo stato in DETAIL dell'organization
        var apiCrmClient = new CApiServerCrmGartevia();
        // Marks the V-Box service as "in_configurazione" in the CRM once the local data has been
        // saved.
        var eStatoVBox = await apiCrmClient.SetStatoVBox(new CUtenteCliente() { cliente = _cliente, utente = _utente },
            _servizioVBOX.id_vbox, "in_configurazione", cancellationToken);

        AbilitaDisabilitaNext(true);

        return true;
    }

    /// <summary>
    /// Inizio del passo del restore dell'archivio.
    /// </summary>
    private async Task<bool> IngressoStep3()
    {
        // Back is disabled along with Next for the whole of this step.
        lblTestoStep3.Text = "";

        AbilitaDisabilitaNext(false);
        AbilitaDisabilitaBack(false);

        _restoreArchivioFatto = false;

        // chiede la password per l'utente
        AggiornaLabelConEsito(lblTestoStep3, $"Richiesta password per l'accesso V-BOX", ColoriMessaggiEnum.orange);
        // Asks for the user's password, which is used both for the V-Box database login here and
        // for the connection written in step 4.
        var ePassword = frmBase.App.ChiediPasswordUtente(_utente);

        if( ePassword.Failure)
        {
            AggiornaLabelConEsito(lblTestoStep3, $"Impossibile procedere se non fornisci la password per l'utente {_utente.Login}.", ColoriMessaggiEnum.red);
            return false;
        }

        _passwordVBOX = ePassword.Data;

        // An empty answer is treated like a refused prompt, because the restore cannot log in
        // without a password.
        if (string.IsNullOrEmpty(_passwordVBOX))
        {
            AggiornaLabelConEsito(lblTestoStep3, $"Impossibile procedere se non fornisci la password per l'utente {_utente.Login}.", ColoriMessaggiEnum.red);
            return false;
        }

        // restore dell'archivio
        AggiornaLabelConEsito(lblTestoStep3, $"Inizio ripristino archivio in V-BOX", ColoriMessaggiEnum.orange);

        // Restores the file saved in step 2 into the V-Box database named by the service, behind a
        // progress form.
        var esito = await FrmProgress.MostraForm<CEsitoOperazione>("", "Ripristino dell'archivio in V-BOX...", this, async () =>
        {
            var esito = new CEsitoOperazione();

            // The port is the fixed V-Box port rather than one taken from the service data. Database
            // creation is off, ownership is not restored, and nome_db is passed both as the target
            // database and as the role name.
            var eRestore = await EseguiRestoreBackup(_percorsoBackup, _servizioVBOX.nome_db, _utente.LoginVBox, _passwordVBOX, _servizioVBOX.ip_db, CUtility.PORTA_DB_VBOX.ToString(), false, true, _servizioVBOX.nome_db);

            // Elaborazione dell'esito del restore
            if (eRestore.IsErrore)
            {
                esito = CEsitoOperazione.CreaEsitoErrore(eRestore.descrizione);
                // The restore's extra data is kept on both outcomes, so the caller of the progress
                // form receives it whether or not the restore failed.
                esito.datoAggiuntivo = eRestore.GetdatoAggiuntivoTipizzato();
            }
            else
            {
                esito = CEsitoOperazione.CreaEsitoOK(true);
                esito.datoAggiuntivo = eRestore.GetdatoAggiuntivoTipizzato();
            }

            return esito;
        }, false);

        if (!esito.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep3, $"Fallito il ripristino del database in" +
                $" {_servizioVBOX.nome_db}.\n\nDettaglio: {esito.descrizione}", ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep3, $"Ripristino dell'archivio in {_servizioVBOX.nome_db} effettuato con successo.", ColoriMessaggiEnum.green);

        // Set only after a successful restore, which is what the step 3 validator checks before
        // allowing Next.
        _restoreArchivioFatto = true;

        AbilitaDisabilitaNext(true);

        return true;
    }

    /// <summary>
    /// Wraps the restore so its output can be shown live. Output is echoed into the step 3 label
    /// only when advanced operations are enabled.
    /// </summary>
    private async Task<CEsitoOperazione<CGestoreBackupRestore.CResultRestoreBackup>> EseguiRestoreBackup(string nomeFileBackupInput, string nomeDB, string user, string password, string host, string port, bool creazionedb, bool noOwnerShip, string roleName)
    {
        string errorLog = "";

        var gestoreBackupRestore = new TLauncher.Varie.GestioneBackup.CGestoreBackupRestore();
        // Empty output lines are skipped, so blank lines from the restore never reach the label.
        gestoreBackupRestore.DataReceivedEventHandler += (s, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                errorLog += e.Data + Environment.NewLine;

                if (CContestoApplicazione.AbilitaOperazioniAvanzate)
                {
                    AggiornaLabelConEsito(lblTestoStep3, $"{e.Data}", ColoriMessaggiEnum.blue);
                }
            }
        };

        // Shows the command line actually run, again only when advanced operations are enabled.
        gestoreBackupRestore.GetLastCommandLine += (s, e) =>
        {
            if (CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                AggiornaLabelConEsito(lblTestoStep3, $"Comando: {e}", ColoriMessaggiEnum.blue);
            }
        };

        return await gestoreBackupRestore.EseguiRestorePostgres(nomeFileBackupInput, nomeDB, user, password, host, port, creazionedb, noOwnerShip, roleName);
    }

    /// <summary>
    /// Ingresso del passo di riconfigurazione del gestionale.
    /// </summary>
    private async Task<bool> IngressoStep4()
    {
        // Back is disabled here as well, so the configuration rewrite cannot be followed by a
        // return to earlier steps.
        lblTestoStep4.Text = "";

        AbilitaDisabilitaNext(false);
        AbilitaDisabilitaBack(false);

        // Both flags are cleared on entry, so a retry must redo both the configuration and the
        // Samba credentials.
        _gestionaleRiconfigurato = false;
        _credenzialiSambaSalvate = false;

        var filenameConfig = Path.Combine(_gestionale.CartellaGestionale, _gestionale.Software.NomeFileConfigurazione);

        // Riconfigura il file di configurazione
        var esitoConfigura = _gestionale.SalvaFileConfigurazioneDB(_servizioVBOX.nome_db, _utente.LoginVBox, _passwordVBOX,
            _servizioVBOX.ip_db, CUtility.PORTA_DB_VBOX.ToString(), CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE);

        // If writing the configuration fails, _gestionaleRiconfigurato stays false and Rollback
        // leaves the configuration file alone.
        if( esitoConfigura.Failure)
        {
            AggiornaLabelConEsito(lblTestoStep4, $"Fallita la riconfigurazione della connessione del gestionale {_gestionale}.\n\nDettaglio: {esitoConfigura.GetMessage()}.",
                                  ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep4, $"Riconfigurazione della connessione del gestionale {_gestionale} effettuata con successo", ColoriMessaggiEnum.green);

        // Set before the Samba steps, so even if they fail Rollback still rewrites the
        // configuration back to the local archive.
        _gestionaleRiconfigurato = true;

        AggiornaLabelConEsito(lblTestoStep4, "Creazione credenziali windows per cartella condivisa...", ColoriMessaggiEnum.orange);

        // Salva le credenziali di windows per cartella condivisa
        var esitoCredenziali = _utente.SalvaCredenzialiWindowsVBox(_servizioVBOX, false);
        // Saves Windows credentials for the V-Box shared folder so the program can reach the Samba
        // share.
        if (!esitoCredenziali.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep4, 
                    $"Fallita la creazione delle credenziali " +
                    $"windows per la connessione alla cartella condivisa {_servizioVBOX.ip_samba}.\n\n" +
                    $"Dettaglio: {esitoCredenziali.GetEsitiErrore()}.", ColoriMessaggiEnum.red);

            return false;
        }

        AggiornaLabelConEsito(lblTestoStep4, "Creazione credenziali windows per cartella condivisa completata con successo", ColoriMessaggiEnum.green);

        // Checks that the share can actually be reached with the saved credentials. The value it
        // returns is the path shown in the success line.
        var accessibilitàSamba = await CUtente.VerificaAccessibilitaCartellaSamba(_servizioVBOX, _gestionale);

        if( !accessibilitàSamba.IsOk)
        {
            AggiornaLabelConEsito(lblTestoStep4, accessibilitàSamba.GetEsitiErrore(), ColoriMessaggiEnum.red);
            return false;
        }

        AggiornaLabelConEsito(lblTestoStep4, "Verificato accesso alla cartella Samba: " + accessibilitàSamba.GetdatoAggiuntivoTipizzato() + ".", ColoriMessaggiEnum.green);

        // Set only after the share is confirmed reachable. The step 4 validator needs this flag
        // and _gestionaleRiconfigurato.
        _credenzialiSambaSalvate = true;

        // Creo lo stato in DETAIL dell'organization
        var apiCrmClient = new CApiServerCrmGartevia();
        // Marks the service as "configurata" in the CRM once the program points at V-Box and the
        // share is reachable.
        var eStatoVBox = await apiCrmClient.SetStatoVBox(new CUtenteCliente() { cliente = _cliente, utente = _utente },
            _servizioVBOX.id_vbox, "configurata", cancellationToken);

        AbilitaDisabilitaNext(true);

        return true;
    }

    /// <summary>
    /// Ingresso del passo finale.
    /// </summary>
    private Task<bool> IngressoStepFinale()
    {
        // Only a message is added here; Finish is what sets _wizardCompletato.
        AggiornaLabelConEsito(lblPassoFinale, $"Operazione completata con successo.", ColoriMessaggiEnum.green);
        return Task.FromResult(true);
    }

    /// <summary>
    /// Restituisce il pagina corrente del wizard
    /// </summary>
    private WizardPage GetPaginaCorrente()
    {
        return wizMigrazione.SelectedPage;
    }

    /// <summary>
    /// Dispatches on the page just selected. Pages with no branch, such as the welcome page, start
    /// nothing.
    /// </summary>
    private void WizMigrazione_SelectedPageChanged(object sender, SelectedPageChangedEventArgs e)
    {
        // Runs the step without blocking the UI event. The step's bool result is not used here,
        // and the outcome reaches the Next check through the step's flags.
        this.FireAndForgetSafeAsync(async () =>
        {
            frmBase.App.LogService.LogTesting("WizMigrazione_SelectedPageChanged: Pagina attuale " + GetPaginaCorrente().Name);

            if (GetPaginaCorrente() == pagPasso1)
            {
                await IngressoStep1();
            }
            else if (GetPaginaCorrente() == pagPasso2)
            {
                await IngressoStep2();
            }
            else if (GetPaginaCorrente() == pagPasso3)
            {
                await IngressoStep3();
            }
            else if (GetPaginaCorrente() == pagPasso4)
            {
                await IngressoStep4();
            }
            else if (GetPaginaCorrente() == pagFinale)
            {
                await IngressoStepFinale();
            }
        }, frmBase.App.LogService);
    }

    private void WizMigrazione_Help(object sender, EventArgs e)
    {
        frmBase.App.LogService.LogTesting("WizMigrazione_Help: Pagina attuale " + GetPaginaCorrente().Name);
    }

    private void WizMigrazione_Cancel(object sender, EventArgs e)
    {
        frmBase.App.LogService.LogTesting("WizMigrazione_Cancel: Pagina attuale " + GetPaginaCorrente().Name);

        // Closes without setting _wizardCompletato, so MostraForm then offers Rollback.
        this.DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// Chiude il wizard con un risultato positivo
    /// </summary>
    private void WizMigrazione_Finish(object sender, EventArgs e)
    {
        frmBase.App.LogService.LogTesting("WizMigrazione_Finish: Pagina attuale " + GetPaginaCorrente().Name);

        try
        {
            // Set before Close so that, once ShowDialog returns, MostraForm skips Rollback.
            _wizardCompletato = true;
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // If closing throws, the dialog result becomes Cancel, but _wizardCompletato is
            // already true.
            frmBase.App.LogService.LogError("Errore in 'WizMigrazione_Finish' Dettaglio:" + ex);
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }

    private void WizMigrazione_Previous(object sender, WizardCancelEventArgs e)
    {
        frmBase.App.LogService.LogTesting("WizMigrazione_Previous: Pagina attuale " + GetPaginaCorrente().Name);
    }

    /// <summary>
    /// Runs before the wizard advances. Setting e.Cancel keeps the current page.
    /// </summary>
    private void WizMigrazione_Next(object sender, WizardCancelEventArgs e)
    {
        frmBase.App.LogService.LogTesting("WizMigrazione_Next: Pagina attuale " + GetPaginaCorrente().Name);

        // Checks the page being left, not the page being entered.
        if (!ValidazioneStep(GetPaginaCorrente()))
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Adds one rule that fails unless step 1 reached its end successfully.
    /// </summary>
    private void ConfiguraValidatorePasso1()
    {
        ValidatoreForm.AggiungiValidazionePersonalizzata(() =>
        {
            CResult<bool> eEsito = new CSuccessResult<bool>(true);

            if (!_connessioneVpnVerificata)
            {
                eEsito = new CErrorResult<bool>("Impossibile procedere se la connessione vpn non è verificata.");
            }

            return eEsito;
        }, "Verifica connessione vpn");
    }

    private void ConfiguraValidatorePasso2()
    {
        ValidatoreForm.AggiungiValidazionePersonalizzata(() =>
        {
            CResult<bool> eEsito = new CSuccessResult<bool>(true);

            // Both flags are needed, because a rename without a completed backup is not enough to
            // continue.
            if (!_backupArchivioFatto || !_archivioRinominato)
            {
                eEsito = new CErrorResult<bool>("Impossibile procedere se il backup dell'archivio non è stato fatto.");
            }

            return eEsito;
        }, "Verifica backup dell'archivio");
    }

    /// <summary>
    /// Passes only when the restore into V-Box has succeeded in this session.
    /// </summary>
    private void ConfiguraValidatorePasso3()
    {
        ValidatoreForm.AggiungiValidazionePersonalizzata(() =>
        {
            CResult<bool> eEsito = new CSuccessResult<bool>(true);

            if (!_restoreArchivioFatto)
            {
                eEsito = new CErrorResult<bool>("Impossibile procedere se il restore dell'archivio non è stato fatto.");
            }

            return eEsito;
        }, "Verifica ripristino archivio");
    }

    /// <summary>
    /// When both flags are false the Samba message is the one reported, because it is assigned
    /// last.
    /// </summary>
    private void ConfiguraValidatorePasso4()
    {
        ValidatoreForm.AggiungiValidazionePersonalizzata(() =>
        {
            CResult<bool> eEsito = new CSuccessResult<bool>(true);

            if (!_gestionaleRiconfigurato)
            {
                eEsito = new CErrorResult<bool>("Impossibile procedere se la riconfigurazione del gestionale non è stata completata.");
            }

            if (!_credenzialiSambaSalvate)
            {
                eEsito = new CErrorResult<bool>("Impossibile procedere se le credenziali per la cartella condivisa non sono state salvate.");
            }

            return eEsito;

        }, "Riconfigurazione gestionale");
    }

    /// <summary>
    /// Builds the rules for one page and evaluates them. Reset comes first so that rules added for
    /// earlier pages do not pile up across calls.
    /// </summary>
    private bool ValidazioneStep(WizardPage pPaginaWizard)
    {
        ValidatoreForm.Reset();

        if (pPaginaWizard == pagPasso1)
        {
            ConfiguraValidatorePasso1();
        }
        else if (pPaginaWizard == pagPasso2)
        {
            ConfiguraValidatorePasso2();
        }
        else if (pPaginaWizard == pagPasso3)
        {
            ConfiguraValidatorePasso3();
        }
        else if (pPaginaWizard == pagPasso4)
        {
            ConfiguraValidatorePasso4();
        }
        else if (pPaginaWizard == pagFinale)
        {
            // nessun controllo
        }

        // Validazione evaluates whatever rules are registered at this point, including the custom
        // rule just added.
        var eEsito = this.Validazione();
        if (eEsito.Failure)
        {
            // The failure message is shown to the user before the caller cancels the page change.
            frmBase.SegnalaErroreValidazione(eEsito.GetMessage());
        }

        return eEsito.Success;
    }

    private void frmWizardVboxMigration_Shown(object sender, EventArgs e)
    {
        // Runs validation once when the form is first shown, and its result is not used.
        Validazione();
    }

    /// <summary>
    /// Left empty, because the rules are added per page in ValidazioneStep.
    /// </summary>
    protected override void ConfiguraValidatore()
    {

    }

    /// <summary>
    /// Undoes, in order, the rename, the configuration change and the CRM state. Nothing is done
    /// when neither the rename nor the reconfiguration happened.
    /// </summary>
    private async Task Rollback()
    {
        try
        {
            // A wizard left before any change needs no undo and no prompt.
            if (!_archivioRinominato && !_gestionaleRiconfigurato)
            {
                return;
            }

            // Because of the short-circuit, the second question is asked only after a No to the
            // first. The rollback is skipped only when the user answers No and then confirms with Yes.
            if (MessageBox.Show("Lo wizard di migrazione non è stato completato\n\nVuoi ripristinare la situazione precedente ?", "Annullamento wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes &&
                MessageBox.Show("Annullando il ripristino della situazione precedente\npotrebbe non essere più possibile l'accesso all'archivio\n\nSei proprio sicuro di annullare il ripristino?", "Annullamento wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                return;
            }

            if (_archivioRinominato)
            {
                var dbCliente = new CDatabase(_parametriConnessioneDB!.getConnectionStringForSystemDB());
                // Renames the suffixed archive back to the original name through the system
                // database.
                var eRinomina = await dbCliente.RinominaDatabase(GetNomeArchivioRinominato(), _parametriConnessioneDB.Database);
                if (eRinomina.Failure)
                {
                    frmBase.App.LogService.LogError("Errore durante il rollback: " + eRinomina.GetMessage());
                    MessageBox.Show($"Impossibile rinominare il db {GetNomeArchivioRinominato()} in {_parametriConnessioneDB.Database}.\n\nDettaglio: {eRinomina.GetMessage()}", "Annullamento wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A failed rename back stops the rollback, leaving the configuration and the
                    // CRM state as they are.
                    return;
                }

                // Cleared so a later call does not try to rename a second time.
                _archivioRinominato = false;
            }

            // Writes the original local database, user, password, server and port back into the
            // program's configuration.
            if (_gestionaleRiconfigurato)
            {
                // Riconfigura il file di configurazione con i parametri originali
                _gestionale.SalvaFileConfigurazioneDB(_parametriConnessioneDB.Database, _parametriConnessioneDB.User, _parametriConnessioneDB.Password,
                   _parametriConnessioneDB.Server, _parametriConnessioneDB.Port, CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE);
            }

            // ripristino vBox
            var apiCrmClient = new CApiServerCrmGartevia();
            // Returns the service to "da_configurare" in the CRM, undoing the states set by steps
            // 2 and 4.
            var eStatoVBox = await apiCrmClient.SetStatoVBox(new CUtenteCliente() { cliente = _cliente, utente = _utente },
                _servizioVBOX.id_vbox, "da_configurare", cancellationToken);

            MessageBox.Show("Ripristino della situazione precedente\ncompletato con successo.", "Annullamento wizard", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Any exception is only logged, with its message, and the user gets no further notice.
            frmBase.App.LogService.LogError("Errore durante il rollback: " + ex.Message);
        }
    }

}
