/*
 * Runs a short load test against a LocalServer and plots each call's elapsed time with OxyPlot. It
 * then builds a PerfTestReportGenerator from response stats, run parameters, HTTP details and two
 * plots. PrepareReport and then CreateReportFile write a PDF, and the pdftotext command-line tool
 * turns it into text. The title, the stats values, the parameters, a header name, the figure
 * captions and the plot titles are all looked for in that text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Entities.Reporting;
using BraviNo.Rest.Run;
using BraviNo.Rest.Run.Perf;
using OxyPlot;
using OxyPlot.Series;
using RestSharp;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class ReportTests
    {
        [Fact]
        public void PerfReportOfARunHoldsItsParametersStatsAndCharts()
        {
            Initialization.exec();
            var times = new LineSeries();
            SimpleTestStrategy strategy;
            using (var server = new LocalServer())
            {
                // The report's parameters below repeat 2 and 600 as virtual users and duration.
                strategy = SimpleTestStrategy.Create(Wait.Unique("report"), 2, 600, 20, 0);
                ITestStrategy test = strategy;
                // Each point's X is the count so far, giving 0, 1, 2 in arrival order; the lock
                // keeps two overlapping callbacks from reading the same count.
                strategy.CallState.Subscribe(c => { lock (times) times.Points.Add(new DataPoint(times.Points.Count, c.elapsed.TotalMilliseconds)); });
                test.Init(new RestCop.RestCall(server.Url("/report"), new Dictionary<string, string>(), "", false, Method.GET,
                    new ClientConfig { AppliesTo = strategy.AppliesTo }, new List<Tuple<string, string>>(), ""));
                test.Execute();
                // Waits up to five seconds for the strategy to finish on its own before Stop is
                // called.
                Assert.True(Wait.For(() => !strategy.canContinue));
                test.Stop();
            }
            var timesPlot = new PlotModel { Title = "Response times" };
            timesPlot.Series.Add(times);
            var ratePlot = new PlotModel { Title = "Throughput" };
            // Throughput is drawn as one line from zero to the final responses-per-second rate.
            ratePlot.Series.Add(new LineSeries { Points = { new DataPoint(0, 0), new DataPoint(1, strategy.CurrentResponsePerSec) } });

            var stats = new Dictionary<string, string>
            {
                { "Number of Responses", strategy.CurrentResponseCount.ToString() },
                { "Max Response Time", strategy.CurrentMaxResponse + " msec" },
            };
            var parameters = new Dictionary<string, string> { { "Virtual Users", "2" }, { "Duration", "600 msec" } };
            var http = new Dictionary<string, string> { { "Uri", "http://127.0.0.1/report" }, { "Verb", "GET" }, { "Body", "" }, { "Headers", "X-Report: yes" } };
            var report = new PerfTestReportGenerator("load.perf", stats, parameters, 600, 400, http,
                new List<Tuple<string, PlotModel>> { Tuple.Create("Response time", timesPlot), Tuple.Create("Rate", ratePlot) });

            report.PrepareReport();
            var path = report.CreateReportFile();

            Assert.True(File.Exists(path));
            var text = PdfText(path);
            Assert.Contains("load.perf Perf Test Report", text);
            // The count is looked for only near its label, so the same digits elsewhere in the PDF
            // cannot satisfy the check.
            Assert.Contains(strategy.CurrentResponseCount.ToString(), Lines(text, "Number of Responses"));
            Assert.Contains("Virtual Users", text);
            Assert.Contains("600 msec", text);
            Assert.Contains("X-Report", text);
            Assert.Contains("Figure 1. Response time", text);
            Assert.Contains("Figure 2. Rate", text);
            Assert.Contains("Response times", text);
            Assert.Contains("Throughput", text);
            // Two plots were passed in, and the report is expected to hold one temp file for each.
            Assert.Equal(2, report.TempFiles.Count);
        }

        /// <summary>
        /// Returns the first line containing the label plus the next two lines; if no line contains
        /// it, the result is empty.
        /// </summary>
        static string Lines(string text, string label) =>
            string.Join("\n", text.Split('\n').SkipWhile(l => !l.Contains(label)).Take(3));

        static string PdfText(string path)
        {
            // The trailing "-" sends the text to standard output, and -layout keeps the page's
            // columns so a label and its value stay close together. The output is read to the end
            // before WaitForExit, so a full pipe cannot block the child process.
            var run = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true });
            var text = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return text;
        }
    }
}
