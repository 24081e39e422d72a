namespace TLauncher
{
	partial class frmEccezioni
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEccezioni));
			this.cmdConferma = new Telerik.WinControls.UI.RadButton();
			this.tlpPrincipale = new System.Windows.Forms.TableLayoutPanel();
			this.txtDettagli = new Telerik.WinControls.UI.RadTextBox();
			this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
			this.txtEccezione = new Telerik.WinControls.UI.RadTextBox();
			this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
			this.lblTitolo = new Telerik.WinControls.UI.RadLabel();
			this.picIcona = new System.Windows.Forms.PictureBox();
			this.tlpEsterno = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).BeginInit();
			this.tlpPrincipale.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtDettagli)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEccezione)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lblTitolo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picIcona)).BeginInit();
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
			this.cmdConferma.Location = new System.Drawing.Point(536, 3);
			this.cmdConferma.Name = "cmdConferma";
			this.cmdConferma.Size = new System.Drawing.Size(218, 38);
			this.cmdConferma.TabIndex = 1;
			this.cmdConferma.Text = "Apri ticket di assistenza...";
			this.cmdConferma.Click += new System.EventHandler(this.cmdConferma_Click);
			((Telerik.WinControls.UI.RadButtonElement)(this.cmdConferma.GetChildAt(0))).Text = "Apri ticket di assistenza...";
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
			this.tlpPrincipale.Controls.Add(this.txtDettagli, 1, 2);
			this.tlpPrincipale.Controls.Add(this.radLabel3, 0, 1);
			this.tlpPrincipale.Controls.Add(this.txtEccezione, 1, 1);
			this.tlpPrincipale.Controls.Add(this.radLabel5, 0, 2);
			this.tlpPrincipale.Controls.Add(this.lblTitolo, 1, 0);
			this.tlpPrincipale.Controls.Add(this.picIcona, 0, 0);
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
			// txtDettagli
			// 
			this.tlpPrincipale.SetColumnSpan(this.txtDettagli, 3);
			this.txtDettagli.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtDettagli.Location = new System.Drawing.Point(83, 83);
			this.txtDettagli.Multiline = true;
			this.txtDettagli.Name = "txtDettagli";
			this.txtDettagli.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			// 
			// 
			// 
			this.txtDettagli.RootElement.StretchVertically = true;
			this.txtDettagli.Size = new System.Drawing.Size(650, 301);
			this.txtDettagli.TabIndex = 7;
			// 
			// radLabel3
			// 
			this.radLabel3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
			this.radLabel3.Location = new System.Drawing.Point(3, 59);
			this.radLabel3.Name = "radLabel3";
			this.radLabel3.Size = new System.Drawing.Size(58, 18);
			this.radLabel3.TabIndex = 4;
			this.radLabel3.Text = "Eccezione";
			// 
			// txtEccezione
			// 
			this.tlpPrincipale.SetColumnSpan(this.txtEccezione, 3);
			this.txtEccezione.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtEccezione.Location = new System.Drawing.Point(83, 59);
			this.txtEccezione.Name = "txtEccezione";
			this.txtEccezione.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			this.txtEccezione.Size = new System.Drawing.Size(650, 17);
			this.txtEccezione.TabIndex = 5;
			// 
			// radLabel5
			// 
			this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
			this.radLabel5.Location = new System.Drawing.Point(3, 83);
			this.radLabel5.Name = "radLabel5";
			this.radLabel5.Size = new System.Drawing.Size(49, 18);
			this.radLabel5.TabIndex = 8;
			this.radLabel5.Text = "Dettagli";
			// 
			// lblTitolo
			// 
			this.lblTitolo.AutoSize = false;
			this.tlpPrincipale.SetColumnSpan(this.lblTitolo, 3);
			this.lblTitolo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblTitolo.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblTitolo.Location = new System.Drawing.Point(83, 3);
			this.lblTitolo.Name = "lblTitolo";
			this.lblTitolo.Size = new System.Drawing.Size(650, 50);
			this.lblTitolo.TabIndex = 0;
			this.lblTitolo.Text = "Si è verificato un errore imprevisto";
			// 
			// picIcona
			// 
			this.picIcona.Location = new System.Drawing.Point(3, 3);
			this.picIcona.Name = "picIcona";
			this.picIcona.Size = new System.Drawing.Size(74, 50);
			this.picIcona.TabIndex = 10;
			this.picIcona.TabStop = false;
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
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 89F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 224F));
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
			this.cmdAnnulla.Location = new System.Drawing.Point(447, 3);
			this.cmdAnnulla.Name = "cmdAnnulla";
			this.cmdAnnulla.Size = new System.Drawing.Size(83, 38);
			this.cmdAnnulla.TabIndex = 2;
			this.cmdAnnulla.Text = "Chiudi";
			this.cmdAnnulla.Click += new System.EventHandler(this.cmdAnnulla_Click);
			((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Text = "Chiudi";
			((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
			((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
			((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdAnnulla.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			// 
			// frmEccezioni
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
			this.Name = "frmEccezioni";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "form di invio ticket";
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cmdConferma)).EndInit();
			this.tlpPrincipale.ResumeLayout(false);
			this.tlpPrincipale.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtDettagli)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEccezione)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lblTitolo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picIcona)).EndInit();
			this.tlpEsterno.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		private Telerik.WinControls.UI.RadButton cmdConferma;
		private System.Windows.Forms.TableLayoutPanel tlpPrincipale;
		private System.Windows.Forms.TableLayoutPanel tlpEsterno;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private Telerik.WinControls.UI.RadLabel radLabel3;
		private Telerik.WinControls.UI.RadLabel lblTitolo;
		private Telerik.WinControls.UI.RadTextBox txtEccezione;
		private Telerik.WinControls.UI.RadTextBox txtDettagli;
		private Telerik.WinControls.UI.RadButton cmdAnnulla;
		private Telerik.WinControls.UI.RadLabel radLabel5;
		private System.Windows.Forms.PictureBox picIcona;
	}
}
