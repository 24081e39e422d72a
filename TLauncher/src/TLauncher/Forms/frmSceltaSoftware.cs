/*
 * Lets the user pick a software entry from a single-column list in the inherited selection grid.
 * CreazioneColonne blocks adding, deleting, editing and grouping rows and allows one full-row
 * selection at a time. It also binds the Nome column to the Descrizione member. Double-clicking a
 * data row closes the dialog with OK, and the selected row stays set in the grid.
 */
using System;
using System.Windows.Forms;
using TLauncher.GestioneUtenti;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class frmSceltaSoftware:frmSelezionaElementoBase
    {
        public frmSceltaSoftware()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }
        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Titolo = "Scelta software";
            Domanda = "Seleziona un software";

            Grid.TableElement.RowHeight = 25; 
        }


        public override void CreazioneColonne()
        {
            base.CreazioneColonne();

            Grid.AutoGenerateColumns = false;
            Grid.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;

            Grid.AllowAddNewRow = false;
            Grid.AllowDeleteRow = false;
            Grid.AllowEditRow = false;
            Grid.EnableGrouping = false;
            // Whichever runs last, this value or the 25 set in ConfiguraRadGridView, decides the
            // row height.
            Grid.TableElement.RowHeight = 40;
            Grid.MultiSelect = false;
            Grid.SelectionMode = GridViewSelectionMode.FullRowSelect;
            Grid.CellFormatting += Grid_CellFormatting;
            Grid.SelectionChanged += Grid_SelectionChanged;

            GridViewTextBoxColumn colDescrizione = new GridViewTextBoxColumn("Descrizione");
            colDescrizione.HeaderText = "Nome";
            Grid.Columns.Add(colDescrizione);
            Grid.CellFormatting += Grid_CellFormatting;

            Grid.TableElement.DrawBorder = false;
            Grid.CellDoubleClick += Grid_CellDoubleClick;
        }

        private void Grid_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // Header and other non-data rows are excluded, so double-clicking a column header does
            // not close the dialog.
            if (e.Row is Telerik.WinControls.UI.GridViewDataRowInfo)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void Grid_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            
        }

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            if (Grid.SelectedRows.Count > 0)
            {
                var c = Grid.SelectedRows[0].DataBoundItem as CUtente;
            }
        }
    }
}
