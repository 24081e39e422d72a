/*
 * Shows a modal dialog where the user picks one account from the configured licence account list.
 * MostraForm builds the form, sets the heading, shows it and returns the dialog result together
 * with the row selected when the dialog closed. When the form is shown, the grid is configured and
 * bound to App.Configurazione.ListaAccountLicenza. Cell formatting draws an initials button and a
 * two-line name and email cell. OK, Enter or a double-click on a data row closes the dialog with
 * OK, and Annulla closes it with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using TLauncher;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher
{
	public class frmSceltaAccount : frmBase
	{
		public class frmSceltaAccountResult
		{
			public DialogResult DialogResult { get; set; }

			public CUtente AccountSelezionato { get; set; }
		}

		private string _titolo = "Scelta utente";

		private IContainer components = null;

		private RadLabel lblBenvenuto;

		private RadButton cmdOk;

		private RadButton cmdAnnulla;

		private RadGridView grdUtenti;

		/// <summary>
		/// Reads the first selected row's bound item and gives null when no row is selected.
		/// </summary>
		private CUtente AccountSelezionato => grdUtenti.SelectedRows.Count > 0 ? (CUtente)grdUtenti.SelectedRows[0]?.DataBoundItem : null;

		public static frmSceltaAccountResult MostraForm(string pTitolo)
		{
			using frmSceltaAccount frmSceltaAccount = new frmSceltaAccount();
			// A null or empty title keeps the default "Scelta utente" as the heading.
			if (!string.IsNullOrEmpty(pTitolo))
			{
				frmSceltaAccount._titolo = pTitolo;
			}
			frmSceltaAccount.lblBenvenuto.Text = frmSceltaAccount._titolo;
			DialogResult dialogResult = frmSceltaAccount.ShowDialog();
			// The selection is read before the using block disposes the form. It is read whatever
			// the result was, so a Cancel can still carry an account.
			return new frmSceltaAccountResult
			{
				DialogResult = dialogResult,
				AccountSelezionato = frmSceltaAccount.AccountSelezionato
			};
		}

		public frmSceltaAccount()
		{
			InitializeComponent();
			BackColor = Color.White;
			base.MinimizeBox = false;
			base.MaximizeBox = false;
			base.StartPosition = FormStartPosition.CenterParent;
			base.WindowState = FormWindowState.Normal;
			base.Paint += frmSceltaAccount_Paint;
			base.Resize += frmSceltaAccount_Resize;
			base.Shown += frmSceltaAccount_Shown;
			cmdOk.Click += cmdOK_click;
			cmdAnnulla.Click += cmdAnnulla_Click;
			// KeyPreview makes the form get key events before the focused control, so Enter is
			// caught anywhere in the dialog.
			base.KeyPreview = true;
			base.KeyPress += Frm_KeyPress;
			ApplicaStile();
		}

		private void Frm_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Enter goes through cmdOk, so validation runs exactly as it does for a mouse
				// click.
				cmdOk.PerformClick();
			}
		}

		private void FrmSceltaAccount_Load(object sender, EventArgs e)
		{
		}

		protected override void ApplicaStile()
		{
			base.ApplicaStile();
			lblBenvenuto.ForeColor = TemaDistributore.ColoreElementi;
			foreach (RadLabel etichetteCampo in GetEtichetteCampi(this))
			{
				etichetteCampo.ForeColor = TemaDistributore.ColoreElementi;
			}
			foreach (RadControl controlliCampo in GetControlliCampi(this))
			{
				if (controlliCampo is RadTextBoxControl radTextBoxControl)
				{
					radTextBoxControl.NullText = "Inserisci " + radTextBoxControl.Tag;
				}
			}
		}

		private void cmdOK_click(object sender, EventArgs e)
		{
			try
			{
				CResult<bool> validazione = Validazione();
				// On failure DialogResult is left unset, so the modal dialog stays open for
				// another try.
				if (validazione.Failure)
				{
					SegnalaErroreValidazione(validazione.GetMessage());
				}
				else
				{
					// Setting DialogResult on a modal form closes it and ends ShowDialog.
					base.DialogResult = DialogResult.OK;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Si è verificato un errore imprevisto in '" + CUtility.GetFunzioneChiamante("cmdOK_click") + "' - '" + ex.ToString() + "'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void frmSceltaAccount_Shown(object sender, EventArgs e)
		{
			// The grid is configured and bound only once the form is shown, after the constructor
			// and ApplicaStile have run.
			ConfiguraRadGridView();
			List<CUtente> listaAccountLicenza = App.Configurazione.ListaAccountLicenza;
			grdUtenti.DataSource = listaAccountLicenza;
			Validazione();
		}

		private void frmSceltaAccount_Resize(object sender, EventArgs e)
		{
		}

		private void frmSceltaAccount_Paint(object sender, PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		private void cmdAnnulla_Click(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
		}

		private void ConfiguraRadGridView()
		{
			grdUtenti.AutoGenerateColumns = false;
			grdUtenti.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
			grdUtenti.AllowAddNewRow = false;
			grdUtenti.AllowDeleteRow = false;
			grdUtenti.AllowEditRow = false;
			grdUtenti.EnableGrouping = false;
			grdUtenti.TableElement.RowHeight = 40;
			grdUtenti.MultiSelect = false;
			grdUtenti.SelectionMode = GridViewSelectionMode.FullRowSelect;
			grdUtenti.CellFormatting += grdUtenti_CellFormatting;
			grdUtenti.SelectionChanged += grdUtenti_SelectionChanged;
			// "PulsanteIniziali" has no matching property on the bound items. Its button content
			// is supplied entirely by grdUtenti_CellFormatting.
			GridViewCommandColumn gridViewCommandColumn = new GridViewCommandColumn("PulsanteIniziali");
			gridViewCommandColumn.Width = 10;
			gridViewCommandColumn.HeaderText = "Utente";
			grdUtenti.Columns.Add(gridViewCommandColumn);
			GridViewTextBoxColumn item = new GridViewTextBoxColumn("NomeUtente")
			{
				HeaderText = "Nome utente"
			};
			grdUtenti.Columns.Add(item);
			grdUtenti.DataSource = App.Configurazione.ListaAccountLicenza;
			grdUtenti.CellFormatting += grdUtenti_CellFormatting;
			grdUtenti.TableElement.DrawBorder = false;
			grdUtenti.CellDoubleClick += GrdUtenti_CellDoubleClick;
		}

		private void GrdUtenti_CellDoubleClick(object sender, GridViewCellEventArgs e)
		{
			// Only data rows count, so a double-click on the header does nothing. This path closes
			// with OK without calling Validazione.
			if (e.Row is GridViewDataRowInfo)
			{
				base.DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void grdUtenti_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			e.CellElement.DrawBorder = false;
			// Header cells are excluded so the column titles keep their plain text and style.
			if (e.CellElement.ColumnInfo is GridViewCommandColumn colonnaPulsante && !(e.CellElement.RowElement is GridTableHeaderRowElement) && colonnaPulsante.FieldName == "PulsanteIniziali")
			{
				if (!(e.Row.DataBoundItem is CUtente cUtente))
				{
					return;
				}
				// The cell's first child is taken as the button element and styled from the user
				// at size 20.
				CEstensioniTelerik.ImpostaStileUtenteGoogle((RadButtonElement)e.CellElement.Children[0], cUtente, "", 20);
			}
			else if (e.CellElement.ColumnInfo is GridViewTextBoxColumn colonnaTesto && !(e.CellElement.RowElement is GridTableHeaderRowElement) && colonnaTesto.FieldName == "NomeUtente")
			{
				// HTML rendering is switched on so the markup set as Text below is parsed rather
				// than shown literally.
				e.CellElement.DisableHTMLRendering = false;
				if (e.Row.DataBoundItem is CUtente utente)
				{
					string rientro = "<br><span class=\"tab\"></span>";
					// For a user the cell shows Nome in bold at size 10 on the first indented
					// line. Email follows at size 9 on a second indented line.
					string html = $"<html>{rientro}<size=10><strong>{utente.Nome}</strong>" + $"<size=9>{rientro}{utente.Email}</html>";
					e.CellElement.Text = html;
				}
			}
		}

		private void grdUtenti_SelectionChanged(object sender, EventArgs e)
		{
			if (grdUtenti.SelectedRows.Count > 0 && grdUtenti.SelectedRows[0].DataBoundItem is CUtente)
			{
				_ = (CUtente)grdUtenti.SelectedRows[0].DataBoundItem;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here, and the base class handles the rest.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Telerik.WinControls.UI.TableViewDefinition tableViewDefinition = new Telerik.WinControls.UI.TableViewDefinition();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(frmSceltaAccount));
			this.grdUtenti = new Telerik.WinControls.UI.RadGridView();
			this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
			this.cmdOk = new Telerik.WinControls.UI.RadButton();
			this.lblBenvenuto = new Telerik.WinControls.UI.RadLabel();
			((System.ComponentModel.ISupportInitialize)this._errorProvider).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.grdUtenti).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.grdUtenti.MasterTemplate).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.cmdAnnulla).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.cmdOk).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.lblBenvenuto).BeginInit();
			((System.ComponentModel.ISupportInitialize)this).BeginInit();
			this.SuspendLayout();
			// grdUtenti
			this.grdUtenti.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right);
			this.grdUtenti.Location = new System.Drawing.Point(0, 24);
			// grdUtenti.MasterTemplate
			this.grdUtenti.MasterTemplate.ViewDefinition = tableViewDefinition;
			this.grdUtenti.Name = "grdUtenti";
			this.grdUtenti.Size = new System.Drawing.Size(414, 140);
			this.grdUtenti.TabIndex = 5;
			// cmdAnnulla
			this.cmdAnnulla.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cmdAnnulla.Location = new System.Drawing.Point(305, 170);
			this.cmdAnnulla.Name = "cmdAnnulla";
			this.cmdAnnulla.Size = new System.Drawing.Size(109, 28);
			this.cmdAnnulla.TabIndex = 2;
			this.cmdAnnulla.Text = "Annulla";
			((Telerik.WinControls.RadItem)(this.cmdAnnulla.GetChildAt(0))).Text = "Annulla";
			((Telerik.WinControls.VisualElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
			((Telerik.WinControls.VisualElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
			((Telerik.WinControls.VisualElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			((Telerik.WinControls.VisualElement)(this.cmdAnnulla.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			// cmdOk
			this.cmdOk.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdOk.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cmdOk.Location = new System.Drawing.Point(214, 170);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(85, 28);
			this.cmdOk.TabIndex = 1;
			this.cmdOk.Text = "OK";
			((Telerik.WinControls.RadItem)(this.cmdOk.GetChildAt(0))).Text = "OK";
			((Telerik.WinControls.VisualElement)(this.cmdOk.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
			((Telerik.WinControls.VisualElement)(this.cmdOk.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
			((Telerik.WinControls.VisualElement)(this.cmdOk.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			((Telerik.WinControls.VisualElement)(this.cmdOk.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			// lblBenvenuto
			this.lblBenvenuto.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblBenvenuto.Location = new System.Drawing.Point(3, 2);
			this.lblBenvenuto.Name = "lblBenvenuto";
			this.lblBenvenuto.Size = new System.Drawing.Size(109, 21);
			this.lblBenvenuto.TabIndex = 4;
			this.lblBenvenuto.Text = "Scegli un utente";
			// frmSceltaAccount
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(416, 201);
			this.Controls.Add(this.grdUtenti);
			this.Controls.Add(this.cmdAnnulla);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.lblBenvenuto);
			this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(componentResourceManager.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "frmSceltaAccount";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Scelta utente";
			((System.ComponentModel.ISupportInitialize)this._errorProvider).EndInit();
			((System.ComponentModel.ISupportInitialize)this.grdUtenti.MasterTemplate).EndInit();
			((System.ComponentModel.ISupportInitialize)this.grdUtenti).EndInit();
			((System.ComponentModel.ISupportInitialize)this.cmdAnnulla).EndInit();
			((System.ComponentModel.ISupportInitialize)this.cmdOk).EndInit();
			((System.ComponentModel.ISupportInitialize)this.lblBenvenuto).EndInit();
			((System.ComponentModel.ISupportInitialize)this).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
