using System.Diagnostics;
using TLauncher.varie;

namespace TLauncher.forms.Notifiche
{
    /// <summary>
    /// Process-wide singleton that keeps the list of visible notifications and stacks them upward
    /// from the bottom-right corner of the primary screen's working area.
    /// </summary>
    public class CNotificationManager
    {
        private const int PADDING = 10;

        /// <summary>
        /// Created eagerly once; the private constructor prevents any second instance, so every
        /// form shares one list and one lock.
        /// </summary>
        private static readonly CNotificationManager _instance = new CNotificationManager();
        private readonly List<IFormNotifica> _visibleNotifications = new List<IFormNotifica>();
        private readonly Object _listLock = new Object();

        private CNotificationManager()
        {
        }

        public static CNotificationManager Instance => _instance;

        // Mostra una notifica
        public void Show(IFormNotifica notification)
        {
            // Find an existing form instance
            var mainForm = Application.OpenForms.OfType<frmMain>().FirstOrDefault();

            // Marshals onto the main form's UI thread when called from a worker; the notification
            // form must be created and shown on a thread with a message loop.
            if (mainForm != null && mainForm.InvokeRequired)
            {
                mainForm.BeginInvoke(new Action(() => ShowInternal(notification)));
                return;
            }

            // Already on a thread running a message loop, so the form can be shown directly.
            if (Application.MessageLoop)
            {
                ShowInternal(notification);
                return;
            }

            // Se la main form non è disponibile, prova con qualsiasi form aperta
            var anyForm = Application.OpenForms.Cast<Form>().FirstOrDefault();
            // Fallback when no main form exists: any open form's handle can carry the call onto
            // its UI thread.
            if (anyForm != null)
            {
                anyForm.BeginInvoke(new Action(() => ShowInternal(notification)));
                return;
            }

            // Se non troviamo alcuna form, segnaliamo un problema
            if (Debugger.IsAttached) Debugger.Break();
        }

        /// <summary>
        /// Click events do not bubble up in Windows Forms, so a click on a child label or picture
        /// would never reach the form; the handler is wired onto every control in the tree.
        /// </summary>
        private static void AttachClickHandlerToAllControls(
            Control control,
            Action<Object,EventArgs> handler)
        {
            // Aggiungi l'handler a questo controllo
            control.Click += handler.Invoke;

            // Ricorsivamente aggiungi a tutti i controlli figli
            foreach (Control child in control.Controls)
            {
                AttachClickHandlerToAllControls(child, handler);
            }
        }

        private void ShowInternal(IFormNotifica notification)
        {
            // Il controllo InvokeRequired non è più necessario qui, perché garantito dal chiamante
            if (!(notification is Form notificationForm))
                return;

            lock (_listLock)
            {
                // A notification with a non-null key is dropped if one with an equal key is
                // already visible; a null key never deduplicates, so such notices may stack
                // freely.
                if (notification.ChiaveUnivoca != null && _visibleNotifications.Any(n => notification.ChiaveUnivoca.Equals(n.ChiaveUnivoca)))
                    return; // Notifica già visibile, non mostrare duplicati
                _visibleNotifications.Add(notification);
            }

            // Subscribed before Show so that removal from the list and restacking always happen,
            // however the form ends up closing.
            notificationForm.FormClosed += OnNotificationFormClosed;

            if (notification.ChiusuraSuClick)
            {
                // Click su tutti i controlli interni (per assicurarsi che qualunque controllo interno attivi la chiusura)
                Action<Object, EventArgs> closeHandler =
                            (s, e) =>
                            {
                                if (!notificationForm.IsDisposed)
                                {
                                    notificationForm.Close();
                                }
                            };

                AttachClickHandlerToAllControls(notificationForm, closeHandler);

            }

            // Mostra la notifica (assumendo che Show() funzioni sul thread UI)
            notification.Show();

            // Zero or a negative duration means no timer: the notice stays until clicked or
            // otherwise closed.
            if (notification.DurataMillisecondi > 0)
            {
                // The delay runs off the UI thread, so the close must be marshalled back through
                // BeginInvoke.
                Task.Run(async () =>
                {
                    await Task.Delay(notification.DurataMillisecondi);
                    // The form may already have been closed by the user during the delay; checking
                    // first avoids invoking on a destroyed handle.
                    if (notificationForm.IsHandleCreated && !notificationForm.IsDisposed)
                    {
                        try
                        {
                            notificationForm.BeginInvoke(new Action(() =>
                            {
                                // Checked again on the UI thread because the form can be disposed
                                // between queuing and running the call.
                                if (!notificationForm.IsDisposed)
                                {
                                    // Close goes through OnFormClosing, which cancels it and
                                    // starts the fade-out rather than closing at once.
                                    notificationForm.Close();
                                }
                            }));
                        }
                        catch (InvalidOperationException)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                        }
                    }
                }).Forget();
            }
        }

        private void OnNotificationFormClosed(Object? sender, FormClosedEventArgs e)
        {
            // Unsubscribes and removes the form so the list only ever holds forms still on screen.
            if (sender is IFormNotifica notificationForm)
            {
                ((Form)notificationForm).FormClosed -= OnNotificationFormClosed; // Pulizia handler

                lock (_listLock)
                {
                    _visibleNotifications.Remove(notificationForm);
                } // Blocca modifiche

                // Closing a notice leaves a gap; restacking slides the remaining ones down.
                RepositionNotifications(); // Riorganizza dopo la rimozione
            }
        }

        public void RepositionNotifications()
        {
            // Find an existing form instance
            var mainForm = Application.OpenForms.OfType<frmMain>().FirstOrDefault();

            if (mainForm != null && mainForm.InvokeRequired)
            {
                mainForm.BeginInvoke(new Action(RepositionInternal));
                return;
            }

            if (Application.MessageLoop)
            {
                RepositionInternal();
                return;
            }

            // Se la main form non è disponibile, prova con qualsiasi form aperta
            var anyForm = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (anyForm != null)
            {
                anyForm.BeginInvoke(new Action(RepositionInternal));
                return;
            }

            // Se non troviamo alcuna form, segnaliamo un problema
            if (Debugger.IsAttached) Debugger.Break();
        }

        // Metodo di supporto per riorganizzare sul thread UI
        private void RepositionInternal()
        {
            // Held for the whole layout so a concurrent add or remove cannot change the list
            // mid-iteration.
            lock (_listLock)
            {
                // Newest notifications are last in the list, so walking it in reverse puts the
                // newest at the bottom. Example: a working area bottom of 1040 with two 120-pixel
                // notices places them at tops 910 and 780.
                var workArea = Screen.PrimaryScreen.WorkingArea;
                int currentBottom = workArea.Bottom - PADDING;

                // Iterare al contrario per posizionare dal basso verso l'alto
                foreach (Form notificationForm in _visibleNotifications.Cast<Form>().Reverse())
                {
                    notificationForm.Top = currentBottom - notificationForm.Height;
                    notificationForm.Left = workArea.Right - notificationForm.Width - PADDING;
                    currentBottom = notificationForm.Top - PADDING;
                }
            }
        }
    }
}
