using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;

using MahApps.Metro.Controls;

using Ionic.Utils;


namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for NewProjectWindow.xaml
    /// </summary>
    public partial class NewProjectWindow : MetroWindow
    {
        /// <summary>
        /// Set after a double-click toggles the maximized state, so the mouse-move that follows the
        /// same click does not start a drag-restore.
        /// </summary>
        private bool ignoreNextMouseMove;

        public string ProjectPath
        {
            get { return PathTextBox.Text; }
        }

        public string ProjectName
        {
            get { return NameTextBox.Text; }
        }

        public bool IsOpeningProject
        {
            // IsChecked is a nullable bool, and .Value throws if it is null; Loaded sets it to
            // true, so it holds a value after load.
            get { return OpenProjectRadioButton.IsChecked.Value; }
        }

        public NewProjectWindow()
        {
            InitializeComponent();
            NameTextBox.Text = "MyTestProject.rproj";

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Closing += new CancelEventHandler(NewProjectWindow_Closing);
            Loaded += new RoutedEventHandler(NewProjectWindow_Loaded);
        }

        void NewProjectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OpenProjectRadioButton.IsChecked = true;
            // Hidden grids still take layout space, so both panels overlap in one cell and only
            // visibility decides which shows. The Checked handler guards against null grids
            // because XAML can raise it before both are created.
            OpenProjectRadioButton_Checked(null, null);
        }

        private void NewProjectWindow_Closing(object sender, CancelEventArgs e)
        {
            // When opening an existing file, name and path are split out of the chosen file path
            // on close, so callers read ProjectName and ProjectPath the same way in both modes.
            // For example, C:\p\A.rproj gives name A.rproj and path C:\p.
            if (IsOpeningProject && !String.IsNullOrWhiteSpace(ProjectFileTextBox.Text))
            {
                NameTextBox.Text = Path.GetFileName(ProjectFileTextBox.Text);
                PathTextBox.Text = Path.GetDirectoryName(ProjectFileTextBox.Text);
            }
        }

        #region Window Move/Resize/Maximize

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed) return;
            if (e.RightButton == MouseButtonState.Pressed) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;
            // When maximized, a single click is left to MouseMoveWindow, which restores the window
            // before dragging, because DragMove does not move a maximized window.
            if ((WindowState == WindowState.Maximized) && (e.ClickCount != 2)) return;

            if (e.ClickCount == 2)
            {
                WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
                ignoreNextMouseMove = true;
                return;
            }

            this.DragMove();
        }

        private void MouseMoveWindow(object sender, MouseEventArgs e)
        {
            if (this.ignoreNextMouseMove)
            {
                this.ignoreNextMouseMove = false;
                return;
            }

            if (this.WindowState != WindowState.Maximized) return;
            if (e.MiddleButton == MouseButtonState.Pressed) return;
            if (e.RightButton == MouseButtonState.Pressed) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;
            // Drag-restore starts only from the header, so clicks on the input fields of a
            // maximized window do not restore it.
            if (!header.IsMouseOver) return;

            // Gets the X position of the mouse on the screen.
            double mouseX = this.PointToScreen(Mouse.GetPosition(this)).X;
            // Gets the full width of the window before it was maximized.
            double restoreWidth = this.RestoreBounds.Width;
            // Calculates the left X position of the window should be after restoring the window.
            double offsetX = mouseX - restoreWidth / 2;
            // Adjusts the left X position to compensate if the window will be off-screen to the left after restoring.
            if (offsetX < 0)
                offsetX = 0;

            // Gets the right X position of the window after restoring the window.
            double rightX = offsetX + restoreWidth;
            // The window is clamped to the virtual screen width across all monitors, not the
            // primary monitor alone. For example, with a width of 3840 and a restore width of 600,
            // a mouse at X 3700 gives a left edge of 3240.
            double primaryScreenWidth = System.Windows.SystemParameters.VirtualScreenWidth;
            // Adjusts the left X position to compensate if the window will be off-screen to the right after restoring.
            if (rightX > primaryScreenWidth)
                offsetX = primaryScreenWidth - restoreWidth;

            // Moves the window to the top of the screen.
            this.Top = 0;
            // Moves the window to the restored offset location of the window.
            this.Left = offsetX;
            // Restores the window to the previous state.
            this.WindowState = WindowState.Normal;
            // Give the user the illusion that he is actually performing the drag-restore action by calling DragMove after the window has already been restored.
            this.DragMove();
        }

        private void ShellViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (header.IsMouseOver)
            {
                ToggleMaximized();
            }
            // Marked handled even outside the header, so a double-click in the body never reaches
            // other handlers.
            e.Handled = true;
        }

        private void ToggleMaximized()
        {
            this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        #endregion

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and raises Closing, which copies the file
            // path apart; this only works when the window was shown with ShowDialog.
            DialogResult = false;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BrowsePathButton_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialogEx fbd = new FolderBrowserDialogEx { Description = "Please select a folder where the project willbe saved",
                ShowNewFolderButton = true, ShowEditBox = true, SelectedPath = "", ShowFullPathInEditBox = false };
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            System.Windows.Forms.DialogResult dr = fbd.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                PathTextBox.Text = fbd.SelectedPath;
            }
        }

        private void OpenProjectRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OpenProjectGrid != null) OpenProjectGrid.Visibility = Visibility.Visible;
            if (NewProjectGrid != null) NewProjectGrid.Visibility = Visibility.Hidden;
        }

        private void OpenProjectRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            OpenProjectGrid.Visibility = Visibility.Hidden;
            NewProjectGrid.Visibility = Visibility.Visible;
        }

        private void OpenProjectButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.Filter = "REST Project file (*.rproj)|*.rproj"; // Filter files by extension

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                FileInfo fi = new FileInfo(dlg.FileName);
                // Missing or empty files are ignored silently, so the text box keeps its previous
                // value.
                if (fi.Exists && fi.Length > 0)
                {
                    ProjectFileTextBox.Text = dlg.FileName;
                }
            }
        }

    }
}
