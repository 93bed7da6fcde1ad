/*
 * Lets the user choose a destination folder for one test file. The view model holds the file to
 * move and a single project as the tree's root, and each tree selection updates TargetFolderModel.
 */
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

using DataAccess = BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for MoveToFolderUserControl.xaml
    /// </summary>
    public partial class MoveToFolderUserControl : UserControl
    {
        #region Properties

        public MoveToFolderViewModel ViewModel { get; private set; }

        #endregion

        #region Constructors

        public MoveToFolderUserControl(ProjectViewModel projectModel, TestFileViewModel fileModel)
        {
            ViewModel = new MoveToFolderViewModel();
            ViewModel.FileToMove = fileModel;
            ViewModel.ProjectViewModels.Add(projectModel);
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        private void ProjectTree_SelectedItemChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The "as" cast turns any selected node that is not a TestFolderViewModel into null,
            // clearing the target.
            this.ViewModel.TargetFolderModel = this.ProjectTree.SelectedItem as TestFolderViewModel;
        }

        #endregion

    }
}
