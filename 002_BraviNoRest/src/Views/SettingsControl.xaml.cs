/*
 * Shows the settings page for one scope, bound to a SettingsViewModel created for that scope.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        private SettingsViewModel ViewModel { get; set; }

        public SettingsControl(string appliesTo)
        {
            ViewModel = new SettingsViewModel(appliesTo);
            // Set before InitializeComponent so the XAML bindings find the view model when they
            // are created.
            DataContext = ViewModel;

            InitializeComponent();
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
