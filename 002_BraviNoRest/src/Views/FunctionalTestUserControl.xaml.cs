/*
 * Hosts the editor tab for one functional test. It builds a FunctionalTestViewModel, hands it the
 * view model of the embedded request control, and installs code folding on the actual and expected
 * response editors. While the control is loaded, it listens on RestBus for ViewTestResultMessage
 * and opens a status window for results whose TestCase matches this test's AppliesTo. It drops
 * those subscriptions on unload and makes them again on the next load. Two BlankWindow instances
 * are created once and reused: one pops out the actual response, and the other is a modal editor
 * whose accepted rules replace FunctionalTest.Validations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.ViewModels;
using System.Windows.Input;
using BraviNo.Rest.Messaging;
using GitSharp;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Core.Logic.TestCase;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using ICSharpCode.AvalonEdit.Folding;
using System.Windows.Threading;

namespace BraviNo.Rest.Views
{
    public partial class FunctionalTestUserControl : UserControl
    {
        private string _testName;

        /// <summary>
        /// Reusable pop-out for the actual response; SetupHTTPResponsePopup turns its close into a
        /// hide, so this one instance can be shown any number of times.
        /// </summary>
        private BlankWindow win = new BlankWindow();
        /// <summary>
        /// Reusable modal window for editing validations; its content is replaced with a new
        /// FunctionalTestValidationUserControl on each click of the validations button.
        /// </summary>
        private BlankWindow winValidations = new BlankWindow();

        /// <summary>
        /// Installed once on each editor's TextArea in the constructor, then passed to the folding
        /// strategies on every timer tick.
        /// </summary>
        FoldingManager foldingManagerActual;
        FoldingManager foldingManagerExpected;
        /// <summary>
        /// Subscriptions made by SetupListeners; an empty list means none are active, which the
        /// Loaded handler uses to avoid subscribing twice.
        /// </summary>
        List<IDisposable> subs;

        public FunctionalTestUserControl()
        {
            // The view model becomes the DataContext before InitializeComponent, and every later
            // line that touches editorActualResult2, httpReqControl or the expanders must follow
            // InitializeComponent, because that call creates those named elements.
            ViewModel = new FunctionalTestViewModel();
            DataContext = ViewModel;
            InitializeComponent();

            foldingManagerActual = FoldingManager.Install(editorActualResult2.TextArea);
            foldingManagerExpected = FoldingManager.Install(editorExpectedResult2.TextArea);

            // Foldings are refreshed by polling every 2 seconds rather than on each text change;
            // the timer stops while the control is unloaded and starts again when it is loaded.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (_, __) =>
            {
                // Each folding strategy is optional, and a null one leaves that editor without
                // folds. Blank documents are skipped, and any exception from UpdateFoldings is
                // only logged as a warning, so one bad document never stops the timer.
                if (ViewModel.ActualResponseFoldingStrategy != null)
                {
                    try
                    {
                        if(!string.IsNullOrWhiteSpace(editorActualResult2.Document.Text))
                        {
                            ViewModel.ActualResponseFoldingStrategy.UpdateFoldings(foldingManagerActual, editorActualResult2.Document);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.uiLog.Warning(e.ToString());
                    }
                }
                if (ViewModel.ExpectedResponseFoldingStrategy != null)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(editorExpectedResult2.Document.Text))
                        {
                            ViewModel.ExpectedResponseFoldingStrategy.UpdateFoldings(foldingManagerExpected, editorExpectedResult2.Document);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.uiLog.Warning(e.ToString());
                    }
                }
            };
            dispatcherTimer.Interval = TimeSpan.FromSeconds(2d);
            dispatcherTimer.Start();
            Loaded += (_, __) => dispatcherTimer.Start();
            Unloaded += (_, __) => dispatcherTimer.Stop();

            // The test uses the request control's own view model instance rather than a new one,
            // and the flag marks that instance as part of a functional test.
            ViewModel.HttpReqViewModel = httpReqControl.ViewModel;
            ViewModel.HttpReqViewModel.IsDoingFunctionalTestCase = true;
            // A test from the start screen keeps an AppliesTo of its own, as each quick tab does;
            // the TestFileViewModel constructor replaces it with the file's TreePath.
            ViewModel.HttpReqViewModel.AppliesTo = Guid.NewGuid().ToString();

            // Runs here with the generated AppliesTo; the file constructor calls it again once
            // AppliesTo has become the TreePath.
            ViewModel.SetupHttpTestViewModel();

            subs = new List<IDisposable>();

            // Loaded can fire more than once in WPF, so the Count check stops a second
            // subscription being added while the first is still active.
            Loaded += (sender, arg) =>
            {
                if(subs.Count == 0)
                {
                    SetupListeners();
                }
            };

            // Disposing and clearing the list lets the next Loaded find it empty and subscribe
            // again.
            Unloaded += (sender, arg) =>
            {
                foreach(var sub in subs)
                {
                    sub?.Dispose();
                }
                subs.Clear();
            };

            SetupHTTPResponsePopup();
            SetupValdiationsWindow();

            // Registered on every construction; closing the tab removes it again
            // (TabItemDataContext.CloseTabCommand).
            Entities.ActiveViewModels.Instance.OpenFunctionalTests.Add(ViewModel);

            // All eight Expanded and Collapsed events share one handler, which reads IsExpanded
            // itself to tell them apart.
            ExpanderActualBody.Expanded += ExpanderProject_Expanded;
            ExpanderActualHeader.Expanded += ExpanderProject_Expanded;
            ExpanderExpectedBody.Expanded += ExpanderProject_Expanded;
            ExpanderExpectedHeader.Expanded += ExpanderProject_Expanded;

            ExpanderActualBody.Collapsed += ExpanderProject_Expanded;
            ExpanderActualHeader.Collapsed += ExpanderProject_Expanded;
            ExpanderExpectedBody.Collapsed += ExpanderProject_Expanded;
            ExpanderExpectedHeader.Collapsed += ExpanderProject_Expanded;
        }

        public string AppliesTo { get; set; }

        /// <summary>
        /// Runs the parameterless constructor first. SetFileModel must come before the next line,
        /// because that line reads ViewModel.TestFileViewModel.TreePath; SetupHttpTestViewModel
        /// then runs again so it sees the new AppliesTo.
        /// </summary>
        public FunctionalTestUserControl(TestFileViewModel testFileViewModel)
            : this()
        {
            SetFileModel(testFileViewModel);

            ViewModel.HttpReqViewModel.AppliesTo = ViewModel.TestFileViewModel.TreePath;
            ViewModel.SetupHttpTestViewModel();
        }

        public string TestName
        {
            get { return _testName; }
            set { _testName = value; }
        }

        public FunctionalTestViewModel ViewModel { get; set; }

        internal void SetFileModel(TestFileViewModel testFileViewModel)
        {
            ViewModel.TestFileViewModel = testFileViewModel;
        }

        private void ActualHeader_TextChanged(object sender, EventArgs e)
        {
            // Raises a change notification so anything bound to ActualResponseHeaderText reads it
            // again after the header editor's text changes.
            ViewModel.RaisePropertyChanged("ActualResponseHeaderText");
        }

        /// <summary>
        /// Finds the nearest Grid ancestor and sizes the expander's row: 50* when expanded, Auto
        /// when collapsed, so a collapsed expander takes only its header height. With two expanded
        /// rows at 50* each, the free space splits evenly; collapsing one gives all the star space
        /// to the other. A row index outside the grid's RowDefinitions changes nothing.
        /// </summary>
        private void ExpanderProject_Expanded(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            var parent = WPFHelper.FindAncestor<Grid>(expander);

            int r = Grid.GetRow(expander);

            if (parent.RowDefinitions.Count > r && r >= 0)
            {
                parent.RowDefinitions[r].Height = expander.IsExpanded ? new GridLength(50, GridUnitType.Star) : GridLength.Auto;
            }
        }

        private void ExpectedHeader_TextChanged(object sender, EventArgs e)
        {
            ViewModel.RaisePropertyChanged("ExpectedResponseHeaderText");
        }

        private void PopOutButton2_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Each click builds a new HttpResponseControl over the test's current response view
            // model, and ShowPopOut swaps it into the shared window in place of the previous one.
            var response = new HttpResponseControl(ViewModel.HttpTestViewModel.HttpResponseViewModel);
            win.Title = "Test Case Actual Response";
            win.WindowSubTitle.Content = "Actual response for test " + AppliesTo;
            ShowPopOut(response);
        }

        private void SetupHTTPResponsePopup()
        {
            win.WindowTitle.Content = "Response";
            win.okCancelPanel.Visibility = Visibility.Hidden;
            win.Closing += (_, arg) =>
            {
                // Cancelling the close keeps the window object alive for the next pop-out.
                arg.Cancel = true;
                win.Hide();
            };
        }

        private void SetupListeners()
        {
            subs.Add(RestBus.listen<ViewTestResultMessage>().Subscribe(msg =>
            {
                // Every loaded test control receives each message, so only the one whose AppliesTo
                // equals msg.TestCase reacts.
                if(msg.TestCase ==ViewModel.AppliesTo)
                {
                    var vm = (FunctionalTestViewModel)msg.FunctionalTestViewModel;

                    var diff = vm.ResponseDiff;
                    var valresult = vm.ValidationResult;
                    int valErrCount = 0;

                    if (valresult != null)
                    {
                        // Counts rules whose Status is anything other than "Pass", and diff
                        // sections that are not Unchanged. For example, rules Pass, Fail, Fail and
                        // one changed section out of four give "Found 1 diff(s) and 2 validation
                        // errors"; a null diff or null result counts as 0.
                        valErrCount = valresult.ValidationRules.Count(d => d.Status != "Pass");
                    }

                    int diffCount = diff == null ? 0 : diff.Count(f => f.Status != Diff.SectionStatus.Unchanged);

                    string statusText = $"Found {diffCount} diff(s) and {valErrCount} validation errors";

                    var v = new ViewTestResultUserControl(msg.TestCase, vm, statusText);
                    // Each matching message opens a new window, which is not reused.
                    var bw = new BlankWindow("Test Status", "", v);
                    bw.Width = 900;
                    bw.Show();
                }
            }));
        }

        private void SetupValdiationsWindow()
        {
            winValidations.Owner = Application.Current.MainWindow;
            winValidations.WindowTitle.Content = "Edit Validations";
            winValidations.ShowOKCancel();
            winValidations.WindowSubTitle.Content = "Press Ctrl to select multiple nodes --> Click Skip|Regex|Constant";

            winValidations.Closing += (_, arg) =>
            {
                // The close is cancelled and the window hidden, so it can be shown again. The rules
                // are copied back only when OK set DialogResult to true; Cancel and the close
                // button keep the old ones. The list is refilled in place, so its holders see them.
                arg.Cancel = true;
                if (winValidations.DialogResult == true && winValidations.ContentGrid.Children.Count > 0)
                {
                    var fTUC = winValidations.ContentGrid.Children[0] as FunctionalTestValidationUserControl;
                    ViewModel.FunctionalTest.Validations.Clear();
                    ViewModel.FunctionalTest.Validations.AddRange(fTUC.ViewModel.TestValidations);
                }
                winValidations.Hide();
            };
        }

        private void ShowPopOut(HttpResponseControl httpRespControl)
        {
            win.ContentGrid.Children.Clear();
            win.ContentGrid.Children.Add(httpRespControl);

            win.Owner = Application.Current.MainWindow;
            win.Show();
        }

        private void ShowValidationsButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // The constructor copies each existing rule, so edits made in the dialog do not touch
            // FunctionalTest.Validations until they are accepted.
            var c = new FunctionalTestValidationUserControl(ViewModel.FunctionalTest.Validations);

            XmlDocument expectedDoc = null;

            // An expected document is built only when the expected body is not blank. Header and
            // body are joined with HttpRespSeparator and passed through TestCaseResponse.parseRaw
            // before loading. A parse failure posts an error message on RestBus and returns before
            // the dialog opens. A blank body leaves expectedDoc null, which turns off matching
            // with the expected response in the dialog.
            if (string.IsNullOrWhiteSpace(ViewModel.ExpectedResponseBody.Text) == false)
            {
                expectedDoc = new XmlDocument();
                try
                {
                    string body = ViewModel.ExpectedResponseHeader.Text + FunctionalTestViewModel.HttpRespSeparator + ViewModel.ExpectedResponseBody.Text;
                    expectedDoc.LoadXml(TestCaseResponse.parseRaw(body));
                }
                catch (Exception ex)
                {
                    var msg = new MessageBoxMessage(typeof(FunctionalTestUserControl).FullName);
                    msg.Level = Level.Error;
                    msg.Message = "Unable to create validation rules. " + ex.Message;
                    msg.Title = "Invalid Expected Response";
                    RestBus.send(msg);
                    return;
                }
            }

            c.LoadResponseXml(ViewModel.GetActualResponseXml(), expectedDoc);

            winValidations.ContentGrid.Children.Clear();
            winValidations.ContentGrid.Children.Add(c);
            // Blocks until the window's Closing handler hides it; a true result replaces the
            // test's rules with the dialog's rules.
            var showResult = winValidations.ShowDialog();

            if (showResult.HasValue == true && showResult.Value == true)
            {

                ViewModel.FunctionalTest.Validations.Clear();
                ViewModel.FunctionalTest.Validations.AddRange(c.ViewModel.TestValidations);
            }
        }
    }
}
