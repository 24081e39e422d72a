using Telerik.WinControls.UI;

namespace TLauncher.forms.Notifiche
{
    /// <summary>
    /// Base form for notifications: borderless, topmost and off the taskbar, it fades in on load
    /// and turns any close request into a fade-out.
    /// </summary>
    public class frmNotificaBase : frmBase, IFormNotifica
    {
        // --- Timer ---
        private System.Windows.Forms.Timer fadeTimer;
        private Boolean isFadingOut = false;
        /// <summary>
        /// The fade-in stops at 0.95 rather than 1, so the finished notice stays slightly
        /// transparent.
        /// </summary>
        private readonly Double OpacityTarget = 0.95; // Opacità finale
        private readonly Double FadeStep = 0.05; // Quanto aumentare/diminuire l'opacità per tick
        private readonly Int32 FadeIntervalMs = 15; // Intervallo del timer in ms

        private System.ComponentModel.IContainer? components = null;

        public Int32 DurataMillisecondi { get; set; } = 3000;

        public Boolean DebugMode { get; set; } = false;

        public Boolean ChiusuraSuClick { get; set; }

        public virtual object ChiaveUnivoca { get; protected set; }

        public frmNotificaBase()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual; // Posizione gestita dal manager
            this.TopMost = true;
        }
               

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.fadeTimer = new System.Windows.Forms.Timer();
            this.fadeTimer.Interval = FadeIntervalMs;
            this.fadeTimer.Tick += FadeTimer_Tick;

            this.Opacity = 0;                 // Parti totalmente trasparente
            this.isFadingOut = false;         // Imposta stato: stiamo facendo Fade IN

            this.fadeTimer.Start();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            PopolaLayout();
            CNotificationManager.Instance.RepositionNotifications();
        }

        /// <summary>
        /// Metodo virtuale per popolare il contenuto specifico della notifica.
        /// </summary>
        protected virtual void PopolaLayout()
        {
            // Le classi figlie implementeranno la logica qui
        }
        
        private void FadeTimer_Tick(object sender, EventArgs e)
        {
            if (!this.isFadingOut) // Stiamo facendo Fade IN
            {
                if (this.Opacity < OpacityTarget)
                {
                    // With a step of 0.05 every 15 ms, reaching 0.95 takes about 19 ticks, or
                    // roughly 285 ms.
                    this.Opacity = Math.Min(OpacityTarget, this.Opacity + FadeStep);
                }
                else
                {
                    // Raggiunta l'opacità target, fermiamo il timer.
                    // La notifica resterà visibile finché non viene chiusa dal Manager.
                    this.fadeTimer.Stop();
                }
            }
            else // Stiamo facendo Fade OUT
            {
                // Comparing against the step rather than zero avoids a final tick that would leave
                // a tiny positive opacity because of floating-point rounding.
                if (this.Opacity > FadeStep) // Se l'opacità è ancora significativa
                {
                    this.Opacity = Math.Max(0, this.Opacity - FadeStep);
                }
                else // Quasi trasparente o proprio trasparente
                {
                    this.fadeTimer.Stop();
                    // Opacity must be exactly 0 before Close, otherwise OnFormClosing would cancel
                    // the close again and restart the fade.
                    this.Opacity = 0; // Assicurati sia esattamente 0
                    this.Close();     // Chiude effettivamente il form (triggera OnFormClosed)
                }
            }
        }

        // Metodo per avviare il Fade Out (per chiamata esterna forzata)
        private void StartFadeOut()
        {
            // Repeated close requests during the fade are ignored, so the timer is not restarted.
            if (this.isFadingOut) return; // Già chiudendo

            this.isFadingOut = true; // Imposta stato: stiamo facendo Fade OUT

            // Assicurati che il timer esista prima di usarlo
            if (this.fadeTimer == null)
            {
                this.fadeTimer = new System.Windows.Forms.Timer { Interval = FadeIntervalMs };
                this.fadeTimer.Tick += FadeTimer_Tick;
            }
            if (!this.fadeTimer.Enabled)
            {
                this.fadeTimer.Start();
            }
        }
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Se la chiusura non è stata richiesta internamente (dal fadeTimer)
            // E non siamo già in fase di fade out, allora INTERCETTA la chiusura
            if (!this.isFadingOut && this.Opacity > 0) // Se opacità > 0 significa che non abbiamo ancora finito il fade out internamente
            {
                e.Cancel = true; // Impedisci la chiusura immediata
                StartFadeOut();  // Avvia il processo di chiusura con fade
                return;          // Non fare altro
            }
            base.OnFormClosing(e); // Procedi con la chiusura standard se il fade è già terminato o non necessario
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                this.fadeTimer?.Stop();
                this.fadeTimer?.Dispose();
                this.fadeTimer = null;
            }
            finally
            {
                base.OnFormClosed(e);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds a drop shadow to the borderless window through the window class style.
                cp.ClassStyle |= 0x00020000; // Aggiunge il flag CS_DROPSHADOW
                return cp;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)this._errorProvider).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            this.AutoScaleBaseSize = new Size(7, 15);
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(309, 195);
            this.Name = "frmNotificaBase";
            this.Text = "form notifica base";
            ((System.ComponentModel.ISupportInitialize)this._errorProvider).EndInit();
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }
    }
}
