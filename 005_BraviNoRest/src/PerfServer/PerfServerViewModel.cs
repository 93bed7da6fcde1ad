/*
 * Hosts the central performance service and turns client reports from the message bus into a
 * per-client table and three live line charts. The constructor hosts the service on the port from
 * the command line, then wires the start, stop, clear and report commands, the bus subscriptions
 * and the plot models; the plot models must exist before the first report is handled. A report is
 * matched to its row by machine name and process ID, and the same "machine:pid" text titles that
 * client's line series, so UpdateLine finds its series by that title. IsTestRunning and StartTime
 * are shared: the first report after a start, stop or clear restarts the clock, and a 300 ms timer
 * redraws the charts only while a run is open. The report command gathers the rows and charts into
 * a file.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.ServiceModel;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Lib.Services;
using BraviNo.PerfService;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Entities.Reporting;
using System.IO;
using System.Windows;

namespace BraviNo.Rest.PerfServer
{
    public class PerfServerViewModel : ReactiveObject
    {
        public PerfServerViewModel()
        {
            InitialMessage = "Server not started";
            ClientPerfInfo = new ReactiveCollection<PerfDataViewModel>();
            LicenseString = "Enterprise Edition 2.2";
            TestStatus = "Server not started.  Please check that the port used is open.";

            // The server is started before the plot models and subscriptions exist. Hosting
            // failures are swallowed inside StartServer, so construction goes on whether or not
            // the port could be opened.
            StartServer(new ArgParser().Parse(Environment.CommandLine));

            SetupStartTestCommand();
            SetupClearTestCommand();
            SetupStopTestCommand();
            SetupCreateReportCommand();
            // Subscriptions are made before SetupPlotsAndUpdateRate assigns the plot models. Bus
            // messages are delivered through the dispatcher, and their handlers read AvePlotModel
            // and the other plot models.
            SetupSubscriptions();
            SetupPlotsAndUpdateRate();
        }

        private string _ip;
        /// <summary>
        /// Backing field for IsChartVisible; IsMessageVisible is derived from it, so the two are
        /// always opposites.
        /// </summary>
        private bool isChartVisible;
        private int _port;
        private string _TestStatus;
        /// <summary>
        /// Index into the chart palette for the next new client. It is increased once per client
        /// added and reset to zero by ClearCurrentData.
        /// </summary>
        private int colorIndex;
        private string _InitialMessage;

        public string InitialMessage
        {
            get { return _InitialMessage; }
            set
            {
                _InitialMessage = value;
                this.raisePropertyChanged("InitialMessage");
            }
        }
        public bool IsChartVisible
        {
            get { return isChartVisible; }
            set
            {
                isChartVisible = value;
                this.raisePropertyChanged("IsChartVisible");
                // IsMessageVisible has no field of its own, so its change must be raised here
                // whenever the chart flag changes.
                this.raisePropertyChanged("IsMessageVisible");
            }
        }
        public bool IsMessageVisible
        {
            get { return !isChartVisible; }
        }
        public PlotModel AvePlotModel
        {
            get;
            private set;
        }
        public ReactiveCommand ClearAllTestCommand
        {
            get;
            private set;
        }
        public ReactiveCollection<PerfDataViewModel> ClientPerfInfo
        {
            get;
            private set;
        }
        public ReactiveCommand CreateReportCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Supplied by the view. Item1 is the width and Item2 the height. The report command halves
        /// each value and calls this without a null check, so it must be set before a report is
        /// created.
        /// </summary>
        public Func<Tuple<double, double>> GetPlotWidthAndHeight
        {
            get;
            set;
        }
        /// <summary>
        /// Plain auto-property: a later assignment raises no change notification, so bindings only
        /// see the value set in the constructor.
        /// </summary>
        public string LicenseString
        {
            get;
            set;
        }
        public PlotModel RateBytesPlotModel
        {
            get;
            private set;
        }
        public PlotModel RatePlotModel
        {
            get;
            private set;
        }
        public ReactiveCommand StartAllTestCommand
        {
            get;
            private set;
        }
        public ReactiveCommand StopAllTestCommand
        {
            get;
            private set;
        }
        public string TestStatus
        {
            get { return _TestStatus; }
            set
            {
                _TestStatus = value;
                this.raisePropertyChanged("TestStatus");
            }
        }

        /// <summary>
        /// Holds the service host so it lives as long as the view model. It stays null if hosting
        /// failed.
        /// </summary>
        private PerfHost _centralServerHost { get; set; }
        private LinearAxis AveLineSeries_xAxis
        {
            get;
            set;
        }
        private LinearAxis AveLineSeries_yAxis
        {
            get;
            set;
        }
        /// <summary>
        /// True from the first report of a run until a start, stop or clear sets it false. It gates
        /// the redraw timer and decides when StartTime is reset.
        /// </summary>
        private bool IsTestRunning
        {
            get;
            set;
        }
        private LinearAxis RateLineSeries_xAxis
        {
            get;
            set;
        }
        private LinearAxis RateLineSeries_yAxis
        {
            get;
            set;
        }
        /// <summary>
        /// Zero point for the x axis of the average chart; UpdateLine plots seconds elapsed since
        /// this time.
        /// </summary>
        private DateTime StartTime
        {
            get;
            set;
        }

        internal void StartServer(CmdLineArgument cmd)
        {
            // The port comes from the command line; if hosting fails, as with a port in use, the
            // window still loads and TestStatus keeps its "not started" text.
            _port = cmd.PortNumber;
            _ip = Utils.getmachineIP();
            try
            {
                _centralServerHost = new PerfHost(cmd.PortNumber, cmd.IsTcp);
                // The service type and contract are hosted under the "resttestserver" address on
                // the given port, over TCP or otherwise as IsTcp chooses.
                _centralServerHost.HostService(typeof(CentralPerfService), typeof(ICentralPerfService), "resttestserver");
            }
            catch (Exception)
            {
                return;
            }
            // Reached only when both hosting calls returned without throwing.
            TestStatus = string.Format("Server started at {0} : {1}", _ip, _port);
            InitialMessage = "Server is ready.  Waiting for client connections..";
        }
        /// <summary>
        /// Builds report rows keyed "machine:pid - label". For example, a client on HOST1 with
        /// process 42 gives "HOST1:42 - Url" and "HOST1:42 - Verb". Keys never collide across
        /// clients because ClientPerfInfo holds one row per machine and process pair.
        /// </summary>
        private Dictionary<string, string> ConvertHttpParamsForReport(ReactiveCollection<PerfDataViewModel> perfDataViewModels)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            foreach (PerfDataViewModel vm in perfDataViewModels)
            {
                // An agent that has not sent its strategy yet has none to report.
                if (vm.TestStrategy == null) continue;

                string key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Url");
                results[key] = vm.TestStrategy.Url.ToString();
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Verb");
                results[key] = vm.TestStrategy.Verb.ToString();
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Request Body");
                // The body is stored as given, so an empty or null body still gets a "Request
                // Body" row.
                results[key] = vm.TestStrategy.Body;
                if (!string.IsNullOrEmpty(vm.TestStrategy.Body))
                {
                    // Each pair parsed from the body gets its own row. These keys end in a colon,
                    // for example "HOST1:42 - Accept:", so they never overwrite the Url, Verb or
                    // Request Body rows.
                    foreach (KeyValuePair<string, string> kvp in HttpHeaderParser.parse(vm.TestStrategy.Body))
                    {
                        key = string.Format("{0}:{1} - {2}:", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, kvp.Key);
                        results[key] = kvp.Value;
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Unlike the other two converters, this one needs no TestStrategy and so reports every
        /// client. Each client gets six rows, with units appended to the text, such as "120 msec"
        /// or "35 resp/sec".
        /// </summary>
        private Dictionary<string, string> ConvertTestStatusForReport(ReactiveCollection<PerfDataViewModel> perfDataViewModels)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            foreach (PerfDataViewModel vm in perfDataViewModels)
            {
                string key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Average");
                results[key] = vm.Average.ToString() + " msec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Min Response Time");
                results[key] = vm.MinRespTime.ToString() + " msec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Max Response Time");
                results[key] = vm.MaxRespTime.ToString() + " msec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Rate (bytes/sec)");
                results[key] = vm.BytesPerUnitTime.ToString() + " bytes/sec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Rate (responses/sec)");
                results[key] = vm.RespPerUnitTime.ToString() + " resp/sec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Number of Responses");
                results[key] = vm.ResponseCount.ToString();
            }
            return results;
        }
        /// <summary>
        /// Gives four strategy rows per client that has sent a strategy. The interval, duration and
        /// rampup values get " msec" appended, and the user count is left bare.
        /// </summary>
        private Dictionary<string, string> ConvertTestStrategyForReport(ReactiveCollection<PerfDataViewModel> perfDataViewModels)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            foreach (PerfDataViewModel vm in perfDataViewModels)
            {
                // An agent that has not sent its strategy yet has none to report.
                if (vm.TestStrategy == null) continue;

                string key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Number of Virtual Users");
                results[key] = vm.TestStrategy.NumVirtualUsers.ToString();
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Invoke Interval");
                results[key] = vm.TestStrategy.InvokeInterval.ToString() + " msec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Test Duration");
                results[key] = vm.TestStrategy.Duration.ToString() + " msec";
                key = string.Format("{0}:{1} - {2}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID, "Rampup");
                results[key] = vm.TestStrategy.Rampup.ToString() + " msec";
            }
            return results;
        }
        /// <summary>
        /// Handles every PerfDataViewModel published on the bus, on the dispatcher. A new
        /// machine:pid adds a row and series. A "Disconnected" status on a known client only
        /// updates its status. Any other report for a known client copies its figures into the
        /// existing row and adds chart points.
        /// </summary>
        private void HandlePerfDataViewModel(PerfDataViewModel vm)
        {
            // The first report after a start, stop or clear opens the run. It sets the clock that
            // UpdateLine measures elapsed seconds from and lets the redraw timer run.
            if (!IsTestRunning)
            {
                StartTime = DateTime.UtcNow;
                IsTestRunning = true;
                IsChartVisible = true;
            }
            PerfDataViewModel exist = ClientPerfInfo.FirstOrDefault(c => c.PerfClient.MachineName == vm.PerfClient.MachineName && c.PerfClient.ProcessID == vm.PerfClient.ProcessID);
            if (exist == null)
            {
                // Series are created before the row is added. A client's first report adds a row
                // but no chart point; points begin with its second report.
                SetupCharts(vm);
                // Colors cycle through the plot's default palette. With N palette colors, the
                // client at index N gets the same color as the first.
                OxyColor color = AvePlotModel.DefaultColors[colorIndex % AvePlotModel.DefaultColors.Count];
                vm.PerfClient.Color = color.ToString();
                System.Threading.Interlocked.Increment(ref colorIndex);
                vm.SetupViewHttpCodesCommand();
                ClientPerfInfo.Add(vm);
            }
            else if (vm.PerfClient.Status == "Disconnected")
            {
                // A disconnect only marks the row; its last figures and chart points stay.
                exist.PerfClient.Status = vm.PerfClient.Status;
            }
            else
            {
                // The existing row object is updated field by field rather than replaced, so
                // bindings to that row stay attached.
                exist.AgentCount = vm.AgentCount;
                exist.Average = vm.Average;
                exist.BytesPerUnitTime = vm.BytesPerUnitTime;
                exist.ExecutionTime = vm.ExecutionTime;
                exist.MaxRespTime = vm.MaxRespTime;
                exist.Median = vm.Median;
                exist.MinRespTime = vm.MinRespTime;
                exist.ResponseCount = vm.ResponseCount;
                exist.RespPerUnitTime = vm.RespPerUnitTime;
                exist.StdDeviation = vm.StdDeviation;
                exist.ValidationFailures = vm.ValidationFailures;
                // A report without a strategy keeps the one already stored, so the report
                // converters still find it.
                if (vm.TestStrategy != null)
                {
                    exist.TestStrategy = vm.TestStrategy;
                }
                // Response codes are replaced rather than merged, so the row always shows exactly
                // the latest report's list.
                exist.ResponseCodes.Clear();
                foreach (ResponseCodesViewModel rCode in vm.ResponseCodes)
                {
                    exist.ResponseCodes.Add(rCode);
                }
                UpdateLine(vm);
            }
        }
        /// <summary>
        /// Opens a separate window with a pie chart of one client's HTTP status counts, titled with
        /// the client's machine:pid.
        /// </summary>
        private void HandleShowHttpCodesMessage(ShowHttpCodesMessage msg)
        {
            PieChartControl ctrl = new PieChartControl();
            BlankWindow win = new BlankWindow("HTTP Response Codes", string.Format("{0}:{1}", msg.Client.MachineName, msg.Client.ProcessID), ctrl);
            // The control's initial slices are cleared only when there are codes to draw. With an
            // empty list the window shows whatever slices the control started with.
            if (msg.ResponseCodes.Count > 0)
            {
                ctrl.ViewModel.HttpStatusPieSeries.Slices.Clear();
            }
            foreach (ResponseCodesViewModel rCode in msg.ResponseCodes)
            {
                ctrl.ViewModel.UpdateHttpStatusPlot(rCode.HttpCode, rCode.Count);
            }
            win.Show();
        }
        /// <summary>
        /// Adds an average series only when none with this title exists. After a clear the series
        /// stay, so a returning client reuses its old series instead of getting a second one.
        /// </summary>
        private void SetupAveChart(PerfDataViewModel vm, string seriesTitle)
        {
            if (AvePlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault() == null)
            {
                LineSeries ls = new LineSeries { Title = seriesTitle };
                ls.StrokeThickness = 1;
                AvePlotModel.Series.Add(ls);
            }
        }
        /// <summary>
        /// Builds a bar chart with categories A, B and C. Each of the three bar series holds one
        /// item of (i + 1) * 100 at category index i, so the bars read 100, 200 and 300.
        /// </summary>
        private PlotModel SetupBarChartSeries(string title)
        {
            var pm = new PlotModel { Title = title };
            pm.Legends.Add(new Legend
            {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.RightTop,
                LegendOrientation = LegendOrientation.Vertical
            });
            var s3 = new List<string> { "A", "B", "C" };
            var categoryAxis1 = new CategoryAxis { Position = AxisPosition.Bottom, ItemsSource = s3 };

            pm.Axes.Add(categoryAxis1);

            // The value axis is kept from going below zero, and no padding is added under its
            // minimum.
            pm.Axes.Add(new LinearAxis {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                AbsoluteMinimum = 0
            });

            foreach (int i in Enumerable.Range(0,3))
            {
                var serie1 = new BarSeries();

                serie1.Items.Add(new BarItem((i + 1)*100, i) { });
                serie1.Title = "Title" + i;
                pm.Series.Add(serie1);

            }
            return pm;
        }
        private void SetupCharts(PerfDataViewModel vm)
        {
            // This title is the only link between a client and its series. UpdateLine and
            // ClearCurrentData depend on it being built the same way from machine name and process
            // ID.
            string seriesTitle = string.Format("{0}:{1}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID);
            SetupAveChart(vm, seriesTitle);
            SetupRateChart(vm, seriesTitle);
            SetupRespCodeBarChart(vm, seriesTitle);
        }
        private void SetupClearTestCommand()
        {
            this.ClearAllTestCommand = new ReactiveCommand();
            this.ClearAllTestCommand
                             .Subscribe(_ =>
                {
                    // Nothing happens when the table is empty. Otherwise the user must confirm;
                    // declining leaves the run untouched.
                    if (this.ClientPerfInfo.Count > 0 && PrettyBox.Show("Please confirm", "Are you sure you want to clear the current test?", PrettyBox.MsgState.Warning, true))
                    {
                        // Stopping first signals the clients and sets IsTestRunning false, so the
                        // next report opens a fresh run after the data is cleared.
                        StopAllTestCommand.Execute(null);
                        ClearCurrentData();
                    }
                });
        }
        /// <summary>
        /// Empties the table and every chart but keeps the series objects and their titles, so
        /// SetupAveChart and SetupRateChart find and reuse them.
        /// </summary>
        private void ClearCurrentData()
        {
            // The field is assigned directly, so no change notification is raised for
            // IsChartVisible or IsMessageVisible here.
            this.isChartVisible = true;
            // Colors restart from the first palette entry for the next client added.
            this.colorIndex = 0;
            this.ClientPerfInfo.Clear();
            foreach (var plotmodel in new List<PlotModel>() { RatePlotModel, RateBytesPlotModel, AvePlotModel })
            {
                // The cast holds because only SetupAveChart and SetupRateChart add series to these
                // three models, and both add LineSeries.
                foreach (LineSeries series in plotmodel.Series.Cast<LineSeries>())
                {
                    // Only the points are cleared; the series and their titles stay.
                    series.Points.Clear();
                }
                foreach (Axis axis in plotmodel.Axes)
                {
                    // Resets each axis so a zoom or pan from the last run does not carry over.
                    axis.Reset();
                }
                // Passing true makes OxyPlot re-read the now empty point lists, not just repaint.
                plotmodel.InvalidatePlot(true);
            }
        }
        private void SetupCreateReportCommand()
        {
            this.CreateReportCommand = new ReactiveCommand();
            this.CreateReportCommand.Subscribe(_ =>
            {
                // Each report plot gets half the area the view reports. For example, a 1200 x 800
                // area gives 600 x 400 plots.
                Tuple<double, double> widthAndHeightArea = GetPlotWidthAndHeight();
                double width = widthAndHeightArea.Item1 / 2;
                double height = widthAndHeightArea.Item2 / 2;
                List<Tuple<string, PlotModel>> overallPlots = new List<Tuple<string, PlotModel>>()
                {
                      Tuple.Create("Overall Average Response", AvePlotModel)
                    , Tuple.Create("Overall Response Rate Plot", RatePlotModel)
                    , Tuple.Create("Overall Byte Rate Plot", RateBytesPlotModel)
                };

                // The three overall charts come first, followed by one pie chart per client in
                // table order.
                List<Tuple<string, PlotModel>> plots = new List<Tuple<string, PlotModel>>(overallPlots);
                plots.AddRange(this.ClientPerfInfo.Select(ci =>
                {
                    System.Collections.ObjectModel.Collection<ResponseCodesViewModel> responseCodes = ci.ResponseCodes;
                    PieChartControl ctrl = new PieChartControl();
                    if (responseCodes.Count > 0)
                    {
                        ctrl.ViewModel.HttpStatusPieSeries.Slices.Clear();
                    }
                    foreach (ResponseCodesViewModel rCode in responseCodes)
                    {
                        ctrl.ViewModel.UpdateHttpStatusPlot(rCode.HttpCode, rCode.Count);
                    }
                    // Only the pie's plot model goes to the report; the control itself is never
                    // shown.
                    return Tuple.Create(string.Format("{0}:{1} HTTP Response Codes", ci.PerfClient.MachineName, ci.PerfClient.ProcessID), ctrl.ViewModel.HttpStatusPlotModel);
                }));
                PerfTestReportGenerator pr = new PerfTestReportGenerator("Distributed Test", ConvertTestStatusForReport(this.ClientPerfInfo), ConvertTestStrategyForReport(this.ClientPerfInfo), width, height, ConvertHttpParamsForReport(this.ClientPerfInfo), plots);
                pr.PrepareReport();
                string file = pr.CreateReportFile();
                // The user is told only when the report file exists.
                if (File.Exists(file))
                {
                    MessageBoxMessage msg = new MessageBoxMessage(typeof(PerfServerViewModel).FullName);
                    msg.Level = Level.Info;
                    msg.Message = "Report created at " + file;
                    msg.Title = "Perf Test Report";
                    RestBus.send(msg);
                }
                // Temp files from the generator are deleted whether or not the report file was
                // found.
                foreach (string tempFile in pr.TempFiles)
                {
                    Utils.fileDeleteForced(tempFile);
                }
            }
            );
        }
        /// <summary>
        /// The title picks the axes. "Average Response" plots response time against seconds. "Rate
        /// (resp/sec)" plots rate against user count. Any other title gets the bytes-per-second
        /// axes.
        /// </summary>
        private PlotModel SetupLineSeries(string title)
        {
            var pm = new PlotModel { Title = title };
            pm.TitleFontSize = 14;
            if (title == "Average Response")
            {
                LinearAxis yThroughPut = new LinearAxis() { Title = "Response time (msec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Left };
                LinearAxis xThroughput = new LinearAxis { Title = "Test Duration (sec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Bottom  };
                this.AveLineSeries_yAxis = yThroughPut;
                this.AveLineSeries_xAxis = xThroughput;
                pm.Axes.Add(xThroughput);
                pm.Axes.Add(yThroughPut);
            }
            else if (title == "Rate (resp/sec)")
            {
                LinearAxis yThroughPut = new LinearAxis() { Title = "Rate (resp/sec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Left };
                LinearAxis xThroughput = new LinearAxis { Title = "# Users", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Bottom };
                this.RateLineSeries_yAxis = yThroughPut;
                this.RateLineSeries_xAxis = xThroughput;
                pm.Axes.Add(xThroughput);
                pm.Axes.Add(yThroughPut);
            }
            else
            {
                LinearAxis yThroughPut = new LinearAxis() { Title = "Rate (bytes/sec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Left };
                LinearAxis xThroughput = new LinearAxis { Title = "# Users", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Bottom };
                // The bytes chart's axes are not kept in properties, unlike the other two charts.
                pm.Axes.Add(xThroughput);
                pm.Axes.Add(yThroughPut);
            }
            return pm;
        }
        private void SetupPlotsAndUpdateRate()
        {
            this.RatePlotModel = SetupLineSeries("Rate (resp/sec)");
            this.RateBytesPlotModel = SetupLineSeries("Rate (bytes/sec)");
            this.AvePlotModel = SetupLineSeries("Average Response");
            // Points are added as reports arrive, but charts redraw only on this timer, about
            // every 300 ms, and only while a run is open. A stopped run keeps its last drawn
            // state.
            Observable.Interval(TimeSpan.FromMilliseconds(300)).Subscribe(s =>
            {

                if (IsTestRunning)
                {
                    this.AvePlotModel.InvalidatePlot(true);
                    this.RatePlotModel.InvalidatePlot(true);
                    this.RateBytesPlotModel.InvalidatePlot(true);
                }
            });
        }
        /// <summary>
        /// Adds the client's series to both rate charts, each checked by title on its own so
        /// neither is duplicated.
        /// </summary>
        private void SetupRateChart(PerfDataViewModel vm, string seriesTitle)
        {
            if (RatePlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault() == null)
            {
                LineSeries ls = new LineSeries { Title = seriesTitle };
                ls.StrokeThickness = 1;
                RatePlotModel.Series.Add(ls);
            }
            if (RateBytesPlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault() == null)
            {
                LineSeries ls = new LineSeries { Title = seriesTitle };
                ls.StrokeThickness = 1;
                RateBytesPlotModel.Series.Add(ls);
            }
        }
        private void SetupRespCodeBarChart(PerfDataViewModel vm, string seriesTitle)
        {


        }
        private void SetupStartTestCommand()
        {
            this.StartAllTestCommand = new ReactiveCommand();
            this.StartAllTestCommand
                             .Subscribe(l =>
                {
                    // Starting clears all data and the client list before signalling clients. The
                    // loops below then find the series already empty. As after a stop, the next
                    // report opens the new run and resets StartTime.
                    IsTestRunning = false;
                    ClearCurrentData();
                    foreach (LineSeries lineSeries in AvePlotModel.Series)
                    {
                        lineSeries.Points.Clear();
                    }
                    foreach (LineSeries lineSeries in RatePlotModel.Series)
                    {
                        lineSeries.Points.Clear();
                    }
                    foreach (LineSeries lineSeries in RateBytesPlotModel.Series)
                    {
                        lineSeries.Points.Clear();
                    }
                    // The table is empty when clients are signalled, so each client's next report
                    // is treated as new: it gets a color from the start of the palette and adds no
                    // point until the report after.
                    Signal.Instance.InvokeStartAll(this, null);
                });
        }
        private void SetupStopTestCommand()
        {
            this.StopAllTestCommand = new ReactiveCommand();
            this.StopAllTestCommand
                             .Subscribe(l => {
                                 // Stopping halts redraws. Any report that still arrives
                                 // afterwards opens a new run and resets StartTime again.
                                 IsTestRunning = false;
                                 Signal.Instance.InvokeStopAll(this, null);
                                 StartTime = DateTime.UtcNow;     
                             });
        }
        private void SetupSubscriptions()
        {
            // Both listeners are observed on the dispatcher, so the handlers can change
            // ClientPerfInfo and create windows on the UI thread.
            RestBus.listen<PerfDataViewModel>().ObserveOnDispatcher().Subscribe(HandlePerfDataViewModel);
            RestBus.listen<ShowHttpCodesMessage>().ObserveOnDispatcher().Subscribe(HandleShowHttpCodesMessage);

        }
        /// <summary>
        /// Adds one point per chart for a known client. A series not found by title is skipped.
        /// </summary>
        private void UpdateLine(PerfDataViewModel vm)
        {
            string seriesTitle = string.Format("{0}:{1}", vm.PerfClient.MachineName, vm.PerfClient.ProcessID);

            LineSeries aveSeries = (LineSeries)AvePlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault();
            if (aveSeries != null)
            {
                // x is seconds since StartTime. For example, a report 2.5 s into the run with
                // Average 120 adds (2.5, 120).
                DataPoint dpAve = new DataPoint((DateTime.UtcNow - StartTime).TotalSeconds, vm.Average);
                aveSeries.Points.Add(dpAve);
            }
            LineSeries rateSeries = (LineSeries)RatePlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault();
            if (rateSeries != null)
            {
                // The rate charts use the agent count as x, matching the "# Users" axis. For
                // example, 10 agents at 50 resp/sec adds (10, 50).
                DataPoint dpRate = new DataPoint(vm.AgentCount, vm.RespPerUnitTime);
                rateSeries.Points.Add(dpRate);
            }
            LineSeries rateBytesSeries = (LineSeries)RateBytesPlotModel.Series.Where(series => series.Title == seriesTitle).FirstOrDefault();
            if (rateBytesSeries != null)
            {
                DataPoint dpBytesRate = new DataPoint(vm.AgentCount, vm.BytesPerUnitTime);
                rateBytesSeries.Points.Add(dpBytesRate);
            }

        }
    }
}
