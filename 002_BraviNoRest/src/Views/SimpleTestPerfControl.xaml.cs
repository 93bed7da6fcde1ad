/*
 * Binds a performance test form to a new SimpleTestViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
	/// <summary>
	/// Interaction logic for SimpleTestPerfControl.xaml
	/// </summary>
	public partial class SimpleTestPerfControl : UserControl
	{
        public SimpleTestViewModel ViewModel;

        public SimpleTestPerfControl()
        {
            this.ViewModel = new SimpleTestViewModel();

            // The view model is set before InitializeComponent so that the XAML bindings find it.
            this.DataContext = this.ViewModel;

            InitializeComponent();
        }
    }
}
