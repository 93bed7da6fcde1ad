using System.IO;
using ReactiveUI;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// Moves a test file into the folder picked in the project tree, on disk and in the project.
    /// </summary>
    public class MoveToFolderViewModel : ReactiveObject
    {
        private string src = typeof(MoveToFolderViewModel).FullName;

        public TestFileViewModel FileToMove { get; set; }

        public ReactiveCollection<ProjectViewModel> ProjectViewModels { get; private set; }

        public TestFolderViewModel TargetFolderModel { get; set; }

        public MoveToFolderViewModel()
        {
            ProjectViewModels = new ReactiveCollection<ProjectViewModel>();
        }

        /// <summary>
        /// Nothing moves when no folder, or the file's own folder, is picked. The project is saved
        /// through ProjectTreeModifiedMessage.
        /// </summary>
        public void MoveFile()
        {
            var oldFolder = FileToMove.Parent as TestFolderViewModel;
            if (TargetFolderModel == null || oldFolder == null || oldFolder == TargetFolderModel)
            {
                return;
            }
            var moved = new TestFileViewModel(FileToMove.TestFile, TargetFolderModel, true);
            File.Move(FileToMove.TreePath, moved.TreePath);
            // An open tab of the moved test is closed as for a deleted one, so nothing saves to the old path.
            Entities.ActiveViewModels.Instance.OpenFunctionalTests.RemoveAll(t => t.HasTestFile && t.TestFileViewModel.TreePath == FileToMove.TreePath);
            RestBus.send(new ProjectItemDeletedMessage(src) { IsFile = true, Model = FileToMove });
            oldFolder.Children.Remove(FileToMove);
            oldFolder.TestFolder.TestItems.Remove(FileToMove.TestFile);
            TargetFolderModel.TryRemoveDummyChild();
            TargetFolderModel.AddFile(moved);
            RestBus.send(new ProjectTreeModifiedMessage(src));
        }
    }
}
