/*
 * A user control whose BatchView part starts hidden and is shown or hidden again each time a mouse
 * button is released over the StackPanel wired to StackPanel_MouseUp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Helpers;
using ResponseSystem.Model.Extras;

namespace ResponseSystem.Controls
{
    /// <summary>
    /// Interaction logic for GroupSelection.xaml
    /// </summary>
    public partial class GroupSelection : UserControl
    {
        public GroupSelection()
        {
            InitializeComponent();
            Focus();
            // Collapsed here so the batch list stays closed until the first click.
            BatchView.Visibility = Visibility.Collapsed;

        }

        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (BatchView.Visibility == Visibility.Collapsed)
            {
                BatchView.Visibility = Visibility.Visible;
            }
            else
            {
                BatchView.Visibility = Visibility.Collapsed;
            }
        }
    }
}
