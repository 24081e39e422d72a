/*
 * Partial main launcher window. It shows connectivity and VoIP status icons, keeps the window
 * placed at the bottom right, checks for launcher updates through AutoUpdater.NET, applies the
 * distributor theme, handles keyboard shortcuts and binds the list of gestionali. MostraForm binds
 * all pages first and then starts CompletaDatiAsincroni, which loads per-row data that is still
 * missing. Each row's StatoCambiato event is forwarded to ucElencoAggiornamenti, so a row repaints
 * when its state changes. The update check shares _launcherUpdateCheckInProgress,
 * _lastLauncherUpdateCheckUtc and NuovaVersioneDisponibile across calls, and _viewGestionali is
 * the row list that the binding, refresh and delete paths all work on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TLauncher.Applicazione;
using TLauncher.Configurazione;
using TLauncher.forms.userControls;
using TLauncher.varie;
using TLauncher.varie.viewModels;
using TLauncher.Varie.Logging;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.Comunicazioni;


namespace TLauncher.forms
{
    public partial class frmMain : frmBase
    {
        #region Indicazione stato connettività

        /// <summary>
        /// Picks the icon colour from the connectivity snapshot. Green means all is fine, red means
        /// the internet is unreachable, and orange means internet works but OAuth does not. The
        /// checks run in that order, so a snapshot with both flags false shows red. If TuttoOK is
        /// false but neither flag is false, the colour stays at its green starting value.
        /// </summary>
        public void CambioStatoConnettivita()
        {
            // Connessione al server riuscita
            TLauncher.Applicazione.Varie.CStatoConnettivita statoConnettivita = App.GestoreConnettivita.StatoConnettivita;

            Varie.ChiaveImmagineEnum connesioneColor = Varie.ChiaveImmagineEnum.Connessione_Verde;

            if (statoConnettivita.TuttoOK)
                connesioneColor = Varie.ChiaveImmagineEnum.Connessione_Verde;
            else if (statoConnettivita.InternetRaggiungibile == false)
                connesioneColor = Varie.ChiaveImmagineEnum.Connessione_Rossa;
            else if (statoConnettivita.OAuthRaggiungibile == false)
                connesioneColor = Varie.ChiaveImmagineEnum.Connessione_Arancio;

            // The PNG is scaled to 30x30 before it is placed on the label, so the indicator size
            // does not depend on the source image size.
            picConnessione.LabelElement.Image = Varie.CImageManager.ResizeImage_Old(Varie.CImageManager.GetPngImage(connesioneColor), 30, 30);
        }

        private void PicConnessione_ToolTipTextNeeded(object sender, ToolTipTextNeededEventArgs e)
        {
            // The tooltip is computed when it is requested, so it reflects the connectivity state
            // at hover time rather than at the last CambioStatoConnettivita call.
            e.ToolTipText = App.GestoreConnettivita.StatoConnettivita.GetMessaggioPerUtenteMainForm();
        }

        #endregion

        #region Gestione form

        public void RidimensionaForm()
        {
            // Repositioning goes through UpdateThreadSafe so RidimensionaForm can be called from
            // code that is not on the form's thread.
            this.UpdateThreadSafe(() =>
            {
                PositionFormToBottomRight();
            });
        }

        protected override void WndProc(ref Message m)
        {
            // The base window procedure runs first, so the move or resize has already been applied
            // when the window is snapped back to the bottom-right corner.
            base.WndProc(ref m);
            // WM_EXITSIZEMOVE arrives once when the user releases a drag or resize, so the corner
            // placement is recalculated once per gesture rather than on every intermediate move.
            if (m.Msg == WM_EXITSIZEMOVE)
            {
                // La finestra è stata ridimensionata o spostata
                PositionFormToBottomRight();
            }
        }


        private void FrmMain_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so the title, fonts and account name pick up changes such
            // as the advanced-operations toggle or a switch of account before sizing is
            // recalculated.
            AggiornaInfoPcEUtenteLoggato();
            CalcolaDimensioneSmart();
        }

        /// <summary>
        /// Carica il form, eseguendo il calcolo della posizione e della dimensione.
        /// </summary>
        public void CaricaForm()
        {
            // Delegates to OnFormPronta, which does the position and size work named in the
            // summary.
            this.OnFormPronta();
        }

        

        /// <summary>
        /// Mostra il frm associato e completa i dati
        /// </summary>        
        public void MostraForm(bool pEffettuaCompletamentoDati = true)
        {
            // All the steps below run inside one UpdateThreadSafe block, so binding, restore, show
            // and activate happen together in order.
            this.UpdateThreadSafe(() =>
            {
                // Binding happens before Show, so the window never appears with stale lists.
                this.EseguiDataBinding();

                // Asks the communications module to re-send the VoIP state, so lblPhone is
                // refreshed through AggiornaStatoConnessioneVoip when the window is shown.
                App.ModuloComunicazioni.NotificaAggiornamentoStatoVoip();

                // Ripristina la finestra se era minimizzata
                if (this.WindowState == FormWindowState.Minimized)
                {
                    // Show alone does not restore a minimized window, so the state is reset to
                    // Normal first.
                    this.WindowState = FormWindowState.Normal;
                }

                // Mostra la finestra
                this.Show();
                // Activate raises the Activated event, which also runs FrmMain_Activated.
                this.Activate();

                // The returned task is not awaited, so MostraForm returns while per-row data is
                // still loading. The token is the default one and cannot be cancelled.
                if (pEffettuaCompletamentoDati)
                    CompletaDatiAsincroni(new System.Threading.CancellationToken());
            });

        }

        public bool VerificaEdEseguiAggiornamentiLauncher(bool pInAvvioLauncher)
        {
            // Exchange sets the flag to 1 and returns the previous value. A result of 1 means
            // another call already owns the check, so this call leaves at once. This return sits
            // outside the try, so the finally block does not clear the owner's flag.
            if (Interlocked.Exchange(ref _launcherUpdateCheckInProgress, 1) == 1)
            {
                App.LogService?.LogWarning(
                    $"[AutoUpdate] verifica aggiornamento in corso, tid={Environment.CurrentManagedThreadId}");
                return false;
            }

            // The stopwatch only feeds the elapsed milliseconds written in the END log lines.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // In Sky mode the launcher never checks for its own updates.
                if (CContestoApplicazione.ModalitaSky)
                    return false;

                var opz = CContestoApplicazione.OpzioniDiAvvio;
                // The DoBackup option is only consulted when the check is made at launcher start.
                // A check requested later still runs even if the option is set.
                if (pInAvvioLauncher && opz != null && !string.IsNullOrEmpty(opz.DoBackup))
                    return false;

                // AutoUpdater.NET stores its settings in a JSON file in the user's launcher
                // folder, and JsonFilePersistenceProvider points the library at that file.
                string percorsoFileImpostazioniAutoupdater = System.IO.Path.Combine(
                    CUtility.GetPercorsoCartellaUtenteLauncher(),
                    "autoupdaterNet_settings.json");

                AutoUpdaterDotNET.AutoUpdater.AppTitle = App.NomeProdotto;
                AutoUpdaterDotNET.AutoUpdater.PersistenceProvider =
                    new AutoUpdaterDotNET.JsonFilePersistenceProvider(percorsoFileImpostazioniAutoupdater);
                // Synchronous makes Start run the check on the calling thread, so
                // CheckForUpdateEvent has finished before Start returns. The timestamp below is
                // therefore taken after the whole dialog flow.
                AutoUpdaterDotNET.AutoUpdater.Synchronous = true;
                // SetOwner and TopMost keep the library's dialogs in front of this window.
                AutoUpdaterDotNET.AutoUpdater.SetOwner(this);
                AutoUpdaterDotNET.AutoUpdater.TopMost = true;

                // AutoUpdater events are static. Removing the handler before adding it keeps
                // exactly one subscription however many times this method runs.
                AutoUpdaterDotNET.AutoUpdater.ApplicationExitEvent -= AutoUpdater_ApplicationExitEvent;
                AutoUpdaterDotNET.AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;

                // Same remove-then-add pattern as above, so each check fires
                // AutoUpdaterOnCheckForUpdateEvent only once.
                AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent -= AutoUpdaterOnCheckForUpdateEvent;
                AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

                string urlAggiornamenti = App.GetUrlAggiornamentiLauncher();

                // An empty URL is reported to the user and the method returns false without
                // contacting any server.
                if (string.IsNullOrEmpty(urlAggiornamenti))
                {
                    MessageBox.Show(
                        $"Procedura di auto-aggiornamento di {App.NomeProdotto}: non è stato indicato l'url dell'autoupdater",
                        "Errore",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }

                // Guardia temporale in-process: blocca doppio Start ravvicinato
                if (DateTime.UtcNow - _lastLauncherUpdateCheckUtc < TimeSpan.FromSeconds(15))
                {
                    App.LogService?.LogWarning(
                        $"[AutoUpdate] verifica aggiornamento in corso, tid={Environment.CurrentManagedThreadId}");
                    return false;
                }

                App.LogService?.LogWarning(
                    $"[AutoUpdate] START tid={Environment.CurrentManagedThreadId} url={urlAggiornamenti}");

                // The second argument is null, so the library uses its default assembly for the
                // installed version.
                AutoUpdaterDotNET.AutoUpdater.Start(urlAggiornamenti, null);

                // Stamped only after Start returns without throwing, which feeds the 15-second
                // guard above.
                _lastLauncherUpdateCheckUtc = DateTime.UtcNow;

                App.LogService?.LogWarning($"[AutoUpdate] END ok elapsedMs={sw.ElapsedMilliseconds}");
                return true;
            }
            catch (Exception ex)
            {
                // The exception is written in full to the log. The user is then shown only its
                // Message.
                App.LogService?.LogError($"[AutoUpdate] END err elapsedMs={sw.ElapsedMilliseconds} ex={ex}");
                // The result of CreaErroreDaEccezione is not used here.
                CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name, nameof(VerificaEdEseguiAggiornamentiLauncher));
                MessageBox.Show(
                    $"Errore durante il controllo della nuova versione di {App.NomeProdotto}: {ex.Message}",
                    "Errore",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // This releases the flag for the caller that set it, on every path that entered
                // the try, including the early returns inside it. Volatile.Write makes the cleared
                // value visible to the next Interlocked.Exchange.
                Volatile.Write(ref _launcherUpdateCheckInProgress, 0);
            }
        }

        /// <summary>
        /// Subscribed to the updater's application-exit event. It sets the title and terminates the
        /// launcher immediately.
        /// </summary>
        private void AutoUpdater_ApplicationExitEvent()
        {
            Text = @"Closing application...";
            App.TerminaApplicazioneImmediatamente();
        }

        /// <summary>
        /// Evento richiamato dall'autoupdater.
        /// In questo caso verifica se ci sono aggiornamenti da effettuare.
        /// </summary>
        /// <param name="args"></param>
        private void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            // An error from the library only produces a log entry, and NuovaVersioneDisponibile
            // keeps its previous value.
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    // The flag is set as soon as an update is found, before the user answers, so
                    // it stays true even if the user declines.
                    NuovaVersioneDisponibile = true;
                    //Mostra una finestra dialog
                    DialogResult dialogResult;

                    // For a mandatory update the dialog has only OK, so its result is not checked
                    // and the flow continues. For an optional one, any answer other than Yes stops
                    // here.
                    if (args.Mandatory.Value)
                    {
                        dialogResult = MostraDialogAggiornamento(args.Mandatory.Value, App.NomeProdotto, args.CurrentVersion, args.InstalledVersion.ToString());
                    }
                    else
                    {
                        dialogResult = MostraDialogAggiornamento(args.Mandatory.Value, App.NomeProdotto, args.CurrentVersion, args.InstalledVersion.ToString());

                        if (dialogResult != DialogResult.Yes)
                            return;
                    }
                    #region Funzioni locali
                    // Local function declared after its first use, which C# allows. The mandatory
                    // flag selects the icon, the buttons and the closing sentence of the message.
                    DialogResult MostraDialogAggiornamento(bool mandatory, string nomeProdotto, string currentVersion, string installedVersion)
                    {
                        string msgAggiornamento = $"E' disponibile una nuova versione di {nomeProdotto} ({currentVersion}).\n\n" +
                                                  $"La versione corrente è {installedVersion}.\n\n";

                        string titoloAggiornamento = "Aggiornamento " + nomeProdotto + " disponibile";
                        MessageBoxIcon icona = mandatory ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
                        MessageBoxButtons bottoni = mandatory ? MessageBoxButtons.OK : MessageBoxButtons.YesNo;
                        string msg = mandatory ? "Questo aggiornamento è obbligatorio.\n\nVerrà effettuato l'aggiornamento." : "Vuoi effettuare l'aggiornamento ?";

                        return MessageBox.Show(msgAggiornamento + msg, titoloAggiornamento, bottoni, icona);
                    }
                    #endregion


                    // Even a mandatory update is stopped while gestionali started by the launcher
                    // are running. The user is told to close them first, and the update form is
                    // not shown.
                    if (App.EsistonoGestionaliInEsecuzione())
                    {
                        dialogResult = MessageBox.Show($"Ci sono dei gestionali avviati da {App.NomeProdotto} attualmente in esecuzione.\n" +
                                                       $"Per aggiornare {App.NomeProdotto} è necessario chiuderli.\n\n" +
                                                       $"Impossibile procedere con l'aggiornamento.",
                                                        "Aggiornamento " + App.NomeProdotto + " disponibile",
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Warning);
                        return;
                    }

                    // Hands the update info to the library's own update form, which downloads and
                    // installs the new version. It may then raise ApplicationExitEvent.
                    AutoUpdaterDotNET.AutoUpdater.ShowUpdateForm(args);
                }
                else
                {
                    // No update is available, so any earlier true value is cleared.
                    NuovaVersioneDisponibile = false;
                }
            }
            else
            {
                // Uses LogService directly rather than through the null-conditional used in
                // VerificaEdEseguiAggiornamentiLauncher.
                App.LogService.LogError("Errore durante la ricerca di aggiornamenti del launcher: " + args.Error.Message);
            }

        }

        private void UcElencoAggiornamenti_AfterRiordinamentoDragAndDrop(object sender, EventArgs e)
        {
            // After the user drags rows into a new order, the view model saves the configuration
            // and re-sorts its list.
            _viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();
        }

        private void LstClientConnessi_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
        {
            // Header cells are forced to left alignment.
            if (e.CellElement is DetailListViewHeaderCellElement)
            {
                e.CellElement.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            }
            else
            {
                // Data cells clear their local alignment back to the theme value. This drops any
                // left alignment that a reused cell element kept from an earlier header
                // formatting.
                e.CellElement.ResetValue(LightVisualElement.TextAlignmentProperty, ValueResetFlags.Local);
            }
        }

        private void BtnUtente_Click(object sender, MouseEventArgs e)
        {
            // Only the right mouse button opens the accounts menu. The null check covers the case
            // where CreaMenuContestualeAccounts returns no menu.
            if (e.Button == MouseButtons.Right)
            {
                RadContextMenu ctxMenu = CreaMenuContestualeAccounts();
                ctxMenu?.Show(btnUtente, e.Location);
            }
        }
        #endregion
        void lblPhone_Click(object sender, EventArgs e)
        {
            RadContextMenu m = CreaMenuContestualeVoip();
            // The menu opens just past the label's bottom-right corner, offset by 5 pixels on each
            // axis.
            m.Show(lblPhone, new System.Drawing.Point(lblPhone.Width + 5, lblPhone.Height + 5));
        }

        /// <summary>
        /// Applica il tema corrente alla grafica del form.
        /// </summary>
        protected override void ApplicaStile()
        {
            try
            {
                // Layout is suspended while many properties change. ResumeLayout sits in finally,
                // so the form never stays suspended if a step throws.
                this.SuspendLayout();
                // ------------------------------------------------------------
                // Colori di sfondo
                base.ApplicaStile();

                // ------------------------------------------------------------
                // Immagini della tabella

                CResult<System.Drawing.Image> imgResult = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.Logo);
                // The logo is assigned only when loading succeeds. Otherwise picLogo keeps
                // whatever image it had.
                if (imgResult.Success)
                    picLogo.Image = imgResult.Data;

                // ------------------------------------------------------------
                // Sistemazione immagine sfondo

                picLogo.ImageLayout = RadImageLayout.Zoom;

                // CEstensioniTelerik styles the picture box after its image and layout are set.
                CEstensioniTelerik.ApplicaStilePictureBox(picLogo);

                // ------------------------------------------------------------
                // Logo sky in basso a sinistra

                picLogoBasso.Text = "";
                picLogoBasso.ImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;

                picConnessione.Text = "";
                picConnessione.ImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;

                // The DalriNixLab brand uses a narrower 100 px distributor logo instead of 164 px.
                // The height is 40 px in both cases.
                int widthLogo = (App.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab) ? 100 : 164;
                // The distributor logo is scaled to the brand-dependent width and a height of 40.
                imgResult = Varie.CImageManager.CaricaERidimensionaImmagine(Varie.ChiaveImmagineEnum.LogoDistributore, widthLogo, 40);
                if (imgResult.Success)
                    picLogoBasso.LabelElement.Image = imgResult.Data;

                picLogoBasso.LabelElement.ToolTipText = "Clicca qui per accedere al sito web del distributore";

                lblPhone.Text = "";

                // ------------------------------------------------------------
                // Bottone a tendina in alto a destra

                btnMenu.ImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;
                // The hamburger image is taken from Data without checking Success, unlike the
                // logos above.
                btnMenu.Image = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.HamburgerMenu).Data;

                // The fill of both the action and arrow parts is set to white to blend the
                // dropdown button into the background.
                btnMenu.DropDownButtonElement.ActionButton.ButtonFillElement.BackColor = System.Drawing.Color.White;
                // Nascondiamo la freccettina del dropdown
                btnMenu.DropDownButtonElement.ArrowButton.Fill.BackColor = System.Drawing.Color.White;

                btnAggiornaDatiLicenze.ButtonElement.ButtonFillElement.BackColor = System.Drawing.Color.White;
                btnAggiornaDatiLicenze.ButtonElement.BorderElement.ForeColor = System.Drawing.Color.White;
                btnAggiornaDatiLicenze.ImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;
                // Toolbar icons are scaled to 48x48. The white fill and border make the button
                // look flat.
                btnAggiornaDatiLicenze.Image = Varie.CImageManager.ResizeImage(Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.AggiornaDatiLicenze).Data, 48, 48);
                btnAggiornaDatiLicenze.ButtonElement.ToolTipText = "Aggiorna i dati delle licenze";

                btnAssistenzaRemota.ButtonElement.ButtonFillElement.BackColor = System.Drawing.Color.White;
                btnAssistenzaRemota.ButtonElement.BorderElement.ForeColor = System.Drawing.Color.White;
                btnAssistenzaRemota.ImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;
                btnAssistenzaRemota.Image = Varie.CImageManager.ResizeImage(Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.AssistenzaRemota).Data, 48, 48);
                btnAssistenzaRemota.ButtonElement.ToolTipText = "Chiedi assistenza remota";

                // For this brand the tooltip gains a second line, because the remote-assistance
                // button also covers opening a ticket.
                if (App.Configurazione.TemaDistributore.Brand == varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                    btnAssistenzaRemota.ButtonElement.ToolTipText += "\nApri un ticket";

                // The user button is styled from the active account. The null-conditionals pass
                // null when there is no configuration, user manager or active account.
                CEstensioniTelerik.ImpostaStileUtenteGoogle(this.btnUtente, App.Configurazione?.GestioneUtenti?.AccountAttivo);

                progressGlobale.ProgressBarElement.BackColor = System.Drawing.Color.White; //colore barra non riempita.  
                progressGlobale.ProgressBarElement.Text = "";
                // The global progress bar starts hidden. Both its element and the control are
                // collapsed.
                progressGlobale.ProgressBarElement.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
                progressGlobale.Visible = false;

                // With no anchors, these buttons do not stretch or follow any edge of their parent
                // when the form resizes.
                btnUtente.Anchor = AnchorStyles.None;
                btnMenu.Anchor = AnchorStyles.None;
                btnAggiornaDatiLicenze.Anchor = AnchorStyles.None;
                btnAssistenzaRemota.Anchor = AnchorStyles.None;
            }
            finally
            {
                this.ResumeLayout();
            }
        }

        private void Multitab_SelectedPageChanged(object sender, EventArgs e)
        {
            // Switching tabs simulates F5, so the newly selected page refreshes through the same
            // path as the keyboard shortcut.
            frmMain_KeyDown(sender, new KeyEventArgs(Keys.F5));
            // F5 has no branch for the centralino page, so that page is bound here instead.
            if (multitab.SelectedPage == pagCentralino)
            {
                EseguiDataBindingCentralino();
            }
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            // The selected page is read once and decides what F5 and Delete act on.
            RadPageViewPage page = multitab.SelectedPage;
            if (e.KeyCode == Keys.F5)
            {
                // On the gestionali page F5 rebinds the rows and reloads their missing data. On
                // the running-instances page it only rebinds.
                if (page == pagGestionali)
                {
                    // Aggiorna tutto
                    AggiornaDatiListaGestionaliCompleta();
                }
                else if (page == pagIstanzeInExec)
                {
                    // Rebinds the list of running instances.
                    EseguiDataBindingIstanzeInExec();
                }
            }
            else if (e.KeyCode == Keys.M && e.Control)
            {
                // Toggle delle operazioni avanzate
                CContestoApplicazione.AbilitaOperazioniAvanzate = !CContestoApplicazione.AbilitaOperazioniAvanzate;
                // After the toggle, the title is rebuilt to show or hide the advanced-operations
                // suffix, and the application menu is rebuilt to match.
                AggiornaInfoPcEUtenteLoggato();
                CostruisciMenuContestualeApplicazione();
            }
            else if (e.KeyCode == Keys.F2)
            {
                // F2 works on whatever row is selected in ucElencoAggiornamenti, whichever page is
                // showing.
                var riga = ucElencoAggiornamenti.GetGestionaleSelezionato();
                if (riga != null)
                {
                    // Opens the rename flow for the configuration behind the selected row.
                    RinominaGestionale(riga.GetConfigurazioneGestionale());
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Elimina il gestionale selezionato
                if (page == pagGestionali)
                {
                    // Delete needs a selected row and a configuration behind it. Either one
                    // missing ends the handler silently.
                    var riga = ucElencoAggiornamenti.GetGestionaleSelezionato();
                    if (riga == null)
                        return;

                    var gestionale = riga.GetConfigurazioneGestionale();
                    if (gestionale == null)
                        return;

                    // Deletion is delegated to EliminaGestionale with the row's configuration.
                    EliminaGestionale(gestionale);
                }
            }

        }

        #region INIZIALIZZAZIONE E MODIFICA TEMA LATO LAUNCHER

        /// <summary>
        /// Mostra la versione del programma nel titolo del form principale
        /// </summary>
        private void AggiornaInfoPcEUtenteLoggato()
        {
            Version versioneAssemblyCorrente = CUtility.GetVersioneLauncher();
            this.UpdateThreadSafe(() =>
            {
                // The title is rebuilt from scratch each time, so the suffixes added below never
                // pile up across activations.
                this.Text = $"{App.NomeProdotto} (vers. {versioneAssemblyCorrente.Major}.{versioneAssemblyCorrente.Minor}.{versioneAssemblyCorrente.Build}.{versioneAssemblyCorrente.Revision})";

                if (CContestoApplicazione.IsDeveloperMode)
                    this.Text += " - Modalità sviluppatore";

                if (CContestoApplicazione.AbilitaOperazioniAvanzate)
                    this.Text += " - Operazioni avanzate abilitate";

                string fontProprCommerciali = "Segoe UI";
                // New Font objects are created on every call, and this method runs on each
                // activation.
                lblUtente.Font = new System.Drawing.Font(fontProprCommerciali, 8F, System.Drawing.FontStyle.Bold);
                lblTitolo.Font = new System.Drawing.Font(fontProprCommerciali, 14F, System.Drawing.FontStyle.Bold);
                lblTitolo.Text = App.NomeProdotto ?? "";

                // When no account is active the label text becomes null.
                lblUtente.Text = App.Configurazione.GestioneUtenti.AccountAttivo?.NomeDaStampare;
            });
        }

        private void LstClientConnessi_ColumnCreating(object sender, ListViewColumnCreatingEventArgs e)
        {
            // Renames and sizes the four known fields of the connected-clients list. Columns with
            // any other field name keep their defaults.
            this.UpdateThreadSafe(() =>
            {
                // The Pid column is the widest at 220.
                if (e.Column.FieldName == "Pid")
                {
                    e.Column.HeaderText = "Pid";
                    e.Column.Width = 220;
                }
                else if (e.Column.FieldName == "Descrizione")
                {
                    e.Column.HeaderText = "Descrizione";
                    e.Column.Width = 180;
                }
                else if (e.Column.FieldName == "ConfigId")
                {
                    e.Column.HeaderText = "Id Gestionale";
                    e.Column.Width = 100;
                }
                else if (e.Column.FieldName == "Connessa")
                {
                    e.Column.HeaderText = "Connesso";
                    e.Column.Width = 80;
                }
            });
        }
        /// <summary>
        /// The base theme is applied first. Then the page view's strip, container, buttons panel
        /// and tab items are repainted with the distributor background colour.
        /// </summary>
        protected override void ApplicaPersonalizzazioniTema()
        {
            base.ApplicaPersonalizzazioniTema();
            // All the page view changes run inside one UpdateThreadSafe call on multitab.
            multitab.UpdateThreadSafe(() =>
            {
                // Per cambiare il colore di sfondo della toolbar e le linee di demarcazione è necessario agire sia
                // sul colore/opacità che attraverso la proprietà ShowScrollButtons (se non si usa il false non cambia il colore)
                // Per ora ho deciso di gestire le linee di demarcazione e il colore di sfondo della toolbar
                // in questo modo.
                multitab.PageBackColor = frmBase.TemaDistributore.ColoreSfondo;
                // Borders are turned off so the demarcation lines take the background colour.
                multitab.ViewElement.BackColor = frmBase.TemaDistributore.ColoreSfondo;
                multitab.ViewElement.DrawBorder = false;
                // Per ora gestisco direttamente _itemContainer, ma ho dovuto analizzare libreria telerik per ricavarmi
                // gli elementi dei controlli che dovevo gestire.
                StripViewItemContainer _itemContainer = multitab.RootElement.Children[0].Children[0] as StripViewItemContainer;
                if (_itemContainer != null)
                {
                    _itemContainer.BackColor = frmBase.TemaDistributore.ColoreSfondo;
                    _itemContainer.DrawBorder = false;
                    // Child 1 of the container is expected to be the buttons panel. Only
                    // RadPageViewStripButtonElement children get the background colour.
                    StripViewButtonsPanel _buttonsPanel = _itemContainer.Children[1] as StripViewButtonsPanel;
                    if (_buttonsPanel != null)
                    {
                        _buttonsPanel.BackColor = frmBase.TemaDistributore.ColoreSfondo;
                        _buttonsPanel.DrawBorder = false;
                        foreach (var child in _buttonsPanel.Children)
                        {
                            if (child is RadPageViewStripButtonElement btn)
                                btn.BackColor = frmBase.TemaDistributore.ColoreSfondo;
                        }
                    }
                }

                // Each tab header item gets the same background colour, so tabs blend into the
                // strip.
                foreach (RadPageViewPage page in multitab.Pages)
                {
                    page.Item.BackColor = frmBase.TemaDistributore.ColoreSfondo;
                }
            });
        }
        #endregion

        private void ModuloComunicazioni_VoipConnectionStateChanged(object sender, EnumStatoVoip voipStatus)
        {
            // Forwards VoIP state changes raised by the communications module to the lblPhone
            // indicator.
            AggiornaStatoConnessioneVoip(voipStatus);
        }


        #region Data Binding varie

        /// <summary>
        /// Esegue il data binding all'interno della list view
        /// </summary>
        void EseguiDataBinding()
        {
            // Binds the three pages in order: gestionali, running instances, then centralino.
            this.UpdateThreadSafe(() =>
            {
                EseguiDataBindingGestionali();
                EseguiDataBindingIstanzeInExec();
                EseguiDataBindingCentralino();
            });
        }

        private void AggiornaStatoConnessioneVoip(EnumStatoVoip voipStatus)
        {
            // The log entry and the icon update both run inside the label's UpdateThreadSafe call.
            lblPhone.UpdateThreadSafe(() =>
            {
                App.LogService.LogMessage($"AggiornaStatoConnessioneVoip: {voipStatus}", EnumGravita.OK);
                // Each state maps to an icon and a tooltip. NonConnessoAnomalia and any unknown
                // state leave the label with no image, and the tooltip stays empty.
                System.Drawing.Image img = null;
                string tooltip = "";
                switch (voipStatus)
                {
                    case EnumStatoVoip.NonConnessoAnomalia:
                        img = null;
                        tooltip = "";
                        break;
                    // SipOk and Connesso use the same phone icon, with slightly different
                    // tooltips.
                    case EnumStatoVoip.SipOk:
                        img = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.TelefonoNormale).Data;
                        tooltip = "Connesso a Voip";
                        break;
                    case EnumStatoVoip.SipAnomalia:
                        img = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.TelefonoDisconnesso).Data;
                        tooltip = "Non connesso al centralino";
                        break;
                    case EnumStatoVoip.SipSquilla:
                        img = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.TelefonoSquilla).Data;
                        tooltip = "Sta squillando";
                        break;
                    case EnumStatoVoip.Connesso:
                        img = Varie.CImageManager.CaricaImmagine(Varie.ChiaveImmagineEnum.TelefonoNormale).Data;
                        tooltip = "Connesso Voip";
                        break;
                    default:
                        img = null;
                        break;
                }
                lblPhone.LabelElement.Image = img;
                lblPhone.LabelElement.ToolTipText = tooltip;
                // Invalidate makes the label repaint with the new image.
                lblPhone.Invalidate();
            });
        }
        #endregion

        /// <summary>
        /// Collega ogni riga gestionale al nostro Event.
        /// </summary>
        void CollegaEventiRigheGestionali()
        {
            // Removing before adding means calling this again after a rebind does not stack
            // handlers on a row that is already subscribed.
            foreach (var riga in _viewGestionali.ListaGestionali)
            {
                riga.StatoCambiato -= RigaGestionale_StatoCambiato;
                riga.StatoCambiato += RigaGestionale_StatoCambiato;
            }
        }

        /// <summary>
        /// Event di passaggio per aggiornamento riga su list view per aggiornamento bind stato gestionale (informazioni)
        /// </summary>
        /// <param name="riga"></param>
        private void RigaGestionale_StatoCambiato(CDataRowGestionali riga)
        {
            // Passes the row on with empty details.
            NotificaAggiornamentoARigaList(riga);
        }

        #region Gestionali

        /// <summary>
        /// Copiliazione lista dei gestionali con le informazioni dalle configurazioni.
        /// </summary>
        void EseguiDataBindingGestionali()
        {
            // Rows are rebuilt from configuration and their events are hooked before the list
            // becomes the control's data source. This order means a state change after binding
            // reaches the control.
            _viewGestionali.LoadDataRowsFromConfiguration();
            CollegaEventiRigheGestionali();
            ucElencoAggiornamenti.SetDataSource(_viewGestionali.ListaGestionali);

        }


        /// <summary>
        /// Completo dati di base per lista gestionali (bloccante) determinando tutto.
        /// </summary>
        void AggiornaDatiListaGestionaliCompleta()
        {
            // The lambda is async, so data completion and the VoIP notification run after binding
            // inside UpdateThreadSafeAsync.
            this.UpdateThreadSafeAsync(async () =>
            {
                EseguiDataBindingGestionali();
                // CancellationToken.None, so this refresh cannot be cancelled.
                await CompletaDatiAsincroni(CancellationToken.None);
                // The VoIP status is re-sent only after per-row loading has finished.
                App.ModuloComunicazioni.NotificaAggiornamentoStatoVoip();
            });
        }

        /// <summary>
        /// Notifica evento associato alla riga di aggiornamento del suo stato Gui
        /// </summary>
        /// <param name="riga"></param>
        void NotificaAggiornamentoARigaList(CDataRowGestionali riga, string dettagli = "")
        {
            // Row updates go through UpdateThreadSafe on the list control, because StatoCambiato
            // may be raised while background loading runs.
            ucElencoAggiornamenti.UpdateThreadSafe(() =>
            {
                ucElencoAggiornamenti.AggiornaStato(riga, dettagli);
            });
        }

        /// <summary>
        /// Completa dati della lista gestionali con informazioni da dato dispatcher (operazioni che possono far differenze nel caso aggiornamenti dati gestionali)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CompletaDatiAsincroni(CancellationToken ct)
        {
            // Only rows still marked DatiNonCaricati are loaded. For example, with 5 rows of which
            // 2 are unloaded, 2 tasks start. ToList takes a snapshot, so rows added while loading
            // are not included.
            var toLoad = _viewGestionali.ListaGestionali
                .Where(riga => riga.StatoDati == varie.GestioneAggiornamenti.EnumStatoDatiGestionale.DatiNonCaricati)
                .ToList();

            var tasks = new List<Task>();
            foreach (var riga in toLoad)
            {
                // All per-row loads start at once and run concurrently. The ct parameter is not
                // passed to them.
                tasks.Add(CompletaDatiAsincroniPerRiga(riga));
            }

            try
            {
                // ConfigureAwait(false) means the code after the await may run off the UI thread.
                // With no rows to load, WhenAll completes at once and the method still signals
                // that loading is done and returns true.
                await Task.WhenAll(tasks).ConfigureAwait(false);
                // The coordinator is told the gestionali are loaded only when every row task
                // succeeds.
                App.CoordinatoreDatiAsincroniCaricati.SetGestionaliLoaded();
                return true;
            }
            catch (OperationCanceledException)
            {
                // A cancelled load returns false, and the coordinator is not signalled.
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is written to the console, not to LogService, and the
                // coordinator is not signalled.
                Console.WriteLine("Errore durante l'esecuzione: " + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
