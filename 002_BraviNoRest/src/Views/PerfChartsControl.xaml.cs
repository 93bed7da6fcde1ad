/*
 * Creates its own PerfChartViewModel, exposes it as a public field and binds it as DataContext
 * before the XAML loads.
 */
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for PerfChartsControl.xaml
    /// </summary>
    public partial class PerfChartsControl : UserControl
    {
        public PerfChartViewModel ViewModel;
        public PerfChartsControl()
        {
            ViewModel = new PerfChartViewModel();
            DataContext = ViewModel;
            InitializeComponent();
        }
    }
}
