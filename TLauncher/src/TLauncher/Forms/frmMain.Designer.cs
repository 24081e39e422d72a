using Telerik.WinControls.UI;
using TLauncher.forms.userControls;

namespace TLauncher.forms
{
	public partial class frmMain
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing) components?.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The window's controls: at the top the logo, title, user and the menus; in the middle the tabs with the
		/// gestionali, the running instances and the switchboard's calls; the progress bar; at the bottom the brand,
		/// connectivity, sync date, licence reload and remote assistance.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			tlpContenitore = new TableLayoutPanel();
			tlpAlto = new TableLayoutPanel();
			tlpTitoloUtente = new TableLayoutPanel();
			tlpBasso = new TableLayoutPanel();
			picLogo = new RadPictureBox();
			lblTitolo = new RadLabel();
			lblUtente = new RadLabel();
			btnUtente = new RadButton();
			lblPhone = new RadLabel();
			btnMenu = new RadSplitButton();
			multitab = new RadPageView();
			pagGestionali = new RadPageViewPage();
			pagIstanzeInExec = new RadPageViewPage();
			pagCentralino = new RadPageViewPage();
			ucElencoAggiornamenti = new UcElencoGestionali();
			lstClientConnessi = new RadListView();
			grdCentralino = new RadGridView();
			progressGlobale = new RadProgressBar();
			picLogoBasso = new RadLabel();
			picConnessione = new RadLabel();
			lblDataSincro = new RadLabel();
			btnAggiornaDatiLicenze = new RadButton();
			btnAssistenzaRemota = new RadButton();
			((System.ComponentModel.ISupportInitialize)this).BeginInit();
			SuspendLayout();

			picLogo.Name = "picLogo";
			picLogo.Size = new Size(48, 48);
			picLogo.ImageLayout = RadImageLayout.Zoom;
			picLogo.Dock = DockStyle.Fill;

			lblTitolo.Name = "lblTitolo";
			lblTitolo.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
			lblTitolo.AutoSize = true;
			lblUtente.Name = "lblUtente";
			lblUtente.AutoSize = true;
			tlpTitoloUtente.Name = "tlpTitoloUtente";
			tlpTitoloUtente.ColumnCount = 1;
			tlpTitoloUtente.RowCount = 2;
			tlpTitoloUtente.Dock = DockStyle.Fill;
			tlpTitoloUtente.Controls.Add(lblTitolo, 0, 0);
			tlpTitoloUtente.Controls.Add(lblUtente, 0, 1);

			btnUtente.Name = "btnUtente";
			btnUtente.Size = new Size(36, 36);
			btnUtente.Anchor = AnchorStyles.Right;
			lblPhone.Name = "lblPhone";
			lblPhone.Size = new Size(28, 28);
			lblPhone.Anchor = AnchorStyles.Right;
			btnMenu.Name = "btnMenu";
			btnMenu.Size = new Size(44, 36);
			btnMenu.Anchor = AnchorStyles.Right;

			tlpAlto.Name = "tlpAlto";
			tlpAlto.ColumnCount = 5;
			tlpAlto.RowCount = 1;
			tlpAlto.Dock = DockStyle.Fill;
			tlpAlto.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56F));
			tlpAlto.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tlpAlto.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpAlto.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpAlto.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpAlto.Controls.Add(picLogo, 0, 0);
			tlpAlto.Controls.Add(tlpTitoloUtente, 1, 0);
			tlpAlto.Controls.Add(lblPhone, 2, 0);
			tlpAlto.Controls.Add(btnUtente, 3, 0);
			tlpAlto.Controls.Add(btnMenu, 4, 0);

			ucElencoAggiornamenti.Name = "ucElencoAggiornamenti";
			ucElencoAggiornamenti.Dock = DockStyle.Fill;
			pagGestionali.Name = "pagGestionali";
			pagGestionali.Text = "Gestionali";
			pagGestionali.Controls.Add(ucElencoAggiornamenti);

			lstClientConnessi.Name = "lstClientConnessi";
			lstClientConnessi.Dock = DockStyle.Fill;
			lstClientConnessi.ViewType = ListViewType.DetailsView;
			pagIstanzeInExec.Name = "pagIstanzeInExec";
			pagIstanzeInExec.Text = "In esecuzione";
			pagIstanzeInExec.Controls.Add(lstClientConnessi);

			grdCentralino.Name = "grdCentralino";
			grdCentralino.Dock = DockStyle.Fill;
			pagCentralino.Name = "pagCentralino";
			pagCentralino.Text = "Centralino";
			pagCentralino.Controls.Add(grdCentralino);

			multitab.Name = "multitab";
			multitab.Dock = DockStyle.Fill;
			multitab.Controls.Add(pagGestionali);
			multitab.Controls.Add(pagIstanzeInExec);
			multitab.Controls.Add(pagCentralino);

			progressGlobale.Name = "progressGlobale";
			progressGlobale.Dock = DockStyle.Fill;
			progressGlobale.Visible = false;

			picLogoBasso.Name = "picLogoBasso";
			picLogoBasso.AutoSize = true;
			picLogoBasso.Anchor = AnchorStyles.Left;
			picConnessione.Name = "picConnessione";
			picConnessione.Size = new Size(24, 24);
			picConnessione.Anchor = AnchorStyles.Left;
			lblDataSincro.Name = "lblDataSincro";
			lblDataSincro.AutoSize = true;
			lblDataSincro.Anchor = AnchorStyles.Left;
			btnAggiornaDatiLicenze.Name = "btnAggiornaDatiLicenze";
			btnAggiornaDatiLicenze.Size = new Size(28, 28);
			btnAggiornaDatiLicenze.Anchor = AnchorStyles.Right;
			btnAssistenzaRemota.Name = "btnAssistenzaRemota";
			btnAssistenzaRemota.Size = new Size(28, 28);
			btnAssistenzaRemota.Anchor = AnchorStyles.Right;

			tlpBasso.Name = "tlpBasso";
			tlpBasso.ColumnCount = 5;
			tlpBasso.RowCount = 1;
			tlpBasso.Dock = DockStyle.Fill;
			tlpBasso.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpBasso.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpBasso.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tlpBasso.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpBasso.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpBasso.Controls.Add(picLogoBasso, 0, 0);
			tlpBasso.Controls.Add(picConnessione, 1, 0);
			tlpBasso.Controls.Add(lblDataSincro, 2, 0);
			tlpBasso.Controls.Add(btnAggiornaDatiLicenze, 3, 0);
			tlpBasso.Controls.Add(btnAssistenzaRemota, 4, 0);

			tlpContenitore.Name = "tlpContenitore";
			tlpContenitore.ColumnCount = 1;
			tlpContenitore.RowCount = 4;
			tlpContenitore.Dock = DockStyle.Fill;
			tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
			tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
			tlpContenitore.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
			tlpContenitore.Controls.Add(tlpAlto, 0, 0);
			tlpContenitore.Controls.Add(multitab, 0, 1);
			tlpContenitore.Controls.Add(progressGlobale, 0, 2);
			tlpContenitore.Controls.Add(tlpBasso, 0, 3);

			Name = "frmMain";
			Text = "Launcher";
			ClientSize = new Size(420, 640);
			Controls.Add(tlpContenitore);
			((System.ComponentModel.ISupportInitialize)this).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
