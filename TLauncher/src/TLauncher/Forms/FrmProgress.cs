/*
 * Shows a small borderless spinner form centred on its owner while an asynchronous operation runs,
 * then closes and disposes it and returns the operation's result. Two static entry points share
 * one static active instance: while that form is open, a nested call only changes its text and
 * runs its operation directly. In the modal path the operation starts from the Shown event, and
 * any exception is stored and rethrown after ShowDialog returns. In the non-modal path the caller
 * awaits it directly. Escape, after confirmation, raises Cancelled, which MostraFormCancellable
 * ties to its token source.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using TLauncher.varie;
using TLauncher.Database;
using DalriNixCommon;

namespace TLauncher.forms
{
    public class FrmProgress : Form
    {
        /// <summary>
        /// Set only by MostraFormCancellable. Forms opened through MostraForm leave it null, so
        /// nested cancellable calls fall back to CancellationToken.None.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        // Riferimento statico all'istanza attiva del form
        private static FrmProgress _activeInstance;
        // Eccezione sollevata dall'operazione avviata con StartAsyncOperation
        private Exception _eccezioneOperazione;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblProgress;
        private Spinner spinner1;
        private System.Windows.Forms.Panel panel1;

        // Evento pubblico per segnalare la cancellazione al chiamante
        public event Action Cancelled;

        /// <summary>
        /// Set only by MostraFormCancellable and handed to nested cancellable calls; it stays null
        /// on forms opened by MostraForm.
        /// </summary>
        public IProgress<CProgressoElaborazione> _progress { get; set; }

        private static CContestoApplicazione App
        {
            get
            {
                return CContestoApplicazione.GetInstance();
            }
        }
        /// <summary>
        /// Only the static entry points construct the form. KeyPreview makes the form receive
        /// KeyDown before its focused child control, so Escape is seen wherever focus is.
        /// </summary>
        private FrmProgress(System.Windows.Forms.Form pOwner)
        {
            this.InitializeComponent();
            InizializzaPosizioneForm(pOwner);
            KeyPreview = true;
            KeyDown += FrmProgress_KeyDown;
        }
        private void FrmProgress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Chiede conferma all'utente prima di annullare
                DialogResult result = MessageBox.Show("Vuoi annullare l'operazione in corso?", "Annullamento", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // Only MostraFormCancellable subscribes, cancelling its token source. On a
                    // form opened by MostraForm the event has no handler and the answer has no
                    // effect.
                    Cancelled?.Invoke();
                }
            }
        }
        private void InizializzaPosizioneForm(System.Windows.Forms.Form pOwner)
        {
            this.BackColor = System.Drawing.Color.White;
            // The spinner colour comes from the application theme and overrides the designer's
            // SteelBlue.
            this.spinner1.NodeFillColor = App.Configurazione.TemaDistributore.ColoreElementi;
            this.Opacity = 1;

            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Owner = pOwner;
            this.StartPosition = FormStartPosition.Manual;

            if (pOwner != null)
            {
                // Centres on the owner with integer division: an owner at X 100 and 800 wide, with
                // a form 247 wide, gives 100 + 553 / 2 = 376. Without an owner, the Manual start
                // position keeps the default location.
                this.Location = new System.Drawing.Point(pOwner.Location.X + (pOwner.Width - this.Width) / 2, pOwner.Location.Y + (pOwner.Height - this.Height) / 2);
            }

        }

        /// <summary>
        /// Showing the spinner also sets the text; hiding it empties the label.
        /// </summary>
        private void MostraNascondiSpinner(bool pMostra, string pTesto = "")
        {
            spinner1.Visible = pMostra;
            if (pMostra)
            {
                AggiornaTesto(pTesto);
            }
            else
            {
                lblProgress.Text = "";
            }
        }
        private void AggiornaTesto(string pTesto)
        {
            if (InvokeRequired)
            {
                // Marshals to the UI thread with a blocking Invoke, then re-enters this method
                // there.
                Invoke(new Action(() => AggiornaTesto(pTesto)));
                return;
            }
            this.lblProgress.Text = pTesto;
            // Places the label 5 px under the spinner and centres it horizontally. With the
            // designer sizes, Top = 3 + 144 + 5 = 152 and Left = 21 + (198 - 224) / 2 = 8.
            this.lblProgress.Top = spinner1.Bottom + 5;
            this.lblProgress.Left = spinner1.Left + (spinner1.Width - lblProgress.Width) / 2;

            lblProgress.TextAlign = ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Runs an operation that receives a cancellation token and a progress sink, under a form.
        /// Cancellation on the new-form path becomes a Cancellata outcome instead of an exception;
        /// other exceptions still propagate. TRisultato needs a parameterless constructor so an
        /// instance exists before the operation ends. In the nested branch no try block surrounds
        /// the call, so cancellation there propagates as an exception.
        /// </summary>
        public static async Task<TRisultato> MostraFormCancellable<TRisultato>(
             string pTitolo,
             string pTestoProgress,
             System.Windows.Forms.Form pPadre,
             Func<CancellationToken, IProgress<CProgressoElaborazione>, Task<TRisultato>> pElaborazioneAsincrona,
             bool pModale = false)
     where TRisultato : CEsitoOperazione, new()
        {
            // Controlla se c'è già un'istanza del form attiva
            if (_activeInstance != null && !_activeInstance.IsDisposed)
            {
                // Aggiorna il testo del form attivo
                _activeInstance.AggiornaTesto(pTestoProgress);

                // Esegui direttamente l'operazione senza mostrare un nuovo form
                return await pElaborazioneAsincrona(
                    _activeInstance._cancellationTokenSource?.Token ?? CancellationToken.None,
                    _activeInstance._progress
                );
            }

            // Crea un nuovo form se non c'è nessuna istanza attiva
            var risultato = new TRisultato();
            // From here on this call owns the form, and the outer finally disposes it even if
            // setup fails.
            FrmProgress frm = new FrmProgress(pPadre);

            try
            {
                // The source lives until this block ends, after the result is computed; Escape
                // cancels it through the Cancelled handler.
                using var cts = new CancellationTokenSource();
                // Publishing the form as active makes calls made from inside the operation reuse
                // it, with this token and progress sink.
                _activeInstance = frm;
                frm._cancellationTokenSource = cts;

                // Progress<T> posts callbacks to the synchronization context captured here.
                // AggiornaProgresso still checks InvokeRequired.
                var progress = new Progress<CProgressoElaborazione>((progresso) =>
                {
                    // Chiamata al metodo di aggiornamento del form
                    frm?.AggiornaProgresso(progresso);
                });

                frm.MostraNascondiSpinner(true, pTestoProgress);
                frm._progress = progress;

                // Gestisci l'evento di annullamento
                frm.Cancelled += () => cts.Cancel();

                try
                {
                    if (pModale)
                    {
                        // Metodo standard per form modali
                        frm.StartAsyncOperation(async () =>
                        {
                            // Runs after Shown fires. The closure writes the result into the outer
                            // variable, which is read after ShowDialog returns.
                            var res = await pElaborazioneAsincrona(cts.Token, progress);
                            risultato = res;
                            frm.MostraNascondiSpinner(false, "");
                            if (frm.Visible)
                            {
                                // Closing through Invoke ends ShowDialog on the form's thread,
                                // since this continuation may run elsewhere.
                                frm.Invoke(new Action(() => frm.Close()));
                            }
                        });

                        // Mostra il form come modale
                        frm.ShowDialog();
                        // Rethrows an exception stored by StartAsyncOperation with its original
                        // stack. An OperationCanceledException lands in the catch below.
                        if (frm._eccezioneOperazione != null) ExceptionDispatchInfo.Capture(frm._eccezioneOperazione).Throw();
                    }
                    else
                    {
                        // Mostra il form come non modale e avvia il task
                        frm.Show();

                        // Dai il tempo al form di renderizzarsi completamente
                        await Task.Yield();

                        // Avvia il task dopo che il form è stato mostrato
                        risultato = await pElaborazioneAsincrona(cts.Token, progress);

                        // Quando il task termina, nascondi lo spinner e la progress bar
                        frm.MostraNascondiSpinner(false, "");

                        // Chiudi il form
                        if (frm.Visible)
                        {
                            frm.Close();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Reuses the instance created before the operation, so a cancelled call still
                    // returns a result object, with its outcome set to Cancellata.
                    risultato.AssegnaEsito(EsitoOperazioneEnum.Cancellata, TipoErroreEnum.Applicativo, "Operazione annullata dall'utente.");
                }
                finally
                {
                    // Closing again covers exits by exception, where the form was left open.
                    // Errors from Close are swallowed so the cleanup continues.
                    try
                    {
                        if (frm.Visible)
                        {
                            frm.Close();
                        }
                    }
                    catch { }

                    frm.MostraNascondiSpinner(false, "");
                    // Clearing the static lets the next top-level call open a new form.
                    _activeInstance = null;
                }

                return risultato;
            }
            finally
            {
                // Disposes the form on every exit, including exceptions rethrown from the
                // operation.
                frm?.Dispose();
            }
        }
        /// <summary>
        /// A variant for operations with no token or progress, where TRisultato is any class. Any
        /// exception is caught and turned into a returned result instead of propagating, whether it
        /// comes from a nested call, the modal rethrow or the non-modal await.
        /// </summary>
        public static async Task<TRisultato> MostraForm<TRisultato>(
     string pTitolo,
     string pTestoProgress,
     System.Windows.Forms.Form pPadre,
     Func<Task<TRisultato>> pElaborazioneAsincrona,
     bool pModale = false)
     where TRisultato : class
        {
            try
            {
                // Controlla se c'è già un'istanza del form attiva
                if (_activeInstance != null && !_activeInstance.IsDisposed)
                {
                    // Aggiorna il testo del form attivo
                    _activeInstance.AggiornaTesto(pTestoProgress);

                    // Esegui direttamente l'operazione senza mostrare un nuovo form
                    return await (pElaborazioneAsincrona());

                }

                // No token source or progress sink is attached here, so nested cancellable calls
                // get CancellationToken.None and a null progress.
                FrmProgress frm = new FrmProgress(pPadre);
                try
                {
                    _activeInstance = frm;
                    // default for a class is null; the operation's result replaces it when it
                    // finishes.
                    TRisultato risultato = default(TRisultato);

                    frm.MostraNascondiSpinner(true, pTestoProgress);

                    if (pModale)
                    {
                        // Metodo standard per form modali
                        frm.StartAsyncOperation(async () =>
                        {
                            var res = await pElaborazioneAsincrona();
                            risultato = res;
                            frm.MostraNascondiSpinner(false, "");
                            if (frm.Visible)
                            {
                                frm.Invoke(new Action(() => frm.Close()));
                            }
                        });

                        // Mostra il form come modale
                        frm.ShowDialog();
                        // A rethrown exception reaches the outer catch below and becomes a result.
                        if (frm._eccezioneOperazione != null) ExceptionDispatchInfo.Capture(frm._eccezioneOperazione).Throw();
                    }
                    else
                    {
                        // Mostra il form come non modale e avvia il task
                        frm.Show();

                        // Dai il tempo al form di renderizzarsi completamente
                        await Task.Yield();

                        // Avvia il task dopo che il form è stato mostrato
                        risultato = await pElaborazioneAsincrona();

                        // Quando il task termina, nascondi lo spinner e la progress bar
                        frm.MostraNascondiSpinner(false, "");

                        // Chiudi il form
                        if (frm.Visible)
                        {
                            frm.Close();
                        }
                    }

                    return risultato;
                }
                finally
                {
                    // Only disposes the form. _activeInstance still points at it and is cleared by
                    // the outer finally.
                    frm?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Se il tipo è un risultato di operazione, imposta l'esito
                var result = Activator.CreateInstance<TRisultato>();
                // Activator requires a public parameterless constructor on TRisultato. For
                // CEsitoOperazione results, the outcome is filled from the exception.
                if (result is CEsitoOperazione esitoOperazione)
                {
                    esitoOperazione.AssegnaEsitoDaEccezione(ex);
                }
                if (result is TLauncher.varie.CResult risultato)
                {
                    // For CResult types the created instance is discarded, and a CErrorResult
                    // carrying the exception message is returned instead.
                    return new TLauncher.varie.CErrorResult(ex.Message) as TRisultato;
                }
                else
                {
                    // Per risultati generici restituisce l'istanza creata
                    return result;
                }
            }
            finally
            {
                // Also runs on the nested path, where the outer call's form is still open and
                // stays active; only a disposed instance is cleared.
                if (_activeInstance != null && _activeInstance.IsDisposed)
                {
                    _activeInstance = null;
                }
            }
        }

        // Metodo di supporto per avviare una task asincrona
        public void StartAsyncOperation(Func<Task> operazione)
        {
            // The operation starts only when Shown fires, so it must be registered before Show or
            // ShowDialog. Each call adds another handler.
            if (operazione == null) throw new ArgumentNullException(nameof(operazione));
            this.Shown += (sender, e) =>
            {
                // Usa la versione sicura con TaskScheduler
                this.FireAndForgetSafeAsync(async () =>
                {
                    try
                    {
                        await operazione();
                    }
                    catch (Exception ex)
                    {
                        // Logga l'errore ma previene l'arresto dell'applicazione
                        App.LogService.LogError($"Errore imprevisto in {nameof(StartAsyncOperation)}: {ex}");
                        // Stored so the Mostra methods can rethrow it after ShowDialog returns.
                        // Close then ends the modal loop.
                        _eccezioneOperazione = ex;

                        // Assicurati di chiudere il form e ripristinare lo stato
                        if (this.Visible)
                        {
                            this.Close();
                        }
                    }
                }, App.LogService);
            };
        }
        public void AggiornaProgresso(CProgressoElaborazione progresso)
        {
            // Called from the Progress callback; marshals to the UI thread when needed.
            if (InvokeRequired)
            {
                Invoke(new Action(() => AggiornaProgresso(progresso)));
                return;
            }

            NotificaProgressoElaborazione(
                progresso.PercentualeAvanzamento,
                progresso.NumeroElemento,
                progresso.TotaleElementi,
                progresso.MessaggioDaFormattare,
                progresso.MessaggioPersonalizzato);
        }

        /// <summary>
        /// Priority: the custom message as is, then the format with {0} as the item number and {1}
        /// as the total, then a fixed text. For example, item 3 of 10 with the default format shows
        /// "Elaborati 3 di 10".
        /// </summary>
        private void NotificaProgressoElaborazione(int pPercentualeAvanzamento, int pElemento, int pTotaleElementi, string pMessaggioDaFormattare = "", string pMessaggioPersonalizzato = "")
        {
            if (!string.IsNullOrEmpty(pMessaggioPersonalizzato))
            {
                // Se il messaggio personalizzato non è vuoto, mostra il messaggio così com'è
                AggiornaTesto(pMessaggioPersonalizzato);
                return;
            }

            if (!string.IsNullOrEmpty(pMessaggioDaFormattare))
            {
                // Utilizza il messaggio da formattare per mostrare il progresso dell'elaborazione
                AggiornaTesto(string.Format(pMessaggioDaFormattare, pElemento, pTotaleElementi));
                return;
            }
            // Se né il messaggio personalizzato né quello da formattare sono stati passati, mostra un messaggio predefinito
            AggiornaTesto($"Elaborati {pElemento} di {pTotaleElementi}");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Base Form disposal also disposes the child controls in the panel.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The spinner starts hidden until MostraNascondiSpinner shows it, and
        /// AggiornaTesto replaces the label's position shown here.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblProgress = new System.Windows.Forms.Label();
            this.spinner1 = new Spinner();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblProgress
            // 
            this.lblProgress.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgress.Location = new System.Drawing.Point(6, 151);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(224, 37);
            this.lblProgress.TabIndex = 66;
            this.lblProgress.Text = "progress text";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // spinner1
            // 
            this.spinner1.BackColor = System.Drawing.Color.Transparent;
            this.spinner1.Location = new System.Drawing.Point(21, 3);
            this.spinner1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.spinner1.Name = "spinner1";
            this.spinner1.NodeBorderColor = System.Drawing.Color.White;
            this.spinner1.NodeBorderSize = 2;
            this.spinner1.NodeCount = 8;
            this.spinner1.NodeFillColor = System.Drawing.Color.SteelBlue;
            this.spinner1.NodeRadius = 4;
            this.spinner1.NodeResizeRatio = 1F;
            this.spinner1.Size = new System.Drawing.Size(198, 144);
            this.spinner1.SpinnerRadius = 120;
            this.spinner1.TabIndex = 85;
            this.spinner1.Text = "spinner1";
            this.spinner1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.spinner1);
            this.panel1.Controls.Add(this.lblProgress);
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(238, 196);
            this.panel1.TabIndex = 86;
            // 
            // FrmProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(247, 204);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "FrmProgress";
            this.Text = "Form progress...";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
