/*
 * Drives the project tree. It holds the open project, turns menu commands into changes in the tree
 * and on disk, and saves the project after most of them. The constructor wires each
 * ReactiveCommand to a private handler and listens on RestBus for ProjectTreeModifiedMessage,
 * which also triggers a save. One project is shown at a time: CreateProjectFile and
 * LoadProjectFile clear ProjectViewModels before adding, and ProjectModel reads the first entry.
 * Creating a test file ends with a NewTabMessage, and GetFolderName both picks a free folder name
 * and creates that directory.
 */
namespace BraviNo.Rest.ViewModels
{
    using ReactiveUI;
    using ReactiveUI.Xaml;
    using System;
    using System.IO;
    using System.Linq;
    using BraviNo.Rest.Core;
    using BraviNo.Rest.Entities;
    using BraviNo.Rest.Messaging;
    using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

    public class ProjectExplorerViewModel : ReactiveValidatedObject
    {        
        public TreeViewItemViewModel SelectedItem { get; set; }

        public ReactiveCommand AddFolderCommand { get; set; }

        public ReactiveCommand NewSubFolderCommand { get; set; }

        public ReactiveCommand RenameFolderCommand { get; set; }

        public ReactiveCommand RenameFileCommand { get; set; }

        public ReactiveCommand NewFuncTestCommand { get; set; }

        public ReactiveCommand NewPerfTestCommand { get; set; }

        public ReactiveCommand SaveProjectCommand { get; set; }

        public ReactiveCommand OpenProjectCommand { get; set; }

        public ReactiveCollection<ProjectViewModel> ProjectViewModels { get; set; }

        /// <summary>
        /// Null while no project is open; the handlers that call SaveProject on it expect a project
        /// to have been created or loaded first.
        /// </summary>
        ProjectViewModel ProjectModel
        {
            get
            {
                return ProjectViewModels.FirstOrDefault();
            }
        }

        public bool IsProjectOpen
        {
            get
            {
                return ProjectModel != null;
            }
        }

        /// <summary>
        /// Full type name, passed as the sender of each message this class sends on RestBus.
        /// </summary>
        private string src = typeof(ProjectExplorerViewModel).FullName;

        public ProjectExplorerViewModel()
        {
            // Create commands
            SaveProjectCommand = new ReactiveCommand();
            SaveProjectCommand.Subscribe(_ => SaveProject());

            NewFuncTestCommand = new ReactiveCommand();
            NewFuncTestCommand.Subscribe(_ => CreateNewFunctionalTest());

            NewPerfTestCommand = new ReactiveCommand();
            NewPerfTestCommand.Subscribe(_ => CreateNewPerfTest());

            AddFolderCommand = new ReactiveCommand();
            AddFolderCommand.Subscribe(_ => AddFolder());

            // The new-or-open project window answers this message.
            OpenProjectCommand = new ReactiveCommand();
            OpenProjectCommand.Subscribe(_ => RestBus.send(new NewProjectMessage(src)));

            NewSubFolderCommand = new ReactiveCommand();
            NewSubFolderCommand.Subscribe(_ => CreateSubFolder());

            RenameFolderCommand = new ReactiveCommand();
            RenameFolderCommand.Subscribe(_ => Rename());

            RenameFileCommand = new ReactiveCommand();
            // Files and folders share one handler, which picks its case from the type of
            // SelectedItem.
            RenameFileCommand.Subscribe(_ => Rename());

            // Initialize the project tree view
            ProjectViewModels = new ReactiveCollection<ProjectViewModel>();

            // Handles TreePathModified from xaml
            RestBus.listen<ProjectTreeModifiedMessage>()
                .Subscribe(_ => { SaveProject(); });
        }

        /// <summary>
        /// Runs each open functional test's save command before writing the project file, so test
        /// contents are saved first.
        /// </summary>
        internal void SaveProject()
        {
            foreach (FunctionalTestViewModel openTest in ActiveViewModels.Instance.OpenFunctionalTests)
            {
                openTest.SaveTestCommand.Execute(null);
            }
            ProjectModel.SaveProject();
        }

