/*
 * Edits the authentication settings for the target named by appliesTo: anonymous, basic or
 * Windows. The radio buttons and the password box write straight into the view model, because a
 * PasswordBox's Password is not a bindable property. The control also listens on RestBus for
 * account selections from the same target and copies the password into the box when basic auth is
 * not in use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for WindowsAuthControl.xaml
    /// </summary>
    public partial class WindowsAuthControl : UserControl
    {
        public WindowsAuthViewModel ViewModel { get; set; }

        private string _appliesTo;

        public WindowsAuthControl(string appliesTo, Uri uri)
        {
            ViewModel = new WindowsAuthViewModel(appliesTo, uri);
            this.DataContext = ViewModel;

            InitializeComponent();

            // Filtering on Source equal to appliesTo lets several controls for different targets
            // run side by side without picking up each other's selections.
            RestBus.listen<UserAccountSelectedMessage>().Subscribe(msg =>
            {
                if (msg.Source == appliesTo)
                {
                    if (!msg.IsUsingBasicAuthentication)
                    {
                        this.PasswordTextBox.Password = msg.Password;
                    }
                }
            });
        }

        private void DeleteItemButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each row's button inherits the row item as its DataContext, so that item is the one
            // the view model deletes.
            var btn = (Button)sender;
            var dc = btn.DataContext;
            ViewModel.DeleteUser(dc);
        }

        private void BasicAuthRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked.
            ViewModel.IsUsingBasicAuthentication = this.BasicAuthRadioButton.IsChecked ?? false;
        }

        private void AnonRadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            ViewModel.IsUsingBasicAuthentication = false;
        }

        private void WinAuthRadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            // Choosing Windows auth clears the basic flag and sets the Windows flag, while the
            // anonymous handler above only clears the basic flag.
            ViewModel.IsUsingBasicAuthentication = false;
            ViewModel.IsUsingWindowsAuthentication = true;
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = PasswordTextBox.Password;
        }
    }
}
