/*
 * Binds a BasicAuthViewModel, built for one source name and URI, to a password box and to the
 * authentication radio buttons. The password is copied into the view model by hand on each change.
 * Account-selected messages from the bus for this same source fill the box back in.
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
    /// Interaction logic for BasicAuthControl.xaml
    /// </summary>
    public partial class BasicAuthControl : UserControl
    {
        private BasicAuthViewModel ViewModel { get; set;  }

        public BasicAuthControl(String appliesTo, Uri uri)
        {
            this.ViewModel = new BasicAuthViewModel(appliesTo, uri);
            this.DataContext = this.ViewModel;

            InitializeComponent();

            // Event subscriptions
            RestBus.listen<UserAccountSelectedMessage>().Subscribe(msg =>
            {
                if(msg.Source == appliesTo && msg.IsUsingBasicAuthentication)
                {
                    this.PasswordTextBox.Password = msg.Password;
                }
            });
        }
        
        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Password = this.PasswordTextBox.Password;
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void DeleteItemButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each row's button carries that row's item as its DataContext, and that item is what
            // the view model is asked to delete.
            var item = ((Button)sender).DataContext;
            this.ViewModel.DeleteUser(item);
        }
        private void BasicAuthRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsUsingBasicAuthentication = this.BasicAuthRadioButton.IsChecked == true;
        }

        private void AnonRadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsUsingBasicAuthentication = false;
        }

        private void WinAuthRadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsUsingBasicAuthentication = false;
        }
    }
}
