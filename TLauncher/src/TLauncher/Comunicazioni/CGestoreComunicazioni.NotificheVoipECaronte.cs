/*
 * Handles an incoming VoIP call and two Caronte requests that arrive over named pipes. For a call,
 * the records found in each management program are gathered into one text. The action configured
 * for the line then picks the outcome: a call notice, a message box, or a PowerShell script
 * started with the caller's number. Only one notice is kept in
 * CContestoApplicazione.FormNotificaVoip. It runs on the main form's UI thread, or on a thread of
 * its own when the main form is not usable. Each Caronte handler first runs a pre-check, then
 * calls the CRM API and answers the client with an OK or an error message.
 */
using MessaggiTrayGeco;
using MessaggiTrayGeco.ClassiDati;
using MessaggiTrayGeco.Fiscali;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using TLauncher.Applicazione.API;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneAccount;
using TLauncher.forms;
using TLauncher.varie;
using DalriNixCommon;
using TLauncher.Applicazione.API.moduli.fiscali;
using NorriNo;
using NorriNo.ClassiEventi;
using LorbeLor;
using TLauncher.Varie.Logging;

namespace TLauncher.Comunicazioni
{
    public partial class CGestoreComunicazioni : IDisposable

    {
        /// <summary>
        /// Packs the caller and the matching records of one management program into the object sent
        /// back to it. For example, two records produce two CDatiRicezioneChiamataAnagrafica in the
        /// same order. The list passed in is assigned as it is, not copied. Any exception becomes a
        /// failed result instead of being thrown.
        /// </summary>
        private CResult<CDatiTrovatiPerGestionale> CostruisciRispostaDaInviareAGestionale(CConfigurazioneClientVoip pConfigVoip, ZenveRo.varie.CChiamante pChiamante, List<CAnagraficaGeco> anagrafiche, CConfigurazioneGestionale gestionaleVoIP)
        {
            try
            {
                // The IDs tie the result to the VoIP configuration and to the management program
                // it was built for.
                var risultato = new CDatiTrovatiPerGestionale();
                risultato.ConfigVoipID = pConfigVoip.Id;
                risultato.GestionaleID = gestionaleVoIP.GestionaleGuid;
                risultato.Anagrafiche = anagrafiche;

                risultato.RispostaPerGestionale = new CDatiRicezioneChiamataVoip();
                risultato.RispostaPerGestionale.NumeroChiamante = pChiamante.Numero;
                risultato.RispostaPerGestionale.DescrizioneChiamante = pChiamante.Nome;

                //prepara l'oggetto da restituire al gestionale
                foreach (CAnagraficaGeco ana in anagrafiche)
                {
                    CDatiRicezioneChiamataAnagrafica dato = new CDatiRicezioneChiamataAnagrafica();
                    dato.IdAnagrafica = ana.id;
                    dato.Nome = ana.nome;
                    dato.Cognome = ana.cognome;
                    dato.RagioneSociale = ana.ragione_sociale;
                    risultato.RispostaPerGestionale.Anagrafiche.Add(dato);
                }

                return new CSuccessResult<CDatiTrovatiPerGestionale>(risultato);
            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<CDatiTrovatiPerGestionale>(ex, "", GetType().Name);
            }
        }

