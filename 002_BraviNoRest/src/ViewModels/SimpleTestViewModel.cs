/*
 * Holds load-test parameters as change-notifying integers plus one flag, with fixed starting
 * values set in the constructor. The class itself does no computation with them.
 */
using System.Windows;
using System.Windows.Forms;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;
using RestSharp;

namespace BraviNo.Rest.ViewModels
{
    public class SimpleTestViewModel : ReactiveValidatedObject
    {
        private int _NumVirtualUsers;
        public int NumVirtualUsers
        {
            get { return _NumVirtualUsers; }
            set { this.RaiseAndSetIfChanged(x => x.NumVirtualUsers, ref _NumVirtualUsers, value); }
        }

        private int _Rampup;
        public int Rampup
        {
            get
            {
                return _Rampup;
            }
            set { this.RaiseAndSetIfChanged(x => x.Rampup, ref _Rampup, value); }
        }

        private int _InvokeInterval;
        public int InvokeInterval
        {
            get { return _InvokeInterval; }
            set { this.RaiseAndSetIfChanged(x => x.InvokeInterval, ref _InvokeInterval, value); }
        }

        private int _Duration;
        public int Duration
        {
            get
            {
                return _Duration;
            }
            set { this.RaiseAndSetIfChanged(x => x.Duration, ref _Duration, value); }
        }

        private int _LimitLine;
        public int LimitLine
        {
            get { return _LimitLine; }
            set { this.RaiseAndSetIfChanged(x => x.LimitLine, ref _LimitLine, value); }
        }

        private bool _CanPlotRawData;
        public bool CanPlotRawData
        {
            get { return _CanPlotRawData; }
            set { this.RaiseAndSetIfChanged(x => x.CanPlotRawData, ref _CanPlotRawData, value); }
        }

        /// <summary>
        /// The values go through the setters, so each raises a change notification as it moves away
        /// from its default of zero. For example, NumVirtualUsers goes from 0 to 50. CanPlotRawData
        /// is set to false, the value it already holds, so RaiseAndSetIfChanged raises nothing for
        /// it.
        /// </summary>
        public SimpleTestViewModel()
            : base()
        {
            NumVirtualUsers = 50;
            Rampup = 500;
            InvokeInterval = 500;
            Duration = 300;
            LimitLine = 1000;
            CanPlotRawData = false;
        }
    }
}
