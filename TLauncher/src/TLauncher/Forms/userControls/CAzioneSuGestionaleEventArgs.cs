/*
 * Event data for a row action: the grid row, the chosen action, a version and an X/Y position.
 */
namespace TLauncher.forms.userControls
{
    public class CAzioneSuGestionaleEventArgs : EventArgs
    {
        public TLauncher.varie.viewModels.CDataRowGestionali Riga { get; set; }
        public EnumAzioniSuRigaListView Azione { get; set; }
        public Version Versione { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
