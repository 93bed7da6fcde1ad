/*
 * Shows line plots bound to a LinePlotsModel and redraws them whenever an AddDataPointMessage
 * arrives on RestBus. Right-clicking the plot is handled here rather than showing the default
 * menu.
 */
using System;
using OxyPlot;
using OxyPlot.Series;
using System.Windows.Controls;
using OxyPlot.Axes;
using System.Reactive.Disposables;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using System.Reactive.Linq;
using System.Windows;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for LinePlots.xaml
    /// </summary>
    public partial class LinePlots : UserControl
    {
        public ViewModels.LinePlotsModel ViewModel { get; private set; }

        public LinePlots()
        {
            this.ViewModel = new ViewModels.LinePlotsModel();

            this.DataContext = ViewModel;
            InitializeComponent();

            // ObserveOnDispatcher delivers each message on the dispatcher of the thread that built
            // this control, so RefreshPlot runs on the UI thread even when points are published
            // elsewhere.
            RestBus.listen<AddDataPointMessage>()
                .ObserveOnDispatcher()
                .Subscribe(d =>
                {
                    ViewModel.RefreshPlot(true);
                });
        }

        public void ClosePlot()
        {
        }

        public void Plot_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // This nested if avoids showing the default context menu
            var p = sender as OxyPlot.Wpf.PlotView;
            if (p != null)
            {
                // The menu is replaced with a fresh one, so any items it held before are dropped.
                p.ContextMenu = new ContextMenu();

                if (p.ContextMenu.Items.Count > 0)
                {
                    p.ContextMenu.PlacementTarget = this;
                    p.ContextMenu.IsOpen = true;
                }
                else
                {
                    p.ContextMenu = null; // skip right-click when the menu is empty
                }
            }
        }
    }
}
