/*
 * WPF control that loads its XAML layout and binds it to a view model passed in by its owner.
 */
using System.Windows;
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    public partial class QueryParamsControl : UserControl
    {
        public QueryParamsControl()
        {
            InitializeComponent();
        }

        public QueryParamsViewModel ViewModel
        {
            // The view model becomes the DataContext for the XAML bindings; the property has no
            // getter.
            set { DataContext = value; }
        }

    }
}
