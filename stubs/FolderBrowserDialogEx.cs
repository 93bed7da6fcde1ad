// Stand-in for Ionic's FolderBrowserDialogEx, which no registry serves: the members the new-project
// window sets, on top of the Windows Forms folder browser. The stock dialog has no edit box, so
// ShowEditBox and ShowFullPathInEditBox are kept for the caller and change nothing.
using System;
using System.Windows.Forms;

namespace Ionic.Utils
{
    public class FolderBrowserDialogEx
    {
        public string Description { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowEditBox { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public string SelectedPath { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Description, ShowNewFolderButton = ShowNewFolderButton, RootFolder = RootFolder, SelectedPath = SelectedPath ?? "" })
            {
                var result = dialog.ShowDialog();
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
