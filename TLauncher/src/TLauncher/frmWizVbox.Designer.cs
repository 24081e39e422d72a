namespace TLauncher
{
    partial class frmWizVbox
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

        private void InitializeComponent()
        {
            this.wizMigrazione = new Telerik.WinControls.UI.RadWizard();
            this.pagFinale = new Telerik.WinControls.UI.WizardCompletionPage();
            this.pnlFinale = new System.Windows.Forms.Panel();
            this.pnlIniziale = new System.Windows.Forms.Panel();
            this.lblTestoIniziale = new Telerik.WinControls.UI.RadLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblVerificaVpn = new Telerik.WinControls.UI.RadLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTestoStep2 = new Telerik.WinControls.UI.RadLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblTestoStep3 = new Telerik.WinControls.UI.RadLabel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblTestoStep4 = new Telerik.WinControls.UI.RadLabel();
            this.pagIniziale = new Telerik.WinControls.UI.WizardWelcomePage();
            this.pagVerificaVpn = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso2 = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso3 = new Telerik.WinControls.UI.WizardPage();
            this.pagPasso4 = new Telerik.WinControls.UI.WizardPage();
            this.lblPassoFinale = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).BeginInit();
            this.wizMigrazione.SuspendLayout();
            this.pnlFinale.SuspendLayout();
            this.pnlIniziale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblVerificaVpn)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep2)).BeginInit();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep3)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPassoFinale)).BeginInit();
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
            this.wizMigrazione.Pages.Add(this.pagVerificaVpn);
            this.wizMigrazione.Pages.Add(this.pagPasso2);
            this.wizMigrazione.Pages.Add(this.pagPasso3);
            this.wizMigrazione.Pages.Add(this.pagPasso4);
            this.wizMigrazione.Pages.Add(this.pagFinale);
            this.wizMigrazione.Size = new System.Drawing.Size(1243, 412);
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
            this.pnlFinale.Size = new System.Drawing.Size(1093, 308);
            this.pnlFinale.TabIndex = 2;
            // 
            // pnlIniziale
            // 
            this.pnlIniziale.BackColor = System.Drawing.Color.White;
            this.pnlIniziale.Controls.Add(this.lblTestoIniziale);
            this.pnlIniziale.Location = new System.Drawing.Point(150, 56);
            this.pnlIniziale.Name = "pnlIniziale";
            this.pnlIniziale.Size = new System.Drawing.Size(1093, 308);
            this.pnlIniziale.TabIndex = 0;
            // 
            // lblTestoIniziale
            // 
            this.lblTestoIniziale.AutoSize = false;
            this.lblTestoIniziale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoIniziale.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoIniziale.Location = new System.Drawing.Point(0, 0);
            this.lblTestoIniziale.Name = "lblTestoIniziale";
            this.lblTestoIniziale.Size = new System.Drawing.Size(1093, 308);
            this.lblTestoIniziale.TabIndex = 0;
            this.lblTestoIniziale.Text = "testo iniziale\r\n";
            this.lblTestoIniziale.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lblVerificaVpn);
            this.panel1.Location = new System.Drawing.Point(0, 81);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1243, 283);
            this.panel1.TabIndex = 3;
            // 
            // lblVerificaVpn
            // 
            this.lblVerificaVpn.AutoSize = false;
            this.lblVerificaVpn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblVerificaVpn.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVerificaVpn.Location = new System.Drawing.Point(0, 0);
            this.lblVerificaVpn.Name = "lblTestoStep1";
            this.lblVerificaVpn.Size = new System.Drawing.Size(1243, 283);
            this.lblVerificaVpn.TabIndex = 1;
            this.lblVerificaVpn.Text = "testo iniziale\r\n";
            this.lblVerificaVpn.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lblTestoStep2);
            this.panel2.Location = new System.Drawing.Point(0, 81);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1243, 283);
            this.panel2.TabIndex = 4;
            // 
            // lblTestoStep2
            // 
            this.lblTestoStep2.AutoSize = false;
            this.lblTestoStep2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep2.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep2.Name = "lblTestoStep2";
            this.lblTestoStep2.Size = new System.Drawing.Size(1243, 283);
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
            this.panel3.Size = new System.Drawing.Size(1243, 283);
            this.panel3.TabIndex = 5;
            // 
            // lblTestoStep3
            // 
            this.lblTestoStep3.AutoSize = false;
            this.lblTestoStep3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep3.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep3.Name = "lblTestoStep3";
            this.lblTestoStep3.Size = new System.Drawing.Size(1243, 283);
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
            this.panel4.Size = new System.Drawing.Size(1243, 300);
            this.panel4.TabIndex = 6;
            // 
            // lblTestoStep4
            // 
            this.lblTestoStep4.AutoSize = false;
            this.lblTestoStep4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTestoStep4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestoStep4.Location = new System.Drawing.Point(0, 0);
            this.lblTestoStep4.Name = "lblTestoStep4";
            this.lblTestoStep4.Size = new System.Drawing.Size(1243, 300);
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
            // pagVerificaVpn
            // 
            this.pagVerificaVpn.ContentArea = this.panel1;
            this.pagVerificaVpn.Header = "Dobbiamo verificare la connessione vpn";
            this.pagVerificaVpn.Name = "pagPasso1";
            this.pagVerificaVpn.Title = "Verifica connessione con VBOX";
            // 
            // pagPasso2
            // 
            this.pagPasso2.ContentArea = this.panel2;
            this.pagPasso2.Header = "Dobbiamo effettuare il backup del tuo attuale archivio";
            this.pagPasso2.Name = "pagPasso2";
            this.pagPasso2.Title = "Backup dell'archivio attuale";
            // 
            // pagPasso3
            // 
            this.pagPasso3.ContentArea = this.panel3;
            this.pagPasso3.Header = "Dobbiamo ripristinare l'archivio sul nostro server VBOX";
            this.pagPasso3.Name = "pagPasso3";
            this.pagPasso3.Title = "Ripristino dell'archivio in VBOX";
            // 
            // pagPasso4
            // 
            this.pagPasso4.ContentArea = this.panel4;
            this.pagPasso4.Header = "";
            this.pagPasso4.Name = "pagPasso4";
            this.pagPasso4.Title = "Modifica parametri connessione gestionale";
            // 
            // lblPassoFinale
            // 
            this.lblPassoFinale.AutoSize = false;
            this.lblPassoFinale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPassoFinale.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassoFinale.Location = new System.Drawing.Point(0, 0);
            this.lblPassoFinale.Name = "lblPassoFinale";
            this.lblPassoFinale.Size = new System.Drawing.Size(1093, 308);
            this.lblPassoFinale.TabIndex = 1;
            this.lblPassoFinale.Text = "testo iniziale\r\n";
            this.lblPassoFinale.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            // 
            // frmWizVbox
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1243, 412);
            this.Controls.Add(this.wizMigrazione);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmWizVbox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wizard migrazione";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizMigrazione)).EndInit();
            this.wizMigrazione.ResumeLayout(false);
            this.pnlFinale.ResumeLayout(false);
            this.pnlIniziale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoIniziale)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblVerificaVpn)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep2)).EndInit();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep3)).EndInit();
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lblTestoStep4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPassoFinale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        private Telerik.WinControls.UI.RadWizard wizMigrazione;
        private Telerik.WinControls.UI.WizardCompletionPage pagFinale;
        private System.Windows.Forms.Panel pnlFinale;
        private System.Windows.Forms.Panel pnlIniziale;
        private Telerik.WinControls.UI.WizardWelcomePage pagIniziale;
        private Telerik.WinControls.UI.RadLabel lblTestoIniziale;
        private System.Windows.Forms.Panel panel1;
        private Telerik.WinControls.UI.WizardPage pagVerificaVpn;
        private System.Windows.Forms.Panel panel2;
        private Telerik.WinControls.UI.WizardPage pagPasso2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private Telerik.WinControls.UI.WizardPage pagPasso3;
        private Telerik.WinControls.UI.WizardPage pagPasso4;
        private Telerik.WinControls.UI.RadLabel lblVerificaVpn;
        private Telerik.WinControls.UI.RadLabel lblTestoStep2;
        private Telerik.WinControls.UI.RadLabel lblTestoStep3;
        private Telerik.WinControls.UI.RadLabel lblTestoStep4;
        private Telerik.WinControls.UI.RadLabel lblPassoFinale;
    }
}
