/*
 * Thin view over HttpPerfCountersViewModel: it sets the view model as its DataContext, and Start
 * and Stop pass straight through to the view model's Start and Close.
 */
using System.Windows;
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    public partial class HttpPerfCountersView : UserControl
    {
        public HttpPerfCountersView()
        {
            ViewModel = new HttpPerfCountersViewModel();

            DataContext = ViewModel;
            InitializeComponent();
        }

        public void Stop()
        {
            ViewModel.Close();
        }

        public HttpPerfCountersViewModel ViewModel { get; set; }

        internal void Start()
        {
            ViewModel.Start();
        }
    }
}
