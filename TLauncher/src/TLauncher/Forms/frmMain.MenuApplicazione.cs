/*
 * Defines the partial of the main form that builds its application menu and handles what that
 * menu's entries do. CostruisciMenuContestualeApplicazione fills btnMenu through the
 * AggiungiVoceMenu overloads, and each entry's click handler opens dialogs, changes configuration
 * or starts work such as the file-upload test or the background file copy. The long-running paths
 * report back through AggiornaProgressGlobale and tray notifications rather than through return
 * values. Several entries appear only when CContestoApplicazione.isDebugging or
 * AbilitaOperazioniAvanzate is set, and the menu is cleared and rebuilt on each build call.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.Configurazione;
using TLauncher.forms.userControls;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.varie.viewModels;
using DalriNixCommon;
using Serilog;
using TLauncher.Varie.Logging;
using TLauncher.Applicazione.API.moduli.fiscali;
using MessaggiTrayGeco.Fiscali;
using AutoUpdaterDotNET;


using System.Management;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Threading;
using Microsoft.Win32;
using RestSharp;
using TLauncher.Forms;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.Applicazione;
using System.Text.Json;
using System.Threading.Tasks;
using Telerik.WinControls.Primitives;
using File = System.IO.File;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using RestSharpResponse = RestSharp.RestResponse;
using RestSharpRequest = RestSharp.RestRequest;
using TLauncher.Applicazione.API;
using TLauncher.Applicazione.Varie.CopiaFiles;
using WindowsShortcutFactory;
using Microsoft.VisualBasic;


namespace TLauncher.forms
{
    public partial class frmMain : frmBase
    {
        /// <summary>
        /// Re-initializes the developer-mode service for the active account's login, then refreshes
        /// the displayed PC and user information.
        /// </summary>
        private void cmdAggiornaModalitaSviluppatore_Click(object sender, EventArgs e)
        {

            CUtente account = App.Configurazione.GestioneUtenti.AccountAttivo;

            // This runs before AggiornaInfoPcEUtenteLoggato, so the refresh takes place after the
            // service has been initialized for this login.
            TLauncher.Applicazione.GestioneAccount.CDeveloperModeService.Instance.Initialize(account.Login);


            AggiornaInfoPcEUtenteLoggato();

        }

        /// <summary>
        /// Guides the user through choosing a client, the selected management software and a ZIP
        /// file, then sends the file through the fiscal API as a ZIP backup. Cancelling any of the
        /// three choices returns false. Once the send has run it returns true whether it succeeded
        /// or not.
        /// </summary>
        private async Task<bool> TestFiscali()
        {
            CUtente account = App.Configurazione.GestioneUtenti.AccountAttivo;
            // The client list comes from the active account. Anything other than OK, including
            // closing the dialog, ends the test here.
            var risultatoSelezione = frmSelezionaElementoBase.MostraForm<frmSceltaCliente, CCliente>(account.listaClienti, "Scelta cliente", "Scegli cliente");

            if (risultatoSelezione.DialogResult != DialogResult.OK)
                return false;

            // This is null either when nothing is selected in ucElencoAggiornamenti or when the
            // selection has no configuration. Both cases get the same warning.
            CConfigurazioneGestionale? configurazione = ucElencoAggiornamenti.GetGestionaleSelezionato()?.GetConfigurazioneGestionale();

            if (configurazione == null)
            {
                MessageBox.Show("Seleziona un gestionale prima di procedere.",
                    "Nessun gestionale selezionato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Variabile per memorizzare il percorso del file selezionato
            string filePath = "";

            // Creazione della finestra di dialogo
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "File ZIP (*.zip)|*.zip"; // Filtro per mostrare solo file .zip
                openFileDialog.Title = "Seleziona un file ZIP";  // Titolo della finestra
                openFileDialog.Multiselect = false;             // Permette di selezionare solo un file

                // Mostra la finestra di dialogo e verifica se l'utente ha selezionato un file
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    filePath = openFileDialog.FileName; // Ottiene il percorso del file selezionato
                }
                else
                {
                    MessageBox.Show("Nessun file selezionato.",
                        "Operazione Annullata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false; // Esce dalla funzione se non è stato selezionato alcun file
                }
            }

            // The helper comes from the factory, and the software type sent with the file is taken
            // from the selected configuration.
            var api = CApiServerFactory.getFiscaliApiHelper();

            // Pairs the logged-in account with the client picked above, so the upload is made on
            // that client's behalf.
            CUtenteCliente accountCliente = new CUtenteCliente
            {
                utente = account,
                cliente = risultatoSelezione.ElementoSelezionato,
            };


            CMessaggioRichiestaInvioFileFiscale messaggio = new CMessaggioRichiestaInvioFileFiscale
            {
                PercorsoFile = filePath,
                Tipo = TipoFileFiscaleEnum.ZIP_BACKUP
            };

            // CancellationToken.None means that once started, the upload cannot be cancelled from
            // here.
            CMessaggioRispostaInvioFileFiscale risposta = await api.InvioFile(accountCliente, messaggio, configurazione.Software.TipoSoftware, CancellationToken.None);

            // Only a failed outcome is shown, with both the result object and its text response. A
            // successful send gives no feedback.
            if (!risposta.Esito.IsOk)
            {
                frmEsitoConLog.MostraForm("Esito", "Ecco il risultato del test", risposta.ToString() + "\n\n" + risposta.RispostaFormatoTesto, MessageBoxIcon.Warning, this);
            }

            return true;
        }

        /// <summary>
        /// Context-menu handler that starts the file migration for the management software the
        /// clicked menu belongs to. If that software cannot be resolved from the sender, nothing
        /// happens.
        /// </summary>
        private void MigrazioneVBoxFiles_Click(object sender, EventArgs e)
        {
            var gestionaleSelezionato = GetGestionaleMenuContestuale(sender);

            if (gestionaleSelezionato == null)
                return;

            // Fixed source and destination roots. Every copied path is built by combining one of
            // these with a relative part.
            string percorsoSambaOrigine = "C:\\Condivisioni\\CondivisaGeco";
            string percorsoSambaDestinazione = @"\\172.22.0.3\ddf871a4f8344a3d8972baaa065563df";

            // Each name encodes a relative path with underscores as separators. For example,
            // "_firme_neri_firma grande5.png" becomes "firme\neri\firma grande5.png" in
            // MigrazioneFilesVBox. Every underscore turns into a separator.
            var listaFirmeDaCopiare = new List<string>()
            {
                "_firme_bianchi orig.jpg",
                "_firme_verdi_anna - grande.jpg",
                "_firme_neri_firma grande5.png",
                "_firme_firma piccola gialli.jpg",
                "_firme_neri_firma molto piccola.png",
            };

            var listaCopertineCondominiDaCopiare = new List<string>()
            {
                "_copertine_copertina2.jpg",
                "_copertine_condominio1.jpg",
            };

            // The returned task is not awaited, so the handler returns at once. The copy continues
            // in the background and reports only through progress and notifications.
            MigrazioneFilesVBox(percorsoSambaOrigine, percorsoSambaDestinazione, listaFirmeDaCopiare,
                listaCopertineCondominiDaCopiare, false);
        }

        /// <summary>
        /// Runs a CCopiaFilesJob in one of two modes. A fresh run queues the whole root folder plus
        /// the listed personalization files. A resume run only points the job at
        /// pFileJobDaRecuperare. The outcome is shown through the progress bar and tooltips.
        /// </summary>
        private async Task<CEsitoOperazione> MigrazioneFilesVBox(string pPercorsoSambaOrigine, string pPercorsoSambaDestinazione, List<string> pListaFirmeDaCopiare, List<string> pListaCopertineCondominiDaCopiare, bool pRipresaJonInterrotto = false, string pFileJobDaRecuperare = "")
        {
            // The copy result never changes this esito; only the exception path adds an error
            // sub-result to it. On a normal run it comes back as NonAttiva.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.NonAttiva, "Copia dei files per V-Box");

            try
            {
                // The using block disposes the job once EsecuzioneAsync has completed or thrown.
                using (var backgroundCopyFiles = new CCopiaFilesJob())
                {
                    // Forwards the job's own notification events to the tray tooltip, using the
                    // title, timeout and icon the job supplies.
                    backgroundCopyFiles.NotificaMessaggio +=
                        (s, e) => { App.MostraToolTipNotifica(e.Messaggio, e.Titolo, e.Timeout, e.Icona); };

                    backgroundCopyFiles.Titolo = "Copia files V-Box";

                    // Checksum comparison is turned off for this job.
                    backgroundCopyFiles.UtilizzaCheckSum = false;

                    // Progress<T> captures the synchronization context present when it is created,
                    // here the caller's UI thread. Each report therefore updates the global
                    // progress bar with the percentage and the current file name.
                    var progress = new Progress<CopiaProgress>(report =>
                    {
                        AggiornaProgressGlobale(ElementVisibility.Visible, true, $"{report.Percentuale}% Copia file {report.NomeFile} in V-Box", report.Percentuale);
                    });


                    // A fresh run builds the file list. A resume run adds nothing and relies on
                    // the saved job file.
                    if (!pRipresaJonInterrotto)
                    {
                        // The whole subfolder is queued as a folder pair, so its contents go to
                        // the matching subfolder under the destination root.
                        string rootGecoServerOrigine = Path.Combine(pPercorsoSambaOrigine, "GeCoFile");
                        string rootGecoServerDestinazione = Path.Combine(pPercorsoSambaDestinazione, "GeCoFile");

                        //Copia tutti i files aggiungere cartella con cartelle dei gestionali
                        backgroundCopyFiles.AggiungiCartelle(rootGecoServerOrigine, rootGecoServerDestinazione);


                        List<string> listaPercorsi = new List<string>();

                        listaPercorsi.AddRange(pListaFirmeDaCopiare);
                        listaPercorsi.AddRange(pListaCopertineCondominiDaCopiare);


                        foreach (string percorsoRelativoPersonalizzazione in listaPercorsi)
                        {
                            // For "_copertine_condominio1.jpg" this gives
                            // "\copertine\condominio1.jpg". The leading separator is then removed
                            // below.
                            string percorsoRelativoPersonalizzationeCorretto = percorsoRelativoPersonalizzazione.Replace("_", "\\");


                            // A path starting with '\' is rooted, and Path.Combine would then
                            // discard the root given before it. Stripping the character keeps the
                            // result under the origin and destination roots.
                            if (percorsoRelativoPersonalizzationeCorretto.StartsWith('\\'))
                            {
                                percorsoRelativoPersonalizzationeCorretto =
                                    percorsoRelativoPersonalizzationeCorretto.Substring(1);
                            }

                            string pPercorsoFileOrigine = Path.Combine(pPercorsoSambaOrigine, percorsoRelativoPersonalizzationeCorretto);

                            string pPercorsoFileDestinazione = Path.Combine(pPercorsoSambaDestinazione, percorsoRelativoPersonalizzationeCorretto);

                            // Listed files that are missing at the source are skipped without any
                            // message.
                            if (File.Exists(pPercorsoFileOrigine))
                            {
                                backgroundCopyFiles.AggiungiFile(pPercorsoFileOrigine, pPercorsoFileDestinazione);
                            }
                        }

                    }
                    else
                    {
                        // In resume mode the job reloads its queue from this file instead of from
                        // the lists.
                        backgroundCopyFiles.PathPercorsoRecuperoCopiaInterrotta = pFileJobDaRecuperare;
                    }


                    // ConfigureAwait(false) lets the code after this await continue off the UI
                    // context. That includes the progress and tooltip calls below.
                    CEsitoOperazione esitoCopia = await backgroundCopyFiles.EsecuzioneAsync(CancellationToken.None, progress: progress).ConfigureAwait(false);


                    // Both branches hide the progress bar. Only the tooltip text and icon differ,
                    // and each tooltip shows for a timeout of 5.
                    if (!esitoCopia.IsOk)
                    {
                        AggiornaProgressGlobale(ElementVisibility.Hidden, true, "", 0);
                        App.MostraToolTipNotifica($"Copia fallita: {esitoCopia.GetEsitiErrore()}",
                            "Copia files V-Box", 5, ToolTipIcon.Error);
                    }
                    else
                    {
                        AggiornaProgressGlobale(ElementVisibility.Hidden, true, "", 0);
                        App.MostraToolTipNotifica($"Copia completata",
                            "Copia files V-Box", 5, ToolTipIcon.Info);
                    }
                }

                return esito;
            }
            catch (Exception e)
            {
                // Any exception from building or running the job is recorded as an error
                // sub-result together with the calling function's name, and the method does not
                // throw.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{e}'"), true);
            }

            return esito;
        }

        /// <summary>
        /// Restores the saved form size, but only when the window is in Normal state. A saved
        /// height of 0 means no size is stored, and the form keeps its current size.
        /// </summary>
        private void CalcolaDimensioneSmart()
        {
            try
            {
                if (WindowState != FormWindowState.Normal)
                    return;


                if (App.Configurazione.DimensioniForm.Altezza != 0)
                {
                    //Imposto la larghezza e l'altezza in base a quanto configurato in DPI 96 e lo ridimensiono in base allo scaling
                    float scaleLarghezza = this.DeviceDpi / 96f;
                    // The same factor is used for both dimensions, taken from DeviceDpi relative
                    // to the 96 DPI reference.
                    float scaleAltezza = this.DeviceDpi / 96f;

                    // Example: a saved width of 1200 with DeviceDpi 144 gives a scale of 1.5, so
                    // the width is set to 800. The cast to int truncates any fraction.
                    int LarghezzaDaImpostare = (int)(App.Configurazione.DimensioniForm.Larghezza / scaleLarghezza);
                    int AltezzaDaImpostare = (int)(App.Configurazione.DimensioniForm.Altezza / scaleAltezza);

                    //Recupero l'altezza dello schermo dove apro frmMain
                    int altezzaScreen = Screen.FromControl(this).WorkingArea.Height;

                    //Controllo se l'altezza che dovrebbe impostare è maggiore dell'altezza dello screen
                    if (AltezzaDaImpostare > altezzaScreen)
                    {
                        // Only the height is limited to the working area of the form's screen; the
                        // width is applied unchanged.
                        AltezzaDaImpostare = altezzaScreen;
                    }

                    this.Width = LarghezzaDaImpostare;
                    this.Height = AltezzaDaImpostare;
                }
            }
            catch (Exception ex)
            {

                // Errors are logged and swallowed, so the form simply keeps its previous size.
                App.LogService.LogError("Errore in CalcolaDimensioneSmart", ex: ex);

            }
        }

        /// <summary>
        /// Aggiunge una voce al menu con un evento click passato come parametro e il tag
        /// </summary>
        /// <param name="pMenuPadre"></param>
        /// <param name="testo"></param>
        /// <param name="eventoClick"></param>
        /// <param name="pTag"></param>
        /// <returns></returns>
        private RadMenuItem AggiungiVoceMenu(RadItemOwnerCollection pMenuPadre, string testo, EventHandler eventoClick = null, object pTag = null)
        {
            RadMenuItem voce = new RadMenuItem();

            // The Tag is set only when one is given; otherwise the item's default is left in
            // place.
            if (pTag != null)
                voce.Tag = pTag;

            voce.Text = testo;

            if (eventoClick != null)
            {
                // Removing before adding ensures the handler is attached to the item's Click no
                // more than once.
                voce.Click -= eventoClick;
                voce.Click += eventoClick;
            }

            // Items are appended, so the order of calls decides the order in the menu.
            pMenuPadre.Add(voce);

            return voce;
        }


        /// <summary>
        /// Aggiunge una voce al menu con un evento click passato come parametro
        /// </summary>
        /// <param name="pMenuPadre"></param>
        /// <param name="testo"></param>
        /// <param name="eventoClick"></param>
        /// <returns></returns>
        private ToolStripMenuItem AggiungiVoceMenu(ToolStripItemCollection pMenuPadre, string testo,
            EventHandler eventoClick = null)
        {
            ToolStripMenuItem voce = new ToolStripMenuItem();

            voce.Text = testo;

            if (eventoClick != null)
            {
                voce.Click -= eventoClick;
                voce.Click += eventoClick;
            }

            pMenuPadre.Add(voce);

            return voce;
        }

        /// <summary>
        /// Awaits the async menu action, then logs and shows a generic warning for any exception it
        /// throws. This matters because the click lambda below discards the task, so this is the
        /// only place such errors are handled.
        /// </summary>
        private async Task HandleMenuClickAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Errore imprevisto in menu contestuale: {ex}");
                MessageBox.Show("Si è verificato un errore durante l'operazione.", "Attenzione", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Aggiunge una voce al menu con una funzione async passata come parametro
        /// </summary>
        /// <param name="pMenuPadre"></param>
        /// <param name="testo"></param>
        /// <param name="eventoClickAsync"></param>
        /// <returns></returns>
        private ToolStripMenuItem AggiungiVoceMenu(ToolStripItemCollection pMenuPadre, string testo,
            Func<Task> eventoClickAsync)
        {
            var voce = new ToolStripMenuItem
            {
                Text = testo
            };

            if (eventoClickAsync != null)
            {
                // The returned task is not awaited; all errors surface through
                // HandleMenuClickAsync.
                voce.Click += (s, e) => HandleMenuClickAsync(eventoClickAsync);
            }

            pMenuPadre.Add(voce);

            return voce;
        }

        private void AggiungiVoceMenuSeparator(RadItemOwnerCollection pMenuPadre)
        {
            RadMenuSeparatorItem voce = new RadMenuSeparatorItem();

            pMenuPadre.Add(voce);
        }

        /// <summary>
        /// Builds the application menu first and then the menu of running instances.
        /// </summary>
        private void CostruisciMenuContestuali()
        {
            CostruisciMenuContestualeApplicazione();
            CostruisciMenuContestualeIstanzeInEsecuzione();
        }


        /// <summary>
        /// Costruisce i menu contestuali della config, aggiorna, etc
        /// </summary>
        private void CostruisciMenuContestualeApplicazione()
        {
            // Clearing first lets the menu be rebuilt without duplicating its entries.
            btnMenu.Items.Clear();

            AggiungiVoceMenu(btnMenu.Items, $"Configurazione...", MnuConfigurazione_Click);

            AggiungiVoceMenuSeparator(btnMenu.Items);

            AggiungiVoceMenu(btnMenu.Items, $"Ricarica... (F5)", MnuRicarica_Click);


            AggiungiVoceMenuSeparator(btnMenu.Items);

            AggiungiVoceMenu(btnMenu.Items, $"Aggiungi un software esistente...", MnuAddGestionale_Click);

            //Aggiungo un menu item con tutti i sofware disponibili da installare a seconda del brand

            var menuPadre = AggiungiVoceMenu(btnMenu.Items, $"Installa un nuovo software...");

            // The submenu gets one entry per software managed by the current brand. An empty list
            // leaves the submenu with no entries.
            List<CSoftware> listaSoftwareGestiti = CGestoreTipiSoftware.GetSoftwareGestitiDalBrand();

            foreach (CSoftware software in listaSoftwareGestiti)
            {
                var menuItem = AggiungiVoceMenu(menuPadre.Items, $"Installa '{software.Descrizione}'", InstallaNuovoSoftware_Click);
                // All entries share InstallaNuovoSoftware_Click, so the Tag holding the CSoftware
                // is what tells them apart.
                menuItem.Tag = software;
                // The image is a clone of the software's icon, resized to 32x32, so the resize is
                // applied to the copy rather than to software.Icona itself.
                menuItem.SvgImage = (RadSvgImage)software.Icona.Clone();
                menuItem.SvgImage = CImageManager.ResizeImageSvg(menuItem.SvgImage, 32, 32);
                menuItem.Enabled = true;
                menuItem.ToolTipText = "";
            }

            AggiungiVoceMenuSeparator(btnMenu.Items);

            AggiungiVoceMenu(btnMenu.Items, $"Verifica presenza aggiornamenti...", MnuVerificaAggiornamenti_Click);
            AggiungiVoceMenu(btnMenu.Items, $"Esegui tutti gli aggiornamenti...", cmdEseguiAggiornamentoGestionali_Click);

            // The caption names the mode the entry switches to, which is the opposite of the
            // current VisualizzazioneCompatta value.
            var menuVistaCompatta = AggiungiVoceMenu(btnMenu.Items, App.Configurazione.VisualizzazioneCompatta ? $"Visualizzazione dettagliata" : "Visualizzazione compatta");
            // The handler is attached after creation because it needs the item reference to update
            // that item's own caption. It flips the flag, updates the caption and reloads the list
            // in the new layout.
            menuVistaCompatta.Click += (s, e) =>
            {
                App.Configurazione.VisualizzazioneCompatta = !App.Configurazione.VisualizzazioneCompatta;
                menuVistaCompatta.Text = App.Configurazione.VisualizzazioneCompatta ? $"Visualizzazione dettagliata" : "Visualizzazione compatta";
                AggiornaDatiListaGestionaliCompleta();
            };



            // Test entries are added only while debugging.
            if (CContestoApplicazione.isDebugging)
            {
                //Se lo sono , aggiungo alcuni pulsanti di test

                AggiungiVoceMenuSeparator(btnMenu.Items);

                AggiungiVoceMenu(btnMenu.Items, $"Test...", cmdTest_Click);

                AggiungiVoceMenu(btnMenu.Items, $"Test applicazione stile...", cmdTestApplicaStile_Click);



                AggiungiVoceMenu(btnMenu.Items, $"Riavvia VoIP...", cmdRiavviaVoip_Click);



                AggiungiVoceMenu(btnMenu.Items, "Test notifica...", cmdTestNotifica_Click);

                AggiungiVoceMenu(btnMenu.Items, "Test eccezioni...", cmdTestEccezioni_Click);

                // The handler copies the item's checked state into the global flag for testing
                // updates.
                EventHandler eventHandler = (s, e) =>
                {
                    CContestoApplicazione.isTestingAggiornamenti = (s as RadMenuItem).IsChecked;
                };

                RadMenuItem modalitaTest = AggiungiVoceMenu(btnMenu.Items, "Modalità test aggiornamenti", eventHandler);
                modalitaTest.CheckOnClick = true;
                // The initial check mark mirrors the current flag, so a rebuilt menu keeps the
                // state.
                modalitaTest.IsChecked = CContestoApplicazione.isTestingAggiornamenti;
            }


            // Entries for advanced operations. Some of them are further limited to debugging.
            if (CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                EventHandler eventHandlerLog = (s, e) =>
                {
                    frmLog finestraLog = new frmLog();
                    finestraLog.MostraForm();
                };

                AggiungiVoceMenu(btnMenu.Items, $"Log...", eventHandlerLog);

                EventHandler eventHandlerImage = (s, e) =>
                {
                    CImageManager.CheckImmagini();
                    CImageManager.CheckImmaginiSuDiscoMaNonDefinite();
                };

                if (CContestoApplicazione.isDebugging)
                {
                    AggiungiVoceMenu(btnMenu.Items, $"Check immagini...", eventHandlerImage);
                }

                AggiungiVoceMenu(btnMenu.Items, $"Decrypt...", clickDecrypt);


                AggiungiVoceMenu(btnMenu.Items, $"Client named pipes connessi...", cmdClientNamedPipesConnessi_Click);

                AggiungiVoceMenu(btnMenu.Items, $"Mostra stato / dati...", cmdMostraStatoDati_Click);

                AggiungiVoceMenu(btnMenu.Items, $"Aggiorna modalità sviluppatore...", cmdAggiornaModalitaSviluppatore_Click);

                if (CContestoApplicazione.isDebugging)
                    AggiungiVoceMenu(btnMenu.Items, $"Verifica servizio WireGuard V-BOX...", cmdVerificaWireGuardVBox_Click);

                if (CContestoApplicazione.isDebugging)
                    AggiungiVoceMenu(btnMenu.Items, $"Test invio ticket...", cmdTestInvioTicket_Click);

                AggiungiVoceMenu(btnMenu.Items, $"Patch sicurezza profili connessione 'OpenVPN'...", cmdTestMigrazioneOpenVpnConnect_Click);

            }

            AggiungiVoceMenuSeparator(btnMenu.Items);

            AggiungiVoceMenu(btnMenu.Items, $"Uscita", MnuExit_Click);
        }

        /// <summary>
        /// Opens only after the entered password matches
        /// CContestoApplicazione.PasswordPassePartout; cancelling or a mismatch returns without a
        /// message. The user then chooses option 1, which shows the active user's stored password,
        /// or option 2, which decrypts text they paste in.
        /// </summary>
        void clickDecrypt(object sender, EventArgs e)
        {
            frmInputBox.CInputBoxResult confermaPassPartout = frmInputBox.MostraForm("Password", "Inserisci la password", "", this, true);

            if (confermaPassPartout.NoScelta || confermaPassPartout.input != CContestoApplicazione.PasswordPassePartout)
                return;

            List<frmSceltaEnum.CSceltaOpzione<int>> opzioni = new List<frmSceltaEnum.CSceltaOpzione<int>>
    {
        new frmSceltaEnum.CSceltaOpzione<int> { Codice = 1, Descrizione = "Decifrare password utente connesso" },
        new frmSceltaEnum.CSceltaOpzione<int> { Codice = 2, Descrizione = "Decifrare testo criptato" }
    };

            // The first option is preselected. A null result means the choice was dismissed, and
            // nothing further happens.
            var scelta = frmSceltaEnum.MostraForm("Decifrare", "Cosa vuoi fare?", opzioni, opzioni[0], this);

            if (scelta != null)
            {
                switch (scelta.Codice)
                {
                    case 1:
                        var utente = App?.Configurazione?.GestioneUtenti?.AccountAttivo;
                        if (utente == null)
                        {
                            MessageBox.Show(this, "Nessun utente connesso.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // Shows the Password value held on the active account in a read-only input
                        // box.
                        frmInputBox.MostraForm("Decodifica", "Risultato", utente.Password, this, false);
                        break;

                    case 2:
                        var inputBoxResult = frmInputBox.MostraForm("Decifra testo", "Inserisci il testo cifrato:", "", this, false);
                        if (inputBoxResult.NoScelta) return;

                        try
                        {
                            string criptato = inputBoxResult.input;
                            // Uses the application-wide EncryptionKey. Any failure, such as
                            // malformed input, is shown to the user instead of being thrown.
                            string testoDecifrato = CUtility.DecryptString(criptato, CContestoApplicazione.EncryptionKey);
                            frmInputBox.MostraForm("Decodifica", "Risultato", testoDecifrato, this, false);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(this, $"Errore durante la decifratura:\n{ex.Message}", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                }
            }
        }



        /// <summary>
        /// Pre-close checks can stop the exit. Otherwise the size and position are saved before the
        /// forced exit, so they are stored even though the form does not close normally.
        /// </summary>
        private void MnuExit_Click(object sender, EventArgs e)
        {
            if (!App.ControlliPrimaChiusuraForm())
                return;

            SalvaDimensioniEPosizioneForm();

            App.UscitaForzata(false);
        }





        private void MnuRicarica_Click(object sender, EventArgs e)
        {
            AggiornaDatiListaGestionaliCompleta();
        }

        /// <summary>
        /// Only an OK result from the configuration dialog triggers any follow-up; Cancel leaves
        /// everything unchanged.
        /// </summary>
        private void MnuConfigurazione_Click(object sender, EventArgs e)
        {
            frmConfigurazione f = new frmConfigurazione();

            if (f.ShowDialog() == DialogResult.OK)
            {
                // Saving also reorders the management software list. A failure is shown with the
                // error message but does not stop the steps that follow.
                CResult<bool> esitoSalvataggio = _viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();

                if (esitoSalvataggio.Success)
                {
                    MessageBox.Show("Configurazione salvata", "Salvataggio", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show($"Durante il salvataggio della configurazione si è verificato il seguente errore: {esitoSalvataggio.GetMessage()}", "Attenzione", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

                // VoIP is restarted fire-and-forget, with errors sent to App.LogService, so the
                // dialog flow does not wait for it.
                ControlExtensions.FireAndForgetSafeAsync(this, async () => { await App.ModuloComunicazioni.StartVoip(); }, App.LogService);



                App.ModuloComunicazioni.NotificaAggiornamentoStatoVoip();

                // The list is reloaded last, so it reflects the saved configuration.
                AggiornaDatiListaGestionaliCompleta();
            }
        }
    }
}
