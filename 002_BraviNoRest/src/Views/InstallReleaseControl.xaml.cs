/*
 * Shows the progress of a release install. On Loaded it places a read-only log box into the log
 * grid and then starts the install through the view model. Messages from the view model are
 * marshalled to the UI thread and appended one per line. The progress element is fully shown while
 * the install command has items in flight and hidden otherwise.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for InstallReleaseControl.xaml
    /// </summary>
    public partial class InstallReleaseControl : UserControl
    {
        #region Private Properties
    
        private BraviNo.Rest.ViewModels.InstalUpdatesViewModel ViewModel { get; set; }
        private RichTextBox rtb = new RichTextBox()
        {
            IsReadOnly = true,
            FontFamily = new FontFamily("Segoe UI"),
            Background = new SolidColorBrush(Colors.WhiteSmoke),
            BorderThickness = new Thickness(0.75, 0, 0, 0)
        };

        #endregion

        #region Constructors
    
        public InstallReleaseControl()
        {
            ViewModel = new BraviNo.Rest.ViewModels.InstalUpdatesViewModel();
            this.DataContext = ViewModel;
            InitializeComponent();

            rtb.Document = new System.Windows.Documents.FlowDocument();
            Paragraph para = new Paragraph();
            rtb.Document.Blocks.Add(para); 

            this.Loaded += new RoutedEventHandler(InstallReleaseControl_Loaded);
            // Every message from the view model is appended as its own line in one paragraph. The
            // install adds them off the UI thread.
            ViewModel.Msg.ItemsAdded.ObserveOnDispatcher().Subscribe(str => { para.Inlines.Add(str + "\r\n"); });
            // Any count above zero gives opacity 1 and zero gives 0. The element stays in the
            // layout either way.
            ViewModel.InstallCommand.ItemsInflight.Subscribe(c => { var o = c > 0 ? 1 : 0; prg.Opacity = o; });
        }

        private void InstallReleaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Called with null arguments, which the handler never reads, so the log box is in
            // place before the install starts.
            this.Install_PreviewMouseLeftButtonDown(null, null);

            ViewModel.StartInstall();
        }
        private void Install_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.log.Children.Clear();
            this.log.Children.Add(this.rtb);
        }
        #endregion

    }
}
