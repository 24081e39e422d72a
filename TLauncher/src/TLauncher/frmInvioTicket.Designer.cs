namespace TLauncher
{
    partial class frmInvioTicket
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInvioTicket));
            this.cmdConferma = new Telerik.WinControls.UI.RadButton();
            this.tlpPrincipale = new System.Windows.Forms.TableLayoutPanel();
            this.txtMessaggio = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.cmbGruppo = new Telerik.WinControls.UI.RadDropDownList();
            this.cmbPriorita = new Telerik.WinControls.UI.RadDropDownList();
            this.txtOggetto = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.cmdAggiungiAllegato = new Telerik.WinControls.UI.RadButtonTextBox();
            this.tlpEsterno = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).BeginInit();
            this.tlpPrincipale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtMessaggio)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbGruppo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbPriorita)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtOggetto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAggiungiAllegato)).BeginInit();
            this.tlpEsterno.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdConferma
            // 
            this.cmdConferma.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmdConferma.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdConferma.Location = new System.Drawing.Point(610, 3);
            this.cmdConferma.Name = "cmdConferma";
            this.cmdConferma.Size = new System.Drawing.Size(144, 38);
            this.cmdConferma.TabIndex = 1;
            this.cmdConferma.Text = "Invia ticket...";
            this.cmdConferma.Click += new System.EventHandler(this.cmdConferma_Click);
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdConferma.GetChildAt(0))).Text = "Invia ticket...";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdConferma.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdConferma.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdConferma.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdConferma.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // tlpPrincipale
            // 
            this.tlpPrincipale.ColumnCount = 5;
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 209F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 119F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.tlpPrincipale.Controls.Add(this.txtMessaggio, 1, 2);
            this.tlpPrincipale.Controls.Add(this.radLabel3, 0, 1);
            this.tlpPrincipale.Controls.Add(this.radLabel2, 2, 0);
            this.tlpPrincipale.Controls.Add(this.radLabel1, 0, 0);
            this.tlpPrincipale.Controls.Add(this.cmbGruppo, 1, 0);
            this.tlpPrincipale.Controls.Add(this.cmbPriorita, 3, 0);
            this.tlpPrincipale.Controls.Add(this.txtOggetto, 1, 1);
            this.tlpPrincipale.Controls.Add(this.radLabel5, 0, 2);
            this.tlpPrincipale.Controls.Add(this.radLabel4, 0, 3);
            this.tlpPrincipale.Controls.Add(this.cmdAggiungiAllegato, 3, 3);
            this.tlpPrincipale.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpPrincipale.Location = new System.Drawing.Point(3, 3);
            this.tlpPrincipale.Name = "tlpPrincipale";
            this.tlpPrincipale.RowCount = 5;
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPrincipale.Size = new System.Drawing.Size(757, 387);
            this.tlpPrincipale.TabIndex = 10;
            // 
            // txtMessaggio
            // 
            this.tlpPrincipale.SetColumnSpan(this.txtMessaggio, 3);
            this.txtMessaggio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMessaggio.Location = new System.Drawing.Point(83, 53);
            this.txtMessaggio.Multiline = true;
            this.txtMessaggio.Name = "txtMessaggio";
            this.txtMessaggio.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            this.txtMessaggio.RootElement.StretchVertically = true;
            this.txtMessaggio.Size = new System.Drawing.Size(650, 305);
            this.txtMessaggio.TabIndex = 7;
            // 
            // radLabel3
            // 
            this.radLabel3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel3.Location = new System.Drawing.Point(3, 29);
            this.radLabel3.Name = "radLabel3";
            this.radLabel3.Size = new System.Drawing.Size(51, 18);
            this.radLabel3.TabIndex = 4;
            this.radLabel3.Text = "Oggetto";
            // 
            // radLabel2
            // 
            this.radLabel2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel2.Location = new System.Drawing.Point(292, 3);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new System.Drawing.Size(46, 18);
            this.radLabel2.TabIndex = 3;
            this.radLabel2.Text = "Priorità";
            // 
            // radLabel1
            // 
            this.radLabel1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel1.Location = new System.Drawing.Point(3, 3);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new System.Drawing.Size(47, 18);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "Gruppo";
            // 
            // cmbGruppo
            // 
            this.cmbGruppo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbGruppo.Location = new System.Drawing.Point(83, 3);
            this.cmbGruppo.Name = "cmbGruppo";
            this.cmbGruppo.Size = new System.Drawing.Size(203, 20);
            this.cmbGruppo.TabIndex = 1;
            this.cmbGruppo.Text = "radDropDownList1";
            // 
            // cmbPriorita
            // 
            this.cmbPriorita.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbPriorita.Location = new System.Drawing.Point(411, 3);
            this.cmbPriorita.Name = "cmbPriorita";
            this.cmbPriorita.Size = new System.Drawing.Size(322, 20);
            this.cmbPriorita.TabIndex = 2;
            this.cmbPriorita.Text = "radDropDownList2";
            // 
            // txtOggetto
            // 
            this.tlpPrincipale.SetColumnSpan(this.txtOggetto, 3);
            this.txtOggetto.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtOggetto.Location = new System.Drawing.Point(83, 29);
            this.txtOggetto.Name = "txtOggetto";
            this.txtOggetto.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            this.txtOggetto.Size = new System.Drawing.Size(650, 17);
            this.txtOggetto.TabIndex = 5;
            // 
            // radLabel5
            // 
            this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel5.Location = new System.Drawing.Point(3, 53);
            this.radLabel5.Name = "radLabel5";
            this.radLabel5.Size = new System.Drawing.Size(63, 18);
            this.radLabel5.TabIndex = 8;
            this.radLabel5.Text = "Messaggio";
            // 
            // radLabel4
            // 
            this.radLabel4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel4.Location = new System.Drawing.Point(3, 364);
            this.radLabel4.Name = "radLabel4";
            this.radLabel4.Size = new System.Drawing.Size(47, 18);
            this.radLabel4.TabIndex = 6;
            this.radLabel4.Text = "Allegati";
            // 
            // cmdAggiungiAllegato
            // 
            this.cmdAggiungiAllegato.Location = new System.Drawing.Point(411, 364);
            this.cmdAggiungiAllegato.Name = "cmdAggiungiAllegato";
            this.cmdAggiungiAllegato.Size = new System.Drawing.Size(100, 20);
            this.cmdAggiungiAllegato.TabIndex = 9;
            this.cmdAggiungiAllegato.Text = "Aggiungi allegato";
            // 
            // tlpEsterno
            // 
            this.tlpEsterno.ColumnCount = 1;
            this.tlpEsterno.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tlpEsterno.Controls.Add(this.tlpPrincipale, 0, 0);
            this.tlpEsterno.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpEsterno.Location = new System.Drawing.Point(0, 0);
            this.tlpEsterno.Name = "tlpEsterno";
            this.tlpEsterno.RowCount = 2;
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpEsterno.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tlpEsterno.Size = new System.Drawing.Size(763, 443);
            this.tlpEsterno.TabIndex = 11;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 174F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 111F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanel2.Controls.Add(this.cmdConferma, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.cmdAnnulla, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 396);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(757, 44);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAnnulla.Location = new System.Drawing.Point(499, 3);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(105, 38);
            this.cmdAnnulla.TabIndex = 2;
            this.cmdAnnulla.Text = "Annulla";
            this.cmdAnnulla.Click += new System.EventHandler(this.cmdAnnulla_Click);
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdAnnulla.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // 
            // frmInvioTicket
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(763, 443);
            this.Controls.Add(this.tlpEsterno);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmInvioTicket";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "form di invio ticket";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).EndInit();
            this.tlpPrincipale.ResumeLayout(false);
            this.tlpPrincipale.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtMessaggio)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbGruppo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbPriorita)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtOggetto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAggiungiAllegato)).EndInit();
            this.tlpEsterno.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadButton cmdConferma;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private System.Windows.Forms.TableLayoutPanel tlpPrincipale;
        private System.Windows.Forms.TableLayoutPanel tlpEsterno;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadDropDownList cmbGruppo;
        private Telerik.WinControls.UI.RadDropDownList cmbPriorita;
        private Telerik.WinControls.UI.RadTextBox txtOggetto;
        private Telerik.WinControls.UI.RadTextBox txtMessaggio;
        private Telerik.WinControls.UI.RadButton cmdAnnulla;
        private Telerik.WinControls.UI.RadLabel radLabel5;
        private Telerik.WinControls.UI.RadButtonTextBox cmdAggiungiAllegato;
    }
}
