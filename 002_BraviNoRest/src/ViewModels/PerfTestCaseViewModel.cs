/*
 * Ties a saved load test to its file through two commands. Run sends a NewTabMessage on RestBus
 * asking for a load-test tab named after the file, and Save calls the file view model's Save.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// A saved load test of the project: Run opens it in a load-test tab, Save writes its file.
    /// </summary>
    public class PerfTestCaseViewModel : ReactiveValidatedObject
    {
        public PerfTestCaseViewModel()
        {
            RunTestCommand = new ReactiveCommand();
            // TestFileViewModel is read only when a command fires, not at construction, so it must
            // be set before Run or Save is invoked.
            RunTestCommand.Subscribe(_ => RestBus.send(new NewTabMessage(typeof(PerfTestCaseViewModel).FullName)
            {
                Type = TabType.PerfTest,
                Name = TestFileViewModel.TestFile.FileName,
                Tag = "PerfTest"
            }));
            SaveTestCommand = new ReactiveCommand();
            SaveTestCommand.Subscribe(_ => TestFileViewModel.Save());
        }

        public TestFileViewModel TestFileViewModel { get; set; }
        public ReactiveCommand RunTestCommand { get; private set; }
        public ReactiveCommand SaveTestCommand { get; private set; }
    }
}
