using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class frmSceltaVoip:frmSelezionaElementoBase
    {
        public frmSceltaVoip()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }
        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Titolo = "Scegli una configurazione VoIP";
            Domanda = "Seleziona una configurazione VoIP";
        }
        public override void CreazioneColonne()
        {
            base.CreazioneColonne();
            GridViewTextBoxColumn col = null;
            col = new GridViewTextBoxColumn("Descrizione");
            col.HeaderText = "Descrizione";
            col.Width = 40;
            Grid.Columns.Add(col);
        }
    }
}
