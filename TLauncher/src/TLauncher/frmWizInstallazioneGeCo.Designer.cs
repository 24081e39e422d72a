namespace TLauncher
{
    partial class frmWizInstallazioneGeCo
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWizInstallazioneGeCo));
            this.wizMigrazione = new Telerik.WinControls.UI.RadWizard();
            this.pagFinale = new Telerik.WinControls.UI.WizardCompletionPage();
            this.pnlFinale = new System.Windows.Forms.Panel();
            this.lblFine = new Telerik.WinControls.UI.RadLabel();
            this.pnlIniziale = new System.Windows.Forms.Panel();
            this.lblTestoIniziale = new Telerik.WinControls.UI.RadLabel();
            this.pnlContratto = new System.Windows.Forms.Panel();
            this.txtContratto = new System.Windows.Forms.RichTextBox();
            this.chkContrattoAccetta = new Telerik.WinControls.UI.RadCheckBox();
            this.pnlSceltaTipoInstall = new System.Windows.Forms.Panel();
            this.grpTipoInstallazione = new Telerik.WinControls.UI.RadGroupBox();
            this.rdbClientWindowService = new Telerik.WinControls.UI.RadRadioButton();
            this.rdbClient = new Telerik.WinControls.UI.RadRadioButton();
            this.rdbServer = new Telerik.WinControls.UI.RadRadioButton();
            this.pnlInstallazione = new System.Windows.Forms.Panel();
            this.lstProgressoInstallazione = new Telerik.WinControls.UI.RadListView();
            this.lblProgressoInstallazione = new Telerik.WinControls.UI.RadLabel();
            this.prgInstallazione = new Telerik.WinControls.UI.RadProgressBar();
            this.pagIniziale = new Telerik.WinControls.UI.WizardWelcomePage();
            this.pagContratto = new Telerik.WinControls.UI.WizardPage();
            this.pagTipoInstallazione = new Telerik.WinControls.UI.WizardPage();
            this.pagInstallazione = new Telerik.WinControls.UI.WizardPage();
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).BeginInit();
            this.wizMigrazione.SuspendLayout();
            this.pnlFinale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblFine)).BeginInit();
            this.pnlIniziale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).BeginInit();
            this.pnlContratto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkContrattoAccetta)).BeginInit();
            this.pnlSceltaTipoInstall.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpTipoInstallazione)).BeginInit();
            this.grpTipoInstallazione.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rdbClientWindowService)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rdbClient)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rdbServer)).BeginInit();
            this.pnlInstallazione.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lstProgressoInstallazione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProgressoInstallazione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.prgInstallazione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // wizMigrazione
            // 
            this.wizMigrazione.CompletionPage = this.pagFinale;
            this.wizMigrazione.Controls.Add(this.pnlIniziale);
            this.wizMigrazione.Controls.Add(this.pnlFinale);
            this.wizMigrazione.Controls.Add(this.pnlContratto);
            this.wizMigrazione.Controls.Add(this.pnlSceltaTipoInstall);
            this.wizMigrazione.Controls.Add(this.pnlInstallazione);
            this.wizMigrazione.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizMigrazione.Location = new System.Drawing.Point(0, 0);
            this.wizMigrazione.Name = "wizMigrazione";
            this.wizMigrazione.PageHeaderIcon = ((System.Drawing.Image)(resources.GetObject("wizMigrazione.PageHeaderIcon")));
            this.wizMigrazione.Pages.Add(this.pagIniziale);
            this.wizMigrazione.Pages.Add(this.pagContratto);
            this.wizMigrazione.Pages.Add(this.pagTipoInstallazione);
            this.wizMigrazione.Pages.Add(this.pagInstallazione);
            this.wizMigrazione.Pages.Add(this.pagFinale);
            this.wizMigrazione.Size = new System.Drawing.Size(1020, 513);
            this.wizMigrazione.TabIndex = 0;
            this.wizMigrazione.WelcomePage = this.pagIniziale;
            // 
            // pagFinale
            // 
            this.pagFinale.ContentArea = this.pnlFinale;
            this.pagFinale.Header = "Riepilogo dell'installazione";
            this.pagFinale.Name = "pagFinale";
            this.pagFinale.Title = "Finalizzazione";
            // 
            // pnlFinale
            // 
            this.pnlFinale.BackColor = System.Drawing.Color.White;
            this.pnlFinale.Controls.Add(this.lblFine);
            this.pnlFinale.Location = new System.Drawing.Point(150, 56);
            this.pnlFinale.Name = "pnlFinale";
            this.pnlFinale.Size = new System.Drawing.Size(870, 409);
            this.pnlFinale.TabIndex = 2;
            // 
            // lblFine
            // 
            this.lblFine.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFine.AutoSize = false;
            this.lblFine.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFine.Location = new System.Drawing.Point(19, 15);
            this.lblFine.Name = "lblFine";
            this.lblFine.Size = new System.Drawing.Size(839, 377);
            this.lblFine.TabIndex = 1;
            this.lblFine.Text = "Riepilogo finale installazione";
            // 
            // pnlIniziale
            // 
            this.pnlIniziale.BackColor = System.Drawing.Color.White;
            this.pnlIniziale.Controls.Add(this.lblTestoIniziale);
            this.pnlIniziale.Location = new System.Drawing.Point(150, 32);
            this.pnlIniziale.Name = "pnlIniziale";
            this.pnlIniziale.Size = new System.Drawing.Size(870, 449);
            this.pnlIniziale.TabIndex = 0;
            // 
            // lblTestoIniziale
            // 
            this.lblTestoIniziale.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTestoIniziale.AutoSize = false;
            this.lblTestoIniziale.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoIniziale.Location = new System.Drawing.Point(3, 3);
            this.lblTestoIniziale.Name = "lblTestoIniziale";
            this.lblTestoIniziale.Size = new System.Drawing.Size(1028, 480);
            this.lblTestoIniziale.TabIndex = 0;
            this.lblTestoIniziale.Text = resources.GetString("lblTestoIniziale.Text");
            // 
            // pnlContratto
            // 
            this.pnlContratto.BackColor = System.Drawing.Color.White;
            this.pnlContratto.Controls.Add(this.txtContratto);
            this.pnlContratto.Controls.Add(this.chkContrattoAccetta);
            this.pnlContratto.Location = new System.Drawing.Point(0, 81);
            this.pnlContratto.Name = "pnlContratto";
            this.pnlContratto.Size = new System.Drawing.Size(1020, 384);
            this.pnlContratto.TabIndex = 3;
            // 
            // txtContratto
            // 
            this.txtContratto.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtContratto.Location = new System.Drawing.Point(12, 12);
            this.txtContratto.Name = "txtContratto";
            this.txtContratto.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.txtContratto.Size = new System.Drawing.Size(996, 334);
            this.txtContratto.TabIndex = 2;
            this.txtContratto.Text = resources.GetString("txtContratto.Text");
            // 
            // chkContrattoAccetta
            // 
            this.chkContrattoAccetta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkContrattoAccetta.Location = new System.Drawing.Point(12, 352);
            this.chkContrattoAccetta.Name = "chkContrattoAccetta";
            this.chkContrattoAccetta.Size = new System.Drawing.Size(116, 18);
            this.chkContrattoAccetta.TabIndex = 1;
            this.chkContrattoAccetta.Text = "Accetto il contratto";
            // 
            // pnlSceltaTipoInstall
            // 
            this.pnlSceltaTipoInstall.BackColor = System.Drawing.Color.White;
            this.pnlSceltaTipoInstall.Controls.Add(this.grpTipoInstallazione);
            this.pnlSceltaTipoInstall.Location = new System.Drawing.Point(0, 81);
            this.pnlSceltaTipoInstall.Name = "pnlSceltaTipoInstall";
            this.pnlSceltaTipoInstall.Size = new System.Drawing.Size(1020, 384);
            this.pnlSceltaTipoInstall.TabIndex = 4;
            // 
            // grpTipoInstallazione
            // 
            this.grpTipoInstallazione.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.grpTipoInstallazione.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpTipoInstallazione.Controls.Add(this.rdbClientWindowService);
            this.grpTipoInstallazione.Controls.Add(this.rdbClient);
            this.grpTipoInstallazione.Controls.Add(this.rdbServer);
            this.grpTipoInstallazione.HeaderText = "Tipo Installazione";
            this.grpTipoInstallazione.Location = new System.Drawing.Point(22, 23);
            this.grpTipoInstallazione.Name = "grpTipoInstallazione";
            this.grpTipoInstallazione.Size = new System.Drawing.Size(986, 343);
            this.grpTipoInstallazione.TabIndex = 0;
            this.grpTipoInstallazione.Text = "Tipo Installazione";
            // 
            // rdbClientWindowService
            // 
            this.rdbClientWindowService.AutoSize = false;
            this.rdbClientWindowService.Location = new System.Drawing.Point(46, 217);
            this.rdbClientWindowService.Name = "rdbClientWindowService";
            this.rdbClientWindowService.Size = new System.Drawing.Size(1023, 103);
            this.rdbClientWindowService.TabIndex = 2;
            this.rdbClientWindowService.Text = resources.GetString("rdbClientWindowService.Text");
            this.rdbClientWindowService.TextWrap = true;
            // 
            // rdbClient
            // 
            this.rdbClient.AutoSize = false;
            this.rdbClient.Location = new System.Drawing.Point(46, 138);
            this.rdbClient.Name = "rdbClient";
            this.rdbClient.Size = new System.Drawing.Size(662, 33);
            this.rdbClient.TabIndex = 1;
            this.rdbClient.Text = "Client\r\nQuesta opzione prevede che ci sia già un computer (un server o una Workstation) con installato il gestore di archivi PostgreSQL.\r\n";
            this.rdbClient.TextWrap = true;
            // 
            // rdbServer
            // 
            this.rdbServer.AutoSize = false;
            this.rdbServer.Location = new System.Drawing.Point(46, 54);
            this.rdbServer.Name = "rdbServer";
            this.rdbServer.Size = new System.Drawing.Size(702, 33);
            this.rdbServer.TabIndex = 0;
            this.rdbServer.Text = "Completa\r\nAttenzione: questa opzione deve essere scelta per l'installazione sulla macchina che farà da server. Verrà installato l'archivio PostgreSQL.\r\n";
            this.rdbServer.TextWrap = true;
            // 
            // pnlInstallazione
            // 
            this.pnlInstallazione.BackColor = System.Drawing.Color.White;
            this.pnlInstallazione.Controls.Add(this.lstProgressoInstallazione);
            this.pnlInstallazione.Controls.Add(this.lblProgressoInstallazione);
            this.pnlInstallazione.Controls.Add(this.prgInstallazione);
            this.pnlInstallazione.Location = new System.Drawing.Point(0, 81);
            this.pnlInstallazione.Name = "pnlInstallazione";
            this.pnlInstallazione.Size = new System.Drawing.Size(1020, 384);
            this.pnlInstallazione.TabIndex = 5;
            // 
            // lstProgressoInstallazione
            // 
            this.lstProgressoInstallazione.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstProgressoInstallazione.Location = new System.Drawing.Point(12, 110);
            this.lstProgressoInstallazione.Name = "lstProgressoInstallazione";
            this.lstProgressoInstallazione.Size = new System.Drawing.Size(996, 260);
            this.lstProgressoInstallazione.TabIndex = 2;
            // 
            // lblProgressoInstallazione
            // 
            this.lblProgressoInstallazione.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgressoInstallazione.AutoSize = false;
            this.lblProgressoInstallazione.Location = new System.Drawing.Point(12, 52);
            this.lblProgressoInstallazione.Name = "lblProgressoInstallazione";
            this.lblProgressoInstallazione.Size = new System.Drawing.Size(996, 38);
            this.lblProgressoInstallazione.TabIndex = 1;
            this.lblProgressoInstallazione.Text = "progresso installazione...";
            // 
            // prgInstallazione
            // 
            this.prgInstallazione.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgInstallazione.Location = new System.Drawing.Point(12, 13);
            this.prgInstallazione.Name = "prgInstallazione";
            this.prgInstallazione.Size = new System.Drawing.Size(996, 24);
            this.prgInstallazione.TabIndex = 0;
            this.prgInstallazione.Text = "Progresso installazione";
            // 
            // pagIniziale
            // 
            this.pagIniziale.ContentArea = this.pnlIniziale;
            this.pagIniziale.Header = "";
            this.pagIniziale.Name = "pagIniziale";
            this.pagIniziale.Title = "Benvenuto";
            // 
            // pagContratto
            // 
            this.pagContratto.ContentArea = this.pnlContratto;
            this.pagContratto.Header = "Accetta il contratto per proseguire con l'installazione";
            this.pagContratto.Name = "pagContratto";
            this.pagContratto.Title = "Accettazione contratto";
            // 
            // pagTipoInstallazione
            // 
            this.pagTipoInstallazione.ContentArea = this.pnlSceltaTipoInstall;
            this.pagTipoInstallazione.Header = "Scegli il tipo di installazione da effettuare";
            this.pagTipoInstallazione.Name = "pagTipoInstallazione";
            this.pagTipoInstallazione.Title = "Scelta tipo di installazione";
            // 
            // pagInstallazione
            // 
            this.pagInstallazione.ContentArea = this.pnlInstallazione;
            this.pagInstallazione.Header = "In questa schermata sarà effettuata l'installazione del software e di tutti i moduli necessari";
            this.pagInstallazione.Name = "pagInstallazione";
            this.pagInstallazione.Title = "Esecuzione installazione";
            // 
            // frmWizInstallazioneGeCo
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1020, 513);
            this.Controls.Add(this.wizMigrazione);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmWizInstallazioneGeCo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wizard migrazione";
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).EndInit();
            this.wizMigrazione.ResumeLayout(false);
            this.pnlFinale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblFine)).EndInit();
            this.pnlIniziale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).EndInit();
            this.pnlContratto.ResumeLayout(false);
            this.pnlContratto.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkContrattoAccetta)).EndInit();
            this.pnlSceltaTipoInstall.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpTipoInstallazione)).EndInit();
            this.grpTipoInstallazione.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rdbClientWindowService)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rdbClient)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rdbServer)).EndInit();
            this.pnlInstallazione.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstProgressoInstallazione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProgressoInstallazione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.prgInstallazione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadWizard wizMigrazione;
        private Telerik.WinControls.UI.WizardCompletionPage pagFinale;
        private System.Windows.Forms.Panel pnlFinale;
        private System.Windows.Forms.Panel pnlIniziale;
        private Telerik.WinControls.UI.WizardWelcomePage pagIniziale;
        private Telerik.WinControls.UI.RadLabel lblTestoIniziale;
        private System.Windows.Forms.Panel pnlContratto;
        private Telerik.WinControls.UI.WizardPage pagContratto;
        private System.Windows.Forms.Panel pnlSceltaTipoInstall;
        private Telerik.WinControls.UI.WizardPage pagTipoInstallazione;
        private Telerik.WinControls.UI.RadLabel lblFine;
        private System.Windows.Forms.Panel pnlInstallazione;
        private Telerik.WinControls.UI.WizardPage pagInstallazione;
        private Telerik.WinControls.UI.RadCheckBox chkContrattoAccetta;
        private Telerik.WinControls.UI.RadGroupBox grpTipoInstallazione;
        private Telerik.WinControls.UI.RadRadioButton rdbClientWindowService;
        private Telerik.WinControls.UI.RadRadioButton rdbClient;
        private Telerik.WinControls.UI.RadRadioButton rdbServer;
        private System.Windows.Forms.RichTextBox txtContratto;
        private Telerik.WinControls.UI.RadProgressBar prgInstallazione;
        private Telerik.WinControls.UI.RadListView lstProgressoInstallazione;
        private Telerik.WinControls.UI.RadLabel lblProgressoInstallazione;
    }
}
