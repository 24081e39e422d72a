/*
 * Runs a modal wizard with five pages: welcome, contract acceptance, choice of install type, an
 * automatic installation run and a final summary. The caller of MostraForm gets back a shared
 * context that holds the outcome. MostraForm must fill the context before the init methods run,
 * because every handler reads it. The first arrival on the installation page starts one background
 * chain: module check (Server and Client only), download, unzip and copy, then creation of the
 * configuration. EseguiFaseAsync wraps each step, logs it to the list view and turns any exception
 * into an error result. Cancel, Finish and form closing share a confirmation flag and a
 * cancellation source, so the user is asked at most once and the context is marked as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Telerik.WinControls.UI;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.varie;
using TLauncher.Varie;
using TLauncher.varie.tipiSoftware;
using DalriNixCommon;
using TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

namespace TLauncher
{
    public partial class frmWizInstallazioneGeCo : frmBase
    {
        #region contesto

        /// <summary>
        /// State shared between the wizard and the caller of MostraForm. The form writes the user's
        /// choices and the result here, and the caller reads them after the dialog closes.
        /// </summary>
        public sealed class CWizardInstallazioneContext
        {
            public CInstallParams InstallParams { get; set; }
            public CSoftware Software { get; set; }
            public bool InstallareNuovaIstanza { get; set; }
            public bool ContrattoAccettato { get; set; }
            public CSoftware.TipoInstallazioneEnum? TipoInstallazione { get; set; }
            /// <summary>
            /// The result the caller receives. After a successful run, datoAggiuntivo holds the
            /// created configuration, and InstallazioneCompletataConSuccesso requires that value to
            /// be non-null.
            /// </summary>
            public CEsitoOperazione<CConfigurazioneGestionale>? EsitoFinale { get; set; }
            /// <summary>
            /// Timestamped lines appended by AggiungiLog, such as the full text of an unexpected
            /// exception. The log survives the disposal of the form because the context is
            /// returned.
            /// </summary>
            public StringBuilder Log { get; } = new StringBuilder();

            public CWizardInstallazioneContext(CSoftware pSoftware, CInstallParams pInstallParams, bool pInstallareNuovaIstanza)
            {
                Software = pSoftware;
                InstallParams = pInstallParams;
                InstallareNuovaIstanza = pInstallareNuovaIstanza;
                ContrattoAccettato = false;
                // The type defaults to Client, so the Client radio button starts checked and Next
                // is already enabled on the type page.
                TipoInstallazione = CSoftware.TipoInstallazioneEnum.Client;
                // The result starts as an Ok outcome naming the software. Later steps either
                // attach sub-outcomes to it or replace it with an error.
                EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Ok, TipoErroreEnum.NoErrori, $"Wizard installazione software '{pSoftware.Descrizione}'");
            }
        }

        /// <summary>
        /// Stays null until MostraForm assigns it. Handlers and init methods dereference it, so the
        /// form has to be opened through MostraForm.
        /// </summary>
        private CWizardInstallazioneContext _ctx = null!;
        /// <summary>
        /// Cancelled by a confirmed close so that awaits observing its token stop. It is passed to
        /// EseguiInstallazioneAsync when the run starts.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Makes the installation start only once, on the first arrival at the installation page.
        /// It also changes the wording of the close confirmation.
        /// </summary>
        private bool _installazioneAvviata;
        /// <summary>
        /// Set by every path that has already decided to close, so FormClosing does not ask the
        /// user a second time.
        /// </summary>
        private bool _chiusuraConfermata;
        /// <summary>
        /// A latch: once the end of the contract has been seen it stays true, even if the user
        /// scrolls back up.
        /// </summary>
        private bool _contrattoLettoFinoInFondo;
        /// <summary>
        /// Only stopped, disposed and cleared when the form closes.
        /// </summary>
        private System.Windows.Forms.Timer? _tmrVerificaScrollContratto;
        #endregion

        /// <summary>
        /// Apre il wizard.
        /// </summary>
        /// <returns>Il contesto del wizard con l'esito finale dell'installazione.</returns>
        public static CWizardInstallazioneContext MostraForm(CSoftware software, CInstallParams installParams, bool InstallareNuovaIstanza)
        {
            // The using declaration disposes the form after the method returns. The context object
            // survives because it is returned. The context must be set before the three init
            // calls, since each of them reads it.
            using var frm = new frmWizInstallazioneGeCo();
            frm._ctx = new CWizardInstallazioneContext(software, installParams, InstallareNuovaIstanza);
            frm.InizializzaWizard();
            frm.InizializzaControlliDinamici();
            frm.AggiornaStatoPulsanti();

            DialogResult esito = frm.ShowDialog();

            // Any result other than OK replaces EsitoFinale with the "cancelled by the user"
            // outcome, whatever the run had recorded before.
            if (esito != DialogResult.OK)
            {
                frm._ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Installazione annullata dall'utente.");
            }

            return frm._ctx;
        }

        /// <summary>
        /// True only after the last step has stored the configuration and
        /// VaiAPaginaFinaleConRiepilogoAsync has switched to the summary page. It is read by the
        /// finally block of the run, by Cancel and by FormClosing.
        /// </summary>
        private bool InstallazioneCompletataConSuccesso =>
            _installazioneAvviata &&
            _ctx?.EsitoFinale?.IsOk == true &&
            _ctx.EsitoFinale.datoAggiuntivo != null &&
            wizMigrazione.SelectedPage == pagFinale;

        public frmWizInstallazioneGeCo()
        {
            InitializeComponent();
        }

        #region inizializzazione

        private void InizializzaWizard()
        {
            wizMigrazione.Next += ((object? sender, WizardCancelEventArgs? e) =>
            {
                WizMigrazione_Next(sender, e);
                return;
            });
            wizMigrazione.Cancel += WizMigrazione_Cancel;
            wizMigrazione.Finish += WizMigrazione_Finish;
            wizMigrazione.SelectedPageChanged += WizMigrazione_SelectedPageChanged;
            FormClosing += FrmWizInstallazioneGeCo_FormClosing;

            // Back starts disabled on the welcome page, the first page in the wizard.
            wizMigrazione.BackButton.Enabled = false;
            wizMigrazione.NextButton.Text = "Avanti";
            wizMigrazione.FinishButton.Text = "Fine";
            wizMigrazione.CancelButton.Text = "Annulla";

            Text = "Wizard installazione GeCo";
            // This placeholder stays until a run writes its own message or the HTML summary.
            lblFine.Text = "Installazione non ancora eseguita.";
        }

        private void InizializzaControlliDinamici()
        {
            _contrattoLettoFinoInFondo = false;
            chkContrattoAccetta.Checked = false;
            chkContrattoAccetta.Enabled = false;

            // Scrolling, resizing, the mouse wheel and key presses can each reveal the end of the
            // text, so every one of them re-runs the end-of-contract check.
            txtContratto.VScroll += delegate (object? _, EventArgs _)
            {
                AggiornaAbilitazioneCheckContratto();
                return;
            };
            txtContratto.Resize += delegate (object? _, EventArgs _)
            {
                AggiornaAbilitazioneCheckContratto();
                return;
            };
            txtContratto.MouseWheel += delegate (object? _, MouseEventArgs _)
            {
                AggiornaAbilitazioneCheckContratto();
                return;
            };
            txtContratto.KeyUp += delegate (object? _, KeyEventArgs _)
            {
                AggiornaAbilitazioneCheckContratto();
                return;
            };

            chkContrattoAccetta.CheckStateChanged += delegate (object? _, EventArgs _)
            {
                // Checking the box before the end has been reached is undone at once. Setting
                // Checked to false raises this handler again with an unchecked state, and that
                // second call sets ContrattoAccettato to false and refreshes the buttons.
                if (!_contrattoLettoFinoInFondo && chkContrattoAccetta.CheckState == CheckState.Checked)
                {
                    chkContrattoAccetta.Checked = false;
                    MessageBox.Show("Per poter accettare il contratto devi prima scorrere fino in fondo il testo.", "Contratto", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                _ctx.ContrattoAccettato = chkContrattoAccetta.CheckState == CheckState.Checked;
                AggiornaStatoPulsanti();
                return;
            };

            // CheckStateChanged fires on both uncheck and check. Each change re-reads all three
            // buttons, so the context follows whichever one ends up checked.
            rdbServer.CheckStateChanged += delegate (object? _, EventArgs _)
            {
                SincronizzaTipoInstallazioneDaUI();
                return;
            };
            rdbClient.CheckStateChanged += delegate (object? _, EventArgs _)
            {
                SincronizzaTipoInstallazioneDaUI();
                return;
            };
            rdbClientWindowService.CheckStateChanged += delegate (object? _, EventArgs _)
            {
                SincronizzaTipoInstallazioneDaUI();
                return;
            };

            // The Avanzata option is shown only when advanced operations are enabled. Without
            // them, a context that holds Avanzata falls back to Client so that no hidden choice
            // can be active.
            rdbClientWindowService.Visible = CContestoApplicazione.AbilitaOperazioniAvanzate;
            if (!CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                if (_ctx.TipoInstallazione == CSoftware.TipoInstallazioneEnum.Avanzata)
                {
                    _ctx.TipoInstallazione = CSoftware.TipoInstallazioneEnum.Client;
                }
            }


            // These handlers are already attached, so each of these assignments that changes a
            // state also syncs the context. The explicit call below syncs it even when no state
            // changed and no event fired.
            rdbServer.CheckState = _ctx.TipoInstallazione == CSoftware.TipoInstallazioneEnum.Server ? CheckState.Checked : CheckState.Unchecked;
            rdbClient.CheckState = _ctx.TipoInstallazione == CSoftware.TipoInstallazioneEnum.Client ? CheckState.Checked : CheckState.Unchecked;
            rdbClientWindowService.CheckState = _ctx.TipoInstallazione == CSoftware.TipoInstallazioneEnum.Avanzata ? CheckState.Checked : CheckState.Unchecked;

            SincronizzaTipoInstallazioneDaUI();
            // Runs once up front: if the whole contract already fits in the box, the checkbox is
            // enabled without any scrolling.
            AggiornaAbilitazioneCheckContratto();
        }

        private void AggiornaAbilitazioneCheckContratto()
        {
            // The latch never resets, so once the end has been reached the position is no longer
            // measured.
            if (_contrattoLettoFinoInFondo)
            {
                return;
            }
            // Takes the index of the character at the bottom-left of the visible area. For
            // example, with 5000 characters, a bottom visible index of 4999 meets the threshold of
            // 4999 and counts as read, while 4200 does not. With empty text the threshold is -1.
            int ultimaPosizione = txtContratto.GetCharIndexFromPosition(new System.Drawing.Point(1, Math.Max(0, txtContratto.ClientSize.Height - 2)));
            _contrattoLettoFinoInFondo = ultimaPosizione >= txtContratto.TextLength - 1;
            chkContrattoAccetta.Enabled = _contrattoLettoFinoInFondo;
            return;
        }

        /// <summary>
        /// Indica se il passo di verifica/setup moduli va eseguito per il tipo di installazione selezionato.
        /// </summary>
        private static bool DeveGestireModuli(CSoftware.TipoInstallazioneEnum tipoInstallazione)
        {
            // Avanzata, and a null type turned into a value by the caller, return false here. For
            // those the module check is skipped and only logged.
            return tipoInstallazione == CSoftware.TipoInstallazioneEnum.Server ||
                   tipoInstallazione == CSoftware.TipoInstallazioneEnum.Client;
        }

        /// <summary>
        /// Used after a successful run: every button except Finish is disabled, so the wizard can
        /// only be closed as OK.
        /// </summary>
        private void ApplicaStatoFinaleCompletato()
        {
            wizMigrazione.NextButton.Enabled = false;
            wizMigrazione.BackButton.Enabled = false;
            wizMigrazione.CancelButton.Enabled = false;
            wizMigrazione.FinishButton.Enabled = true;
        }

        /// <summary>
        /// Riallinea il contesto ai controlli UI a runtime, cosi non restano stati inattesi.
        /// </summary>
        private void SincronizzaTipoInstallazioneDaUI()
        {
            // The checks run in a fixed order, Server, Client, Avanzata, and the first checked
            // button wins. If none is checked the type becomes null, which keeps Next disabled on
            // the type page.
            if (rdbServer.CheckState == CheckState.Checked)
            {
                _ctx.TipoInstallazione = CSoftware.TipoInstallazioneEnum.Server;
                return;
            }

            if (rdbClient.CheckState == CheckState.Checked)
            {
                _ctx.TipoInstallazione = CSoftware.TipoInstallazioneEnum.Client;
                return;
            }
            if (rdbClientWindowService.CheckState == CheckState.Checked)
            {
                _ctx.TipoInstallazione = CSoftware.TipoInstallazioneEnum.Avanzata;
                return;
            }

            _ctx.TipoInstallazione = null;
        }

        #endregion

        #region gestione wizard

        /// <summary>
        /// Refreshes Next for the current page. It runs before the dialog is shown, on every page
        /// change and after every contract checkbox change.
        /// </summary>
        private void AggiornaStatoPulsanti()
        {
            if (wizMigrazione.SelectedPage == pagContratto)
            {
                // On the contract page, Next is enabled only once the contract has been accepted,
                // and that in turn requires it to have been scrolled to the end.
                wizMigrazione.NextButton.Enabled = _ctx.ContrattoAccettato;
                return;
            }

            if (wizMigrazione.SelectedPage == pagTipoInstallazione)
            {
                wizMigrazione.NextButton.Enabled = _ctx.TipoInstallazione != null;
                return;
            }

            // Every other page leaves Next enabled. During the run, EseguiInstallazioneAsync
            // disables it again.
            wizMigrazione.NextButton.Enabled = true;
        }

        /// <summary>
        /// A second guard beside the button state: setting e.Cancel keeps the wizard on the current
        /// page, even if Next was reached while the condition did not hold.
        /// </summary>
        private void WizMigrazione_Next(object? sender, WizardCancelEventArgs e)
        {
            if (wizMigrazione.SelectedPage == pagContratto && !_ctx.ContrattoAccettato)
            {
                e.Cancel = true;
                MessageBox.Show("Per proseguire devi accettare il contratto.", "Contratto", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (wizMigrazione.SelectedPage == pagTipoInstallazione)
            {
                if (_ctx.TipoInstallazione == null)
                {
                    e.Cancel = true;
                    MessageBox.Show("Seleziona il tipo di installazione.", "Tipo installazione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            return;
        }

        private void WizMigrazione_SelectedPageChanged(object? sender, SelectedPageChangedEventArgs e)
        {
            AggiornaStatoPulsanti();

            // Starts the run on the first arrival only. The task is discarded. Its awaits resume
            // on the UI thread, which lets the steps update controls directly, and
            // EseguiInstallazioneAsync catches its own exceptions.
            if (e.SelectedPage == pagInstallazione && !_installazioneAvviata)
            {
                _installazioneAvviata = true;
                _ = EseguiInstallazioneAsync(_cts.Token);
            }

            return;
        }

        private async Task EseguiInstallazioneAsync(CancellationToken ct)
        {
            try
            {
                // Navigation is frozen while the steps run. The finally block decides which
                // buttons come back.
                wizMigrazione.NextButton.Enabled = false;
                wizMigrazione.BackButton.Enabled = false;
                wizMigrazione.FinishButton.Enabled = false;

                if (_ctx.TipoInstallazione == null)
                {
                    _ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Tipo installazione non selezionato.");
                    lblFine.Text = "Errore: tipo installazione non selezionato.";
                    lblFine.ForeColor = Color.Red;
                    return;
                }

                // Builds the install and download paths once, and the same values are passed to
                // the download, unzip and configuration steps.
                var runtime = PreparaDatiRuntime();

                if (DeveGestireModuli(_ctx.TipoInstallazione.Value))
                {
                    // The progress values passed to the steps are fixed: 20, 50, 75 and 100. The
                    // module step logs all its sub-entries at 20.
                    CEsitoOperazione esitoFaseVerificaModuli = await EseguiFaseAsync(20, "Verifica moduli necessari", ct => FaseVerificaModuliAsync(ct), ct);
                    #region verifica se esistono moduli da installare
#pragma warning disable MA0139 // Dereferenza esplicita del valore di una Nullable potenzialmente nulla
                    // An error in the module check stops the run. A non-error result that is not
                    // Ok, such as the warning from a partial module install, is attached to the
                    // result and the run goes on.
                    if (esitoFaseVerificaModuli.IsErrore)
                    {
                        _ctx.EsitoFinale.AggiungiSottoEsito(esitoFaseVerificaModuli, true);
                        return;
                    }
                    if (!esitoFaseVerificaModuli.IsOk)
                    {
                        _ctx.EsitoFinale.AggiungiSottoEsito(esitoFaseVerificaModuli, true);
                    }
#pragma warning restore MA0139 // Dereferenza esplicita del valore di una Nullable potenzialmente nulla
                    #endregion
                }
                else
                {
                    // Avanzata skips the module check but still logs a line, so the progress list
                    // shows the step as skipped.
                    AggiornaUiFase("Verifica moduli necessari", "SKIP (tipo Avanzata)", 20);
                }

                CEsitoOperazione esitoFaseDownloadFiles = await EseguiFaseAsync(50, "Download files necessari", ct => FaseDownloadFilesAsync(runtime, ct), ct);
                // From here on, any result that is not Ok stops the run, warnings included. The
                // failed outcome is attached to the final result and the finally block re-enables
                // the buttons.
                if (!esitoFaseDownloadFiles.IsOk)
                {
                    _ctx.EsitoFinale.AggiungiSottoEsito(esitoFaseDownloadFiles, true);
                    return;
                }

                CEsitoOperazione esitoFaseDecomprimiCopiaFiles = await EseguiFaseAsync(75, "Decompressione e copia files", ct => FaseDecomprimiECopiaAsync(runtime, ct), ct);
                if (!esitoFaseDecomprimiCopiaFiles.IsOk)
                {
                    _ctx.EsitoFinale.AggiungiSottoEsito(esitoFaseDecomprimiCopiaFiles, true);
                    return;
                }

                CEsitoOperazione esitoFaseCreaConfigurazioneGestionale = await EseguiFaseAsync(100, "Creazione configurazione gestionale", ct => FaseCreaConfigurazioneAsync(runtime, ct), ct);
                if (!esitoFaseCreaConfigurazioneGestionale.IsOk)
                {
                    _ctx.EsitoFinale.AggiungiSottoEsito(esitoFaseCreaConfigurazioneGestionale, true);
                    return;
                }

                // This message is shown only briefly, because VaiAPaginaFinaleConRiepilogoAsync
                // replaces it with the HTML summary before switching page.
                lblFine.Text = "Installazione completata con successo.";
                lblFine.ForeColor = Color.Green;
                await VaiAPaginaFinaleConRiepilogoAsync(ct);
                return;
            }
            catch (OperationCanceledException)
            {
                // EseguiFaseAsync catches every exception from a step. Among the awaits in this
                // method, that leaves only the cancelled delay in
                // VaiAPaginaFinaleConRiepilogoAsync able to reach this catch.
                _ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Installazione annullata.");
                lblFine.Text = "Installazione annullata.";
                lblFine.ForeColor = Color.OrangeRed;
                return;
            }
            catch (Exception ex)
            {
                _ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Errore imprevisto: " + ex.Message);
                lblFine.Text = "Errore installazione: " + ex.Message;
                lblFine.ForeColor = Color.Red;
                AggiungiLog("[ERRORE] " + ex.ToString());
                return;
            }
            finally
            {
                // After a success the page has already changed to pagFinale, and that page change
                // re-enabled Next through AggiornaStatoPulsanti. Running this last leaves Finish
                // as the only enabled button. After a failure all three buttons come back, and
                // WizMigrazione_Finish still refuses to close while the result is an error.
                if (InstallazioneCompletataConSuccesso)
                {
                    ApplicaStatoFinaleCompletato();
                }
                else
                {
                    wizMigrazione.NextButton.Enabled = true;
                    wizMigrazione.BackButton.Enabled = true;
                    wizMigrazione.FinishButton.Enabled = true;
                }
            }
        }

        private async Task VaiAPaginaFinaleConRiepilogoAsync(CancellationToken ct)
        {
            lblProgressoInstallazione.Text = "Installazione completata. Apertura riepilogo...";
            prgInstallazione.Value1 = 100;

            // A two-second pause lets the completed progress bar be seen. Cancelling the token
            // during the pause throws OperationCanceledException and leaves the wizard on the
            // installation page.
            await Task.Delay(2000, ct);

            lblFine.AutoSize = false;
            lblFine.ForeColor = Color.Green;
            lblFine.Text = CostruisciRiepilogoFinaleHtml();

            // Setting the page raises SelectedPageChanged. Because _installazioneAvviata is
            // already true, that handler only refreshes the buttons and does not start a second
            // run.
            wizMigrazione.SelectedPage = pagFinale;
        }

        private string CostruisciRiepilogoFinaleHtml()
        {
            var righe = new System.Collections.Generic.List<string>
    {
        "Software: " + _ctx.Software?.Descrizione,
        "Tipo installazione: " + _ctx.TipoInstallazione,
        "Esito: COMPLETATO"
    };

            const int maxUltimeVoci = 12;
            var dettagliRecenti = lstProgressoInstallazione.Items
                .OfType<Telerik.WinControls.UI.ListViewDataItem>()
                .Select(i => i.Text)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .TakeLast(maxUltimeVoci)
                .ToList();

            if (dettagliRecenti.Count > 0)
            {
                righe.Add("Dettagli:");
                righe.AddRange(dettagliRecenti);
            }

            // Every line is HTML-encoded before it is joined with br tags inside html markup.
            // Characters such as < or & in descriptions or log text then appear as text and are
            // not read as formatting.
            var righeEscapate = righe.Select(r => WebUtility.HtmlEncode(r));

            return "<html>" + string.Join("<br/>", righeEscapate) + "</html>";
        }


        private CInstallazioneRuntimeData PreparaDatiRuntime()
        {
            // The install folder is LocalApplicationData, then DefaultCartellaEsegubile of the
            // software, then codice_crm of the service. A different service code therefore gives a
            // separate folder.
            string rootFolderInstall = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _ctx.Software.DefaultCartellaEsegubile, _ctx.InstallParams.servizio.codice_crm);


            // The temp folder is named after the software description and is created if it is
            // missing. The zip name inside it is always files.zip, so repeated runs of the same
            // software use the same path.
            string pathTemp = Path.Combine(Path.GetTempPath(), $"Installazione_{_ctx.Software.Descrizione}");
            if (!Directory.Exists(pathTemp))
            {
                Directory.CreateDirectory(pathTemp);
            }

            var runtime = new CInstallazioneRuntimeData
            {
                PathInstallSw = rootFolderInstall,
                PathDownloadZip = Path.Combine(pathTemp, "files.zip")
            };

            return runtime;
        }

        #endregion

        #region fasi installazione

        private async Task<CEsitoOperazione> FaseVerificaModuliAsync(CancellationToken ct)
        {
            // The check runs inside a cancellable progress dialog that supplies its own token and
            // progress. The single result is wrapped in a list so that the code below can handle
            // any number of results.
            var esitoOperazioneResult = await FrmProgress.MostraFormCancellable<CEsitoOperazione<List<CSoftware.CEsitoVerificaModuli>?>>(
            "Verifica moduli necessari...",
            "Verifica moduli necessari...",
            this,
            async (token, progress) =>
            {
                var risultati = new List<CSoftware.CEsitoVerificaModuli>();

                // Value is safe only because EseguiInstallazioneAsync returns earlier when the
                // type is null.
                var esitoOperazione = await _ctx.Software.VerificaModuliNecessari(_ctx.TipoInstallazione.Value, token);
                var esitoVerificaModuli = esitoOperazione.GetdatoAggiuntivoTipizzato();
                // A missing result object is turned into an error that carries the check's error
                // messages.
                if (esitoVerificaModuli == null)
                {
                    return new CEsitoOperazione<List<CSoftware.CEsitoVerificaModuli>?>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, esitoOperazione.GetEsitiErrore());
                }

                risultati.Add(esitoVerificaModuli);

                return new CEsitoOperazione<List<CSoftware.CEsitoVerificaModuli>?>(EsitoOperazioneEnum.Ok, TipoErroreEnum.NoErrori, "Verifica completata")
                {
                    datoAggiuntivo = risultati
                };
            }, false);

            if (esitoOperazioneResult.IsErrore)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore ,esitoOperazioneResult.GetEsitiErrore());
            }

            // A null list becomes an empty one. The loops below then log nothing and the step
            // reports that all modules are installed.
            List<CSoftware.CEsitoVerificaModuli> risultatiVerifica = esitoOperazioneResult.GetdatoAggiuntivoTipizzato() ?? new List<CSoftware.CEsitoVerificaModuli>();

            // Mostra log dei moduli presenti e mancanti
            foreach (var esito in risultatiVerifica)
            {
                foreach (var modPresente in esito.ModuliOk ?? new List<CModuloSoftware>())
                {
                    AggiornaUiFase("Modulo presente: " + modPresente.GetDescrizioneCompleta(), "OK", 20);
                }

                foreach (var modMancante in esito.ModuliMancanti ?? new List<CModuloSoftware>())
                {
                    AggiornaUiFase("Modulo mancante: " + modMancante.GetDescrizioneCompleta(), "MANCANTE", 20);
                }
            }

            // Missing modules from all results are flattened and de-duplicated with the equality
            // of CModuloSoftware, so a module reported twice is installed once.
            var moduliMancanti = risultatiVerifica
                .SelectMany(r => r.ModuliMancanti ?? new List<CModuloSoftware>())
                .Distinct()
                .ToList();

            if (moduliMancanti.Count == 0)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Tutti i moduli risultano installati.");
            }

            AggiornaUiFase($"Avvio installazione automatica moduli mancanti ({moduliMancanti.Count})", "IN CORSO", 20);
            // When modules are missing, the step's result is the result of the install loop: Ok,
            // or a warning listing the failures.
            return await InstallaModuliMancantiConDettaglioAsync(moduliMancanti, ct);
        }

        /// <summary>
        /// Installa tutti i moduli mancanti in fila.
        /// Strategia "best effort": se un modulo fallisce non si interrompe
        /// l'installazione degli altri, ma alla fine viene restituito un
        /// avviso con l'elenco delle anomalie.
        /// </summary>
        private async Task<CEsitoOperazione> InstallaModuliMancantiConDettaglioAsync(List<CModuloSoftware> moduliMancanti, CancellationToken ct)
        {
            var errori = new List<string>();

            for (int i = 0; i < moduliMancanti.Count; i++)
            {
                // Cancellation is checked before each module, so a module that has already started
                // finishes before the next check. EseguiFaseAsync turns the exception into an
                // error result.
                ct.ThrowIfCancellationRequested();

                var modulo = moduliMancanti[i];
                string nomeModulo = modulo.GetDescrizioneCompleta();
                // The prefix numbers the modules from 1, for example "[2/3] name", so that each
                // log line shows its place in the queue.
                string prefisso = $"[{i + 1}/{moduliMancanti.Count}] {nomeModulo}";

                AggiornaUiFase(prefisso + " - download setup", "IN CORSO", 20);

                var esDownload = await FrmProgress.MostraFormCancellable(
                    "Download setup modulo",
                    "Scaricamento setup di " + nomeModulo,
                    this,
                    async (token, progress) => await modulo.DownloadSetup(token, progress),
                    false);

                // A failed download skips only the install of this module. The failure is recorded
                // and the loop moves on to the next module.
                if (!esDownload.IsOk)
                {
                    AggiornaUiFase(prefisso + " - download setup", "ERRORE", 20);
                    errori.Add(nomeModulo + ": download fallito - " + esDownload.GetEsitiErrore());
                    continue;
                }

                AggiornaUiFase(prefisso + " - download setup", "OK", 20);
                // On a successful download, the result's attached value is the path of the setup
                // file, which is passed to AvviaSetup.
                string pathSetup = esDownload.GetdatoAggiuntivoTipizzato();

                AggiornaUiFase(prefisso + " - installazione", "IN CORSO", 20);

                var esInstall = await FrmProgress.MostraFormCancellable(
                    "Installazione modulo",
                    "Installazione " + nomeModulo,
                    this,
                    async (token, progress) => await modulo.AvviaSetup(pathSetup, token),
                    false);

                if (!esInstall.IsOk)
                {
                    AggiornaUiFase(prefisso + " - installazione", "ERRORE", 20);
                    errori.Add(nomeModulo + ": installazione fallita - " + esInstall.GetEsitiErrore());
                }
                else
                {
                    AggiornaUiFase(prefisso + " - installazione", "OK", 20);
                }
            }

            // With one or more failures the step returns Avvertimento and not Errore. For example,
            // if 1 of 3 modules fails, the result is a warning listing one line. The caller
            // attaches that warning and lets the run go on.
            if (errori.Count > 0)
            {
                AggiornaUiFase("Installazione moduli mancanti", "AVVISO", 20);
                return new CEsitoOperazione(EsitoOperazioneEnum.Avvertimento, "Alcuni moduli non sono stati installati correttamente:\n\n" + string.Join("\n", errori));
            }

            AggiornaUiFase("Installazione moduli mancanti", "OK", 20);
            return new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Moduli mancanti installati correttamente.");
        }

        private async Task<CEsitoOperazione> FaseDownloadFilesAsync(CInstallazioneRuntimeData runtime, CancellationToken ct)
        {
            // The request pairs the customer's licence code with the software identifier in the
            // form the API expects. The download writes to the zip path from PreparaDatiRuntime.
            var apiHelper = TLauncher.Applicazione.API.CApiServerFactory.GetApiAggiornamenti();
            CDownloadLastVersionReq apiReq = new CDownloadLastVersionReq
            {
                licenza = _ctx.InstallParams.cliente.codiceLicenzaGeco,
                software_id = _ctx.Software.getCodSoftwareForApi()
            };

            return await FrmProgress.MostraFormCancellable(
                "Download files necessari...",
                "Download files necessari...",
                this,
                async (token, progress) =>
                {
                    var esitoDownload = await apiHelper.DownloadFilesLastVersion(apiReq, runtime.PathDownloadZip, token);
                    // A failed download becomes an error result with the API message, and the run
                    // stops at this step.
                    return esitoDownload.Failure
                        ? new CEsitoOperazione(EsitoOperazioneEnum.Errore, esitoDownload.GetMessage())
                        : new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Download completato.");
                }, false);
        }

        private async Task<CEsitoOperazione> FaseDecomprimiECopiaAsync(CInstallazioneRuntimeData runtime, CancellationToken ct)
        {
            // The install folder is created before the unzip, which writes into it.
            if (!Directory.Exists(runtime.PathInstallSw))
            {
                Directory.CreateDirectory(runtime.PathInstallSw);
            }

            return await FrmProgress.MostraFormCancellable(
                "Decompressione files e copia...",
                "Decompressione files e copia...",
                this,
                async (token, progress) =>
                {
                    // Unpacks the downloaded zip into the install folder, using the token of the
                    // progress dialog. A failure becomes an error result with its message.
                    TLauncher.varie.CResult<bool> esitoOpDecomp = await CUtility.DecomprimiFilesAggiornamentoInCartellaAsync(runtime.PathDownloadZip, runtime.PathInstallSw, true, null, token);
                    return esitoOpDecomp.Failure
                        ? new CEsitoOperazione(EsitoOperazioneEnum.Errore, esitoOpDecomp.GetMessage())
                        : new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Copia completata.");
                }, false);
        }

        private async Task<CEsitoOperazione> FaseCreaConfigurazioneAsync(CInstallazioneRuntimeData runtime, CancellationToken ct)
        {
            // Cancellation is checked once before the configuration is created. The creation call
            // itself takes no token.
            ct.ThrowIfCancellationRequested();

            var esitoCreaGest = await frmMain.CreaGestionaleDaInstallazione(_ctx.Software, runtime.PathInstallSw, _ctx.InstallParams);
            if (esitoCreaGest.Failure)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Errore durante la creazione configurazione gestionale: " + esitoCreaGest.GetMessage());
            }

            var gest = esitoCreaGest.Data;
            // The software settings are copied into the new configuration before it is stored as
            // the final result's attached value. That value is what
            // InstallazioneCompletataConSuccesso requires to be non-null.
            gest.Software.CopiaSettings(gest);
            _ctx.EsitoFinale.datoAggiuntivo = gest;

            return new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Configurazione creata.");
        }

        /// <summary>
        /// Wrapper che aggiorna UI e intercetta eccezioni.
        /// </summary>
        private async Task<CEsitoOperazione> EseguiFaseAsync(int percentuale, string nomeFase, Func<CancellationToken, Task<CEsitoOperazione>> azione, CancellationToken ct)
        {
            // Logs "IN CORSO" before the step runs, then one closing line: OK, ERRORE for an error
            // result, or AVVISO for any other result that is not Ok.
            AggiornaUiFase(nomeFase, "IN CORSO", percentuale);

            try
            {
                var esito = await azione(ct);

                if (esito.IsOk)
                {
                    AggiornaUiFase(nomeFase, "OK", percentuale);
                    return esito;
                }

                AggiornaUiFase(nomeFase, esito.IsErrore ? "ERRORE" : "AVVISO", percentuale);
                return esito;
            }
            catch (Exception ex)
            {
                AggiornaUiFase(nomeFase, "ERRORE", percentuale);
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, ex.Message);
            }
        }

        private void AggiornaUiFase(string fase, string stato, int percentuale)
        {
            lblProgressoInstallazione.Text = fase + " - " + stato;
            // The value is clamped to the bar's range. For example, with a range of 0 to 100, 120
            // becomes 100 and -5 becomes 0.
            prgInstallazione.Value1 = Math.Max(prgInstallazione.Minimum, Math.Min(prgInstallazione.Maximum, percentuale));

            var item = new Telerik.WinControls.UI.ListViewDataItem($"[{DateTime.Now:HH:mm:ss}] {fase}: {stato}");
            // The status text picks the colour without regard to case: ERRORE is red, AVVISO is
            // goldenrod, and any other status keeps the default colour.
            if (string.Equals(stato, "ERRORE", StringComparison.OrdinalIgnoreCase))
            {
                item.ForeColor = Color.Red;
            }
            else if (string.Equals(stato, "AVVISO", StringComparison.OrdinalIgnoreCase))
            {
                item.ForeColor = Color.Goldenrod;
            }
            lstProgressoInstallazione.Items.Add(item);
        }

        private void AggiungiLog(string messaggio)
        {
            string riga = $"[{DateTime.Now:HH:mm:ss}] {messaggio}{Environment.NewLine}";
            _ctx.Log.Append(riga);
        }

        #endregion

        #region gestione chiusura e fine

        private void WizMigrazione_Cancel(object? sender, EventArgs e)
        {

            // Once the run has succeeded, Cancel closes the form as OK and asks nothing, so a
            // completed installation is not reported as cancelled.
            if (InstallazioneCompletataConSuccesso)
            {
                // wizard completato, posso chiudere in sicurezza
                _chiusuraConfermata = true;
                DialogResult= DialogResult.OK;
                Close();
                return;

            }

            if (!ChiediConfermaChiusura())
            {
                return;
            }

            ChiudiComeAnnullato();
        }

        private void WizMigrazione_Finish(object? sender, EventArgs e)
        {
            // Finish is blocked while the result is an error. The description is shown and the
            // form stays open, leaving Cancel or closing as the way out.
            if (_ctx.EsitoFinale.IsErrore)
            {
                MessageBox.Show(_ctx.EsitoFinale.descrizione, "Installazione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _chiusuraConfermata = true;

            DialogResult = DialogResult.OK;
            Close();
        }

        private bool ChiediConfermaChiusura()
        {
            // The question depends on whether the run has started: after the start it warns that
            // the operation will be cancelled, before it simply asks whether to leave the wizard.
            DialogResult esito = MessageBox.Show(
                _installazioneAvviata ? "L'installazione è in corso o non ancora finalizzata.\n\nSe chiudi ora, l'operazione verrà annullata.\n\nVuoi davvero uscire?" : "Vuoi annullare il wizard di installazione?",
                "Conferma chiusura",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            return esito == DialogResult.Yes;
        }

        private void ChiudiComeAnnullato()
        {
            // Cancels the shared token, marks the result as cancelled and sets the flag before
            // Close, so that FormClosing returns at once without asking again.
            _cts.Cancel();
            _ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Installazione annullata dall'utente.");
            _chiusuraConfermata = true;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void FrmWizInstallazioneGeCo_FormClosing(object? sender, FormClosingEventArgs e)
        {
            _tmrVerificaScrollContratto?.Stop();
            _tmrVerificaScrollContratto?.Dispose();
            _tmrVerificaScrollContratto = null;

            // A close that Cancel, Finish or an earlier pass through this handler has already
            // decided goes through without any further prompt.
            if (_chiusuraConfermata)
            {
                return;
            }

            // A successful run closes as OK even through the window's close box. That value
            // becomes the result ShowDialog returns to MostraForm.
            if (InstallazioneCompletataConSuccesso)
            {
                // wizard completato, posso chiudere in sicurezza
                _chiusuraConfermata = true;
                DialogResult = DialogResult.OK;
                return;
            }

            bool conferma = ChiediConfermaChiusura();

            if (!conferma)
            {
                // Answering No keeps the form open, and the run, if there is one, continues.
                e.Cancel = true;
                return;
            }

            // This does the same work as ChiudiComeAnnullato but without calling Close, because
            // the form is already closing.
            _cts.Cancel();
            _ctx.EsitoFinale = new CEsitoOperazione<CConfigurazioneGestionale>(EsitoOperazioneEnum.Errore, TipoErroreEnum.NoErrori, "Installazione annullata dall'utente.");
            _chiusuraConfermata = true;
            DialogResult = DialogResult.Cancel;
        }
        #endregion

        /// <summary>
        /// Holds the two paths computed once by PreparaDatiRuntime: where the software is installed
        /// and where the downloaded zip is written.
        /// </summary>
        private sealed class CInstallazioneRuntimeData
        {
            public string PathInstallSw { get; set; } = string.Empty;
            public string PathDownloadZip { get; set; } = string.Empty;
        }
    }
}
