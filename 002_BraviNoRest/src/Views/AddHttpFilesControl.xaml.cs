/*
 * Collects pairs of request name and file path, showing each pair as a line in a document
 * paragraph and keeping the same pairs, in the same order, in Files. Pairs come from the
 * constructor's list or from the add button, whose path box the open-file button fills. The clear
 * button empties both the display and the list. A pair is kept only when its name is not blank and
 * its file exists at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    // Inside the namespace, so that it comes before the namespace BraviNo.Rest.Run.
    using Run = System.Windows.Documents.Run;

    /// <summary>
    /// Interaction logic for AddHttpFilesControl.xaml
    /// </summary>
    public partial class AddHttpFilesControl : UserControl
    {
        /// <summary>
        /// Item1 is the request name and Item2 is the file path as given. Files and the paragraph
        /// lines stay in step because each add or clear updates both together.
        /// </summary>
        public List<Tuple<string, string>> Files { get; private set; }

        public AddHttpFilesControl()
        {
            InitializeComponent();
            this.Files = new List<Tuple<string, string>>();
        }

        public AddHttpFilesControl(IEnumerable<Tuple<string, string>> currentFiles) 
            : this()
        {
            foreach (var tup in currentFiles)
            {
                var reqName = tup.Item1;
                var file = new System.IO.FileInfo(tup.Item2);

                if(!String.IsNullOrWhiteSpace(reqName) && file.Exists)
                {
                    // The size is shown in whole kilobytes by integer division, so a 1,500-byte
                    // file reads as 1 KB and any file under 1,024 bytes reads as 0 KB.
                    this.paragraph.Inlines.Add(new Run(String.Format("{0}: {1} : {2} KB\r\n", reqName, file.Name, file.Length / 1024)));                
                    this.Files.Add(Tuple.Create(reqName, tup.Item2));
                }
            }
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var reqName = this.RequestNameText.Text;
            var filePath = this.FilePathText.Text;

            if(!String.IsNullOrWhiteSpace(filePath))
            {
                var file = new System.IO.FileInfo(filePath);

                if (!String.IsNullOrWhiteSpace(reqName) && file.Exists)
                {
                    this.paragraph.Inlines.Add(new Run(String.Format("{0}: {1} : {2} KB\r\n", reqName, file.Name, file.Length / 1024)));

                    // The boxes are emptied only after a successful add, so a rejected entry stays
                    // in place to be corrected.
                    this.RequestNameText.Text = "";
                    this.FilePathText.Text = "";
                    this.Files.Add(Tuple.Create(reqName, filePath));
                }
            }
        }

        private void OpenFile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.Filter = "All Files (*.*)|*.*";
            bool? res = ofd.ShowDialog();
            if (res == true)
            {
                var file = new System.IO.FileInfo(ofd.FileName);
                if(file.Exists)
                {
                    // An empty file is refused: an error goes to the bus and the path box keeps
                    // its old text.
                    if(file.Length == 0)
                    {
                        RestBus.send(new Exception("File is empty."));
                        return;
                    }
                    this.FilePathText.Text = file.FullName;
                }
            }
        }

        private void ButtonClear_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.paragraph.Inlines.Clear();
            this.Files.Clear();
        }
    }
}
