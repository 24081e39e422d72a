namespace TLauncher.varie
{
    /// <summary>Asynchronous work that must run on a control's UI thread.</summary>
    public static class ControlInvokeExtensions
    {
        /// <summary>
        /// Runs pLavoro on the control's UI thread (at once when already there) and completes when it has finished,
        /// with its exception if it fails.
        /// </summary>
        public static Task InvokeIfNeededAsync(this Control pControllo, Func<Task> pLavoro)
        {
            if (!pControllo.InvokeRequired)
                return pLavoro();

            var fine = new TaskCompletionSource<bool>();
            pControllo.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await pLavoro();
                    fine.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    fine.TrySetException(ex);
                }
            }));
            return fine.Task;
        }
    }
}
