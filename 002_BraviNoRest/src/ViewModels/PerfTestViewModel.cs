/*
 * Runs a load test in the background and shows its progress. StartTestCommand builds a REST call
 * from HttpRequestViewModel and a SimpleTestStrategy from TestStrategyViewModel's parameters. When
 * DistributedTestClient is set, it also sends that strategy to the central server. Each call the
 * strategy reports is handed to ShowCall on the UI thread, which adds chart points, replaces
 * TestStatInfo with the strategy's running figures and, when connected, forwards them as PerfData.
 * The strategy field is shared by start, stop and ShowCall, and the request, parameter and chart
 * view models must be set before a test starts.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Windows;
using OxyPlot;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Lib.Services;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Entities.MessageBus;
using BraviNo.Rest.PerfService;
using BraviNo.Rest.Run;
using BraviNo.Rest.Run.Perf;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// The figures of a running or finished load test.
    /// </summary>
    public class TestStat
    {
        public double AveRespTime { get; set; }
        public int MaxRespTime { get; set; }
        public int MinRespTime { get; set; }
        public int BytesPerSec { get; set; }
        public int NumVirtualUsers { get; set; }
        public int ResponseCount { get; set; }
        public int RespPerSec { get; set; }
        /// <summary>
        /// Milliseconds from the start of the test to the latest reported call, measured with the
        /// local clock.
        /// </summary>
        public double ExecTimeTotalMsec { get; set; }
    }

    /// <summary>
    /// A load-test tab: runs SimpleTestStrategy with the tab's request and parameters, and feeds
    /// each call into the charts, the stats and, when connected, the central server.
    /// </summary>
    public class PerfTestViewModel : ReactiveValidatedObject
    {
        /// <summary>
        /// Replaced on every start; Stop and ShowCall act on whichever strategy the latest start
        /// created.
        /// </summary>
        private SimpleTestStrategy strategy;
        /// <summary>
        /// Local time taken after the charts are cleared, the base of ExecTimeTotalMsec.
        /// </summary>
        private DateTime started;

        public PerfTestViewModel()
        {
            AppliesTo = AppConstants.AppliesToGlobal;
            TestStatInfo = new TestStat();

            // StartTest runs in the background, and anything it throws, such as a Url that is not
            // absolute, goes to the bus as a message.
            StartTestCommand = new ReactiveAsyncCommand();
            StartTestCommand.RegisterAsyncAction(_ => StartTest());
            StartTestCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));

            StopTestCommand = new ReactiveAsyncCommand();
            // Stopping before any test has been started does nothing.
            StopTestCommand.RegisterAsyncAction(_ => { if (strategy != null) ((ITestStrategy)strategy).Stop(); });
            StopTestCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));

            // A central server starts and stops the tests of the agents connected to it.
            RestBus.listen<StartDistributedTestMessage>().ObserveOnDispatcher().Subscribe(_ => { if (DistributedTestClient != null) StartTestCommand.Execute(null); });
            // A tab with no DistributedTestClient ignores both messages, so only agent tabs follow
            // the server.
            RestBus.listen<StopDistributedTestMessage>().ObserveOnDispatcher().Subscribe(_ => { if (DistributedTestClient != null) StopTestCommand.Execute(null); });
        }

        public string AppliesTo { get; set; }
        public HttpRequestViewModel HttpRequestViewModel { get; set; }
        public SimpleTestViewModel TestStrategyViewModel { get; set; }
        public PerfChartViewModel PerfChartsViewModel { get; set; }
        public ReactiveAsyncCommand StartTestCommand { get; private set; }
        public ReactiveAsyncCommand StopTestCommand { get; private set; }
        /// <summary>
        /// Set while the agent is connected; when it is null the test runs standalone and nothing
        /// is sent.
        /// </summary>
        public DistributedTestClient2 DistributedTestClient { get; set; }

        private string _Url;
        public string Url
        {
            get { return _Url; }
            set
            {
                // The URL is pushed into the request view model too, when one is set, because
                // StartTest builds the call's Uri from this Url and takes the headers and body
                // from the request.
                this.RaiseAndSetIfChanged(x => x.Url, ref _Url, value);
                if (HttpRequestViewModel != null) HttpRequestViewModel.Url = value;
            }
        }

        private TestStat _TestStatInfo;
        public TestStat TestStatInfo
        {
            get { return _TestStatInfo; }
            set { this.RaiseAndSetIfChanged(x => x.TestStatInfo, ref _TestStatInfo, value); }
        }

        private string _TestStatusMessage;
        public string TestStatusMessage
        {
            get { return _TestStatusMessage; }
            set { this.RaiseAndSetIfChanged(x => x.TestStatusMessage, ref _TestStatusMessage, value); }
        }

        private void StartTest()
        {
            var uri = new Uri(Url);
            var request = HttpRequestViewModel;
            var cfg = new ClientConfig(AppliesTo, Url)
            {
                AuthenticationMode = ClientAuthModeCop.getAuthModeEnum($"{uri.Host}:{uri.Port}", AppliesTo)
            };
            // Headers, body, files and script are taken from the request as they stand when the
            // test starts.
            var call = new RestCop.RestCall(uri, HttpHeaderParser.parse(request.RequestHeaderText), request.RequestBodyText,
                request.RequestParamIsNameValue, HttpHelper.convertMethod(request.HttpMethod), cfg,
                request.HttpFiles.ToList(), request.ScriptViewModel.Script);

            var parameters = TestStrategyViewModel;
            // Duration is entered in seconds and passed in milliseconds: 30 becomes 30000.
            strategy = SimpleTestStrategy.Create(AppliesTo, parameters.NumVirtualUsers, parameters.Duration * 1000, parameters.InvokeInterval, parameters.Rampup);
            // Log messages are assigned on whatever thread reports them.
            strategy.Log.Subscribe(s => TestStatusMessage = s);
            // The call is read as it is reported; the charts and stats are updated on the UI thread
            // (this runs on a pool thread, which has no dispatcher of its own).
            strategy.CallState
                .Select(c => new { Seconds = (DateTime.UtcNow - c.startTime).TotalSeconds, Elapsed = c.elapsed.TotalMilliseconds, Code = c.resp.StatusCode, Users = c.userCount })
                .ObserveOn(RxApp.DeferredScheduler)
                .Subscribe(c => ShowCall(c.Seconds, c.Elapsed, c.Code, c.Users));

            // Invoke waits until the old points are gone, and Execute comes later, so no point of
            // this run is cleared.
            Application.Current.Dispatcher.Invoke(new Action(ClearCharts));
            // Set after clearing and before the test runs, so the elapsed time covers only this
            // run.
            started = DateTime.Now;
            if (DistributedTestClient != null)
            {
                // The server gets the same parameters, with Duration also in milliseconds.
                DistributedTestClient.SendPerfStrategy(new TestStrategy
                {
                    Url = Url, Verb = request.HttpMethod, Body = request.RequestBodyText, Duration = parameters.Duration * 1000,
                    InvokeInterval = parameters.InvokeInterval, NumVirtualUsers = parameters.NumVirtualUsers, Rampup = parameters.Rampup
                });
            }

            // Init must receive the call before Execute runs it.
            ITestStrategy test = strategy;
            test.Init(call);
            test.Execute();
        }

        private void ClearCharts()
        {
            PerfChartsViewModel.RawLineSeries.Points.Clear();
            PerfChartsViewModel.AveLineSeries.Points.Clear();
            PerfChartsViewModel.LimitLineSeries.Points.Clear();
            PerfChartsViewModel.RateLineSeries.Points.Clear();
            PerfChartsViewModel.HttpStatusPieSeries.Slices.Clear();
        }

        private void ShowCall(double seconds, double elapsed, HttpStatusCode code, int users)
        {
            var charts = PerfChartsViewModel;
            // Raw per-call points are optional; the average, limit, rate and status plots are
            // updated on every call.
            if (TestStrategyViewModel.CanPlotRawData)
            {
                charts.RawLineSeries.Points.Add(new DataPoint(seconds, elapsed));
            }
            charts.AveLineSeries.Points.Add(new DataPoint(seconds, strategy.CurrentAveResponse));
            charts.LimitLineSeries.Points.Add(new DataPoint(seconds, TestStrategyViewModel.LimitLine));
            // The rate chart's x axis is the number of virtual users, not seconds.
            charts.RateLineSeries.Points.Add(new DataPoint(users, strategy.CurrentResponsePerSec));
            charts.UpdateHttpStatusPlot(code);
            // The points were added to the series directly, so each plot model is told to redraw
            // with refreshed data.
            charts.AvePlotModel.InvalidatePlot(true);
            charts.RatePlotModel.InvalidatePlot(true);
            charts.HttpStatusPlotModel.InvalidatePlot(true);

            // A new TestStat on each call gives RaiseAndSetIfChanged a new reference, so bindings
            // refresh; 2.5 seconds after start, ExecTimeTotalMsec is 2500.
            TestStatInfo = new TestStat
            {
                AveRespTime = strategy.CurrentAveResponse,
                MaxRespTime = strategy.CurrentMaxResponse,
                MinRespTime = strategy.CurrentMinResponse,
                BytesPerSec = strategy.CurrentBytesPerSec,
                NumVirtualUsers = users,
                ResponseCount = strategy.CurrentResponseCount,
                RespPerSec = strategy.CurrentResponsePerSec,
                ExecTimeTotalMsec = (DateTime.Now - started).TotalMilliseconds
            };

            if (DistributedTestClient != null)
            {
                // The server receives the figures just stored in TestStatInfo, plus status counts
                // read back from the pie slices (label as code, value as count); TotalSeconds is
                // truncated, so 12345.6 ms gives 12.
                DistributedTestClient.SendPerfData(new PerfData
                {
                    AgentCount = users,
                    Average = TestStatInfo.AveRespTime,
                    BytesPerUnitTime = TestStatInfo.BytesPerSec,
                    ExecutionTime = TimeSpan.FromMilliseconds(TestStatInfo.ExecTimeTotalMsec).ToString(),
                    MaxRespTime = TestStatInfo.MaxRespTime,
                    MinRespTime = TestStatInfo.MinRespTime,
                    ResponseCodes = charts.HttpStatusPieSeries.Slices.Select(s => new ResponseCodes { HttpCode = s.Label, Count = (int)s.Value }).ToList(),
                    ResponseCount = TestStatInfo.ResponseCount,
                    RespPerUnitTime = TestStatInfo.RespPerSec,
                    TotalSeconds = (int)(TestStatInfo.ExecTimeTotalMsec / 1000)
                });
            }
        }
    }
}
