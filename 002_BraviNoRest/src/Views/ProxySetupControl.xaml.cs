/*
 * Binds the proxy settings form to a ProxySetupViewModel and sets up the controls that bindings
 * cannot fill on their own.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
	/// <summary>
	/// Interaction logic for ProxySetupControl.xaml
	/// </summary>
	public partial class ProxySetupControl : UserControl
	{
		public ProxySetupViewModel ViewModel { get; private set; }

		public ProxySetupControl()
		{
			this.ViewModel = new ProxySetupViewModel();

			DataContext = ViewModel;
			InitializeComponent();

			// IsChecked is a nullable bool, so a null state on an auto button also gives null on
			// its manual partner; otherwise the two are opposites.
			ManualCredentialsRadioButton.IsChecked = !(AutoCredentialsRadioButton.IsChecked);
			ManualProxyRadioButton.IsChecked = !(AutoProxyRadioButton.IsChecked);

            // PasswordBox.Password is not a dependency property, so it cannot be bound; it is
            // copied in here and written back on each change.
            PasswordTextBox.Password = ViewModel.Password;
		}

		private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			ViewModel.Password = PasswordTextBox.Password;
		}
	}
}
