/*
 * Hosts a PerfTestCaseViewModel as DataContext. SetFileModel hands it the owning test file's view
 * model, and that link exists only after this call.
 */
using System.Windows.Controls;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for PerfTestCaseControl.xaml
    /// </summary>
    public partial class PerfTestCaseControl : UserControl
    {
        public PerfTestCaseViewModel ViewModel { get; private set; }
        public string TestName { get; set; }
        public PerfTestCaseControl()
        {
            ViewModel = new PerfTestCaseViewModel();
            DataContext = ViewModel;
            InitializeComponent();
        }

        internal void SetFileModel(TestFileViewModel testFileViewModel)
        {
            ViewModel.TestFileViewModel = testFileViewModel;
        }
    }
}
