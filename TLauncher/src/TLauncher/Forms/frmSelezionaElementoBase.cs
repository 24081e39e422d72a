/*
 * Runs a modal pick-one-or-many dialog over any list of objects and hands back what the user
 * chose. MostraForm builds the form (a derived type if asked), feeds the data into the Telerik
 * grid and shows it. Once the dialog closes, it reads the selection from the grid. The constructor
 * hooks the OK, cancel, selection and double-click handlers. OK and double-click both go through
 * cmdOK_click, so confirming by either route passes the same Validazione check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TLauncher.varie;
using Telerik.WinControls.UI;

namespace TLauncher.forms {
    /// <summary>
    /// Base for selection dialogs; subclasses customise columns through CreazioneColonne or the
    /// whole grid through ConfiguraRadGridView, and must keep a public parameterless constructor to
    /// be used with MostraForm.
    /// </summary>
    public class frmSelezionaElementoBase : frmBase {

        private RadGridView grdSelezione;
        private RadButton cmdAnnulla;
        private RadLabel lblBenvenuto;
        private TableLayoutPanel tlpEsterno;
        private TableLayoutPanel tlpContenuto;
        private TableLayoutPanel tlpPulsantiBasso;
        private RadButton cmdOk;
        /// <summary>
        /// Titolo and Domanda keep these in sync with the caption and the label, so reading the
        /// property returns what was last assigned.
        /// </summary>
        private string _titolo;
        private string _domanda;
        private bool _abilitaMultiSelezione;
        /// <summary>
        /// Set only by MostraForm; consumed once, when OnVisualizzazione runs.
        /// </summary>
        private bool _selezionaTuttiInAvvio;

        /// <summary>
        /// Shows the dialog modally and returns its selection whatever the result, so callers must
        /// check DialogResult before trusting ElementoSelezionato or ElementiSelezionati.
        /// </summary>
        public static CElementoSceltoResult<TElemento> MostraForm<TForm, TElemento>(IEnumerable<TElemento> pDati, string pTitolo, string pDomanda, FormStartPosition pPosizione = FormStartPosition.CenterScreen, bool pAbilitaMultiSelezione = false, bool pSelezionaTuttiInAvvio = false, Form pOwner = null)
         where TForm : frmSelezionaElementoBase, new()
         where TElemento : class {
            // The form is disposed at the end of this block, so nothing may hold on to it or its
            // grid after MostraForm returns.
            using (var frm = new TForm()) {
                // Must precede ImpostaDataSource: that method pre-selects the first row only when
                // multi-selection is off, so swapping the order changes the initial selection.
                frm.AbilitaMultiSelezione = pAbilitaMultiSelezione;
                // The sequence is passed on as a plain object data source; the grid builds its
                // rows and columns from it.
                frm.ImpostaDataSource(pDati);
                frm.Titolo = pTitolo;
                frm.Domanda = pDomanda;
                frm.StartPosition = pPosizione;

                // Written to the field rather than applied here because the grid is only filled
                // and laid out when the form is shown; OnVisualizzazione reads it then.
                frm._selezionaTuttiInAvvio = pSelezionaTuttiInAvvio;

                if (pOwner != null) {
                    frm.Owner = pOwner;
                }

                var result = frm.ShowDialog();

                // Read after ShowDialog but before the using block disposes the form, since both
                // getters query the live grid.
                return new CElementoSceltoResult<TElemento> {
                    ElementoSelezionato = frm.GetElementoSelezionato() as TElemento,
                    ElementiSelezionati = frm.GetElementiSelezionati().ConvertAll(e => e as TElemento),
                    DialogResult = result
                };
            }
        }

        /// <summary>
        /// Plain holder for the outcome; ElementiSelezionati is never null but may be empty.
        /// </summary>
        public class CElementoSceltoResult<TElemento>
         where TElemento : class {
            public TElemento ElementoSelezionato { get; set; }
            public List<TElemento> ElementiSelezionati { get; set; }
            public DialogResult DialogResult { get; set; }
        }

        /// <summary>
        /// ConfiguraRadGridView is virtual and called here, so an override in a derived form runs
        /// before that form's own constructor body and cannot rely on fields it initialises.
        /// </summary>
        public frmSelezionaElementoBase() {
            InitializeComponent();
            this.ConfiguraRadGridView();
            cmdOk.Click += cmdOK_click;
            cmdAnnulla.Click += cmdAnnulla_Click;

            StilizzaGrids();

            // Set last so derived constructors start from CenterScreen; MostraForm overwrites it
            // with the caller's position.
            base.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Runs after construction and after MostraForm has set its options, which is why
        /// select-all is applied here and not in MostraForm.
        /// </summary>
        protected override void OnVisualizzazione() {
            base.OnVisualizzazione();

            if (_selezionaTuttiInAvvio)
                grdSelezione.SelectAll();
        }
        /// <summary>
        /// Returns the bound object untyped; MostraForm casts it to the caller's element type.
        /// </summary>
        public object GetElementoSelezionato() {
            if (grdSelezione.SelectedRows.Count == 0) {
                return null;
            }

            // With multi-selection this is whichever row the grid lists first in SelectedRows, not
            // necessarily the first the user ticked.
            return grdSelezione.SelectedRows[0]?.DataBoundItem;
        }

        public List<object> GetElementiSelezionati() {
            var tmpRetValue = new List<object>();
            // Rows without a bound item are skipped, so an empty selection yields an empty list,
            // never null.
            foreach (var tmpRow in grdSelezione.SelectedRows) {
                // Guards against rows that have no bound item, such as rows the grid adds itself.
                if (tmpRow != null && tmpRow.DataBoundItem != null) {
                    tmpRetValue.Add(tmpRow.DataBoundItem);
                }
            }

            return tmpRetValue;
        }

        /// <summary>
        /// Exposes the grid so callers or subclasses can adjust columns or appearance beyond what
        /// this class sets.
        /// </summary>
        public RadGridView Grid {
            get {
                return grdSelezione;
            }
        }

        /// <summary>
        /// Setting the title also updates the window caption.
        /// </summary>
        public string Titolo {
            get => _titolo;
            set {
                _titolo = value;
                this.Text = _titolo;
            }
        }

        /// <summary>
        /// Setting the question also updates the bold label above the grid.
        /// </summary>
        public string Domanda {
            get => _domanda;
            set {
                _domanda = value;
                lblBenvenuto.Text = _domanda;
            }
        }

        /// <summary>
        /// Multi-selection switches to checkbox-only row selection, so clicking a row no longer
        /// selects it by itself.
        /// </summary>
        public bool AbilitaMultiSelezione {
            get => _abilitaMultiSelezione;
            set {
                _abilitaMultiSelezione = value;
                grdSelezione.ShowSelectColumn = _abilitaMultiSelezione;
                grdSelezione.MasterTemplate.UseCheckboxRowSelectionOnly = _abilitaMultiSelezione;
                // Passing false restores single full-row selection and hides the checkbox column.
                grdSelezione.MultiSelect = _abilitaMultiSelezione;
            }
        }

        /// <summary>
        /// The outer table splits the form into a stretching content area and a fixed 50-pixel
        /// button strip. The content table puts the question label in a 47-pixel top row and the
        /// grid below it. In the button strip, OK sits in a 111-pixel left column and Annulla in a
        /// 125-pixel right column, with a stretching gap between them.
        /// </summary>
        private void InitializeComponent() {
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
            lblBenvenuto = new Telerik.WinControls.UI.RadLabel();
            grdSelezione = new Telerik.WinControls.UI.RadGridView();
            cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            cmdOk = new Telerik.WinControls.UI.RadButton();
            tlpEsterno = new TableLayoutPanel();
            tlpContenuto = new TableLayoutPanel();
            tlpPulsantiBasso = new TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)_errorProvider).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lblBenvenuto).BeginInit();
            ((System.ComponentModel.ISupportInitialize)grdSelezione).BeginInit();
            ((System.ComponentModel.ISupportInitialize)grdSelezione.MasterTemplate).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmdAnnulla).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmdOk).BeginInit();
            tlpEsterno.SuspendLayout();
            tlpContenuto.SuspendLayout();
            tlpPulsantiBasso.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // lblBenvenuto
            // 
            lblBenvenuto.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblBenvenuto.Location = new System.Drawing.Point(3, 3);
            lblBenvenuto.Name = "lblBenvenuto";
            lblBenvenuto.Size = new System.Drawing.Size(57, 18);
            lblBenvenuto.TabIndex = 6;
            lblBenvenuto.Text = "domanda";
            // 
            // grdSelezione
            // 
            grdSelezione.Dock = DockStyle.Fill;
            grdSelezione.Location = new System.Drawing.Point(3, 50);
            // 
            // grdSelezione.MasterTemplate
            // 
            grdSelezione.MasterTemplate.ViewDefinition = tableViewDefinition1;
            grdSelezione.Name = "grdSelezione";
            grdSelezione.Size = new System.Drawing.Size(533, 188);
            grdSelezione.TabIndex = 5;
            // 
            // cmdAnnulla
            // 
            cmdAnnulla.Dock = DockStyle.Top;
            cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            cmdAnnulla.Location = new System.Drawing.Point(417, 3);
            cmdAnnulla.Name = "cmdAnnulla";
            cmdAnnulla.Size = new System.Drawing.Size(119, 28);
            cmdAnnulla.TabIndex = 2;
            cmdAnnulla.Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)cmdAnnulla.GetChildAt(0)).Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)cmdAnnulla.GetChildAt(0)).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)cmdAnnulla.GetChildAt(0)).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)cmdAnnulla.GetChildAt(0)).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            ((Telerik.WinControls.Primitives.FillPrimitive)cmdAnnulla.GetChildAt(0).GetChildAt(0)).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // 
            // cmdOk
            // 
            cmdOk.Dock = DockStyle.Top;
            cmdOk.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            cmdOk.Location = new System.Drawing.Point(3, 3);
            cmdOk.Name = "cmdOk";
            cmdOk.Size = new System.Drawing.Size(105, 28);
            cmdOk.TabIndex = 1;
            cmdOk.Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)cmdOk.GetChildAt(0)).Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)cmdOk.GetChildAt(0)).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)cmdOk.GetChildAt(0)).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)cmdOk.GetChildAt(0)).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            ((Telerik.WinControls.Primitives.FillPrimitive)cmdOk.GetChildAt(0).GetChildAt(0)).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // 
            // tlpEsterno
            // 
            tlpEsterno.ColumnCount = 1;
            tlpEsterno.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpEsterno.Controls.Add(tlpContenuto, 0, 0);
            tlpEsterno.Controls.Add(tlpPulsantiBasso, 0, 1);
            tlpEsterno.Dock = DockStyle.Fill;
            tlpEsterno.Location = new System.Drawing.Point(0, 0);
            tlpEsterno.Name = "tlpEsterno";
            tlpEsterno.RowCount = 2;
            tlpEsterno.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpEsterno.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tlpEsterno.Size = new System.Drawing.Size(545, 297);
            tlpEsterno.TabIndex = 11;
            // 
            // tlpContenuto
            // 
            tlpContenuto.ColumnCount = 1;
            tlpContenuto.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpContenuto.Controls.Add(grdSelezione, 0, 1);
            tlpContenuto.Controls.Add(lblBenvenuto, 0, 0);
            tlpContenuto.Dock = DockStyle.Fill;
            tlpContenuto.Location = new System.Drawing.Point(3, 3);
            tlpContenuto.Name = "tlpContenuto";
            tlpContenuto.RowCount = 2;
            tlpContenuto.RowStyles.Add(new RowStyle(SizeType.Absolute, 47F));
            tlpContenuto.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpContenuto.Size = new System.Drawing.Size(539, 241);
            tlpContenuto.TabIndex = 0;
            // 
            // tlpPulsantiBasso
            // 
            tlpPulsantiBasso.ColumnCount = 3;
            tlpPulsantiBasso.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 111F));
            tlpPulsantiBasso.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpPulsantiBasso.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 125F));
            tlpPulsantiBasso.Controls.Add(cmdOk, 0, 0);
            tlpPulsantiBasso.Controls.Add(cmdAnnulla, 2, 0);
            tlpPulsantiBasso.Dock = DockStyle.Fill;
            tlpPulsantiBasso.Location = new System.Drawing.Point(3, 250);
            tlpPulsantiBasso.Name = "tlpPulsantiBasso";
            tlpPulsantiBasso.RowCount = 1;
            tlpPulsantiBasso.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpPulsantiBasso.Size = new System.Drawing.Size(539, 44);
            tlpPulsantiBasso.TabIndex = 1;
            // 
            // frmSelezionaElementoBase
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            ClientSize = new System.Drawing.Size(545, 297);
            Controls.Add(tlpEsterno);
            Name = "frmSelezionaElementoBase";
            ((System.ComponentModel.ISupportInitialize)_errorProvider).EndInit();
            ((System.ComponentModel.ISupportInitialize)lblBenvenuto).EndInit();
            ((System.ComponentModel.ISupportInitialize)grdSelezione.MasterTemplate).EndInit();
            ((System.ComponentModel.ISupportInitialize)grdSelezione).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmdAnnulla).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmdOk).EndInit();
            tlpEsterno.ResumeLayout(false);
            tlpContenuto.ResumeLayout(false);
            tlpContenuto.PerformLayout();
            tlpPulsantiBasso.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Gestisce il pulsante OK.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdOK_click(object sender, EventArgs e) {
            // Validation failure keeps the dialog open; only a passing validation sets
            // DialogResult and closes it.
            try {
                // Validazione comes from frmBase; derived forms can use it to reject the current
                // selection before the dialog closes.
                var tmpValidazione = this.Validazione();
                if (tmpValidazione.Failure) {
                    frmBase.SegnalaErroreValidazione(tmpValidazione.GetMessage());
                    return;
                }
                // On a modal form, assigning DialogResult is what ends ShowDialog.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            catch (Exception ex) {
                // Any exception is shown to the user and swallowed, leaving the dialog open with
                // no result set.
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes the modal dialog with Cancel; MostraForm still returns whatever the grid had
        /// selected.
        /// </summary>
        private void cmdAnnulla_Click(object sender, EventArgs e) {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Virtual so derived forms can change grid setup; CreazioneColonne runs inside it, after
        /// the selection handler is hooked.
        /// </summary>
        protected virtual void ConfiguraRadGridView() {
            // Columns are generated from the data source's public properties unless
            // CreazioneColonne or an override adds its own.
            grdSelezione.AutoGenerateColumns = true;
            grdSelezione.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            grdSelezione.MultiSelect = false;
            grdSelezione.SelectionMode = GridViewSelectionMode.FullRowSelect;
            grdSelezione.AllowAddNewRow = false;
            grdSelezione.AllowDeleteRow = false;
            grdSelezione.AllowEditRow = false;
            grdSelezione.EnableGrouping = false;

            // Fixed 40-pixel rows.
            grdSelezione.TableElement.RowHeight = 40;

            grdSelezione.MultiSelect = false;
            grdSelezione.SelectionMode = GridViewSelectionMode.FullRowSelect;
            grdSelezione.SelectionChanged += grdUtenti_SelectionChanged;
            // Called after the grid options are set, so a subclass building columns here sees the
            // grid already configured.
            this.CreazioneColonne();
            grdSelezione.TableElement.DrawBorder = false;
            // Double-click goes through the same OK path, so validation applies to it too.
            grdSelezione.CellDoubleClick += grdSelezione_CellDoubleClick;
        }

        private void grdSelezione_CellDoubleClick(object sender, GridViewCellEventArgs e) {
            // Restricted to data rows so double-clicking headers or other non-data rows does not
            // confirm.
            if (e.Row is GridViewDataRowInfo) {
                cmdOK_click(sender, e);
                // Close is reached only if validation passed and set OK; on failure the dialog
                // stays open.
                if (DialogResult == DialogResult.OK)
                    Close();
            }
        }

        /// <summary>
        /// Empty default; subclasses override it to define the columns.
        /// </summary>
        public virtual void CreazioneColonne() {
            ;
        }

        /// <summary>
        /// Only ever enables OK; nothing here disables it when the selection becomes empty.
        /// </summary>
        private void grdUtenti_SelectionChanged(object sender, EventArgs e) {
            // Enables OK only when the first selected row is bound to an object.
            if (grdSelezione.SelectedRows.Count > 0 && grdSelezione.SelectedRows[0].DataBoundItem != null) {
                cmdOk.Enabled = true;
            }
        }

        /// <summary>
        /// Pre-selecting row zero gives single-selection dialogs a valid default, so OK with no
        /// click returns the first item.
        /// </summary>
        public void ImpostaDataSource(object dataSource) {
            // Assigning the source replaces the rows, and BestFitColumns then sizes the columns to
            // the new content.
            grdSelezione.DataSource = dataSource;
            grdSelezione.BestFitColumns();
            // For example, with three items and multi-selection off, the first row is selected.
            // With multi-selection on, or with an empty source, nothing is preselected.
            if (!this.AbilitaMultiSelezione && grdSelezione.Rows.Count > 0) {
                grdSelezione.Rows[0].IsSelected = true;
            }
        }

    }
}
