/*
 * Builds a borderless notice with an icon, bold title, message and a dismiss button, and hands it
 * to the shared notification manager, which stacks it in the bottom-right corner of the primary
 * screen. Mostra fills the private text and icon fields and sets the key, then the manager shows
 * the form. When the form is shown, the base class calls PopolaLayout, which copies those fields
 * into the controls and grows the form to fit the message. Because DurataMillisecondi is 0 and
 * ChiusuraSuClick is false, the notice stays until the button is pressed. While one notice is
 * visible, the manager drops another with an equal key.
 */
using System.ComponentModel;
using Telerik.WinControls.UI;
using TLauncher.Varie;

namespace TLauncher.forms.Notifiche
{
    public class frmNotificaAzioneUtente : frmNotificaBase
    {
        private String? _titolo;
        private String? _messaggio;
        private Image? _icona;

        // Controlli UI per la notifica
        private Telerik.WinControls.UI.RadPanel? _radPanelPrincipale;
        private TableLayoutPanel? _tlpPrincipale;
        private PictureBox? _picIcona;
        private Label? _lblTitolo;
        private Label? _lblMessaggio;

        private RadButton _btnTralascia;

        private IContainer? components = null;

        /// <summary>
        /// Set in Mostra's initializer. The manager compares it with Equals against every visible
        /// notice to skip duplicates, and a null key never counts as a duplicate.
        /// </summary>
        public override object ChiaveUnivoca { get; protected set; }

        public frmNotificaAzioneUtente()
        {
            // Configurazione specifica per notifiche (se diversa dal base)
            this.Width = 350; // Esempio: più larga per il testo
            // Starting size only: PopolaLayout can add height but never shrinks it, and a size
            // passed to Mostra replaces both values before the form is shown.
            this.Height = 120; // Esempio: più alta

            _radPanelPrincipale = new Telerik.WinControls.UI.RadPanel() { Dock = DockStyle.Fill };
            _radPanelPrincipale.Padding = new Padding(2);
            _radPanelPrincipale.Margin = new Padding(2);

            _tlpPrincipale = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(10)
            };

            _picIcona = new PictureBox()
            {
                SizeMode = PictureBoxSizeMode.CenterImage,
                Dock = DockStyle.Fill,    // Fill vertically
                Margin = new Padding(5)
            };
            _lblTitolo = new Label()
            {
                Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold), // Esempio font
                AutoSize = true,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 0, 5)
            };
            _lblMessaggio = new Label()
            {
                Font = new System.Drawing.Font("Segoe UI", 9F), // Esempio font
                AutoSize = false,
                Dock = DockStyle.Fill
            };

            _btnTralascia = new RadButton()
            {
                Text = "Ho capito",
                AutoSize = true,
                Anchor = AnchorStyles.Right,
                Margin = new Padding(0, 5, 10, 0) // Sinistra, Superiore, Destra, Inferiore
            };

            // Close is intercepted by the base class, which cancels it and fades out first. The
            // manager's FormClosed handler then removes the notice and restacks the rest.
            _btnTralascia.Click += (s, e) => { this.Close(); };

            // --- Aggiunta ai controlli ---
            // Layout dentro TLP
            _tlpPrincipale.ColumnCount = 2;
            _tlpPrincipale.RowCount = 3;
            _tlpPrincipale.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F)); // Colonna icona
            _tlpPrincipale.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));  // Colonna testo
            _tlpPrincipale.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // Riga Titolo
            // Row 2 is a fixed 50 pixels for the button, and the message row takes whatever is
            // left after the auto-sized title, so any extra form height goes to the message.
            _tlpPrincipale.RowStyles.Add(new RowStyle(SizeType.Percent, 100F)); // Riga Messaggio
            _tlpPrincipale.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F)); // Riga pulsanti

            // Aggiunta controlli a TLP
            _tlpPrincipale.Controls.Add(_picIcona, 0, 0); // Colonna 0, Riga 0
            // The icon spans the title and message rows but not the button row, so the button sits
            // in the text column under the message.
            _tlpPrincipale.SetRowSpan(_picIcona, 2); // Icona occupa 2 righe
            _tlpPrincipale.Controls.Add(_lblTitolo, 1, 0); // Colonna 1, Riga 0
            _tlpPrincipale.Controls.Add(_lblMessaggio, 1, 1); // Colonna 1, Riga 1
            _tlpPrincipale.Controls.Add(_btnTralascia, 1, 2); // Colonna 1, Riga 2

            // Aggiunta TLP a Form (o a un Panel centrale se preferito)
            _radPanelPrincipale.Controls.Add(_tlpPrincipale);
            Controls.Add(_radPanelPrincipale);
           
            
        }
       
        protected override void ApplicaStile()
        {
          
            frmBase.ApplicaTemaTelerik();
            MyWizardLocalizationProvider provider = new MyWizardLocalizationProvider();
            // CurrentProvider is a static property, so this sets the wizard localization for the
            // whole process, not just this form.
            Telerik.WinControls.Localization.LocalizationProvider<RadWizardLocalizationProvider>.CurrentProvider = provider;
        }
        
        protected override void PopolaLayout()
        {
            // Popola sempre Titolo e Messaggio
            this._lblTitolo.Text = this._titolo;
            this._lblMessaggio.Text = this._messaggio;
            this._picIcona.Image = this._icona;

            // Logica specifica per ridimensionamento basata sul messaggio
            if (!string.IsNullOrEmpty(this._messaggio))
            {
                int originalHeight = this._lblMessaggio.Height;
                // A height of 0 leaves the height unconstrained, so MeasureText wraps at the
                // label's width and reports the height the wrapped text needs.
                Size constraintSize = new Size(this._lblMessaggio.ClientSize.Width, 0);
                Size textSize = TextRenderer.MeasureText(this._messaggio, this._lblMessaggio.Font, constraintSize, TextFormatFlags.WordBreak);
                // Example: a label 60 px tall whose text wraps to 90 px with no padding gives
                // heightIncrease 30, so the form grows from 120 to 150. When the text already
                // fits, the result is zero or negative and the size is kept.
                int heightIncrease = textSize.Height + this._lblMessaggio.Padding.Vertical - originalHeight;
                if (heightIncrease > 0)
                {
                    this.Height += heightIncrease;
                }
            }
        }
        /// <summary>
        /// The parameter names are those its callers pass by name (intestazione:, messaggio:, immagine:,
        /// workSpaceid:, dimensioni:); workSpaceid is the key that keeps one such notice on screen at a time.
        /// </summary>
        public static void Mostra(String intestazione, String messaggio, ChiaveImmagineEnum immagine, Object workSpaceid, Size? dimensioni = null)
        {
            // The image is loaded at 48x48 to fit inside the 60-pixel icon column with its 5-pixel
            // margin.
            var _notifica = new frmNotificaAzioneUtente()
            {
                _titolo = intestazione,
                _messaggio = messaggio,
                _icona = CImageManager.CaricaERidimensionaImmagine(immagine, 48, 48).Data,
                ChiaveUnivoca = workSpaceid,
                ChiusuraSuClick = false,
                DurataMillisecondi = 0
            };
            
            if (dimensioni != null)
            {
                // A given size replaces the constructor's 350x120, and PopolaLayout can still add
                // height to it when the form is shown.
                _notifica.Size = (Size)dimensioni;
            }

            // Show may queue the display onto the UI thread through BeginInvoke, so the notice
            // might not be visible yet when this method returns.
            CNotificationManager.Instance.Show(_notifica);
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
            ((ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "frmNotificaAzioneUtente";
            this.Text = "frmNotificaAzioneUtente";
            ((ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }

    }



}
