/*
 * Shows log entries through a LogViewModel built for one log source (the parameterless constructor
 * passes an empty string) and bound as the control's DataContext. Two UI handlers read from that
 * view model or the grid selection: one writes every entry to a UTF-8 .log file the user picks,
 * one line per entry, and the other opens a single double-clicked entry's message in a separate
 * read-only editor window.
 */
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for LogControl.xaml
    /// </summary>
    public partial class LogControl : UserControl
    {
        public LogViewModel ViewModel { get; set; }

        public LogControl()
        {
            // DataContext is assigned before InitializeComponent so the bindings created from the
            // XAML find the view model as soon as they exist.
            ViewModel = new LogViewModel("");
            DataContext = ViewModel;
            InitializeComponent();
        }

        public LogControl(string logSource)
        {
            ViewModel = new LogViewModel(logSource);
            DataContext = ViewModel;
            InitializeComponent();
        }

        private void ExportLogs_Click(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                FileName = "Log",
                DefaultExt = ".log",
                Filter = "Log (.log)|*.log"
            };

            bool? result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true (the user confirmed a
            // file name) writes anything. An entry with Level Error, message Timeout, source Api
            // and process 42 becomes "Error :<stamp>:Timeout. Api(42)".
            if (result == true)
            {
                // WriteAllLines replaces an existing file, so exporting twice to the same name
                // keeps only the last export.
                File.WriteAllLines(dlg.FileName, ViewModel.Logs.Select(s => 
                    $"{s.Level} :{s.LogStamp}:{s.Message}. {s.LogSource}({s.ProcessID})"), Encoding.UTF8);
            }
        }

        private void DataGrid_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    // Only a selection of exactly one row opens a window, so double-clicking while
                    // several rows are selected does nothing.
                    if (dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
                    {
                        // The row of a selected item may be virtualized, so the item is read from
                        // the selection itself.
                        var item = dataGrid.SelectedItem as LogDisplay;
                        if (item != null)
                        {
                            // Each double-click opens a new non-modal window, titled from the
                            // entry's level and timestamp, with the full message in a read-only
                            // editor.
                            var te = new ICSharpCode.AvalonEdit.TextEditor()
                            {
                                Document = new ICSharpCode.AvalonEdit.Document.TextDocument
                                {
                                    Text = item.Message
                                }
                            };
                            te.IsReadOnly = true;
                            BlankWindow bw = new BlankWindow("Log", $"{item.Level} : {item.LogStamp}", te);
                            bw.Show();
                        }
                    }
                }
            }
        }
    }
}
