/*
 * Shows a project's folders and test files in a tree bound to a ProjectExplorerViewModel, and
 * turns tree, keyboard, menu and button input into view-model calls and RestBus messages. Bus
 * messages for new and existing projects open dialogs and load or create a project file. Each
 * create or load is then announced in a ShowProjectMessage carrying the directory and file name.
 * Selection drives the context menu and the view model's SelectedItem, which the key,
 * double-click, remove and move handlers all read. Removing a file or an empty folder changes the
 * model and saves the project before any other part of the application is told.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Core;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.Views {
    /// <summary>
    /// Interaction logic for ProjectExplorerControl.xaml
    /// </summary>
    public partial class ProjectExplorerControl : UserControl {
        /// <summary>
        /// Sender name for the messages this control puts on the bus when items are removed.
        /// </summary>
        private string src = typeof(ProjectExplorerControl).FullName;
        public ProjectExplorerViewModel ViewModel { get; set; }

        /// <summary>
        /// The view model is created and made the DataContext before InitializeComponent, so the
        /// bindings built from XAML find it at once.
        /// </summary>
        public ProjectExplorerControl() {
            ViewModel = new ProjectExplorerViewModel();
            DataContext = ViewModel;
            InitializeComponent();
            // Process messages
            RestBus.listen<NewProjectMessage>().ObserveOnDispatcher().Subscribe(msg => {
                NewProjectWindow win = new NewProjectWindow();
                // Only an OK result goes on; a cancelled dialog creates, loads and announces
                // nothing.
                if (win.ShowDialog().Value) {
                    if (!win.IsOpeningProject) {
                        ViewModel.CreateProjectFile(win.ProjectPath, win.ProjectName);
                    }
                    else {
                        // Opening an existing project joins the chosen folder and file name into
                        // one full path.
                        ViewModel.LoadProjectFile(Path.Combine(win.ProjectPath, win.ProjectName));
                    }
                    // Both branches announce the same folder and name pair that the dialog
                    // returned.
                    RestBus.send(new ShowProjectMessage("ProjectExplorerControl") { Path = win.ProjectPath, ProjectName = win.ProjectName });
                }
            });
            RestBus.listen<LoadProjectMessage>().Subscribe(msg => {
                LoadProjectFile(msg.ProjectFileFullPath);
            });
        }

        /// <summary>
        /// Asks before replacing an open project. Each load announces the path and name in a
        /// ShowProjectMessage.
        /// </summary>
        private void LoadProjectFile(string projectFileFullPath) {
            // With a project already open, answering No leaves it loaded and sends no message.
            if (ViewModel.IsProjectOpen) {
                if (MessageBox.Show("The current project will be closed and a new one will be opened. Continue?", "Really open a new project", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    ViewModel.LoadProjectFile(projectFileFullPath);
                    RestBus.send(new ShowProjectMessage("ProjectExplorerControl") { Path = Path.GetDirectoryName(projectFileFullPath), ProjectName = Path.GetFileName(projectFileFullPath) });
                }
            }
            else {
                // For "work\api.rproj" the directory is "work" and the name is "api.rproj", the
                // same split the confirmed branch makes inline.
                string path = Path.GetDirectoryName(projectFileFullPath);
                string name = Path.GetFileName(projectFileFullPath);
                ViewModel.LoadProjectFile(projectFileFullPath);
                RestBus.send(new ShowProjectMessage("ProjectExplorerControl") { Path = path, ProjectName = name });
            }
        }

        /// <summary>
        /// SelectedItem still holds the old node here, so it is the old node that leaves rename
        /// mode; the new node is stored only at the end.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (ViewModel.SelectedItem != null) ViewModel.SelectedItem.IsEditable = false;
            ProjectTree.ContextMenu = GetContextMenu(ProjectTree.SelectedItem);
            ViewModel.SelectedItem = (TreeViewItemViewModel)ProjectTree.SelectedItem;
        }

        /// <summary>
        /// Any node that is neither a folder nor a file, null included, gets the project menu.
        /// </summary>
        private ContextMenu GetContextMenu(object p) {
            if (p is TestFolderViewModel) {
                return ProjectTree.Resources["FolderContext"] as ContextMenu;
            }
            else if (p is TestFileViewModel) {
                return ProjectTree.Resources["FileContext"] as ContextMenu;
            }
            else {
                // Project context menu
                return ProjectTree.Resources["ProjectContext"] as ContextMenu;
            }
        }

        /// <summary>
        /// Return opens the selected item when it is not being renamed, and otherwise ends the
        /// rename. Escape cancels a rename. F2 starts one.
        /// </summary>
        private void ProjectTree_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                if (ViewModel.SelectedItem != null && !ViewModel.SelectedItem.IsEditable) {
                    // Reuses the double-click logic; that handler reads only the tree's selection,
                    // so null arguments are enough.
                    ProjectTree_MouseDoubleClick(null, null);
                }
                else {
                    if (ViewModel.SelectedItem != null) ViewModel.SelectedItem.IsEditable = false;
                }
                return;
            }
            else if (e.Key == Key.Escape) {
                // Escape is marked handled only while renaming, restoring the name held before
                // editing began.
                if (ViewModel.SelectedItem != null && ViewModel.SelectedItem.IsEditable) {
                    e.Handled = true;
                    ViewModel.SelectedItem.Name = ViewModel.SelectedItem.PreviousName;
                    ViewModel.SelectedItem.IsEditable = false;
                }
                return;
            }
            else if (e.Key == Key.F2) {
                if (ViewModel.SelectedItem != null) {
                    ViewModel.SelectedItem.IsEditable = true;
                }
            }
        }

        /// <summary>
        /// Opens a tab only for a file node whose path still exists on disk. A name ending in
        /// ".func", such as "login.func", becomes a functional test tab, and any other name becomes
        /// an HTTP test tab.
        /// </summary>
        private void ProjectTree_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (ProjectTree.SelectedItem is TestFileViewModel && File.Exists(((TestFileViewModel)ProjectTree.SelectedItem).TreePath)) {
                // Open this file as a tab if it is not already open
                var fileVM = (ProjectTree.SelectedItem as TestFileViewModel);
                var tabType = (fileVM.TestFile.FileName.EndsWith(".func") ? TabType.FunctionalTestCase : TabType.HttpTestCase);
                RestBus.send(new NewTabMessage(typeof(ProjectExplorerControl).FullName) {
                    Name = fileVM.Name,
                    Type = tabType,
                    Tag = fileVM
                });
            }
        }

        private void OpenProjectButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
            ShowOpenProjectDialog();
        }
        /// <summary>
        /// The confirmation comes before the file dialog, and a No or a cancelled dialog leaves the
        /// current project untouched.
        /// </summary>
        private void ShowOpenProjectDialog() {
            if (MessageBox.Show("The current project will be closed and a new one will be opened. Continue?", "Really open a new project", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                // Configure the open file dialog to filter BraviNo.Rest files
                var dlg = new Microsoft.Win32.OpenFileDialog {
                    Title = "Open BraviNo.Rest *.rest project file",
                    FileName = "",
                    DefaultExt = ".rproj",
                    Filter = "REST Project (*.rproj)|*.rproj"
                };

                // Show open file dialog box
                var result = dlg.ShowDialog();

                // Process open file dialog box results
                if (result == true) {
                    // Load document
                    string filename = dlg.FileName;
                    ViewModel.LoadProjectFile(filename);
                    RestBus.send(new ShowProjectMessage("ProjectExplorerControl") { Path = Path.GetDirectoryName(filename), ProjectName = Path.GetFileName(filename) });
                }
            }
        }

        /// <summary>
        /// Order: delete the file on disk, drop its test from the open functional tests, save the
        /// project, then broadcast the deletion.
        /// </summary>
        private void RemoveMenuItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
            if (ProjectTree.SelectedItem is TestFileViewModel) {
                if (MessageBox.Show("This will permanently delete the test file. Are you sure?", "Permanently delete a test", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    var file = ProjectTree.SelectedItem as TestFileViewModel;
                    file.DeleteFile();
                    // Its open tab closes only on the message below, so its test leaves the saved ones first.
                    Entities.ActiveViewModels.Instance.OpenFunctionalTests.RemoveAll(t => t.HasTestFile && t.TestFileViewModel.TreePath == file.TreePath);
                    ViewModel.SaveProject();
                    // Notify the entire application that the node has been deleted so that if it is open in a tab that tab can be closed.
                    RestBus.send(new ProjectItemDeletedMessage(src) {
                        IsFile = true,
                        Model = file,
                    });
                }
            }
        }

        private void RemoveFolderMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (ProjectTree.SelectedItem is TestFolderViewModel) {
                var folder = ProjectTree.SelectedItem as TestFolderViewModel;
                // Only empty folders can be removed. Nothing is deleted here except the tree node,
                // and no confirmation is asked. The folder's model is counted, since a folder not
                // yet expanded holds only a placeholder child.
                if (folder.TestFolder.TestItems.Count > 0 || folder.TestFolder.FolderItems.Count > 0) {
                    // Cannot DELETE a folder that has children.
                    RestBus.send(new MessageBoxMessage(src) { Level = Level.Error, Message = "Folder is not empty. Please delete its contents first.", Title = "Unable to proceed" });
                    return;
                }
                // The node leaves its parent's children first. The matching model list is chosen
                // by the parent's type, folder or project.
                folder.Parent.Children.Remove(folder);
                // The project model loses the folder too, so the save below does not write it back.
                if (folder.Parent is TestFolderViewModel) {
                    (folder.Parent as TestFolderViewModel).TestFolder.FolderItems.Remove(folder.TestFolder);
                }
                else if (folder.Parent is ProjectViewModel) {
                    (folder.Parent as ProjectViewModel).Project.Folders.Remove(folder.TestFolder);
                }
                // Persists the project without the removed folder.
                ViewModel.SaveProject();
            }
        }

        /// <summary>
        /// The move dialog is rooted at the first project view model, and the file is moved only
        /// when the window returns true.
        /// </summary>
        private void MoveMenuItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
            var file = ViewModel.SelectedItem as TestFileViewModel;
            var userControl = new MoveToFolderUserControl(ViewModel.ProjectViewModels.First(), file);
            var newWindow = new BlankWindow("Move file", "Select the target folder then click OK", userControl, true) {
                Owner = Application.Current.MainWindow,
                Height = 500,
                Width = 400,
            };
            var res = newWindow.ShowDialog();
            if (res.HasValue && res.Value) {
                userControl.ViewModel.MoveFile();
            }
        }

        /// <summary>
        /// Shown without blocking, owned by the main window, so the explorer stays usable while
        /// tests run.
        /// </summary>
        private void RunAllTestsButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
            var allTestsControl = new AllFunctionalTestsControl(ViewModel.ProjectViewModels.First());
            BlankWindow newWindow = new BlankWindow("All Functional Tests", "Execute all tests at once or one-by-one", allTestsControl);
            newWindow.Owner = Application.Current.MainWindow;
            newWindow.Show();
        }
    }
}
