/*
 * A login user control that puts keyboard focus in the username box on construction and opens
 * clicked links outside the application.
 */
namespace ResponseSystem.Controls
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl
    {
        public Login()
        {
            this.InitializeComponent();
            this.usernameBox.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute URI goes to the shell's default handler. Marking the event
            // handled stops the Hyperlink from also navigating by itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            e.Handled = true;
        }
    }
}
