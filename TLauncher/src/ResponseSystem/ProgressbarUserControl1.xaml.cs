/*
 * Code-behind whose constructor only loads the control's XAML-defined layout and adds no behavior
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ResponseSystem
{
    public partial class ProgressbarUserControl1 : UserControl
    {
        public ProgressbarUserControl1()
        {
            InitializeComponent();
        }
    }
}