        /// <summary>
        /// Does nothing unless a test folder is selected. The new file is taken to be the last
        /// entry of both TestItems and Children, which holds only while AddFile adds at the end.
        /// </summary>
        private void CreateNewPerfTest()
        {
            if (SelectedItem is TestFolderViewModel)
            {
                var selFolder = (TestFolderViewModel)SelectedItem;

                selFolder.AddFile("MyPerfTest.perf");
                
                // Get the last file added
                var item = selFolder.TestFolder.TestItems.Last();
                selFolder.IsExpanded = true;

                // Create view model
                ProjectModel.SaveProject();
                // Here the project is saved before the new node is looked up. The node gets a
                // chart icon, and its tab opens as TabType.HttpTestCase.
                var newFile = selFolder.Children.Last() as TestFileViewModel;
                newFile.SetImage("../Resources/chart-up-color.png", "../Resources/chart-up-color.png");
                newFile.IsSelected = true;

                // Trigger new tab
                RestBus.send(new NewTabMessage(src) { Type = TabType.HttpTestCase, Name = item.FileName, Tag = newFile });
            }
        }

        /// <summary>
        /// Follows the same steps as CreateNewPerfTest with a .func file and
        /// TabType.FunctionalTestCase, but the node keeps its default icon and is selected before
        /// the project is saved.
        /// </summary>
        private void CreateNewFunctionalTest()
        {
            if (SelectedItem is TestFolderViewModel)
            {
                var selFolder = (TestFolderViewModel)SelectedItem;

                selFolder.AddFile("MyFuncTest.func");

                // Get the last file added
                var item = selFolder.TestFolder.TestItems.Last();                
                selFolder.IsExpanded = true;

                // Create view model
                var newFile = selFolder.Children.Last();
                newFile.IsSelected = true;
                ProjectModel.SaveProject();                

                // Trigger new tab
                RestBus.send(new NewTabMessage(src) { Type = TabType.FunctionalTestCase, Name = item.FileName, Tag = newFile });
            }
        }

