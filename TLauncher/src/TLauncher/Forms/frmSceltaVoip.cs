/*
 * Shows VoIP client configurations in a grid for the user to pick one, building on a shared
 * selection-form base. Scegli hands the configurations to the base's MostraForm and turns the
 * dialog's outcome into the selected configuration. The grid setup and CreazioneColonne limit the
 * grid to three descriptive columns.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.Configurazione;

namespace TLauncher.forms
{
    public class frmSceltaVoip:frmSelezionaElementoBase
    {
        public frmSceltaVoip()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Asks which of the configured VoIP clients to use; null when the choice is cancelled.
        /// </summary>
        public static CConfigurazioneClientVoip Scegli(IEnumerable<CConfigurazioneClientVoip> pConfigurazioni, string pDomanda = "Seleziona una configurazione VoIP", Form pOwner = null)
        {
            var scelta = MostraForm<frmSceltaVoip, CConfigurazioneClientVoip>(pConfigurazioni, "Scegli una configurazione VoIP", pDomanda, pOwner: pOwner);
            // Any result other than OK, such as closing the window, gives null even if a row was
            // highlighted.
            return scelta.DialogResult == DialogResult.OK ? scelta.ElementoSelezionato : null;
        }

        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Titolo = "Scegli una configurazione VoIP";
            Domanda = "Seleziona una configurazione VoIP";
            // Only the columns below: the configuration also holds the line's password.
            Grid.AutoGenerateColumns = false;
        }
        public override void CreazioneColonne()
        {
            // Base columns are added first, so they come before these three.
            base.CreazioneColonne();
            GridViewTextBoxColumn col = null;
            // The constructor argument is the bound property name on CConfigurazioneClientVoip, so
            // renaming that property leaves this column empty.
            col = new GridViewTextBoxColumn("Descrizione");
            col.HeaderText = "Descrizione";
            col.Width = 40;
            Grid.Columns.Add(col);
            col = new GridViewTextBoxColumn("NumeroInterno");
            col.HeaderText = "Interno";
            col.Width = 40;
            Grid.Columns.Add(col);
            col = new GridViewTextBoxColumn("Server");
            col.HeaderText = "Server";
            col.Width = 40;
            Grid.Columns.Add(col);
        }
    }
}
