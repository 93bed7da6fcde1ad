/*
 * Hosts a distributed test view, using either a new view model built from an empty string and the
 * given callback, or an existing view model passed in. In both cases the view model becomes the
 * DataContext before InitializeComponent runs.
 */
using System.Windows;
using System.Windows.Controls;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Lib.Services;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for DistributedTestControl.xaml
    /// </summary>
    public partial class DistributedTestControl : UserControl
    {
        public DistributedTestViewModel ViewModel { get; private set; }

        public DistributedTestControl(IClientOps callback)
        {
            this.ViewModel = new DistributedTestViewModel("", callback);
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }

        public DistributedTestControl(DistributedTestViewModel vm)
        {
            this.ViewModel = vm;
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }
    }
}
