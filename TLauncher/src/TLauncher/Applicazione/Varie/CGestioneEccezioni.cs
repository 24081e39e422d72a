/*
 * Installs process-wide handlers for WinForms UI-thread exceptions, AppDomain unhandled exceptions
 * and unobserved task exceptions, and sends each one to Handle. Handle logs the exception as Fatal
 * or Error. When the process is expected to end, it writes a JSON crash record to the launcher's
 * user folder. It then shows at most one dialog at a time. On a later start,
 * NotificaCrashPrecedenteSePresente reads and deletes that record and offers to send a report
 * through frmEccezioni. Initialize must run before any of this can happen, and
 * SetUnhandledExceptionMode requires it to run before any window is created.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher;
using TLauncher.varie;
using static TLauncher.frmEccezioni;

namespace TLauncher.Applicazione.Varie;

internal static class CGestioneEccezioni
{
    /// <summary>
    /// Guards the double-checked setup in Initialize.
    /// </summary>
    private static readonly object _lock = new();
    /// <summary>
    /// 0 means no error dialog is open and 1 means one is open. It is changed only through
    /// Interlocked, so handlers on different threads never show two dialogs at once.
    /// </summary>
    private static int _globalExceptionDialogOpen;
    /// <summary>
    /// Read outside the lock as a fast path, and set only after all three handlers are attached.
    /// </summary>
    private static bool _initialized;

    private const string _nomeFileCrashPrecedente = "last_unhandled_exception.json";

    /// <summary>
    /// The record sits in the launcher's user folder so it survives a restart and can be read on
    /// the next start.
    /// </summary>
    private static string GetPathCrashPrecedente()
        => Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), _nomeFileCrashPrecedente);

    /// <summary>
    /// Identifies the hook that caught the exception. It picks the Source text, decides whether
    /// termination is typical, and is stored in the crash record.
    /// </summary>
    internal enum ETipoEccezioneGlobale
    {
        NonDefinita,
        UiThreadWinForms,
        AppDomainUnhandled,
        TaskUnobserved
    }

    /// <summary>
    /// Returns true only when every exception is a cancellation or an aborted socket operation.
    /// Nested aggregates are flattened first. For example, one OperationCanceledException plus one
    /// IOException gives false. An aggregate with no inner exceptions gives true, because All holds
    /// on an empty sequence.
    /// </summary>
    private static bool IsUnobservedTaskAttesa(Exception ex)
    {
        if (ex == null)
            return false;

        var aggregate = ex as AggregateException;
        IEnumerable<Exception> inner = aggregate == null ? new[] { ex } : aggregate.Flatten().InnerExceptions;

        return inner.All(e =>
            e is OperationCanceledException ||
            (e is SocketException se && se.SocketErrorCode == SocketError.OperationAborted)
        );
    }

    /// <summary>
    /// Overwrites any earlier record, so only the latest expected crash is kept. A failure is only
    /// logged, because this runs inside the global handler and must not throw again.
    /// </summary>
    private static void SalvaCrashPrecedente(
        CDettagliEccezioneApp dettagli,
        bool isTerminating,
        bool terminazioneAttesaPerTipo,
        bool eccezioneCritica)
    {
        try
        {
            var crashInfo = new CCrashPersistito
            {
                Tipo = dettagli.Tipo,
                Source = dettagli.Source,
                Versione = dettagli.Versione,
                IsTerminatingRuntime = isTerminating,
                IsTerminatingTipico = terminazioneAttesaPerTipo,
                IsEccezioneCritica = eccezioneCritica,
                DataUtc = DateTime.UtcNow,
                DescrizioneEccezione = dettagli.DescrizioneEccezione,
                DettagliEccezione = dettagli.DettagliEccezione
            };

            string path = GetPathCrashPrecedente();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(crashInfo, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(path, json, System.Text.Encoding.UTF8);
        }
        catch (Exception exSave)
        {
            Serilog.Log.Error(exSave, "Impossibile salvare il file crash precedente.");
        }
    }

    /// <summary>
    /// Da chiamare qui prima del Suspend finale!!!!!
    /// </summary>
    public static void NotificaCrashPrecedenteSePresente()
    {
        string path = GetPathCrashPrecedente();
        if (!File.Exists(path))
            return;

        try
        {
            string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
            var crash = Newtonsoft.Json.JsonConvert.DeserializeObject<CCrashPersistito>(json);

            // The file is deleted before any dialog appears, so the same crash is offered only
            // once, even if the dialog fails or the launcher crashes again.
            File.Delete(path);

            // A JSON null yields no record. The file is already deleted, so nothing is shown.
            if (crash == null)
                return;

            var result = MessageBox.Show(
                "L'ultima volta il launcher si è chiuso in modo anomalo.\n\n" +
                "Vuoi inviare una segnalazione al supporto tecnico?",
                "Chiusura anomala rilevata",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            );

            if (result == DialogResult.Yes)
            {
                // The exception object itself was never saved, so the form gets the saved text
                // through the Fallback properties.
                frmEccezioni.MostraForm(new CDettagliEccezioneApp
                {
                    Tipo = crash.Tipo,
                    Source = crash.Source,
                    Versione = crash.Versione,
                    DescrizioneEccezioneFallback = crash.DescrizioneEccezione,
                    DettagliEccezioneFallback = crash.DettagliEccezione
                });
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Errore durante la gestione del crash precedente.");
            // If reading or parsing fails, the file is still removed so a broken record does not
            // come back at every start. A failed delete is ignored.
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // Ignora
            }
        }
    }

    /// <summary>
    /// AppDomainUnhandled counts as terminating even when the runtime's IsTerminating is false.
    /// </summary>
    private static bool IsTipicamenteTerminante(ETipoEccezioneGlobale tipo) =>
        tipo switch
        {
            ETipoEccezioneGlobale.AppDomainUnhandled => true,   // app chiude
            ETipoEccezioneGlobale.UiThreadWinForms => false,    // resta su finestra etc
            ETipoEccezioneGlobale.TaskUnobserved => false,      // tipicamente non termina
            _ => false
        };

    /// <summary>
    /// Uses the innermost exception, so an OutOfMemoryException wrapped in other exceptions still
    /// counts as critical.
    /// </summary>
    private static bool IsEccezioneCriticaProcesso(Exception ex)
    {
        if (ex == null)
            return false;

        Exception baseEx = ex.GetBaseException();
        return baseEx is OutOfMemoryException
            || baseEx is StackOverflowException
            || baseEx is AccessViolationException;
    }

    public static void Initialize()
    {
        if (_initialized)
            return;

        lock (_lock)
        {
            // A second check inside the lock stops two racing calls from attaching every handler
            // twice.
            if (_initialized)
                return;

            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Application.ThreadException += (_, e) =>
            {
                Handle(e.Exception,
                       ETipoEccezioneGlobale.UiThreadWinForms,
                       isTerminating: false);
            };

            // 2) Eccezioni non gestite del dominio applicativo
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                // ExceptionObject may not be an Exception. Wrapping it guarantees that Handle
                // always receives one.
                Handle(e.ExceptionObject as Exception
                       ?? new Exception($"Eccezione non-Exception: {e.ExceptionObject}"),
                       ETipoEccezioneGlobale.AppDomainUnhandled,
                       isTerminating: e.IsTerminating);
            };

            // 3) Eccezioni non osservate nei Task
            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                // Ignora eccezioni attese/non rilevanti
                if (IsUnobservedTaskAttesa(e.Exception))
                {
                    Serilog.Log.Warning(e.Exception, "TaskUnobserved ignorata (cancellazione/disconnessione attesa).");
                    // Marking the exception observed stops the runtime from escalating it.
                    // Expected cancellations only produce a warning.
                    e.SetObserved();
                    return;
                }

                Handle(e.Exception,
                       ETipoEccezioneGlobale.TaskUnobserved,
                       isTerminating: false);
                // Set after Handle returns, so an unobserved task fault is reported but not
                // escalated by the runtime.
                e.SetObserved();
            };

            _initialized = true;
        }
    }

    /// <summary>
    /// Works in this order: log, save the crash record if termination is expected, then show a
    /// dialog. Any failure inside is swallowed, so the global hooks never throw.
    /// </summary>
    private static void Handle(Exception ex, ETipoEccezioneGlobale tipo, bool isTerminating)
    {
        if (ex == null)
            return;

        try
        {
            string versione = CUtility.GetVersioneLauncherString();

            string source =
                tipo switch
                {
                    ETipoEccezioneGlobale.UiThreadWinForms => "Application.ThreadException",
                    ETipoEccezioneGlobale.AppDomainUnhandled => "AppDomain.CurrentDomain.UnhandledException",
                    ETipoEccezioneGlobale.TaskUnobserved => "TaskScheduler.UnobservedTaskException",
                    _ => "NonDefinita"
                };

            var dettagli = new CDettagliEccezioneApp
            {
                Eccezione = ex,
                Source = source,
                Tipo = tipo,
                Versione = versione
            };

            bool tipicamenteTerminante = IsTipicamenteTerminante(tipo);
            bool eccezioneCritica = IsEccezioneCriticaProcesso(ex);

            string testoLog = $"Errore non gestito.\n" +
                              $"Tipo: {tipo}\n" +
                              $"Sorgente: {source}\n" +
                              $"Versione: {versione}\n" +
                              $"Terminazione segnalata dal runtime: {isTerminating}\n" +
                              $"Terminazione tipica per questo tipo: {tipicamenteTerminante}\n\n" +
                              $"{ex}";

            // Termination is expected if any one of three conditions holds. For example,
            // AppDomainUnhandled with IsTerminating false is still expected to terminate, because
            // it is typically terminating.
            bool terminaAttesa = isTerminating || tipicamenteTerminante || eccezioneCritica;

            if (terminaAttesa)
            {
                Log.Fatal(ex, testoLog);
            }
            else
            {
                Log.Error(ex, testoLog);
            }

            // Salva crash prima di finestre
            if (terminaAttesa)
            {
                // Saved before any window opens, because the process may end while the dialog is
                // on screen.
                SalvaCrashPrecedente(dettagli, isTerminating, tipicamenteTerminante, eccezioneCritica);
            }

            // Evita dialog concorrenti / in loop
            if (Interlocked.CompareExchange(ref _globalExceptionDialogOpen, 1, 0) != 0)
                return;

            try
            {
                // This check ignores tipicamenteTerminante. For example, AppDomainUnhandled with
                // IsTerminating false and a non-critical exception is logged as Fatal and saved,
                // yet still opens frmEccezioni.
                if (!isTerminating && !eccezioneCritica)
                {
                    // Solo eccezioni "continuabili": mostra la form standard
                    frmEccezioni.MostraForm(dettagli);
                }
                else
                {
                    // In caso di chiusura attesa, mostrare almeno un fallback semplice
                    MessageBox.Show(
                        testoLog,
                        "Errore imprevisto / non gestito",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
            finally
            {
                // Reset in finally, so an exception thrown by the dialog does not block every
                // later dialog.
                Interlocked.Exchange(ref _globalExceptionDialogOpen, 0);
            }
        }
        catch
        {
            // Breaks into the debugger only when one is attached; otherwise the failure is
            // silently dropped.
            if (Debugger.IsAttached)
                Debugger.Break();
        }
    }
    /// <summary>
    /// The shape of the JSON crash record. It keeps the exception's descriptive text instead of the
    /// exception object, plus the three termination flags and the UTC time.
    /// </summary>
    private sealed class CCrashPersistito
    {
        public ETipoEccezioneGlobale Tipo { get; init; }
        public string Source { get; init; }
        public string Versione { get; init; }
        public bool IsTerminatingRuntime { get; init; }
        public bool IsTerminatingTipico { get; init; }
        public bool IsEccezioneCritica { get; init; }
        public DateTime DataUtc { get; init; }
        public string DescrizioneEccezione { get; init; }
        public string DettagliEccezione { get; init; }
    }

}
