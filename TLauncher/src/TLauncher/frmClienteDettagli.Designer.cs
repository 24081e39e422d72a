namespace TLauncher
{
	partial class frmClienteDettagli
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Telerik.WinControls.UI.RadTextBoxControl txtAccessToken;
		private Telerik.WinControls.UI.RadLabel radLabel4;
		private Telerik.WinControls.UI.RadLabel radLabel5;
		private Telerik.WinControls.UI.RadTextBoxControl txtRefreshToken;
		private Telerik.WinControls.UI.RadLabel radLabel6;
		private Telerik.WinControls.UI.RadTextBoxControl txtNome;
		private Telerik.WinControls.UI.RadLabel radLabel7;
		private Telerik.WinControls.UI.RadLabel radLabel1;
		private Telerik.WinControls.UI.RadTextBoxControl txtId;
		private Telerik.WinControls.UI.RadTreeView treeView;
		private System.Windows.Forms.TableLayoutPanel tlpPrincipale;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmClienteDettagli));
			this.treeView = new Telerik.WinControls.UI.RadTreeView();
			this.txtAccessToken = new Telerik.WinControls.UI.RadTextBoxControl();
			this.txtRefreshToken = new Telerik.WinControls.UI.RadTextBoxControl();
			this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
			this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
			this.radLabel7 = new Telerik.WinControls.UI.RadLabel();
			this.txtId = new Telerik.WinControls.UI.RadTextBoxControl();
			this.txtNome = new Telerik.WinControls.UI.RadTextBoxControl();
			this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
			this.radLabel6 = new Telerik.WinControls.UI.RadLabel();
			this.tlpPrincipale = new System.Windows.Forms.TableLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.treeView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAccessToken)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtRefreshToken)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel7)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtId)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNome)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel6)).BeginInit();
			this.tlpPrincipale.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.tlpPrincipale.SetColumnSpan(this.treeView, 2);
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.Location = new System.Drawing.Point(3, 190);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(588, 276);
			this.treeView.SpacingBetweenNodes = -1;
			this.treeView.TabIndex = 26;
			// 
			// txtAccessToken
			// 
			this.tlpPrincipale.SetColumnSpan(this.txtAccessToken, 2);
			this.txtAccessToken.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtAccessToken.Location = new System.Drawing.Point(3, 82);
			this.txtAccessToken.Name = "txtAccessToken";
			this.txtAccessToken.ShowClearButton = true;
			this.txtAccessToken.Size = new System.Drawing.Size(588, 23);
			this.txtAccessToken.TabIndex = 8;
			this.txtAccessToken.Tag = "Password";
			// 
			// txtRefreshToken
			// 
			this.tlpPrincipale.SetColumnSpan(this.txtRefreshToken, 2);
			this.txtRefreshToken.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtRefreshToken.Location = new System.Drawing.Point(3, 136);
			this.txtRefreshToken.Name = "txtRefreshToken";
			this.txtRefreshToken.ShowClearButton = true;
			this.txtRefreshToken.Size = new System.Drawing.Size(588, 23);
			this.txtRefreshToken.TabIndex = 22;
			this.txtRefreshToken.Tag = "Password";
			// 
			// radLabel4
			// 
			this.radLabel4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radLabel4.Location = new System.Drawing.Point(3, 57);
			this.radLabel4.Name = "radLabel4";
			this.radLabel4.Size = new System.Drawing.Size(77, 19);
			this.radLabel4.TabIndex = 13;
			this.radLabel4.Tag = "";
			this.radLabel4.Text = "Access token";
			// 
			// radLabel5
			// 
			this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radLabel5.Location = new System.Drawing.Point(3, 111);
			this.radLabel5.Name = "radLabel5";
			this.radLabel5.Size = new System.Drawing.Size(82, 19);
			this.radLabel5.TabIndex = 23;
			this.radLabel5.Tag = "";
			this.radLabel5.Text = "Refresh token";
			// 
			// radLabel7
			// 
			this.radLabel7.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radLabel7.Location = new System.Drawing.Point(3, 165);
			this.radLabel7.Name = "radLabel7";
			this.radLabel7.Size = new System.Drawing.Size(41, 19);
			this.radLabel7.TabIndex = 25;
			this.radLabel7.Tag = "";
			this.radLabel7.Text = "Servizi";
			// 
			// txtId
			// 
			this.txtId.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtId.Enabled = false;
			this.txtId.Location = new System.Drawing.Point(3, 28);
			this.txtId.Name = "txtId";
			this.txtId.ShowClearButton = true;
			this.txtId.Size = new System.Drawing.Size(291, 23);
			this.txtId.TabIndex = 26;
			this.txtId.Tag = "Nome";
			// 
			// txtNome
			// 
			this.txtNome.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtNome.Enabled = false;
			this.txtNome.Location = new System.Drawing.Point(300, 28);
			this.txtNome.Name = "txtNome";
			this.txtNome.ShowClearButton = true;
			this.txtNome.Size = new System.Drawing.Size(291, 23);
			this.txtNome.TabIndex = 20;
			this.txtNome.Tag = "Nome";
			// 
			// radLabel1
			// 
			this.radLabel1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radLabel1.Location = new System.Drawing.Point(3, 3);
			this.radLabel1.Name = "radLabel1";
			this.radLabel1.Size = new System.Drawing.Size(17, 19);
			this.radLabel1.TabIndex = 27;
			this.radLabel1.Tag = "";
			this.radLabel1.Text = "Id";
			// 
			// radLabel6
			// 
			this.radLabel6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radLabel6.Location = new System.Drawing.Point(300, 3);
			this.radLabel6.Name = "radLabel6";
			this.radLabel6.Size = new System.Drawing.Size(40, 19);
			this.radLabel6.TabIndex = 21;
			this.radLabel6.Tag = "";
			this.radLabel6.Text = "Nome";
			// 
			// tlpPrincipale
			// 
			this.tlpPrincipale.ColumnCount = 2;
			this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpPrincipale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpPrincipale.Controls.Add(this.treeView, 0, 7);
			this.tlpPrincipale.Controls.Add(this.radLabel1, 0, 0);
			this.tlpPrincipale.Controls.Add(this.radLabel7, 0, 6);
			this.tlpPrincipale.Controls.Add(this.txtRefreshToken, 0, 5);
			this.tlpPrincipale.Controls.Add(this.txtAccessToken, 0, 3);
			this.tlpPrincipale.Controls.Add(this.radLabel5, 0, 4);
			this.tlpPrincipale.Controls.Add(this.txtNome, 1, 1);
			this.tlpPrincipale.Controls.Add(this.txtId, 0, 1);
			this.tlpPrincipale.Controls.Add(this.radLabel4, 0, 2);
			this.tlpPrincipale.Controls.Add(this.radLabel6, 1, 0);
			this.tlpPrincipale.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpPrincipale.Location = new System.Drawing.Point(0, 0);
			this.tlpPrincipale.Name = "tlpPrincipale";
			this.tlpPrincipale.RowCount = 8;
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpPrincipale.Size = new System.Drawing.Size(594, 469);
			this.tlpPrincipale.TabIndex = 10;
			// 
			// frmClienteDettagli
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(594, 469);
			this.Controls.Add(this.tlpPrincipale);
			this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "frmClienteDettagli";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cliente - Dettagli";
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.treeView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAccessToken)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtRefreshToken)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel7)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtId)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtNome)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel6)).EndInit();
			this.tlpPrincipale.ResumeLayout(false);
			this.tlpPrincipale.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
