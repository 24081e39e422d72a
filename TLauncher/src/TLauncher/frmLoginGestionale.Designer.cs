using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace TLauncher
{
    public partial class frmLoginGestionale
    {
        private IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLoginGestionale));
            this.chkRicorda = new Telerik.WinControls.UI.RadCheckBox();
            this.radLabel6 = new Telerik.WinControls.UI.RadLabel();
            this.txtNomeUtente = new Telerik.WinControls.UI.RadTextBoxControl();
            this.cmdConferma = new Telerik.WinControls.UI.RadButton();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.txtPassword = new Telerik.WinControls.UI.RadButtonTextBox();
            this.tlpPrincipale = new TableLayoutPanel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();

            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRicorda)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNomeUtente)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).BeginInit();
            this.tlpPrincipale.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // chkRicorda
            // 
            this.chkRicorda.Location = new System.Drawing.Point(3, 107);
            this.chkRicorda.Name = "chkRicorda";
            this.chkRicorda.Size = new System.Drawing.Size(126, 18);
            this.chkRicorda.TabIndex = 22;
            this.chkRicorda.Text = "Ricorda le credenziali";
            // 
            // radLabel6
            // 
            this.radLabel6.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel6.Location = new System.Drawing.Point(3, 3);
            this.radLabel6.Name = "radLabel6";
            this.radLabel6.Size = new System.Drawing.Size(79, 19);
            this.radLabel6.TabIndex = 21;
            this.radLabel6.Tag = "Nome";
            this.radLabel6.Text = "Nome utente";
            // 
            // txtNomeUtente
            // 
            this.txtNomeUtente.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txtNomeUtente.Location = new System.Drawing.Point(3, 28);
            this.txtNomeUtente.Name = "txtNomeUtente";
            this.txtNomeUtente.NullText = "Inserisci il nome utente";
            this.txtNomeUtente.ShowClearButton = true;
            this.txtNomeUtente.Size = new System.Drawing.Size(271, 22);
            this.txtNomeUtente.TabIndex = 20;
            this.txtNomeUtente.Tag = "Nome";
            // 
            // cmdConferma
            // 
            this.cmdConferma.Dock = System.Windows.Forms.DockStyle.Top;
            this.cmdConferma.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdConferma.Location = new System.Drawing.Point(219, 3);
            this.cmdConferma.Name = "cmdConferma";
            this.cmdConferma.Size = new System.Drawing.Size(94, 34);
            this.cmdConferma.TabIndex = 1;
            this.cmdConferma.Text = "OK";
            this.cmdConferma.Click += new System.EventHandler(this.cmdConferma_Click);
            ((Telerik.WinControls.RadItem)(this.cmdConferma.GetChildAt(0))).Text = "OK";
            ((Telerik.WinControls.VisualElement)(this.cmdConferma.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.VisualElement)(this.cmdConferma.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.VisualElement)(this.cmdConferma.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdConferma.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // radLabel4
            // 
            this.radLabel4.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel4.Location = new System.Drawing.Point(3, 56);
            this.radLabel4.Name = "radLabel4";
            this.radLabel4.Size = new System.Drawing.Size(59, 19);
            this.radLabel4.TabIndex = 13;
            this.radLabel4.Tag = "Password";
            this.radLabel4.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPassword.Location = new System.Drawing.Point(3, 81);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.NullText = "Inserisci la password";
            this.txtPassword.PasswordChar = '#';
            this.txtPassword.ShowClearButton = true;
            this.txtPassword.Size = new System.Drawing.Size(271, 20);
            this.txtPassword.TabIndex = 8;
            this.txtPassword.Tag = "Password";
            // 
            // tlpPrincipale
            // 
            this.tlpPrincipale.ColumnCount = 2;
            var columnStyle1 = new ColumnStyle(SizeType.Percent, 100F);
            this.tlpPrincipale.ColumnStyles.Add(columnStyle1);
            var columnStyle2 = new ColumnStyle(SizeType.Absolute, 20F);
            this.tlpPrincipale.ColumnStyles.Add(columnStyle2);
            this.tlpPrincipale.Controls.Add(this.chkRicorda, 0, 4);
            this.tlpPrincipale.Controls.Add(this.radLabel6, 0, 0);
            this.tlpPrincipale.Controls.Add(this.txtPassword, 0, 3);
            this.tlpPrincipale.Controls.Add(this.txtNomeUtente, 0, 1);
            this.tlpPrincipale.Controls.Add(this.radLabel4, 0, 2);
            this.tlpPrincipale.Location = new System.Drawing.Point(3, 3);
            this.tlpPrincipale.Name = "tlpPrincipale";
            this.tlpPrincipale.RowCount = 5;
            var rowStyle1 = new RowStyle();
            this.tlpPrincipale.RowStyles.Add(rowStyle1);
            var rowStyle2 = new RowStyle();
            this.tlpPrincipale.RowStyles.Add(rowStyle2);
            var rowStyle3 = new RowStyle();
            this.tlpPrincipale.RowStyles.Add(rowStyle3);
            var rowStyle4 = new RowStyle();
            this.tlpPrincipale.RowStyles.Add(rowStyle4);
            var rowStyle5 = new RowStyle();
            this.tlpPrincipale.RowStyles.Add(rowStyle5);
            this.tlpPrincipale.Size = new System.Drawing.Size(297, 138);
            this.tlpPrincipale.TabIndex = 10;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            var columnStyle3 = new ColumnStyle(SizeType.Percent, 100F);
            this.tableLayoutPanel1.ColumnStyles.Add(columnStyle3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tlpPrincipale, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            var rowStyle6 = new RowStyle(SizeType.Percent, 100F);
            this.tableLayoutPanel1.RowStyles.Add(rowStyle6);
            var rowStyle7 = new RowStyle(SizeType.Absolute, 50F);
            this.tableLayoutPanel1.RowStyles.Add(rowStyle7);
            this.tableLayoutPanel1.Size = new System.Drawing.Size(322, 194);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            var columnStyle4 = new ColumnStyle(SizeType.Percent, 100F);
            this.tableLayoutPanel2.ColumnStyles.Add(columnStyle4);
            var columnStyle5 = new ColumnStyle(SizeType.Absolute, 100F);
            this.tableLayoutPanel2.ColumnStyles.Add(columnStyle5);
            this.tableLayoutPanel2.Controls.Add(this.cmdConferma, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 147);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            var rowStyle8 = new RowStyle(SizeType.Percent, 100F);
            this.tableLayoutPanel2.RowStyles.Add(rowStyle8);
            this.tableLayoutPanel2.Size = new System.Drawing.Size(316, 44);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // frmLoginGestionale
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(322, 194);
            this.Controls.Add(tableLayoutPanel1); 
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmLoginGestionale";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login gestionale";
            
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRicorda)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNomeUtente)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPassword)).EndInit();
            this.tlpPrincipale.ResumeLayout(false);
            this.tlpPrincipale.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        private RadCheckBox chkRicorda;
        private RadLabel radLabel6;
        private RadTextBoxControl txtNomeUtente;
        private RadButton cmdConferma;
        private RadLabel radLabel4;
        private RadButtonTextBox txtPassword;
        private TableLayoutPanel tlpPrincipale;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
    }
}
