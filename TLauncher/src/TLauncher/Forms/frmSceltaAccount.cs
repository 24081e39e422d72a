/*
 * Shows a dialog where the user picks one of the licensed accounts from a grid with two columns: a
 * button cell with the user's initials and a text cell with name and e-mail. CreazioneColonne
 * makes the grid read-only with single selection, binds it to the configured account list, and
 * attaches the formatting, selection and double-click handlers. The formatting handler rebuilds
 * what each cell shows from its bound CUtente every time the cell is formatted. Double-clicking a
 * data row closes the dialog with OK.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.Database;
using TLauncher.GestioneUtenti;

namespace TLauncher.forms
{
    // Specializzazione per la gestione degli utenti
    public class frmSceltaAccount : frmSelezionaElementoBase
    {
        public frmSceltaAccount()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Configura il form contenitore.
        /// </summary>
        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Titolo = "Scelta utente";
            Domanda = "Seleziona un utente";
        }
        public override void CreazioneColonne()
        {
            base.CreazioneColonne();
            // Columns are not generated automatically, so the grid shows only the two columns
            // added below and not one column for each public property of the bound items.
            this.Grid.AutoGenerateColumns = false;
            this.Grid.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            this.Grid.AllowAddNewRow = false;
            this.Grid.AllowDeleteRow = false;
            this.Grid.AllowEditRow = false;
            this.Grid.EnableGrouping = false;
            // A height of 70 leaves room for the initials button and the two lines of HTML text
            // built in the formatting handler.
            this.Grid.TableElement.RowHeight = 70;
            this.Grid.MultiSelect = false;
            this.Grid.SelectionMode = GridViewSelectionMode.CellSelect;
            // This handler is subscribed again below, so it runs twice for each cell.
            this.Grid.CellFormatting += grdUtenti_CellFormatting;
            this.Grid.SelectionChanged += grdUtenti_SelectionChanged;

            // The field name "PulsanteIniziali" is matched again in grdUtenti_CellFormatting, so
            // the two must be renamed together.
            var col1 = new GridViewCommandColumn("PulsanteIniziali");
            // With Fill autosize this width acts only as a starting proportion.
            col1.Width = 10;
            col1.HeaderText = "Utente";
            this.Grid.Columns.Add(col1);
            // The field name "NomeUtente" is also matched in grdUtenti_CellFormatting; if it is
            // renamed only here, the cell shows the plain bound value instead of the formatted
            // name and e-mail.
            var col2 = new GridViewTextBoxColumn("NomeUtente");

            col2.HeaderText = "Nome utente";
            this.Grid.Columns.Add(col2);

     
            // The grid binds directly to the licensed account list held in the application
            // configuration.
            this.Grid.DataSource = frmBase.App.Configurazione.ListaAccountLicenza;

            this.Grid.CellFormatting += grdUtenti_CellFormatting;

            this.Grid.TableElement.DrawBorder = false;

            Grid.CellDoubleClick += GrdUtenti_CellDoubleClick;
        }
        private void GrdUtenti_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            if (e.Row is GridViewDataRowInfo dataRow)
            {
                // Any double click on a data row confirms the dialog with that row selected.
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
        }
        private void grdUtenti_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            // Borders are removed from every cell, header cells included, before the column checks
            // run.
            e.CellElement.DrawBorder = false;
            // Header cells are skipped so that they keep the header text instead of being
            // formatted as user cells.
            if (e.CellElement.ColumnInfo is GridViewCommandColumn commandColumn &&
                !(e.CellElement.RowElement is GridTableHeaderRowElement))
            {
                if ((commandColumn.FieldName == "PulsanteIniziali"))
                {
                    // Only rows bound to CUtente get the initials button; other items are left
                    // unformatted.
                    if (!(e.Row.DataBoundItem is CUtente utente)) return;
                    ((RadButtonElement)e.CellElement.Children[0]).ImpostaStileUtenteGoogle(utente, utente.NomeDaStampare, 20);
                }

            }
            else if (e.CellElement.ColumnInfo is GridViewTextBoxColumn textColumn &&
             !(e.CellElement.RowElement is GridTableHeaderRowElement))
            {
                if (textColumn.FieldName == "NomeUtente")
                {
                    // HTML rendering is switched on before the CUtente check, so a text cell whose
                    // row is not bound to a CUtente still has it on.
                    e.CellElement.DisableHTMLRendering = false;

                    if (!(e.Row.DataBoundItem is CUtente utente)) return;



                    // This prefix is a line break followed by an empty span of class "tab". It is
                    // used twice: at the start of the text and before the e-mail, so the name and
                    // the e-mail end up on separate lines.
                    string lAccapo2 = "<br>" + "<span class=\"tab\"></span>";
                    string lStrNomeCompleto = $"<html>{lAccapo2}<size=10><strong>{utente.Nome}</strong>" +
                                              $"<size=9>{lAccapo2}{utente.Email}</html>";

                    // The bound value is replaced on every formatting pass. For Nome "X" and Email
                    // "y@z" the cell shows X in bold at size 10, and y@z on the next line at size
                    // 9.
                    e.CellElement.Text = lStrNomeCompleto;
                }
               
            }
        }
        private void grdUtenti_SelectionChanged(object sender, EventArgs e)
        {
            if (Grid.SelectedRows.Count > 0)
            {
                var data = Grid.SelectedRows[0].DataBoundItem;
                if (data is CUtente utente)
                {
                }
            }
        }
    }
}
