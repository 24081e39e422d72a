/*
 * Code-behind for the multiple-choice answers control; it only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ResponseSystem.Controls
{
    /// <summary>
    /// Interaction logic for MultipleChoiceAnswers.xaml
    /// </summary>
    public partial class MultipleChoiceAnswers : UserControl
    {

        public MultipleChoiceAnswers()
        {
            InitializeComponent();
        }
    }
}
