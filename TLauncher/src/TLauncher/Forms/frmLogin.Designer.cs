namespace TLauncher.forms
{
    partial class frmLogin
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Telerik.WinControls.UI.RadLabel lblRichiestaCredenziali;
        private Telerik.WinControls.UI.RadTextBoxControl txtLogin;
        private Telerik.WinControls.UI.RadLabel lblBenvenuto;
        private Telerik.WinControls.UI.RadButton cmdLogin;
        private Telerik.WinControls.UI.RadLabel lblHaiDimenticatoPwd;
        private Telerik.WinControls.UI.RadButton cmdRegistrati;
        private Telerik.WinControls.UI.RadLabel lblLogo;
        private Telerik.WinControls.UI.RadLabel lblPassword;
        private Telerik.WinControls.UI.RadLabel lblEmail;
        private Telerik.WinControls.UI.RadLabel lblDettagliAccount;
        private Telerik.WinControls.UI.RadCheckBox chkMantieniAccesso;
        private Telerik.WinControls.UI.RadLabel lblMantieniAccesso;
        private System.Windows.Forms.TableLayoutPanel tlpContenitore;
        private System.Windows.Forms.TableLayoutPanel tlpMantieniAccesso;
        private System.Windows.Forms.TableLayoutPanel tlpTitolo;
        private Telerik.WinControls.UI.RadButtonTextBox txtPassword;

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

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpContenitore = new System.Windows.Forms.TableLayoutPanel();
            this.cmdRegistrati = new Telerik.WinControls.UI.RadButton();
            this.cmdLogin = new Telerik.WinControls.UI.RadButton();
            this.lblRichiestaCredenziali = new Telerik.WinControls.UI.RadLabel();
            this.lblDettagliAccount = new Telerik.WinControls.UI.RadLabel();
            this.lblEmail = new Telerik.WinControls.UI.RadLabel();
            this.txtLogin = new Telerik.WinControls.UI.RadTextBoxControl();
            this.lblPassword = new Telerik.WinControls.UI.RadLabel();
            this.lblHaiDimenticatoPwd = new Telerik.WinControls.UI.RadLabel();
            this.tlpMantieniAccesso = new System.Windows.Forms.TableLayoutPanel();
            this.lblMantieniAccesso = new Telerik.WinControls.UI.RadLabel();
            this.chkMantieniAccesso = new Telerik.WinControls.UI.RadCheckBox();
            this.tlpTitolo = new System.Windows.Forms.TableLayoutPanel();
            this.lblBenvenuto = new Telerik.WinControls.UI.RadLabel();
            this.lblLogo = new Telerik.WinControls.UI.RadLabel();
            this.txtPassword = new Telerik.WinControls.UI.RadButtonTextBox();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.tlpContenitore.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdRegistrati)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdLogin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblRichiestaCredenziali)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDettagliAccount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLogin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblHaiDimenticatoPwd)).BeginInit();
            this.tlpMantieniAccesso.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblMantieniAccesso)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkMantieniAccesso)).BeginInit();
            this.tlpTitolo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblBenvenuto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpContenitore
            // 
            this.tlpContenitore.AutoSize = true;
            this.tlpContenitore.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpContenitore.ColumnCount = 1;
            this.tlpContenitore.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpContenitore.Controls.Add(this.cmdRegistrati, 0, 12);
            this.tlpContenitore.Controls.Add(this.cmdLogin, 0, 11);
            this.tlpContenitore.Controls.Add(this.lblRichiestaCredenziali, 0, 1);
            this.tlpContenitore.Controls.Add(this.lblDettagliAccount, 0, 2);
            this.tlpContenitore.Controls.Add(this.lblEmail, 0, 3);
            this.tlpContenitore.Controls.Add(this.txtLogin, 0, 4);
            this.tlpContenitore.Controls.Add(this.lblPassword, 0, 5);
            this.tlpContenitore.Controls.Add(this.lblHaiDimenticatoPwd, 0, 7);
            this.tlpContenitore.Controls.Add(this.tlpMantieniAccesso, 0, 8);
            this.tlpContenitore.Controls.Add(this.tlpTitolo, 0, 0);
            this.tlpContenitore.Controls.Add(this.txtPassword, 0, 6);
            this.tlpContenitore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpContenitore.Location = new System.Drawing.Point(0, 0);
            this.tlpContenitore.Name = "tlpContenitore";
            this.tlpContenitore.RowCount = 13;
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpContenitore.Size = new System.Drawing.Size(333, 329);
            this.tlpContenitore.TabIndex = 20;
            // 
            // cmdRegistrati
            // 
            this.cmdRegistrati.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdRegistrati.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdRegistrati.Location = new System.Drawing.Point(3, 300);
            this.cmdRegistrati.Name = "cmdRegistrati";
            this.cmdRegistrati.Size = new System.Drawing.Size(327, 28);
            this.cmdRegistrati.TabIndex = 1;
            this.cmdRegistrati.Text = "Registrati..";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdRegistrati.GetChildAt(0))).Text = "Registrati..";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdRegistrati.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdRegistrati.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdRegistrati.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRegistrati.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // cmdLogin
            // 
            this.cmdLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdLogin.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdLogin.Location = new System.Drawing.Point(3, 266);
            this.cmdLogin.Name = "cmdLogin";
            this.cmdLogin.Size = new System.Drawing.Size(327, 28);
            this.cmdLogin.TabIndex = 0;
            this.cmdLogin.Text = "Accedi..";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdLogin.GetChildAt(0))).Text = "Accedi..";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdLogin.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdLogin.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdLogin.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdLogin.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // lblRichiestaCredenziali
            // 
            this.lblRichiestaCredenziali.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRichiestaCredenziali.ForeColor = System.Drawing.Color.Gray;
            this.lblRichiestaCredenziali.Location = new System.Drawing.Point(3, 51);
            this.lblRichiestaCredenziali.Name = "lblRichiestaCredenziali";
            this.lblRichiestaCredenziali.Size = new System.Drawing.Size(213, 19);
            this.lblRichiestaCredenziali.TabIndex = 9;
            this.lblRichiestaCredenziali.Text = "Inserisci le tue credenziali per accedere";
            // 
            // lblDettagliAccount
            // 
            this.lblDettagliAccount.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDettagliAccount.ForeColor = System.Drawing.Color.Gray;
            this.lblDettagliAccount.Location = new System.Drawing.Point(3, 76);
            this.lblDettagliAccount.Name = "lblDettagliAccount";
            this.lblDettagliAccount.Size = new System.Drawing.Size(92, 19);
            this.lblDettagliAccount.TabIndex = 15;
            this.lblDettagliAccount.Text = "dettagli account";
            // 
            // lblEmail
            // 
            this.lblEmail.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEmail.Location = new System.Drawing.Point(3, 101);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(38, 19);
            this.lblEmail.TabIndex = 12;
            this.lblEmail.Text = "Email";
            // 
            // txtLogin
            // 
            this.txtLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLogin.Location = new System.Drawing.Point(3, 126);
            this.txtLogin.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.NullText = "Inserisci la tua email";
            this.txtLogin.ShowClearButton = true;
            this.txtLogin.Size = new System.Drawing.Size(310, 22);
            this.txtLogin.TabIndex = 7;
            // 
            // lblPassword
            // 
            this.lblPassword.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.Location = new System.Drawing.Point(3, 154);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(59, 19);
            this.lblPassword.TabIndex = 13;
            this.lblPassword.Text = "Password";
            // 
            // lblHaiDimenticatoPwd
            // 
            this.lblHaiDimenticatoPwd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblHaiDimenticatoPwd.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHaiDimenticatoPwd.Location = new System.Drawing.Point(3, 205);
            this.lblHaiDimenticatoPwd.Name = "lblHaiDimenticatoPwd";
            this.lblHaiDimenticatoPwd.Size = new System.Drawing.Size(165, 19);
            this.lblHaiDimenticatoPwd.TabIndex = 11;
            this.lblHaiDimenticatoPwd.Text = "hai dimenticato la password ?";
            // 
            // tlpMantieniAccesso
            // 
            this.tlpMantieniAccesso.ColumnCount = 2;
            this.tlpMantieniAccesso.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 39.15858F));
            this.tlpMantieniAccesso.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60.84142F));
            this.tlpMantieniAccesso.Controls.Add(this.lblMantieniAccesso, 0, 0);
            this.tlpMantieniAccesso.Controls.Add(this.chkMantieniAccesso, 1, 0);
            this.tlpMantieniAccesso.Location = new System.Drawing.Point(3, 230);
            this.tlpMantieniAccesso.Name = "tlpMantieniAccesso";
            this.tlpMantieniAccesso.RowCount = 1;
            this.tlpMantieniAccesso.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpMantieniAccesso.Size = new System.Drawing.Size(309, 30);
            this.tlpMantieniAccesso.TabIndex = 18;
            // 
            // lblMantieniAccesso
            // 
            this.lblMantieniAccesso.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMantieniAccesso.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Italic);
            this.lblMantieniAccesso.Location = new System.Drawing.Point(3, 3);
            this.lblMantieniAccesso.Name = "lblMantieniAccesso";
            this.lblMantieniAccesso.Size = new System.Drawing.Size(97, 19);
            this.lblMantieniAccesso.TabIndex = 19;
            this.lblMantieniAccesso.Text = "Mantieni accesso";
            // 
            // chkMantieniAccesso
            // 
            this.chkMantieniAccesso.Location = new System.Drawing.Point(124, 3);
            this.chkMantieniAccesso.Name = "chkMantieniAccesso";
            this.chkMantieniAccesso.Size = new System.Drawing.Size(15, 15);
            this.chkMantieniAccesso.TabIndex = 18;
            // 
            // tlpTitolo
            // 
            this.tlpTitolo.ColumnCount = 2;
            this.tlpTitolo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 68.60841F));
            this.tlpTitolo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 31.39159F));
            this.tlpTitolo.Controls.Add(this.lblBenvenuto, 0, 0);
            this.tlpTitolo.Controls.Add(this.lblLogo, 1, 0);
            this.tlpTitolo.Location = new System.Drawing.Point(3, 3);
            this.tlpTitolo.Name = "tlpTitolo";
            this.tlpTitolo.RowCount = 1;
            this.tlpTitolo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpTitolo.Size = new System.Drawing.Size(309, 42);
            this.tlpTitolo.TabIndex = 19;
            // 
            // lblBenvenuto
            // 
            this.lblBenvenuto.Font = new System.Drawing.Font("Segoe UI", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBenvenuto.Location = new System.Drawing.Point(3, 3);
            this.lblBenvenuto.Name = "lblBenvenuto";
            this.lblBenvenuto.Size = new System.Drawing.Size(106, 30);
            this.lblBenvenuto.TabIndex = 4;
            this.lblBenvenuto.Text = "Benvenuto";
            // 
            // lblLogo
            // 
            this.lblLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLogo.AutoSize = false;
            this.lblLogo.Location = new System.Drawing.Point(215, 3);
            this.lblLogo.Name = "lblLogo";
            this.lblLogo.Size = new System.Drawing.Size(91, 36);
            this.lblLogo.TabIndex = 10;
            this.lblLogo.Visible = false;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.lblLogo.GetChildAt(0).GetChildAt(0))).BackColor = System.Drawing.Color.Gray;
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.Location = new System.Drawing.Point(3, 179);
            this.txtPassword.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.NullText = "Inserisci la password";
            this.txtPassword.Size = new System.Drawing.Size(310, 20);
            this.txtPassword.TabIndex = 20;
            // 
            // frmLogin
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(333, 329);
            this.Controls.Add(this.tlpContenitore);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.tlpContenitore.ResumeLayout(false);
            this.tlpContenitore.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdRegistrati)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdLogin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblRichiestaCredenziali)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDettagliAccount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLogin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblHaiDimenticatoPwd)).EndInit();
            this.tlpMantieniAccesso.ResumeLayout(false);
            this.tlpMantieniAccesso.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblMantieniAccesso)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkMantieniAccesso)).EndInit();
            this.tlpTitolo.ResumeLayout(false);
            this.tlpTitolo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblBenvenuto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

}
