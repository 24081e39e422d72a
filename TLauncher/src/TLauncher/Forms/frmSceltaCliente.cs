/*
 * A customer-picker dialog built on frmSelezionaElementoBase. It opens centred on screen and sets
 * the title, prompt and row height when the base configures the grid. It adds Id and Nome text
 * columns after the base columns.
 */
using System.Windows.Forms;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    // Specializzazione per la scelta dei clienti
    public class frmSceltaCliente : frmSelezionaElementoBase
    {
        public frmSceltaCliente()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Configura il form contenitore.
        /// </summary>
        protected override void ConfiguraRadGridView()
        {
            // The base runs first, so the values below override whatever it sets.
            base.ConfiguraRadGridView();
            Titolo = "Scegli un cliente";
            Domanda = "Seleziona un cliente";
            Grid.TableElement.RowHeight = 25;
        }
        public override void CreazioneColonne()
        {
            base.CreazioneColonne();

            var col1 = new GridViewTextBoxColumn("id");

            col1.HeaderText = "Id";
            col1.Width = 40;
            this.Grid.Columns.Add(col1);

            // Reusing the variable leaves the first column in place, since it is already in the
            // grid's collection.
            col1 = new GridViewTextBoxColumn("nome");

            col1.HeaderText = "Nome";
            col1.Width = 200;
            
            this.Grid.Columns.Add(col1);
        }
        
    }
}