        /// <summary>
        /// Only switches a selected folder or file node to editable; with a project node selected,
        /// or nothing selected, nothing happens.
        /// </summary>
        private void Rename()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem is TestFolderViewModel)
                {
                    var fldr = (TestFolderViewModel)SelectedItem;
                    fldr.IsSelected = true;
                    fldr.IsEditable = true;
                }
                if (SelectedItem is TestFileViewModel)
                {
                    var fldr = (TestFileViewModel)SelectedItem;
                    fldr.IsSelected = true;
                    fldr.IsEditable = true;
                }
            }
        }

        /// <summary>
        /// A selected folder gets a subfolder and the project is saved. A selected project node
        /// gets a new top-level folder named by GetFolderName, which also creates its directory
        /// under the project path.
        /// </summary>
        private void CreateSubFolder()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem is TestFolderViewModel folderViewModel)
                {
                    folderViewModel.AddSubFolder();
                    folderViewModel.IsExpanded = true;
                    ProjectModel.SaveProject();
                }
                if (SelectedItem is ProjectViewModel projectViewModel)
                {
                    projectViewModel.AddTestFolder(GetFolderName(projectViewModel.ProjectPath), projectViewModel);
                    projectViewModel.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Adds a top-level folder to the open project, whatever is selected.
        /// </summary>
        private void AddFolder()
        {
            if (ProjectModel != null)
            {
                ProjectModel.AddTestFolder(GetFolderName(ProjectModel.ProjectPath), ProjectModel);
                ProjectModel.IsExpanded = true;
                ProjectModel.SaveProject();
            }
        }

        /// <summary>
        /// Also creates the directory on disk. Existing names starting with the default are
        /// counted: none gives "New Test Group", and two give "New Test Group (3)", or the next
        /// free number when that one is taken.
        /// </summary>
        private string GetFolderName(string dir)
        {
            string def = "New Test Group";
            // Only directory names are counted, and any name that starts with the default counts,
            // for example "New Test Group (2)" or "New Test Group Old".
            var num = Directory.GetDirectories(dir).Select(d => Path.GetFileName(d)).Count(d => d.StartsWith(def));
            // A count of zero means the bare default does not exist, because it would itself be
            // counted. So this loop only runs when a numbered name is needed. With folders "New
            // Test Group" and "New Test Group (3)", num is 2; "(3)" is taken, so num becomes 3 and
            // the result is "New Test Group (4)".
            while (num > 0 && Directory.Exists(Path.Combine(dir, string.Format("{0} ({1})", def, num + 1))))
            {
                num++;
            }
            string ret = (num == 0) ? def : string.Format("{0} ({1})",def,num+1);
            // Directory.CreateDirectory does nothing when the path already exists.
            Directory.CreateDirectory(Path.Combine(dir, ret));
            return ret;                      
        }

        #region Project Files

        /// <summary>
        /// Writes the new project file first, then shows it in the tree in place of any project
        /// already open.
        /// </summary>
        internal void CreateProjectFile(string projPath, string projName)
        {
            // The display name drops the extension: a projName of "demo.proj" shows as "Project
            // demo". LoadProjectFile keeps the extension in its display name.
            var newProj = new ProjectViewModel(projName)
            {
                ProjectPath = projPath,
                Name = string.Format("Project {0}", Path.GetFileNameWithoutExtension(projName)),
            };
            newProj.SaveProject();
            ProjectViewModels.Clear();
            ProjectViewModels.Add(newProj);
        }

        /// <summary>
        /// Reads the project through ProjectViewModel.OpenProjectFile, then sets its path and file
        /// name from the file actually opened, so the project points at the folder it was loaded
        /// from.
        /// </summary>
        internal void LoadProjectFile(string projFileFullPath)
        {
            Project project = ProjectViewModel.OpenProjectFile(projFileFullPath);
            project.ProjectPath = Path.GetDirectoryName(projFileFullPath);
            project.FileName = Path.GetFileName(projFileFullPath);
            ProjectViewModel newProj = new ProjectViewModel(project.FileName)
            {
                Project = project,
                Name = string.Format("Project {0}", project.FileName),
            };
            ProjectViewModels.Clear();
            ProjectViewModels.Add(newProj);
            newProj.IsExpanded = true;
            // Cast treats every top-level child as a test folder; a node of any other type throws
            // InvalidCastException.
            foreach (TestFolderViewModel item in newProj.Children.Cast<TestFolderViewModel>())
            {
                ExpandFolderNode(item);
            }
        }

        /// <summary>
        /// Walks the folder subtree depth first and expands every node. Files and folders whose
        /// TreePath is missing on disk are marked with warning images.
        /// </summary>
        private void ExpandFolderNode(TestFolderViewModel m)
        {
            m.IsExpanded = true;
            foreach (var item in m.Children)
            {
                // Highlight missing test files
                if (item is TestFileViewModel)
                {
                    if (!System.IO.File.Exists(item.TreePath))
                    {
                        string image = "../Resources/vs_file_warning.png";
                        (item as TestFileViewModel).SetImage(image, image);
                    }
                    item.TryRemoveDummyChild();
                    (item as TestFileViewModel).IsExpanded = true;
                }
                if (item is TestFolderViewModel)
                {
                    string image = "../Resources/vs_folder_deleted.png";
                    if (!System.IO.Directory.Exists(item.TreePath))
                    {
                        (item as TestFolderViewModel).SetImage(image, image);
                    }
                    // The walk descends whether or not the folder exists, so each file inside a
                    // missing folder is flagged as well.
                    ExpandFolderNode(item as TestFolderViewModel);
                }
            }
        }
        #endregion Project Files
    }
}
