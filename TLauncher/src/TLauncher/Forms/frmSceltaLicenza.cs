using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using DalriVex.risposte;

namespace TLauncher.forms
{
    public class frmSceltaLicenza : frmSelezionaElementoBase
    {
        public frmSceltaLicenza()
        {
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            // The 1200-pixel width leaves room for the fixed column widths, which add up to
            // 150+100+250+100+120+100+350 = 1170 pixels.
            Width = 1200;
        }

        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Titolo = "Scegli una licenza";
            Domanda = "Seleziona una licenza";
            Grid.TableElement.RowHeight = 30;
            Grid.CellFormatting += Grid_CellFormatting;
        }

        /// <summary>
        /// Runs whenever the grid formats a cell, so the substitution is applied again on each pass
        /// rather than stored in the row.
        /// </summary>
        private void Grid_CellFormatting(object sender, Telerik.WinControls.UI.CellFormattingEventArgs e)
        {
            // Rows whose bound item is not a CServizioGestionale keep their default text.
            if (e.Row.DataBoundItem is not CServizioGestionale servizio)
                return;
            
            // The test compares the text already shown in the product column, so only an exact,
            // case-sensitive match is replaced.
            if (e.Column.FieldName == "codice_servizio" && e.CellElement.Text == "GECO")
            {
                // Only the Gartevia brand sees "Qui Condominio"; every other brand sees the raw
                // product code.
                if (App.Configurazione.TemaDistributore.Brand == EnumBrandSoftware.Gartevia)
                    e.CellElement.Text = "Qui Condominio";
            }
               
        }

        public override void CreazioneColonne()
        {
            base.CreazioneColonne();

            // With auto-generation off, only the columns added below appear; each column reads the
            // bound item's member named in its constructor.
            Grid.AutoGenerateColumns = false;

            Telerik.WinControls.UI.GridViewTextBoxColumn col = null;
            Telerik.WinControls.UI.GridViewDateTimeColumn colData = null;

            col = new Telerik.WinControls.UI.GridViewTextBoxColumn("nome");
            col.HeaderText = "Nome licenza";
            col.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            col.Width = 150;
            col.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(col);

            col = new Telerik.WinControls.UI.GridViewTextBoxColumn("codice_servizio");
            col.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            col.HeaderText = "Prodotto";
            col.Width = 100;
            col.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(col);

            col = new Telerik.WinControls.UI.GridViewTextBoxColumn("codice_crm");
            col.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            col.HeaderText = "Codice licenza";
            col.Width = 250;
            col.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(col);


            col = new Telerik.WinControls.UI.GridViewTextBoxColumn("descrizione_versione");
            col.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            col.HeaderText = "Versione";
            col.Width = 100;
            col.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(col);

            
            // FormatString controls how the cell displays the date, while Format Custom with
            // CustomFormat gives the editor's date picker the same day/month/year pattern.
            colData = new Telerik.WinControls.UI.GridViewDateTimeColumn("data_attivazione");
            colData.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            colData.HeaderText = "Data attivazione";
            colData.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            colData.FormatString = "{0:dd/MM/yyyy}";
            colData.CustomFormat = "dd/MM/yyyy";
            colData.Width = 120;
            colData.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(colData);

            colData = new Telerik.WinControls.UI.GridViewDateTimeColumn("data_scadenza");
            colData.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            colData.HeaderText = "Data scadenza";
            colData.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            colData.FormatString = "{0:dd/MM/yyyy}";
            colData.CustomFormat = "dd/MM/yyyy";
            colData.Width = 100;
            colData.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(colData);

            // The configurazione field appears under the Note header in the widest column.
            col = new Telerik.WinControls.UI.GridViewTextBoxColumn("configurazione");
            col.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            col.HeaderText = "Note";
            col.Width = 350;
            col.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            Grid.Columns.Add(col);
        }
    }
}
