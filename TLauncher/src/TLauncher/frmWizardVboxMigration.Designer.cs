namespace TLauncher
{
    partial class frmWizardVboxMigration
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Telerik.WinControls.UI.RadWizard wizMigrazione;
        private Telerik.WinControls.UI.WizardCompletionPage pagFinale;
        private System.Windows.Forms.Panel pnlFinale;
        private System.Windows.Forms.Panel pnlIniziale;
        private Telerik.WinControls.UI.WizardWelcomePage pagIniziale;
        private Telerik.WinControls.UI.RadLabel lblTestoIniziale;
        private System.Windows.Forms.Panel panel1;
        private Telerik.WinControls.UI.WizardPage pagPasso1;
        private System.Windows.Forms.Panel panel2;
        private Telerik.WinControls.UI.WizardPage pagPasso2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private Telerik.WinControls.UI.WizardPage pagPasso3;
        private Telerik.WinControls.UI.WizardPage pagPasso4;
        private Telerik.WinControls.UI.RadLabel lblTestoStep1;
        private Telerik.WinControls.UI.RadLabel lblTestoStep2;
        private Telerik.WinControls.UI.RadLabel lblTestoStep3;
        private Telerik.WinControls.UI.RadLabel lblTestoStep4;
        private Telerik.WinControls.UI.RadLabel lblPassoFinale;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.wizMigrazione = new Telerik.WinControls.UI.RadWizard();
            this.pagFinale = new Telerik.WinControls.UI.WizardCompletionPage();
            this.pnlFinale = new System.Windows.Forms.Panel();
            this.lblPassoFinale = new Telerik.WinControls.UI.RadLabel();
            this.pnlIniziale = new System.Windows.Forms.Panel();
            this.lblTestoIniziale = new Telerik.WinControls.UI.RadLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblTestoStep1 = new Telerik.WinControls.UI.RadLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTestoStep2 = new Telerik.WinControls.UI.RadLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblTestoStep3 = new Telerik.WinControls.UI.RadLabel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblTestoStep4 = new Telerik.WinControls.UI.RadLabel();
            this.pagIniziale = new Telerik.WinControls.UI.WizardWelcomePage();
            this.pagPasso1 = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso2 = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso3 = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso4 = new Telerik.WinControls.UI.WizardPage();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).BeginInit();
            this.wizMigrazione.SuspendLayout();
            this.pnlFinale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblPassoFinale)).BeginInit();
            this.pnlIniziale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep2)).BeginInit();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep3)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // wizMigrazione
            // 
            this.wizMigrazione.CompletionPage = this.pagFinale;
            this.wizMigrazione.Controls.Add(this.pnlIniziale);
            this.wizMigrazione.Controls.Add(this.pnlFinale);
            this.wizMigrazione.Controls.Add(this.panel1);
            this.wizMigrazione.Controls.Add(this.panel2);
            this.wizMigrazione.Controls.Add(this.panel3);
            this.wizMigrazione.Controls.Add(this.panel4);
            this.wizMigrazione.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizMigrazione.Location = new System.Drawing.Point(0, 0);
            this.wizMigrazione.Name = "wizMigrazione";
            this.wizMigrazione.Pages.Add(this.pagIniziale);
            this.wizMigrazione.Pages.Add(this.pagPasso1);
            this.wizMigrazione.Pages.Add(this.pagPasso2);
            this.wizMigrazione.Pages.Add(this.pagPasso3);
            this.wizMigrazione.Pages.Add(this.pagPasso4);
            this.wizMigrazione.Pages.Add(this.pagFinale);
            this.wizMigrazione.Size = new System.Drawing.Size(670, 426);
            this.wizMigrazione.TabIndex = 0;
            this.wizMigrazione.WelcomePage = this.pagIniziale;
            // 
            // pagFinale
            // 
            this.pagFinale.ContentArea = this.pnlFinale;
            this.pagFinale.Header = "Page header";
            this.pagFinale.Name = "pagFinale";
            this.pagFinale.Title = "Finalizzazione";
            // 
            // pnlFinale
            // 
            this.pnlFinale.BackColor = System.Drawing.Color.White;
            this.pnlFinale.Controls.Add(this.lblPassoFinale);
            this.pnlFinale.Location = new System.Drawing.Point(150, 56);
            this.pnlFinale.Name = "pnlFinale";
            this.pnlFinale.Size = new System.Drawing.Size(520, 322);
            this.pnlFinale.TabIndex = 2;
            // 
            // lblPassoFinale
            // 
            this.lblPassoFinale.AutoSize = false;
            this.lblPassoFinale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPassoFinale.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassoFinale.Location = new System.Drawing.Point(0, 0);
            this.lblPassoFinale.Name = "lblPassoFinale";
            this.lblPassoFinale.Size = new System.Drawing.Size(520, 322);
            this.lblPassoFinale.TabIndex = 1;
            this.lblPassoFinale.Text = "testo iniziale\r\n";
            this.lblPassoFinale.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // pnlIniziale
            // 
            this.pnlIniziale.BackColor = System.Drawing.Color.White;
            this.pnlIniziale.Controls.Add(this.lblTestoIniziale);
            this.pnlIniziale.Location = new System.Drawing.Point(150, 56);
            this.pnlIniziale.Name = "pnlIniziale";
            this.pnlIniziale.Size = new System.Drawing.Size(520, 322);
            this.pnlIniziale.TabIndex = 0;
            // 
            // lblTestoIniziale
            // 
            this.lblTestoIniziale.AutoSize = false;
            this.lblTestoIniziale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoIniziale.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoIniziale.Location = new System.Drawing.Point(0, 0);
            this.lblTestoIniziale.Name = "lblTestoIniziale";
            this.lblTestoIniziale.Size = new System.Drawing.Size(520, 322);
            this.lblTestoIniziale.TabIndex = 0;
            this.lblTestoIniziale.Text = "testo iniziale\r\n";
            this.lblTestoIniziale.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lblTestoStep1);
            this.panel1.Location = new System.Drawing.Point(0, 81);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(670, 297);
            this.panel1.TabIndex = 3;
            // 
            // lblTestoStep1
            // 
            this.lblTestoStep1.AutoSize = false;
            this.lblTestoStep1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep1.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep1.Name = "lblTestoStep1";
            this.lblTestoStep1.Size = new System.Drawing.Size(670, 297);
            this.lblTestoStep1.TabIndex = 1;
            this.lblTestoStep1.Text = "testo iniziale\r\n";
            this.lblTestoStep1.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lblTestoStep2);
            this.panel2.Location = new System.Drawing.Point(0, 81);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(670, 297);
            this.panel2.TabIndex = 4;
            // 
            // lblTestoStep2
            // 
            this.lblTestoStep2.AutoSize = false;
            this.lblTestoStep2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep2.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep2.Name = "lblTestoStep2";
            this.lblTestoStep2.Size = new System.Drawing.Size(670, 297);
            this.lblTestoStep2.TabIndex = 2;
            this.lblTestoStep2.Text = "testo iniziale\r\n";
            this.lblTestoStep2.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.lblTestoStep3);
            this.panel3.Location = new System.Drawing.Point(0, 81);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(670, 297);
            this.panel3.TabIndex = 5;
            // 
            // lblTestoStep3
            // 
            this.lblTestoStep3.AutoSize = false;
            this.lblTestoStep3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep3.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep3.Name = "lblTestoStep3";
            this.lblTestoStep3.Size = new System.Drawing.Size(670, 297);
            this.lblTestoStep3.TabIndex = 3;
            this.lblTestoStep3.Text = "testo iniziale\r\n";
            this.lblTestoStep3.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.Controls.Add(this.lblTestoStep4);
            this.panel4.Location = new System.Drawing.Point(0, 64);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(670, 314);
            this.panel4.TabIndex = 6;
            // 
            // lblTestoStep4
            // 
            this.lblTestoStep4.AutoSize = false;
            this.lblTestoStep4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep4.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep4.Name = "lblTestoStep4";
            this.lblTestoStep4.Size = new System.Drawing.Size(670, 314);
            this.lblTestoStep4.TabIndex = 4;
            this.lblTestoStep4.Text = "testo iniziale\r\n";
            this.lblTestoStep4.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // pagIniziale
            // 
            this.pagIniziale.ContentArea = this.pnlIniziale;
            this.pagIniziale.Header = "Page header";
            this.pagIniziale.Name = "pagIniziale";
            this.pagIniziale.Title = "Benvenuto";
            // 
            // pagPasso1
            // 
            this.pagPasso1.ContentArea = this.panel1;
            this.pagPasso1.Header = "Dobbiamo verificare la connessione vpn";
            this.pagPasso1.Name = "pagPasso1";
            this.pagPasso1.Title = "Verifica connessione con VBOX";
            // 
            // pagPasso2
            // 
            this.pagPasso2.ContentArea = this.panel2;
            this.pagPasso2.Header = "Dobbiamo effettuare il backup del tuo attuale archivio";
            this.pagPasso2.Name = "pagPasso2";
            this.pagPasso2.Title = "Backup dell\'archivio attuale";
            // 
            // pagPasso3
            // 
            this.pagPasso3.ContentArea = this.panel3;
            this.pagPasso3.Header = "Dobbiamo ripristinare l\'archivio sul nostro server VBOX";
            this.pagPasso3.Name = "pagPasso3";
            this.pagPasso3.Title = "Ripristino dell\'archivio in VBOX";
            // 
            // pagPasso4
            // 
            this.pagPasso4.ContentArea = this.panel4;
            this.pagPasso4.Header = "";
            this.pagPasso4.Name = "pagPasso4";
            this.pagPasso4.Title = "Modifica parametri connessione gestionale";
            // 
            // frmWizardVboxMigration
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(670, 426);
            this.Controls.Add(this.wizMigrazione);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmWizardVboxMigration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wizard migrazione";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).EndInit();
            this.wizMigrazione.ResumeLayout(false);
            this.pnlFinale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblPassoFinale)).EndInit();
            this.pnlIniziale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep1)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep2)).EndInit();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep3)).EndInit();
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
