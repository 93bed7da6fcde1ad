/*
 * Lists X.509 certificates for the target named by appliesTo, with the view model as DataContext.
 * A row's delete button passes that row's bound item to the view model for removal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Core;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for X509CertificateControl.xaml
    /// </summary>
    public partial class X509CertificateControl : UserControl
    {
        private X509CertViewModel ViewModel { get; set; }

        public X509CertificateControl(string appliesTo)
        {
            ViewModel = new X509CertViewModel(appliesTo);
            this.DataContext = ViewModel;
            
            InitializeComponent();
        }

        private void DeleteItemButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var btn = (Button)sender;
            // The button inherits the list item it sits in as its DataContext.
            var dc = btn.DataContext;
            ViewModel.DeleteCert(dc);
        }
    }
}
