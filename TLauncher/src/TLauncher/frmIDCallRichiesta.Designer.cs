namespace TLauncher
{
    partial class frmIDCallRichiesta
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione componenti

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmIDCallRichiesta));
            chkRicorda = new Telerik.WinControls.UI.RadCheckBox();
            radLabel6 = new Telerik.WinControls.UI.RadLabel();
            cmdConferma = new Telerik.WinControls.UI.RadButton();
            radLabel4 = new Telerik.WinControls.UI.RadLabel();
            txtPassword = new Telerik.WinControls.UI.RadButtonTextBox();
            tlpPrincipale = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            cmdRichiediConTicket = new Telerik.WinControls.UI.RadButton();
            txtNomeUtente = new Telerik.WinControls.UI.RadTextBoxControl();
            ((System.ComponentModel.ISupportInitialize)_errorProvider).BeginInit();
            ((System.ComponentModel.ISupportInitialize)chkRicorda).BeginInit();
            ((System.ComponentModel.ISupportInitialize)radLabel6).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmdConferma).BeginInit();
            ((System.ComponentModel.ISupportInitialize)radLabel4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword).BeginInit();
            tlpPrincipale.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)cmdRichiediConTicket).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtNomeUtente).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // chkRicorda
            // 
            chkRicorda.Location = new System.Drawing.Point(3, 107);
            chkRicorda.Name = "chkRicorda";
            chkRicorda.Size = new System.Drawing.Size(126, 18);
            chkRicorda.TabIndex = 22;
            chkRicorda.Text = "Ricorda le credenziali";
            // 
            // radLabel6
            // 
            radLabel6.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            radLabel6.Location = new System.Drawing.Point(3, 3);
            radLabel6.Name = "radLabel6";
            radLabel6.Size = new System.Drawing.Size(79, 19);
            radLabel6.TabIndex = 21;
            radLabel6.Tag = "Nome";
            radLabel6.Text = "Nome utente";
            // 
            // cmdConferma
            // 
            cmdConferma.Dock = System.Windows.Forms.DockStyle.Top;
            cmdConferma.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            cmdConferma.Location = new System.Drawing.Point(733, 3);
            cmdConferma.Name = "cmdConferma";
            cmdConferma.Size = new System.Drawing.Size(130, 34);
            cmdConferma.TabIndex = 1;
            cmdConferma.Text = "OK";
            cmdConferma.Click += cmdConferma_Click;
            ((Telerik.WinControls.Primitives.FillPrimitive)cmdConferma.GetChildAt(0).GetChildAt(0)).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            ((Telerik.WinControls.UI.RadButtonElement)cmdConferma.GetChildAt(0)).Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)cmdConferma.GetChildAt(0)).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)cmdConferma.GetChildAt(0)).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)cmdConferma.GetChildAt(0)).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            // 
            // radLabel4
            // 
            radLabel4.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            radLabel4.Location = new System.Drawing.Point(3, 56);
            radLabel4.Name = "radLabel4";
            radLabel4.Size = new System.Drawing.Size(59, 19);
            radLabel4.TabIndex = 13;
            radLabel4.Tag = "Password";
            radLabel4.Text = "Password";
            // 
            // txtPassword
            // 
            txtPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            txtPassword.Location = new System.Drawing.Point(3, 81);
            txtPassword.Name = "txtPassword";
            txtPassword.NullText = "Inserisci la password";
            txtPassword.PasswordChar = '#';
            txtPassword.ShowClearButton = true;
            txtPassword.Size = new System.Drawing.Size(840, 20);
            txtPassword.TabIndex = 8;
            txtPassword.Tag = "Password";
            // 
            // tlpPrincipale
            // 
            tlpPrincipale.ColumnCount = 2;
            tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlpPrincipale.Controls.Add(chkRicorda, 0, 4);
            tlpPrincipale.Controls.Add(radLabel6, 0, 0);
            tlpPrincipale.Controls.Add(txtPassword, 0, 3);
            tlpPrincipale.Controls.Add(txtNomeUtente, 0, 1);
            tlpPrincipale.Controls.Add(radLabel4, 0, 2);
            tlpPrincipale.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpPrincipale.Location = new System.Drawing.Point(3, 3);
            tlpPrincipale.Name = "tlpPrincipale";
            tlpPrincipale.RowCount = 5;
            tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpPrincipale.Size = new System.Drawing.Size(866, 280);
            tlpPrincipale.TabIndex = 10;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 1);
            tableLayoutPanel1.Controls.Add(tlpPrincipale, 0, 0);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            tableLayoutPanel1.Size = new System.Drawing.Size(872, 336);
            tableLayoutPanel1.TabIndex = 11;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 3;
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 174F));
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            tableLayoutPanel2.Controls.Add(cmdRichiediConTicket, 0, 0);
            tableLayoutPanel2.Controls.Add(cmdConferma, 2, 0);
            tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel2.Location = new System.Drawing.Point(3, 289);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel2.Size = new System.Drawing.Size(866, 44);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // cmdRichiediConTicket
            // 
            cmdRichiediConTicket.Dock = System.Windows.Forms.DockStyle.Top;
            cmdRichiediConTicket.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            cmdRichiediConTicket.Location = new System.Drawing.Point(3, 3);
            cmdRichiediConTicket.Name = "cmdRichiediConTicket";
            cmdRichiediConTicket.Size = new System.Drawing.Size(168, 34);
            cmdRichiediConTicket.TabIndex = 2;
            cmdRichiediConTicket.Text = "Richiedi attivazione...";
            ((Telerik.WinControls.Primitives.FillPrimitive)cmdRichiediConTicket.GetChildAt(0).GetChildAt(0)).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            ((Telerik.WinControls.UI.RadButtonElement)cmdRichiediConTicket.GetChildAt(0)).Text = "Richiedi attivazione...";
            ((Telerik.WinControls.UI.RadButtonElement)cmdRichiediConTicket.GetChildAt(0)).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)cmdRichiediConTicket.GetChildAt(0)).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)cmdRichiediConTicket.GetChildAt(0)).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            // 
            // txtNomeUtente
            // 
            txtNomeUtente.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtNomeUtente.Location = new System.Drawing.Point(3, 28);
            txtNomeUtente.Name = "txtNomeUtente";
            txtNomeUtente.NullText = "Inserisci il nome utente";
            txtNomeUtente.ShowClearButton = true;
            txtNomeUtente.Size = new System.Drawing.Size(840, 22);
            txtNomeUtente.TabIndex = 20;
            txtNomeUtente.Tag = "Nome";
            // 
            // frmIDCallRichiesta
            // 
            AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(872, 336);
            Controls.Add(tableLayoutPanel1);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "frmIDCallRichiesta";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Login gestionale";
            ((System.ComponentModel.ISupportInitialize)_errorProvider).EndInit();
            ((System.ComponentModel.ISupportInitialize)chkRicorda).EndInit();
            ((System.ComponentModel.ISupportInitialize)radLabel6).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmdConferma).EndInit();
            ((System.ComponentModel.ISupportInitialize)radLabel4).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword).EndInit();
            tlpPrincipale.ResumeLayout(false);
            tlpPrincipale.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)cmdRichiediConTicket).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtNomeUtente).EndInit();
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private Telerik.WinControls.UI.RadButton cmdConferma;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private Telerik.WinControls.UI.RadLabel radLabel6;
        private Telerik.WinControls.UI.RadCheckBox chkRicorda;
        private Telerik.WinControls.UI.RadButtonTextBox txtPassword;
        private System.Windows.Forms.TableLayoutPanel tlpPrincipale;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private Telerik.WinControls.UI.RadButton cmdRichiediConTicket;
        private Telerik.WinControls.UI.RadTextBoxControl txtNomeUtente;
    }
}
