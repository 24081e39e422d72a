/*
 * Lists VPN connection profiles in the inherited selection grid, with columns for profile name,
 * remote host and remote port, in an 800 by 600 window centered on the screen.
 */
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class frmSceltaProfiliOVpn:frmSelezionaElementoBase
    {
        public frmSceltaProfiliOVpn()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void ConfiguraRadGridView()
        {
            base.ConfiguraRadGridView();
            Grid.TableElement.RowHeight = 25;
            this.Size = new Size(800, 600);
        }
        public override void CreazioneColonne()
        {
            base.CreazioneColonne();

            Grid.AutoGenerateColumns = false;
            // In Fill mode the widths below act as proportions of the grid width: the host column
            // gets 400 of 540, about 74%.
            Grid.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;


            GridViewTextBoxColumn col = null;

            col = new GridViewTextBoxColumn("NomeProfilo");
            col.HeaderText = "Nome profilo";
            col.Width = 100;
            Grid.Columns.Add(col);

            col = new GridViewTextBoxColumn("RemoteHost");
            col.HeaderText = "Host remoto";
            col.Width = 400;
            Grid.Columns.Add(col);

            col = new GridViewTextBoxColumn("RemotePort");
            col.HeaderText = "Porta remota";
            col.Width = 40;
            Grid.Columns.Add(col);
        }
    }
}
