/*
 * Shows the about box, bound to a new AboutBoxViewModel created for each instance of the control.
 */
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    public partial class AboutUserControl : UserControl
    {
        public AboutUserControl()
        {
            InitializeComponent();
            DataContext = new AboutBoxViewModel();
        }
    }
}
