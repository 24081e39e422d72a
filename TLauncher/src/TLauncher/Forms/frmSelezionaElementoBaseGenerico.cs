/*
 * A generic modal picker. MostraForm builds the derived form, binds the sequence to the grid, sets
 * caption and question, shows it modally and then copies the selected row's item and the dialog
 * result into a result object. The constructor lays out the controls and then runs
 * ConfiguraRadGridView, which calls the CreazioneColonne hook for subclasses. OK and a
 * double-click on a data row both pass through Validazione before the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TLauncher.varie;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class frmSelezionaElementoBase<T> : frmBase where T : class // Aggiunta della constraint di classe
    {
        private Telerik.WinControls.UI.RadPanel pnlContenitore;
        private Telerik.WinControls.UI.RadGridView grdSelezione;
        private Telerik.WinControls.UI.RadButton cmdAnnulla;
        private Telerik.WinControls.UI.RadButton cmdOk;
        private Telerik.WinControls.UI.RadLabel lblBenvenuto;

        // Proprietà pubblica per accedere all'elemento selezionato
        public T? ElementoSelezionato => grdSelezione.SelectedRows.Count > 0 ? (T?)grdSelezione.SelectedRows[0]?.DataBoundItem : null;

        // Metodo statico che riceve un IEnumerable<T> come parametro
        public static frmSelezionaElementoBaseResult<TElemento> MostraForm<TForm, TElemento>(IEnumerable<TElemento> pDati, string pTitolo, string pDomanda)
            where TForm : frmSelezionaElementoBase<TElemento>, new()
            where TElemento : class // Constraint aggiunta per il TElemento
        {
            // The using block disposes the form on return, so every value the caller needs is
            // copied into the result inside it.
            using (TForm form = new TForm())
            {
                form.ImpostaDataSource(pDati);
                form.Titolo = pTitolo;
                form.Domanda = pDomanda;
                // ShowDialog blocks until a handler sets DialogResult or the window is closed.
                DialogResult dr = form.ShowDialog();

                // ElementoSelezionato is read while the grid still exists; it is null when no row
                // is selected, whatever the dialog result.
                frmSelezionaElementoBaseResult<TElemento> risultato = new frmSelezionaElementoBaseResult<TElemento>()
                {
                    ElementoSelezionato = form.ElementoSelezionato,
                    DialogResult = dr
                };
                return risultato;
            }
        }

        public frmSelezionaElementoBase()
        {
            InitializeComponent();
            // ConfiguraRadGridView is virtual and runs inside the base constructor, so an override
            // runs before the derived constructor's body and sees its fields still uninitialised.
            ConfiguraRadGridView();

            // Gestione eventi dei pulsanti
            this.cmdOk.Click += cmdOK_click;
            this.cmdAnnulla.Click += cmdAnnulla_Click;
        }

        public RadGridView Grid => grdSelezione;

        public string Titolo
        {
            get => _titolo;
            set
            {
                _titolo = value;
                // The title becomes the window caption.
                this.Text = _titolo;
            }
        }

        public string Domanda
        {
            get => _domanda;
            set
            {
                _domanda = value;
                // The question is shown in the label above the grid.
                lblBenvenuto.Text = _domanda;
            }
        }

        private string _titolo;
        private string _domanda;

        private void InitializeComponent()
        {
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition2 = new Telerik.WinControls.UI.TableViewDefinition();
            this.pnlContenitore = new Telerik.WinControls.UI.RadPanel();
            this.grdSelezione = new Telerik.WinControls.UI.RadGridView();
            this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            this.cmdOk = new Telerik.WinControls.UI.RadButton();
            this.lblBenvenuto = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlContenitore)).BeginInit();
            this.pnlContenitore.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdSelezione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdSelezione.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblBenvenuto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlContenitore
            // 
            this.pnlContenitore.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlContenitore.Controls.Add(this.grdSelezione);
            this.pnlContenitore.Controls.Add(this.cmdAnnulla);
            this.pnlContenitore.Controls.Add(this.cmdOk);
            this.pnlContenitore.Controls.Add(this.lblBenvenuto);
            this.pnlContenitore.Location = new System.Drawing.Point(1, 2);
            this.pnlContenitore.Name = "pnlContenitore";
            this.pnlContenitore.Size = new System.Drawing.Size(720, 383);
            this.pnlContenitore.TabIndex = 10;
            ((Telerik.WinControls.UI.RadPanelElement)(this.pnlContenitore.GetChildAt(0))).Text = "";
            // 
            // grdSelezione
            // 
            this.grdSelezione.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdSelezione.Location = new System.Drawing.Point(15, 40);
            this.grdSelezione.MasterTemplate.ViewDefinition = tableViewDefinition2;
            this.grdSelezione.Name = "grdSelezione";
            this.grdSelezione.Size = new System.Drawing.Size(683, 298);
            this.grdSelezione.TabIndex = 5;
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAnnulla.Location = new System.Drawing.Point(589, 344);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(109, 28);
            this.cmdAnnulla.TabIndex = 2;
            this.cmdAnnulla.Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdAnnulla.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // 
            // cmdOk
            // 
            this.cmdOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cmdOk.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOk.Location = new System.Drawing.Point(498, 344);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(85, 28);
            this.cmdOk.TabIndex = 1;
            this.cmdOk.Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOk.GetChildAt(0))).Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOk.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOk.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOk.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdOk.GetChildAt(0).GetChildAt(0))).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // 
            // lblBenvenuto
            // 
            this.lblBenvenuto.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBenvenuto.Location = new System.Drawing.Point(15, 9);
            this.lblBenvenuto.Name = "lblBenvenuto";
            this.lblBenvenuto.Size = new System.Drawing.Size(153, 25);
            this.lblBenvenuto.TabIndex = 4;
            this.lblBenvenuto.Text = "Scegli un elemento";
            // 
            // frmSelezionaElementoBase
            // 
            this.ClientSize = new System.Drawing.Size(726, 387);
            this.Controls.Add(this.pnlContenitore);
            this.Name = "frmSelezionaElementoBase";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlContenitore)).EndInit();
            this.pnlContenitore.ResumeLayout(false);
            this.pnlContenitore.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdSelezione.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdSelezione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblBenvenuto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #region ClickButton

        /// <summary>
        /// Gestisce l'evento di click per il pulsante OK
        /// </summary>
        private void cmdOK_click(object sender, EventArgs e)
        {
            try
            {
                CResult<bool> resultValidazione = Validazione();
                // On a failed validation the handler returns before DialogResult is set, so the
                // modal dialog stays open with the error shown.
                if (resultValidazione.Failure)
                {
                    SegnalaErroreValidazione(resultValidazione.GetMessage());
                    return;
                }

                // Assigning DialogResult on a modal form closes it and ends ShowDialog in
                // MostraForm.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // An unexpected error is only shown; DialogResult stays unset, so the dialog
                // remains open.
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Gestisce l'evento di click per il pulsante Annulla
        /// </summary>
        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        #endregion ClickButton

        #region RadGridView

        protected virtual void ConfiguraRadGridView()
        {
            grdSelezione.AutoGenerateColumns = true;
            grdSelezione.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            grdSelezione.MultiSelect = false;
            grdSelezione.SelectionMode = GridViewSelectionMode.FullRowSelect;

            grdSelezione.AllowAddNewRow = false;
            grdSelezione.AllowDeleteRow = false;
            grdSelezione.AllowEditRow = false;
            grdSelezione.EnableGrouping = false;

            grdSelezione.TableElement.RowHeight = 40; // Tweak the row height

            grdSelezione.MultiSelect = false; // Tweak the multi select
            grdSelezione.SelectionMode = GridViewSelectionMode.FullRowSelect;
            grdSelezione.SelectionChanged += this.grdUtenti_SelectionChanged;
            // CreazioneColonne runs after the grid settings above, so a subclass can add or change
            // columns on top of them.
            CreazioneColonne();

            grdSelezione.TableElement.DrawBorder = false;

            this.grdSelezione.CellDoubleClick += grdSelezione_CellDoubleClick;
        }

        private void grdSelezione_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // Header and filter rows are skipped; only a row bound to an item may confirm the
            // choice.
            if (e.Row is GridViewDataRowInfo)
            {
                // Setting DialogResult on a modal form already closes it; this path runs the same
                // Validazione as OK, so a refused selection leaves the dialog open.
                cmdOK_click(sender, e);
                if (DialogResult == DialogResult.OK)
                    Close();
            }
        }

        public virtual void CreazioneColonne()
        { }

        private void grdUtenti_SelectionChanged(object? sender, EventArgs e)
        {
            if (grdSelezione.SelectedRows.Count > 0)
            {
                // OK is enabled only when the selected row is bound to a non-null item of type T.
                if (grdSelezione.SelectedRows?[0].DataBoundItem is T && grdSelezione.SelectedRows?[0].DataBoundItem != null)
                {
                    this.cmdOk.Enabled = true;
                }
            }
        }

        #endregion RadGridView

        #region DataSource

        private void ImpostaDataSource(IEnumerable<T> dataSource)
        {
            // The sequence is bound as it is, so a lazy IEnumerable is enumerated by the grid at
            // this point.
            grdSelezione.DataSource = dataSource;
        }

        #endregion DataSource

        /// <summary>
        /// Classe per contenere il risultato del metodo MostraForm
        /// </summary>
        public class frmSelezionaElementoBaseResult<TElemento> where TElemento : class
        {
            /// <summary>
            /// Null when the dialog closed with no row selected.
            /// </summary>
            public TElemento? ElementoSelezionato { get; set; }

            public DialogResult DialogResult { get; set; }
        }
    }
}
