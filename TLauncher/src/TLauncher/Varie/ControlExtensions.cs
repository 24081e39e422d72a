using TLauncher.Varie.Logging;

namespace TLauncher.varie
{
    /// <summary>Running work from WinForms controls: on the UI thread, or in the background with errors logged.</summary>
    public static class ControlExtensions
    {
        /// <summary>Runs pAzione on the control's UI thread (at once when already there).</summary>
        public static void UpdateThreadSafe(this Control pControllo, Action pAzione)
        {
            if (pControllo.InvokeRequired) pControllo.Invoke(pAzione);
            else pAzione();
        }

        /// <summary>Runs the asynchronous pAzione on the control's UI thread; the task ends when pAzione ends.</summary>
        public static Task UpdateThreadSafeAsync(this Control pControllo, Func<Task> pAzione)
        {
            if (!pControllo.InvokeRequired) return pAzione();
            var fine = new TaskCompletionSource<bool>();
            pControllo.BeginInvoke(new Action(async () =>
            {
                try { await pAzione(); fine.SetResult(true); }
                catch (Exception ex) { fine.SetException(ex); }
            }));
            return fine.Task;
        }

        /// <summary>Runs pLavoro from the UI thread without waiting for it; an exception is logged and shown, never thrown.</summary>
        public static async Task FireAndForgetSafeAsync(this Control pControllo, Func<Task> pLavoro, CLogService pLog)
        {
            try
            {
                await pLavoro();
            }
            catch (Exception ex)
            {
                pLog?.LogError($"Errore imprevisto in '{pControllo?.Name}': {ex.Message}", ex: ex);
                if (pControllo != null && !pControllo.IsDisposed)
                    MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Lets a task run on its own; a fault is logged.</summary>
        public static void Forget(this Task pTask) =>
            pTask.ContinueWith(t => CContestoApplicazione.GetInstance()?.LogService?.LogError(t.Exception?.GetBaseException().Message, ex: t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
    }
}
