using System;
using System.Reactive.Linq;
using MahApps.Metro.Controls;
using BraviNo.Rest.Core;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.PerfServer
{
    /// <summary>
    /// The dashboard: it starts the central service with the port and protocol it was started
    /// with, lists the agents and plots their data.
    /// </summary>
    public partial class PerfServerWindow : MetroWindow
    {
        public PerfServerViewModel ViewModel { get; private set; }

        public PerfServerWindow()
        {
            ViewModel = new PerfServerViewModel();
            DataContext = ViewModel;
            InitializeComponent();
            // The report's charts are exported at half the size the charts have on screen.
            ViewModel.GetPlotWidthAndHeight = () => Tuple.Create(Charts.ActualWidth, Charts.ActualHeight);

            RestBus.listen<MessageBoxMessage>().ObserveOnDispatcher().Subscribe(msg =>
                PrettyBox.Show(msg.Title, msg.Message,
                    msg.Level == Level.Error ? PrettyBox.MsgState.Error : msg.Level == Level.Warning ? PrettyBox.MsgState.Warning : PrettyBox.MsgState.Info));
        }
    }
}
