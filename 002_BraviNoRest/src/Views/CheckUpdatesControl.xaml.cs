using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

using BraviNo.Rest.CustomUI;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for CheckUpdatesControl.xaml
    /// </summary>
    public partial class CheckUpdatesControl : UserControl
    {
        #region Private Properties
    
        private CheckUpdatesViewModel ViewModel { get; set; }
        /// <summary>
        /// The log box is built in code and only put into the log grid, in place of the check's
        /// result message, once Download is pressed.
        /// </summary>
        private RichTextBox rtb = new RichTextBox()
        {
            IsReadOnly = true,
            FontFamily = new FontFamily("Segoe UI"),
            Background = new SolidColorBrush(Colors.WhiteSmoke),
            BorderThickness = new Thickness(0.75, 0, 0, 0)
        };

        #endregion

        #region Constructors
    
        public CheckUpdatesControl()
        {
            ViewModel = new CheckUpdatesViewModel();
            this.DataContext = ViewModel;
            InitializeComponent();

            rtb.Document = new System.Windows.Documents.FlowDocument();
            Paragraph para = new Paragraph();
            rtb.Document.Blocks.Add(para); 

            this.Loaded += new RoutedEventHandler(CheckUpdatesControl_Loaded);
            // Each message added to the view model becomes a new line in the one paragraph, so the
            // log grows in order. Messages may be added off the UI thread.
            ViewModel.Msg.ItemsAdded.ObserveOnDispatcher().Subscribe(str => { para.Inlines.Add(str + "\r\n"); });
            // The indeterminate bar is shown only while the count is above zero; opacity hides it
            // without changing the layout.
            ViewModel.CheckUpdatesVisible.Subscribe(c => {var o = c > 0 ? 1 : 0; prg.Opacity = o; });
        }

        private void CheckUpdatesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check runs every time the control loads, not just the first time.
            this.ViewModel.CheckForUpdates();
        }

        private void ViewReleaseNotesButton_Click(object sender, MouseButtonEventArgs e)
        {
            var bc = new BrowserControl();
            bc.DisplayHtml(ViewModel.ReleaseNotes);
            // The button shows only once a release has been found, so NewRelease is set.
            Window prev = new BlankWindow("Release Notes", $"for version {this.ViewModel.NewRelease.CurrentReleaseVersion}", bc);
            prev.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            prev.Owner = Application.Current.MainWindow;
            prev.ShowDialog();
        }

        /// <summary>
        /// Clears the log grid before adding the box, since a WPF element can only have one parent.
        /// </summary>
        private void Download_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.log.Children.Clear();
            this.log.Children.Add(this.rtb);
        }
        #endregion
    }
}