        private static void MostraFormNotificaVoip(CConfigurazioneClientVoip pConfigVoip, CDatiGestioneChiamataVoip datiChiamataVoip, string testo)
        {
            // ✅ Chiudi se era già aperta
            // Only one call notice is open at a time. A new call replaces the previous notice
            // instead of stacking a second one; the old notice is closed on its own UI thread.
            var notificaPrecedente = CContestoApplicazione.FormNotificaVoip;
            // The shared field is cleared before the old notice closes, so the closing form is
            // never seen as the current notice. The new notice is stored there only once it has
            // been created.
            CContestoApplicazione.FormNotificaVoip = null;
            if (notificaPrecedente != null && !notificaPrecedente.IsDisposed)
            {
                try
                {
                    notificaPrecedente.UpdateThreadSafe(() => notificaPrecedente.Close());
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // Already closed meanwhile.
                }
            }

            // Read once and passed to both display paths, so both close the notice after the same
            // number of seconds.
            int secondiChiusura = App.Configurazione.SecondiChiusuraNotificaVoip;
            var formPrincipale = App.FormPrincipale;
            if (formPrincipale == null || formPrincipale.IsDisposed || !formPrincipale.IsHandleCreated)
            {
                // The line can ring before the main form exists (VoIP starts with the pipe server)
                // or after it is gone: the notice then gets a UI thread of its own.
                MostraFormNotificaVoipSuThreadProprio(pConfigVoip, datiChiamataVoip, testo, secondiChiusura);
                return;
            }

            // Everything inside runs on the main form's UI thread: creating the notice there ties
            // it to that thread's message loop.
            formPrincipale.UpdateThreadSafe(() =>
            {
                if (!formPrincipale.Visible)
                {
                    formPrincipale.Show();
                }

                // Se è minimizzata, ripristinala
                if (formPrincipale.WindowState == FormWindowState.Minimized)
                {
                    formPrincipale.WindowState = FormWindowState.Normal;
                }

                // As an owned form, the notice stays above the main form and is minimized and
                // closed together with it.
                var notif = new frmNotificaChiamataVoip() { Owner = formPrincipale };
                notif.CaricaDati(datiChiamataVoip, pConfigVoip);
                // Stored before it is shown, so that a later call can find this notice and close
                // it.
                CContestoApplicazione.FormNotificaVoip = notif;
                notif.MostraNotifica("Anagrafiche trovate", testo, secondiChiusura);
            });
        }

