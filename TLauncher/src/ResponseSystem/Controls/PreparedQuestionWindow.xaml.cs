/*
 * Dialog that ends with DialogResult true when the user launches the activity held in the main
 * view model's UserSelectedActivity or launches a blank one, and false on cancel. Each handler
 * reads or writes UserSelectedActivity on the Main view model of a freshly created
 * ViewModelLocator, so the caller can inspect that property once the dialog returns. A
 * double-click on the list counts only when it lands inside a list item and a selection exists.
 * Pressing the left button on the layout root lets the user drag the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Helpers;
using ResponseSystem.ViewModel;

namespace ResponseSystem.Controls
{
    public partial class PreparedQuestionWindow : Window
    {
        /// <summary>
        /// constructor.
        /// </summary>
        public PreparedQuestionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// from Close.
        /// </summary>        
        private void CancelButtonHandler(object sender, RoutedEventArgs args)
        {            
            // DialogResult can only be set on a window opened with ShowDialog. Otherwise WPF
            // throws InvalidOperationException, which the empty catch absorbs, and the window
            // stays open because Close is never reached.
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// from LaunchPreparedActivityButtonHandler.
        /// </summary>        
        private void LaunchPreparedActivityButtonHandler(object sender, RoutedEventArgs args)
        {
            // The launch does nothing while UserSelectedActivity is null, so the button has no
            // effect until something is selected.
            if (new ViewModelLocator().Main.UserSelectedActivity != null)
            {
                try
                {
                    this.DialogResult = true;
                    this.Close();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// From drag.
        /// </summary>        
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // DragMove requires the left mouse button to be down, which holds here because this
            // handler runs on MouseLeftButtonDown.
            this.DragMove();
        }

        /// <summary>
        /// from LaunchBlankActivityButtonHandler.
        /// </summary>        
        private void LaunchBlankActivityButtonHandler(object sender, RoutedEventArgs args)
        {
            // Both launch buttons close with true. Clearing UserSelectedActivity first is the only
            // difference the main view model shows between a blank launch and a prepared one.
            new ViewModelLocator().Main.UserSelectedActivity = null;

            try
            {
                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// from PreparedListbox_MouseDoubleClick.
        /// </summary>        
        private void PreparedListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // item stays null unless UIHelper.FindAncestor returns a ListBoxItem for the clicked
            // element, and the check below ignores double-clicks where none is found.
            ListBoxItem item = UIHelper.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);

            if (new ViewModelLocator().Main.UserSelectedActivity != null && item != null)
            {
                try
                {
                    this.DialogResult = true;
                    this.Close();
                }
                catch
                {
                    return;
                }
            }
        }
    }
}
