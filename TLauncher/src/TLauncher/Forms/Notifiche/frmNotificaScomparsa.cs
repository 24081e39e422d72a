/*
 * Builds a self-closing notice with an icon, bold title and message, laid out like the action
 * notice but without a button row. MostraNotifica fills the private fields and passes the form to
 * the shared notification manager. The manager shows the form, stacks it at the bottom right of
 * the primary screen and, when the duration is positive, closes it after that many milliseconds,
 * which triggers the base class fade-out. MostraSuccesso, MostraErrore and MostraAvviso differ
 * only in the icon they pass. No ChiaveUnivoca is set, so the key stays null and the manager shows
 * every call as a separate notice.
 */
using System.ComponentModel;
using Telerik.WinControls.UI;
using TLauncher.Varie;

namespace TLauncher.forms.Notifiche
{
    public class frmNotificaScomparsa : frmNotificaBase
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

        private IContainer? components = null;

        public frmNotificaScomparsa()
        {
            // Configurazione specifica per notifiche (se diversa dal base)
            this.Width = 350; // Esempio: più larga per il testo
            // Starting size: PopolaLayout grows the height for long messages but never shrinks it.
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

           
            // --- Aggiunta ai controlli ---
            // Layout dentro TLP
            _tlpPrincipale.ColumnCount = 2;
            // Only two rows, an auto-sized title and a message row that fills the remaining
            // height, so any extra form height goes to the message.
            _tlpPrincipale.RowCount = 2;
            _tlpPrincipale.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F)); // Colonna icona
            _tlpPrincipale.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));  // Colonna testo
            _tlpPrincipale.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // Riga Titolo
            _tlpPrincipale.RowStyles.Add(new RowStyle(SizeType.Percent, 100F)); // Riga Messaggio
           

            // Aggiunta controlli a TLP
            _tlpPrincipale.Controls.Add(_picIcona, 0, 0); // Colonna 0, Riga 0
            // The icon spans both rows, so it is centred over the full height of the 60-pixel
            // column.
            _tlpPrincipale.SetRowSpan(_picIcona, 2); // Icona occupa 2 righe
            _tlpPrincipale.Controls.Add(_lblTitolo, 1, 0); // Colonna 1, Riga 0
            _tlpPrincipale.Controls.Add(_lblMessaggio, 1, 1); // Colonna 1, Riga 1
            

            // Aggiunta TLP a Form (o a un Panel centrale se preferito)
            _radPanelPrincipale.Controls.Add(_tlpPrincipale);
            Controls.Add(_radPanelPrincipale);


        }
       
        protected override void ApplicaStile()
        {
          
            frmBase.ApplicaTemaTelerik();
            // Unlike the action notice, this one also applies the shared button and grid styling
            // from the base form.
            this.StilizzaBottoni();
            this.StilizzaGrids();
            MyWizardLocalizationProvider provider = new MyWizardLocalizationProvider();
            // CurrentProvider is static, so this sets the wizard localization for the whole
            // process.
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
                // Runs from the base OnShown, after layout has sized the label and before the
                // manager restacks, so the grown height is used when positions are computed.
                int originalHeight = this._lblMessaggio.Height;
                Size constraintSize = new Size(this._lblMessaggio.ClientSize.Width, 0);
                Size textSize = TextRenderer.MeasureText(this._messaggio, this._lblMessaggio.Font, constraintSize, TextFormatFlags.WordBreak);
                // Example: a label 50 px tall whose text wraps to 80 px with no vertical padding
                // gives heightIncrease 30, so the form goes from 120 to 150. A negative or zero
                // result leaves the height unchanged.
                int heightIncrease = textSize.Height + this._lblMessaggio.Padding.Vertical - originalHeight;
                if (heightIncrease > 0)
                {
                    this.Height += heightIncrease;
                }
            }
        }

        /// <summary>
        /// Crea e mostra una NotificaScomparsa. The parameter names are those its callers pass by name
        /// (intestazione:, messaggio:, durataMs:, immagine:); a click closes it unless chiusuraSuClick is false.
        /// </summary>
        public static void MostraNotifica(String intestazione, String messaggio, Int32 durataMs, ChiaveImmagineEnum immagine, Boolean chiusuraSuClick = true)
        {
            // durataMs becomes the manager's auto-close delay. With 0 or a negative value and
            // chiusuraSuClick false, nothing in the manager closes the notice.
            var _notifica = new frmNotificaScomparsa()
            {
                _titolo = intestazione,
                _messaggio = messaggio,
                _icona = CImageManager.CaricaERidimensionaImmagine(immagine, 48, 48).Data,
                ChiusuraSuClick = chiusuraSuClick,
                DurataMillisecondi = durataMs
            };
            // Show may queue the display onto the UI thread, so the notice can appear after this
            // method returns.
            CNotificationManager.Instance.Show(_notifica);
        }

        /// <summary>
        /// The 3000 ms default matches the base class default. This method and the two below pass
        /// only a different icon key to MostraNotifica.
        /// </summary>
        public static void MostraSuccesso(String pTitoloIntestazione, String pCorpoMessaggio = "", Int32 pDurataMillisecondi = 3000, Boolean pChiusuraSuClick = true)
        {
            MostraNotifica(pTitoloIntestazione, pCorpoMessaggio, pDurataMillisecondi, ChiaveImmagineEnum.Successo, pChiusuraSuClick);
        }

        public static void MostraErrore(String pTitoloIntestazione, String pCorpoMessaggio = "", Int32 pDurataMillisecondi = 3000, Boolean pChiusuraSuClick = true)
        {
            MostraNotifica(pTitoloIntestazione, pCorpoMessaggio, pDurataMillisecondi, ChiaveImmagineEnum.Errore, pChiusuraSuClick);
        }

        public static void MostraAvviso(String pTitoloIntestazione, String pCorpoMessaggio = "", Int32 pDurataMillisecondi = 3000, Boolean pChiusuraSuClick = true)
        {
            MostraNotifica(pTitoloIntestazione, pCorpoMessaggio, pDurataMillisecondi, ChiaveImmagineEnum.Avviso, pChiusuraSuClick);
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
            this.Name = "frmNotificaScomparsa";
            this.Text = "frmNotificaScomparsa";
            ((ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }

    }



}
