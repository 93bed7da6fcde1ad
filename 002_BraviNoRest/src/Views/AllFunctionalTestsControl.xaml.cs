using System.Linq;
using BraviNo.Rest.Core;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for AllFunctionalTestsControl.xaml
    /// </summary>
    public partial class AllFunctionalTestsControl : UserControl
    {
        public AllFunctionalTestsViewModel ViewModel { get; private set; }
        private IDisposable viewResultListener;
        public AllFunctionalTestsControl(ProjectViewModel projModel)
        {
            // Setup ViewModel
            this.ViewModel = new AllFunctionalTestsViewModel(projModel);
            this.DataContext = this.ViewModel;

            // Init Control
            this.InitializeComponent();

            // Setup Listeners
            SetupListeners();
            // The control lives in a window of its own, so once that window closes both
            // subscriptions are released.
            Unloaded += (_, __) =>
            {
                viewResultListener.Dispose();
                ViewModel.testStatusListener.Dispose();
            };
        }

        /// <summary>
        /// Each instance subscribes to the bus until it is unloaded. A message is ignored unless its
        /// test case matches a test listed here.
        /// </summary>
        private void SetupListeners()
        {
            // Listen for messages to view the validation results
            viewResultListener = RestBus.listen<ViewTestResultMessage>().Subscribe(msg =>
            {
                if (this.ViewModel.FunctionalTestModels.Count(s => s.AppliesTo == msg.TestCase) < 1)
                    return;

                // The message must carry a FunctionalTestViewModel, or funcVm is null and the next
                // line throws.
                var funcVm = msg.FunctionalTestViewModel as FunctionalTestViewModel;

                var diffs = funcVm.ResponseDiff;
                var report = funcVm.ValidationResult;
                var errs = 0;

                // A missing report counts as zero errors, and any status other than "Pass" counts
                // as an error.
                if(report != null)
                    errs = report.ValidationRules.Count(d => d.Status != "Pass");

                // Only sections not marked Unchanged count as diffs. A null diff list gives 0.
                var numDiffs = diffs == null ? 0 : diffs.Count(f => f.Status != GitSharp.Diff.SectionStatus.Unchanged);
                var msgStr = string.Format("Found {0} diff(s) and {1} validation errors", numDiffs, errs);
                
                var vTestView = new ViewTestResultUserControl(msg.TestCase, funcVm, msgStr);
                var win = new BlankWindow("Test Status", "", vTestView);
                win.Width = 900;
                win.Show();
            });
        }

        private void DataGrid_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var test = dataGrid.SelectedItem;
            var selectedTest = test as FunctionalTestViewModel;
            // An empty selection, or an item that is not a FunctionalTestViewModel, sets
            // SelectedTest to null.
            this.ViewModel.SelectedTest = selectedTest;
        }

    }
}