        /// <summary>
        /// Shows the notice on a new STA thread that runs its message loop until the notice is
        /// closed.
        /// </summary>
        private static void MostraFormNotificaVoipSuThreadProprio(CConfigurazioneClientVoip pConfigVoip, CDatiGestioneChiamataVoip datiChiamataVoip, string testo, int secondiChiusura)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    // Created on this thread, so this thread must also run the message loop that
                    // serves it.
                    var notif = new frmNotificaChiamataVoip();
                    notif.CaricaDati(datiChiamataVoip, pConfigVoip);
                    CContestoApplicazione.FormNotificaVoip = notif;
                    notif.MostraNotifica("Anagrafiche trovate", testo, secondiChiusura);
                    // Blocks this thread until the notice closes; the loop ends with it.
                    Application.Run(notif);
                }
                catch (Exception ex)
                {
                    // An exception here would otherwise end the thread without a trace, so it is
                    // logged.
                    App.LogService.LogError($"Errore imprevisto nella notifica della chiamata VoIP: {ex.Message}", ex: ex);
                }
            });
            thread.Name = "NotificaChiamataVoip";
            // A background thread does not keep the process alive when the application exits while
            // a notice is open.
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment, and it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Public entry point for a call whose lookups in the management programs are already done.
        /// Action values other than the four tested below do nothing.
        /// </summary>
        public static void EseguiAzioniConfigurateSuChiamataVoip(CConfigurazioneClientVoip pConfigVoip, CDatiGestioneChiamataVoip datiChiamataVoip)
        {
            var azioneChiamata = pConfigVoip.AzioneChiamataInArrivo;

            //costruisce la lista delle anagrafiche trovate su tutti i gestionali
            string testoChiamata = "";
            // Example: if program A found two records and program B found one, the text becomes
            // "a1\na2\nb1". Programs with no records add nothing, not even an empty line. The
            // order follows the dictionary's enumeration.
            foreach (var gestionaleAnagrafiche in datiChiamataVoip.DictDatiGestionali.Values)
            {
                if (gestionaleAnagrafiche.Anagrafiche.Count > 0)
                {
                    // Each record's toast text goes on its own line, also across the blocks of
                    // different management programs.
                    var anagraficheTesto = string.Join("\n", gestionaleAnagrafiche.Anagrafiche.Select(a => a.GetTestoDaMostrateToast()));
                    testoChiamata += (testoChiamata.Length > 0 ? "\n" : "") + anagraficheTesto;
                }
            }
            // ApriGestionale and MostraSoloNotifica both end in the same notice (only the first
            // offers to open the gestionale). The notice is also shown when no records were found.
            if (azioneChiamata == EnumAzioneChiamataVoip.ApriGestionale || azioneChiamata == EnumAzioneChiamataVoip.MostraSoloNotifica)
            {
                MostraFormNotificaVoip(pConfigVoip, datiChiamataVoip, testoChiamata);
                return;
            }
            if (azioneChiamata == EnumAzioneChiamataVoip.EffettuaChiamataAPI)
            {
                // Only tells the user; no API request is made, and the configured parameters are
                // shown in the text.
                MessageBox.Show("Funzionalità al momento non disponibile, in via di realizzazione.\n\nEffettua chiamata API '" + pConfigVoip.Parametri + "'");
                return;
            }
            if (azioneChiamata == EnumAzioneChiamataVoip.EseguireScript)
            {
                // The caller's number is logged together with the script parameters before the
                // script starts.
                App.LogService.LogMessage("Ricezione chiamata VoIP da '" + datiChiamataVoip.Chiamante.Numero + "': eseguire script powerShell con parametri: " + pConfigVoip.Parametri, EnumGravita.OK);
                EseguiScriptPowerShell(pConfigVoip.Parametri, datiChiamataVoip.Chiamante.Numero);
            }
        }

        /// <summary>
        /// Starts the script at pPathScript and passes the caller's number to it as the
        /// -NumeroTelefono parameter.
        /// </summary>
        private static void EseguiScriptPowerShell(string pPathScript, string numeroChiamante)
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "powershell.exe", // Oppure: "pwsh" per PowerShell Core
                // Started directly (not through the shell, whose default differs between .NET
                // Framework and .NET), without a window.
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            // ArgumentList quotes each element on its own, so a path or number with spaces reaches
            // PowerShell as a single argument. Bypass applies only to this PowerShell process.
            psi.ArgumentList.Add("-ExecutionPolicy");
            psi.ArgumentList.Add("Bypass");
            psi.ArgumentList.Add("-File");
            // A null path or number becomes an empty argument instead of leaving a gap that would
            // shift the arguments that follow.
            psi.ArgumentList.Add(pPathScript ?? "");
            psi.ArgumentList.Add("-NumeroTelefono");
            psi.ArgumentList.Add(numeroChiamante ?? "");

            // The process is started and not awaited. Its exit code, output and errors are not
            // collected here; a script that cannot be started is logged.
            try
            {
                // Disposing the Process object only releases the handle this code holds; the
                // started script keeps running.
                using var process = new System.Diagnostics.Process { StartInfo = psi };
                process.Start();
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Avvio dello script '{pPathScript}' per la chiamata VoIP non riuscito: {ex.Message}", ex: ex);
            }
        }

        /// <summary>
        /// One shared counter of running operations for the whole class, so they can be awaited
        /// together.
        /// </summary>
        public static OperazioniInCorsoManager _opManager { get; set; } = new CGestoreComunicazioni.OperazioniInCorsoManager();

        /// <summary>
        /// Builds a reply that carries only the tax code and submission ID of the request, plus an
        /// empty outcome. All other properties keep their defaults.
        /// </summary>
        internal static CRispostaPdfDisposizioniPagoPA CreaRispostaPdfVuota<TRichiesta, TRisposta>(CDisposizioniPdfPagoPA flusso) where TRichiesta : CMessaggioRichiestaDownloadPdfPagoPA, new() where TRisposta : CMessaggioRispostaDownloadPdfPagoPA, new()
        {
            return new CRispostaPdfDisposizioniPagoPA()
            {
                codice_fiscale_condominio = flusso.codice_fiscale_condominio,
                submission_id = flusso.submission_id,
                Esito = new DalriNixCommon.CEsitoOperazione()
            };
        }

        /// <summary>
        /// Counts operations in progress. A task completes when the count falls back to zero. Each
        /// IniziaOperazione must be paired with exactly one FinisciOperazione.
        /// </summary>
        public class OperazioniInCorsoManager
        {
            private int _inCorso = 0;
            /// <summary>
            /// Continuations run asynchronously, so code awaiting the end never runs inline on the
            /// thread that calls FinisciOperazione.
            /// </summary>
            private TaskCompletionSource _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            public void IniziaOperazione()
            {
                // Only the step from 0 to 1 starts a new batch with a fresh, uncompleted task. For
                // example: start, start, finish, finish gives 1, 2, 1, 0, and the task completes
                // at the last finish.
                if (Interlocked.Increment(ref _inCorso) == 1)
                {
                    _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }

            public void FinisciOperazione()
            {
                if (Interlocked.Decrement(ref _inCorso) == 0)
                {
                    // TrySetResult does not throw if this task was already completed.
                    _tcs.TrySetResult();
                }
            }

            // wait in attesa che finiscano le operazioni in corso ad es prima di chiudere l'applicazione
            public Task AttendiFineOperazioniAsync() => _inCorso == 0 ? Task.CompletedTask : _tcs.Task;
        }

        /// <summary>
        /// Carries what the pre-check of a pipe message produced: the typed request and response,
        /// the client, the user, and the management program.
        /// </summary>
        private class CRisultatoPreVerifica<TRichiesta, TRisposta>
        {
            public TRichiesta msgRichiesta { get; set; }
            public TRisposta msgRisposta { get; set; }

            public CDatiClient ClientData { get; set; }
            public CUtenteCliente utenteCliente { get; set; }
            public CConfigurazioneGestionale gestionale { get; set; }
        }

        /// <summary>
        /// Answers a Caronte request for one customer record by passing the typed request to the
        /// CRM API with the user found by the pre-check.
        /// </summary>
        public async Task ElaboraGetAnaCliCaronte<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData) where TRichiesta : CMessaggioRichiestaAnaCliCaronte, new() where TRisposta : CMessaggioRispostaAnaCliCaronte, new()
        {
            var result = await VerifichePreElaborazioneCaronteNoCliente<TRichiesta, TRisposta>(pMessaggio, pClientData);
            // If the pre-check fails, nothing more is sent from here.
            if (result.Failure) return;
            var preVerifica = result.Data;
            var inValore = NorriNo.Utils.OttieniContenutoMessaggioTipizzato<TRichiesta>(pMessaggio);
            // The answer starts with an empty record and an empty outcome, so it is never null
            // when it is filled in.
            var outValore = new TRisposta();
            outValore.Anagrafica = new CResGetAnaCliCaronte();
            outValore.Esito = new DalriNixCommon.CEsitoOperazione();
            try
            {
                // The call has no cancellation, so it runs until the API answers or fails.
                var resCRM = await TLauncher.Applicazione.API.CApiServerFactory.getCrmApiHelper().GetAnaCli(preVerifica.utenteCliente.utente, inValore, CancellationToken.None);
                // An API failure is passed to the client as an error reply, carrying the API's own
                // message.
                if (resCRM.Failure) { InviaMessaggioRispostaErrore(preVerifica.msgRisposta, pClientData, resCRM.GetMessage()); return; }
                outValore.Anagrafica = resCRM.Data;
                InviaMessaggioRispostaOK(preVerifica.msgRisposta, pClientData, outValore);
            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes to the client in the error
                // reply.
                var errore = $"Errore imprevisto in '{nameof(ElaboraGetAnaCliCaronte)}' - '{ex}'";
                InviaMessaggioRispostaErrore(preVerifica.msgRisposta, pClientData, errore);
            }
        }

        /// <summary>
        /// Answers a Caronte request for the customer list. Unlike the single-record request, the
        /// message content is not read; only the user found by the pre-check is passed to the CRM
        /// API.
        /// </summary>
        public async Task ElaboraGetClientiCaronte<TRichiesta, TRisposta>(CMessaggioNamedPipesBase pMessaggio, CDatiClient pClientData) where TRichiesta : CMessaggioRichiestaGetClientiCaronte, new() where TRisposta : CMessaggioRispostaGetClientiCaronte, new()
        {
            var result = await VerifichePreElaborazioneCaronteNoCliente<TRichiesta, TRisposta>(pMessaggio, pClientData);
            if (result.Failure) return;
            var preVerifica = result.Data;
            var outValore = new TRisposta();
            // Starts from an empty list, so the reply carries a list even before the API answers.
            outValore.Anagrafiche = new List<CResGetAnaCliCaronte>();
            outValore.Esito = new DalriNixCommon.CEsitoOperazione();
            try
            {
                var resCRM = await TLauncher.Applicazione.API.CApiServerFactory.getCrmApiHelper().GetClientiCaronte(preVerifica.utenteCliente.utente, CancellationToken.None);
                if (resCRM.Failure) { InviaMessaggioRispostaErrore(preVerifica.msgRisposta, pClientData, resCRM.GetMessage()); return; }

                outValore.Anagrafiche = resCRM.Data;
                InviaMessaggioRispostaOK(preVerifica.msgRisposta, pClientData, outValore);
            }
            catch (Exception ex)
            {
                // As in the single-record handler, the full exception text is sent to the client.
                var errore = $"Errore imprevisto in '{nameof(ElaboraGetClientiCaronte)}' - '{ex}'";
                InviaMessaggioRispostaErrore(preVerifica.msgRisposta, pClientData, errore);
            }
        }

    }
}
