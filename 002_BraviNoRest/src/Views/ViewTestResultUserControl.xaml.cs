/*
 * Shows the result of one test run and the diff between actual and expected responses. The
 * three-argument constructor passes the functional test model to the view model and to the diff
 * tab. The export handler gives the same model to a report generator and, if the report file
 * exists, posts an info message box through RestBus. The one-argument constructor builds a view
 * model with no functional model.
 */
using GitSharp.Demo;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Core;
using BraviNo.Rest.Entities.Reporting;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for ViewTestResultUserControl.xaml
    /// </summary>
    public partial class ViewTestResultUserControl : UserControl
    {
        public string TestCase { get; private set; }

        private FunctionalTestViewModel FuncModel { get; set; }

        public ViewTestResultViewModel ViewModel { get; private set; }

        public ViewTestResultUserControl(string testCase)
        {
            // With no functional model, BindDiff is not called and FuncModel stays unset.
            ViewModel = new ViewTestResultViewModel(null);
            TestCase = testCase;

            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public ViewTestResultUserControl(string testCase, FunctionalTestViewModel fModel, string overallStat)
        {
            FuncModel = fModel;
            ViewModel = new ViewTestResultViewModel(fModel);
            ViewModel.OverallStatus = overallStat;
            this.DataContext = ViewModel;

            this.TestCase = testCase;

            InitializeComponent();

            // BindDiff runs after InitializeComponent because it uses the tab and diff view that
            // the XAML creates.
            BindDiff();
        }

        private void BindDiff()
        {
            // A null diff leaves the tab as the XAML defines it.
            if (FuncModel.ResponseDiff != null)
            {
                // Counts the sections that are not Unchanged. For example, a diff of three
                // Unchanged sections counts zero, so the label replaces the tab content.
                if (FuncModel.ResponseDiff.Count(d => d.Status != GitSharp.Diff.SectionStatus.Unchanged) == 0)
                {
                    // There are no differences.
                    var label = new System.Windows.Controls.Label { Content = "No diffs to display. The responses match exactly." };
                    this.tabItemActualVsExpected.Content = label;
                }
                else
                {
                    this.diffView.Init(FuncModel.ResponseDiff);
                }
            }
        }

        private void ExportToReportTestButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            var reportGenerator = new FunctionalTestReportGenerator(FuncModel);
            reportGenerator.PrepareReport();
            var reportFile = reportGenerator.CreateReportFile();

            // The message is sent only if a file exists at the returned path; otherwise the export
            // ends with no feedback.
            if (System.IO.File.Exists(reportFile))
            {
                var msg = new MessageBoxMessage(typeof(PerfTestControl).FullName) { 
                    Level = Level.Info, Message = "Report created at " + reportFile, Title = "Functional Test Report" };
                RestBus.send(msg);
            }
        }
    }
}
