/*
 * Code-behind for a start screen of clickable tiles. Each click handler turns the click into a
 * message on RestBus, tagged with this control's full type name as its source, so whoever listens
 * opens the tab, dialog or project; the control does no navigation itself. The hover handlers only
 * recolor the tile under the mouse.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using ReactiveUI;

using Microsoft.Win32;

using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Constants;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for StartControl.xaml
    /// </summary>
    public partial class StartControl : UserControl
    {
        private StartScreenViewModel ViewModel { get; set; }

        /// <summary>
        /// Passed as the source of every message this control sends, so receivers can tell where a
        /// request came from.
        /// </summary>
        private string src = typeof(StartControl).FullName;

        public StartControl()
        {
            // The view model is set as DataContext before InitializeComponent, so the bindings
            // declared in XAML resolve against it when it loads.
            ViewModel = new StartScreenViewModel();
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        private void TileNewTest_Click(object sender, RoutedEventArgs e)
        {
            // The functional test tab is requested with an empty Tag, while the perf test tab
            // below uses "PerfTest"; receivers mainly tell them apart by Type.
            RestBus.send(new NewTabMessage(src) { Type = TabType.FunctionalTestCase, Tag = "" });
        }

        private void TileNewPerfTest_Click(object sender, RoutedEventArgs e)
        {
            RestBus.send(new NewTabMessage(src) { Type = TabType.PerfTest, Tag = "PerfTest" });
        }

        private void TileGlobalSettings_Click(object sender, RoutedEventArgs e)
        {
            // AppliesTo scopes which settings open; here it is the global constant, not a single
            // test's settings.
            RestBus.send(new OpenGlobalSettingsMessage(src) { AppliesTo = AppConstants.AppliesToGlobal });
        }

        private void TileLicensing_Click(object sender, RoutedEventArgs e)
        {
            RestBus.send(new OpenLicensingMessage(src));
        }

        private void TileAbout_Click(object sender, RoutedEventArgs e)
        {
            RestBus.send(new OpenAboutBoxMessage(src));
        }

        private void TileCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            RestBus.send(new OpenCheckUpdatesMessage(src));
        }

        private void TileNewProject_Click(object sender, RoutedEventArgs e)
        {
            RestBus.send(new NewProjectMessage(src));
        }

        private void Label_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            var label = sender as Label;
            // The label's content is taken as the project file's full path, so these labels must
            // show the path text exactly.
            RestBus.send(new LoadProjectMessage(src) { ProjectFileFullPath = label.Content.ToString() });
        }

        private void Rectangle_MouseEnter_1(object sender, MouseEventArgs e)
        {

        }

        private void TileNewTest_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Enter and leave work as a pair: light gray on hover, transparent when the mouse
            // leaves. A sender that is not a Tile is ignored.
            var tile = sender as MahApps.Metro.Controls.Tile;
            if (tile != null)
            {
                tile.Background = Brushes.LightGray;
            }
        }

        private void TileNewTest_MouseLeave_1(object sender, MouseEventArgs e)
        {
            var tile = sender as MahApps.Metro.Controls.Tile;
            if (tile != null)
            {
                tile.Background = Brushes.Transparent;
            }
        }
    }
}
