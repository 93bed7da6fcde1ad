/*
 * Builds a runnable list of all functional tests in a project, one test view model per
 * functional-test file, ordered by tree path and grouped by `FunctionalTestPath` for display. Each
 * test and its request model get an `AppliesTo` key made of the file name plus a GUID that is
 * fixed for this list instance. That key is how bus messages are matched back to this list.
 * Commands run every test, run or open the selected one, or write a report. A bus subscription
 * turns completed calls into a pass/fail/not-started tally in `TestStatusMessage`.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using System.Windows.Data;
using BraviNo.Rest.Core;
using System.ComponentModel;
using BraviNo.Rest.Entities.Reporting;
using BraviNo.Rest.Entities.TestCase;
using System.Reactive.Linq;

namespace BraviNo.Rest.ViewModels {

	public class AllFunctionalTestsViewModel : ReactiveValidatedObject {

		/// <summary>
		/// Fixed per list instance, so two lists built over the same files get different
		/// `AppliesTo` keys and each reacts only to its own tests' calls.
		/// </summary>
		private String instanceId = Guid.NewGuid().ToString();

		/// <summary>
		/// Disposing this subscription stops the tally from updating.
		/// </summary>
		internal IDisposable testStatusListener;

		public AllFunctionalTestsViewModel(ProjectViewModel projectModel) {
			// Only functional-test files are kept, and they are sorted by `TreePath` so the flat
			// list follows the project tree order.
			this.FunctionalTestModels = projectModel.GetProjectFiles()
				.Where(fileModel => fileModel.TestFile.Type == TestFileType.FunctionalTest)
				.OrderBy(path => path.TreePath)
				.Select(fileModel => {
					// Example: file "Login" gives "Login_AllFunctionalTestsViewModel_" followed by
					// this instance's GUID. The bus filter and the tally both compare against this
					// exact string.
					var appliesTo = fileModel.TestFile.FileName + "_AllFunctionalTestsViewModel_" + instanceId;
					var funcTest = new FunctionalTestViewModel() { 
						AppliesTo = appliesTo
					};

					funcTest.HttpReqViewModel = new HttpRequestViewModel() {
						AppliesTo = appliesTo
					};
					funcTest.HttpReqViewModel.IsDoingFunctionalTestCase = true;
					funcTest.SetupHttpTestViewModel();
					funcTest.TestFileViewModel = fileModel;
					
					return funcTest;
			 }).ToList();

			// The view wraps the same list object, so grouping reflects the models built above
			// rather than a copy.
			this.GroupedTests = new ListCollectionView(FunctionalTestModels);
			GroupedTests.GroupDescriptions.Add(new PropertyGroupDescription("FunctionalTestPath"));
			
			this.RunAllTestCommand = new ReactiveCommand();
			// The status is cleared first, then each test's start command fires in list order.
			// Results arrive later through the bus subscription, not from these calls.
			this.RunAllTestCommand.Subscribe(_ => {
				this.TestStatusMessage = "";
				foreach (var model in FunctionalTestModels) {
					model.StartTestCommand.Execute(null);
				}
			});

			this.CreateReportCommand = new ReactiveCommand();
			this.CreateReportCommand.Subscribe(_ => {
				CreateReport();
			});

			this.RunSelectedTestCommand = new ReactiveCommand();
			this.RunSelectedTestCommand.Subscribe(_ => {
				// With nothing selected, the command does nothing.
				if (this.SelectedTest != null) {
					SelectedTest.StartTestCommand.Execute(null);
				}
			});

			this.OpenSelectedTestCommand = new ReactiveCommand();
			this.OpenSelectedTestCommand.Subscribe(_ => {
				this.OpenSelectedTest();
			});

			// Only completed calls of this list's tests pass on to Throttle, which keeps the last
			// of each burst in a 500 ms window, so running all tests recomputes the tally once per
			// quiet period, on the UI thread.
			var listenForBookingStatus = RestBus.listen<HttpCallMessage>()
				.Where(msg => msg.CallStatus == HttpCallStatus.Completed && FunctionalTestModels.Any(s => s.AppliesTo == msg.AppliesTo))
				.Throttle(TimeSpan.FromMilliseconds(500)).ObserveOnDispatcher();

			testStatusListener = listenForBookingStatus.Subscribe(msg => {
				this.UpdateTestStatus(msg);
			});

		}

		private void OpenSelectedTest() {
			if (SelectedTest != null) {
				// The file's view model travels as the tab's Tag, and its file name becomes the
				// tab name.
				RestBus.send(new NewTabMessage(typeof(AllFunctionalTestsViewModel).FullName) {
					Type = TabType.FunctionalTestCase,
					Name = SelectedTest.TestFileViewModel.TestFile.FileName,
					Tag = SelectedTest.TestFileViewModel
				});
			}
		}

		private void UpdateTestStatus(HttpCallMessage msg) {

			// This repeats the subscription's filter, so a message whose key no test in this list
			// carries is ignored.
			var count = FunctionalTestModels.Count(s => s.AppliesTo == msg.AppliesTo);

			if (count >= 1 && msg.CallStatus == HttpCallStatus.Completed) {
				int passCount = 0;
				int startedCount = 0;
				int failedCount = 0;

				foreach (var model in FunctionalTestModels) {
					var testCaseStatus = model.TestCaseStatus;

					// Tests that are in progress, stopped or only call-completed are skipped.
					// Passed and failed are counted, and any other status counts as "Not Started".
					// The message is rewritten after each counted test, so the last write holds
					// the totals. If every test is skipped, the previous message stays.
					if (testCaseStatus != TestCaseStatus.CallCompleted && testCaseStatus != TestCaseStatus.InProgress && testCaseStatus != TestCaseStatus.Stopped) {

						if (testCaseStatus == TestCaseStatus.Passed) {
							passCount++;
						} else if (testCaseStatus == TestCaseStatus.Failed) {
							failedCount++;
						} else {
							startedCount++;
						}

						var outMsg = String.Format("Pass: {0}, Failed: {1}, Not Started: {2}", 
							passCount, failedCount, startedCount);

						TestStatusMessage = outMsg;
					} 
				}
			}
		}

		/// <summary>
		/// The message box appears only when the report file path returned by the generator exists
		/// on disk.
		/// </summary>
		private void CreateReport() {
			var generator = new AllTestsReportGenerator(FunctionalTestModels);

			generator.CreateReport();

			var rpt = generator.CreateReportFile();

			if (File.Exists(rpt)) {
				var msgBox = new MessageBoxMessage(typeof(AllFunctionalTestsViewModel).FullName);
				msgBox.Level = Level.Info;
				msgBox.Message = "Report created at " + rpt;
				msgBox.Title = "Test Report for all tests";

				RestBus.send(msgBox);
			} 
		}

		public ReactiveCommand OpenSelectedTestCommand { get; private set; }
		public ReactiveCommand RunAllTestCommand { get; private set; }
		public ReactiveCommand RunSelectedTestCommand { get; private set; }
		public ReactiveCommand CreateReportCommand { get; private set; }

		public ICollectionView GroupedTests { get; private set; }
		public List<FunctionalTestViewModel> FunctionalTestModels { get; private set; }

		public FunctionalTestViewModel SelectedTest { get; set; }

		private String _TestStatusMessage;
		public String TestStatusMessage {
			get { return _TestStatusMessage; }
			set { this.RaiseAndSetIfChanged(x => x.TestStatusMessage, ref _TestStatusMessage, value); }
		}
	}
}
