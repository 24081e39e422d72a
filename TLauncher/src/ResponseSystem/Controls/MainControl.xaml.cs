/*
 * Hosts a tree view and scrolls each newly selected item into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace ResponseSystem.Controls
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        public MainControl()
        {
            InitializeComponent();
        }

        private void Treeview_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // The routed event's source may not be a TreeViewItem, so anything else is ignored.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
            }
        }
    }
}
