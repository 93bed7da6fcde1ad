/*
 * Builds a performance-test panel whose PerfTestViewModel collects the view models of its child
 * controls: the HTTP request editor, a SimpleTestPerfControl added in code, and the chart
 * composite. AppliesTo and Owner setters pass their values down to the children, and message-bus
 * listeners act only on messages whose AppliesTo matches this control's. Buttons export the
 * average-response chart as PNG or SVG, build a report from the three charts and the stats,
 * strategy and request tables, set up a distributed test through a modal window, and open a
 * performance-counter window that starts and stops along with the test commands.
 */
using Microsoft.Win32;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Lib.Services;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Entities.MessageBus;
using BraviNo.Rest.Entities.Reporting;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.PerfService;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.Views.CustomControls;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for PerfTestControl.xaml
    /// </summary>
    public partial class PerfTestControl : UserControl
    {
        /// <summary>
        /// WCF callback for the distributed test. Reentrant concurrency lets the service call back
        /// while a call to it is still in progress, and UseSynchronizationContext dispatches
        /// callbacks on the context captured when the channel opens. Each callback only posts a
        /// start or stop message on RestBus for other listeners to handle.
        /// </summary>
        [CallbackBehavior(
            ConcurrencyMode = ConcurrencyMode.Reentrant,
            UseSynchronizationContext = true,
            IncludeExceptionDetailInFaults = true)]
        private class DistributedTestClientCallback2 : IClientOps
        {

            public void Start()
            {
                RestBus.send<StartDistributedTestMessage>(new StartDistributedTestMessage());
            }

            public void Stop()
            {
                RestBus.send<StopDistributedTestMessage>(new StopDistributedTestMessage());
            }
        }

        private string _appliesTo;
        private DistributedTestClientCallback2 _distributedTestClientCallback; 
        private Window _owner;
        /// <summary>
        /// Non-null only while the counters window is open. The test start and stop actions and the
        /// ViewCounters handler all check it.
        /// </summary>
        private HttpPerfCountersView perfCountersControl;

        public string AppliesTo
        {
            get { return _appliesTo; }
            set
            {
                _appliesTo = value;
                ViewModel.AppliesTo = value;
                HttpReqControl.ViewModel.AppliesTo = value;
            }
        }

        /// <summary>
        /// Stays null until the distributed-test button is first used. After that it is reused, so
        /// the window reopens with the earlier setup.
        /// </summary>
        public DistributedTestViewModel DistributedTest { get; private set; }

        public Window Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                HttpReqControl.Owner = value;
            }
        }

        public PerfTestViewModel ViewModel { get; private set; }

        public PerfTestControl()
        {
            ViewModel = new PerfTestViewModel();
            DataContext = ViewModel;
            // The child controls named in the XAML exist only after InitializeComponent, so the
            // view model links and the extra strategy control must come after it.
            InitializeComponent();
            var newSimpleTestPerfControl = new SimpleTestPerfControl();
            paramContainer.Children.Add(newSimpleTestPerfControl);
            // View models
            ViewModel.HttpRequestViewModel = HttpReqControl.ViewModel;
            ViewModel.TestStrategyViewModel = newSimpleTestPerfControl.ViewModel;
            ViewModel.PerfChartsViewModel = plotComposite.ViewModel;
            _distributedTestClientCallback = new DistributedTestClientCallback2();
            SetupListeners();

            // These actions run alongside the commands' own work. The null check covers tests that
            // are started or stopped while no counters window is open.
            ViewModel.StopTestCommand.RegisterAsyncAction((obj) =>
            {
                // Stop perf counters
                if (perfCountersControl != null)
                    perfCountersControl.Stop();
            });
            ViewModel.StartTestCommand.RegisterAsyncAction((obj) =>
            {
                // Start perf counters
                if (perfCountersControl != null)
                    perfCountersControl.Start();
            });
        }

        /// <summary>
        /// Turns run statistics into label/value pairs for the report, with units added as text.
        /// Execution time is divided by 1000.0, so 12500 ms becomes "12.5 sec".
        /// </summary>
        private Dictionary<string, string> ConverTestStatusForReport(TestStat testStat)
        {
            return new Dictionary<string, string>()
                {
                    {"Average Response Time", testStat.AveRespTime + " msec"},
                    {"Max Response Time", testStat.MaxRespTime + " msec"},
                    {"Min Response Time", testStat.MinRespTime + " msec"},
                    {"Rate (bytes/sec)", testStat.BytesPerSec + " bytes/sec"},
                    {"Number of Virtual Users", testStat.NumVirtualUsers.ToString()},
                    {"Number of Responses", testStat.ResponseCount.ToString()},
                    {"Rate (responses/sec)", testStat.RespPerSec.ToString()},
                    {"Execution Time ", testStat.ExecTimeTotalMsec/1000.0 + " sec"}
                };
        }
        /// <summary>
        /// Values are copied as they stand, with their units appended. For example, an interval of
        /// 250 gives "250 msec".
        /// </summary>
        private Dictionary<string, string> ConverTestStrategyForReport(SimpleTestViewModel testStrategy)
        {
            return new Dictionary<string, string>()
                {
                    {"Invoke Interval", testStrategy.InvokeInterval + " msec"},
                    {"Limit line", testStrategy.LimitLine + " msec"},
                    {"Virtual Users ", testStrategy.NumVirtualUsers.ToString()},
                    {"Rampup", testStrategy.Rampup + " msec"},

                };
        }
        /// <summary>
        /// Passes the request fields through as raw strings, so an empty body or header appears as
        /// an empty value.
        /// </summary>
        private Dictionary<string, string> ConvertHttpModelForReport(HttpRequestViewModel httpModel)
        {
            return new Dictionary<string, string>()
                {
                    {"Uri", httpModel.Url},
                    {"Verb", httpModel.HttpMethod},
                    {"Body", httpModel.RequestBodyText},
                    {"Headers", httpModel.RequestHeaderText}
                };
        }

        private void ExportToImageTestButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "PNG file|*.png|SVG files|*.svg";
            dlg.DefaultExt = ".png";
            // The dialog is owned by Owner, so it stays above that window. The extension check is
            // case-insensitive, so "Chart.PNG" takes the PNG branch.
            var result = dlg.ShowDialog(Owner);
            if (result != null && result.Value)
            {
                var ext = Path.GetExtension(dlg.FileName).ToLower();
                switch (ext)
                {
                    case ".png":
                        // File.Create overwrites an existing file of the same name.
                        using (var stream = File.Create(dlg.FileName))
                        {
                            // PngExporter takes integer sizes, so the on-screen plot size is
                            // truncated, for example 640.7 becomes 640. The SVG branch keeps the
                            // double values.
                            new OxyPlot.Wpf.PngExporter { Width = (int)plotComposite.plotAve.ActualWidth, Height = (int)plotComposite.plotAve.ActualHeight }
                                .Export(ViewModel.PerfChartsViewModel.AvePlotModel, stream);
                        }
                        break;
                    case ".svg":
                        using (var stream = File.Create(dlg.FileName))
                        {
                            new SvgExporter { Width = plotComposite.plotAve.ActualWidth, Height = plotComposite.plotAve.ActualHeight }
                                .Export(ViewModel.PerfChartsViewModel.AvePlotModel, stream);
                        }
                        break;
                }
                // Runs for any confirmed name. A name whose extension matches neither case writes
                // no file, but Explorer still opens.
                OpenContainingFolder(dlg.FileName);
            }
            
        }

        private void ExportToReportTestButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Refresh to make sure we accounted for all recorded results
            plotComposite.ViewModel.AvePlotModel.InvalidatePlot(true);
            plotComposite.ViewModel.RatePlotModel.InvalidatePlot(true);
            plotComposite.ViewModel.HttpStatusPlotModel.InvalidatePlot(true);
            
            var appNamePath = AppliesTo;
            var testStatus = ViewModel.TestStatInfo;
            // Take half the available width for our images
            var imageWidth = (double)(this.plotComposite.ActualWidth / 2);
            var imageHeight = (double)(this.plotComposite.ActualHeight / 2);
            var testStrategy = ViewModel.TestStrategyViewModel;
            var httpModel = ViewModel.HttpRequestViewModel;


            // Each title is paired with its plot model, and the list is handed to the generator in
            // this order.
            var plotImages = new List<Tuple<string, PlotModel>>()
                {
                    new Tuple<string, PlotModel>("Average Response Plot",plotComposite.ViewModel.AvePlotModel), 
                    new Tuple<string, PlotModel>("Response Rate Plot",plotComposite.ViewModel.RatePlotModel),
                    new Tuple<string, PlotModel>("HTTP Response Codes Plot",plotComposite.ViewModel.HttpStatusPlotModel)
                };

            var reportGenerator = new PerfTestReportGenerator
                (
                appNamePath ,
                ConverTestStatusForReport(testStatus),
                ConverTestStrategyForReport(testStrategy),
                imageWidth,
                imageHeight,
                ConvertHttpModelForReport(httpModel),
                plotImages
                );
            // PrepareReport runs before CreateReportFile, which returns the report's path. The
            // user is told only if a file exists at that path.
            reportGenerator.PrepareReport();
            
            var result= reportGenerator.CreateReportFile();

            if (File.Exists(result))
            {
                RestBus.send(new BraviNo.Rest.Messaging.MessageBoxMessage(typeof (PerfTestControl).FullName)
                {
                    Level = Level.Info,
                    Message = "Report created at " + result,
                    Title = "Perf Test Report"
                }
                    );
            }

            // The generator's temporary files are deleted after every attempt, whether or not a
            // report was created.
            foreach (var file in reportGenerator.TempFiles)
            {
                // cleanup
                Utils.fileDeleteForced(file);
            }
        }


        private void OpenContainingFolder(string fileName)
        {
            var psInfo = new ProcessStartInfo();
            psInfo.FileName = "Explorer.exe";
            // The "/select," switch opens the containing folder with the new file highlighted.
            psInfo.Arguments = "/select," + fileName;
            Process.Start(psInfo);
        }

        private void SetupListeners()
        {
            // Subscribed once from the constructor. A request opened for the same AppliesTo loads
            // its URI and request fields into this control, and requests for other tabs are
            // ignored.
            RestBus.listen<OpenTestRequestMessage<TestCaseRequest>>()
                .Subscribe(t =>
                {
                    if (AppliesTo == t.Payload.Config.AppliesTo)
                    {
                        ViewModel.Url = t.Payload.Uri;
                        ViewModel.HttpRequestViewModel.Load(t.Payload);
                    }
            });

            RestBus.listen<ExportRequestMessage>()
                .Subscribe(msg =>
                {
                    // Only the test whose AppliesTo matches writes its request, as the Quick Test
                    // tab does, so one export message never prompts in every open tab.
                    if (AppliesTo == msg.AppliesTo)
                    {
                        var req = ViewModel.HttpRequestViewModel;
                        // The request is rebuilt from the current URL and editor fields, with a
                        // ClientConfig pairing this control's AppliesTo with that URL.
                        HttpTestUserControl.ExportRequest(new TestCaseRequest(ViewModel.Url, req.HttpMethod, new ClientConfig(AppliesTo, ViewModel.Url),
                            req.RequestBodyText, req.RequestParamIsNameValue, req.RequestHeaderText));
                    }
            });
        }

        private void StartDistribButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BlankWindow bw = null;
            DistributedTestControl dt = null;
            // On the first use the setup control gets the shared callback and its view model is
            // kept. Later uses rebuild the control around that kept view model.
            if (DistributedTest == null)
            {
                dt = new DistributedTestControl(_distributedTestClientCallback);
                DistributedTest = dt.ViewModel;
                bw = new BlankWindow("Distributed Test", "Setup a server or a client", dt, true);
            }
            else
            {
                dt = new DistributedTestControl(DistributedTest);
                bw = new BlankWindow("Distributed Test", "Setup a server or a client", dt, true);
            }
            bw.Height = 400;
            bw.Width = 500;
            var showResult = bw.ShowDialog();
            // Nothing happens unless the modal window returns true.
            if (showResult.HasValue && showResult.Value)
            {
                // Starts the server executable found next to the application, passing the port and
                // the TCP flag, for example "8080 True".
                if (dt.ViewModel.IsServer)
                {
                    //port number and is the test server going to use tcp (or http)?
                    Utils.launchNewProcess(Path.Combine(Utils.exePath, "BraviNo.Rest.PerfServer.exe"),
                        string.Format("{0} {1}", dt.ViewModel.TcpPortNumber, dt.ViewModel.IsTcp));
                }
                else
                {
                    // Only a client that has a PerfClient gets a DistributedTestClient2 built from
                    // the dialog's channel factory, client and proxy.
                    if (dt.ViewModel.PerfClient != null)
                    {
                        ViewModel.DistributedTestClient = new DistributedTestClient2(
                            dt.ViewModel.ChannelFactory,
                            dt.ViewModel.PerfClient,
                            dt.ViewModel.Proxy);
                        ViewModel.TestStatusMessage = "Connected to test server";
                    }
                }
            }
        }

        private void ViewCounters_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only one counters window exists at a time. Closing it clears the field and stops the
            // counters, so the next click opens a fresh window.
            if (perfCountersControl == null)
            {
                var pcc = new HttpPerfCountersView();
                perfCountersControl = pcc;
                var viewWindow = new BlankWindow("HttpWebRequest Performance Counters", "View HTTP performance counters", pcc, false);
                viewWindow.Closed += (s, arg) =>
                {
                    perfCountersControl = null;
                    pcc.Stop();
                };
                viewWindow.Height = 800;
                viewWindow.Width = 1200;
                viewWindow.Owner = Application.Current.MainWindow;
                viewWindow.Show();
            }
        }
    }
}
