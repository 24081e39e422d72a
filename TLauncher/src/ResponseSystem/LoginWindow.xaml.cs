/*
 * Code-behind for the login window; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ResponseSystem
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }
    }
}
