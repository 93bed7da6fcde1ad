/*
 * Builds a cookie editor whose bindings resolve against a view model created from the given URL;
 * the parameterless constructor leaves the control without a data context of its own.
 */
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for CookieEditorControl.xaml
    /// </summary>
    public partial class CookieEditorControl : UserControl
    {
        private CookieEditorViewModel ViewModel { get; set; }

        public CookieEditorControl(string url)
        {
            ViewModel = new CookieEditorViewModel(url);
            // Assigned before InitializeComponent, so the XAML's bindings already find the view
            // model when they are created.
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public CookieEditorControl()
        {
            InitializeComponent();
        }
    }
}
