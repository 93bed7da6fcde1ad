/*
 * Builds the three OxyPlot models of a performance chart view and keeps handles to their series
 * and axes, so other code can add data and restyle them later. The constructor runs each setup
 * method once. Those methods fill the public series properties and the private axis fields, and
 * ShowOrHideGrid depends on the axis fields. UpdateHttpStatusPlot counts response codes one at a
 * time into the status pie, holding a lock on this instance while it edits the slices.
 */
namespace BraviNo.Rest.ViewModels
{
    using System.Linq;
    using System.Net;

    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;

    public class PerfChartViewModel
    {
        public PlotModel HttpStatusPlotModel { get; private set; }
        public PlotModel RatePlotModel { get; private set; }
        public PlotModel AvePlotModel { get; private set; }

        /// <summary>
        /// Set by SetupLineSeries to the series already added to AvePlotModel and RatePlotModel, so
        /// points written through these handles appear in those plots.
        /// </summary>
        public LineSeries RawLineSeries { get; set; }
        public LineSeries AveLineSeries { get; set; }
        public LineSeries LimitLineSeries { get; set; }

        /// <summary>
        /// Set by SetupHttpStatusPlot to the only series in HttpStatusPlotModel, so it is the same
        /// object that UpdateHttpStatusPlot reaches through the model's Series list.
        /// </summary>
        public PieSeries HttpStatusPieSeries { get; set; }
        public LineSeries RateLineSeries { get; set; }

        public AreaSeries AreaSeries { get; set; }

        public PerfChartViewModel()
        {
            HttpStatusPlotModel = SetupHttpStatusPlot();
            RatePlotModel = SetupLineSeries("Rate");
            AvePlotModel = SetupLineSeries("Average Response");            
        }

        /// <summary>
        /// Kept so ShowOrHideGrid can change gridline styles after construction; each is null until
        /// SetupLineSeries has run with the matching title.
        /// </summary>
        private LinearAxis AveLineSeries_yAxis, AveLineSeries_xAxis;
        private LinearAxis RateLineSeries_yAxis, RateLineSeries_xAxis;

        private PlotModel SetupLineSeries(string title)
        {
            var plotModel = new PlotModel { Title = title, TitleFontSize = 14 };
            // The title picks the layout: exactly "Average Response" builds the response-time
            // chart with three series, and any other title builds the rate chart with one series.
            if (title == "Average Response")
            {
                AveLineSeries_yAxis = new LinearAxis { Title = "Response time (msec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Left };
                // Minimum 0 pins the left edge at zero seconds; with no maximum set, the upper end
                // follows the data.
                AveLineSeries_xAxis = new LinearAxis { Title = "Test Duration (sec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Bottom, Minimum = 0 };
                plotModel.Axes.Add(AveLineSeries_xAxis);
                plotModel.Axes.Add(AveLineSeries_yAxis);
                var rawSeries = new LineSeries
                {
                    Title = "Raw",
                    StrokeThickness = 1,
                    Color = OxyColors.Navy
                };
                plotModel.Series.Add(rawSeries);
                var avgSeries = new LineSeries
                {
                    Title = "Average",
                    StrokeThickness = 1,
                    Color = OxyColors.Orange
                };
                plotModel.Series.Add(avgSeries);
                var limitSeries = new LineSeries
                {
                    Title = "Limit line",
                    LineStyle = LineStyle.LongDash,
                    StrokeThickness = 0.5,
                    Color = OxyColors.Red
                };
                plotModel.Series.Add(limitSeries);
                // These are the same series objects added to the model above, so points written
                // through RawLineSeries, AveLineSeries or LimitLineSeries are drawn on the Average
                // Response plot.
                RawLineSeries = rawSeries;
                AveLineSeries = avgSeries;
                LimitLineSeries = limitSeries;
            }
            else
            {
                RateLineSeries_yAxis = new LinearAxis { Title = "Rate (resp/sec)", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Left };
                RateLineSeries_xAxis = new LinearAxis { Title = "# Users", MajorGridlineStyle = LineStyle.None, MinorGridlineStyle = LineStyle.None, Position = AxisPosition.Bottom  };
                plotModel.Axes.Add(RateLineSeries_xAxis);
                plotModel.Axes.Add(RateLineSeries_yAxis);
                var rateSeries = new LineSeries
                {
                    Title = "Rate",
                    StrokeThickness = 1,
                    Color = OxyColors.Navy
                };
                plotModel.Series.Add(rateSeries);
                RateLineSeries = rateSeries;
            }
            return plotModel;
        }

        private PlotModel SetupHttpStatusPlot()
        {
            var plotModel = new PlotModel { Title = "Response Codes", TitleFontSize = 14 };
            // An InnerDiameter of 0.2 draws a ring instead of a full disc, and AngleSpan 360 with
            // StartAngle 0 spreads the slices over the whole circle.
            var pieSeries = new PieSeries
            {
                InnerDiameter = 0.2,
                ExplodedDistance = 0,
                Stroke = OxyColors.Black,
                StrokeThickness = 1,
                AngleSpan = 360,
                StartAngle = 0,
            };
            // This placeholder slice fills the whole pie until a test starts; each run clears the pie
            // before its first code arrives.
            pieSeries.Slices.Add(new PieSlice("Test Not Started", 100) { IsExploded = true });
            HttpStatusPieSeries = pieSeries;
            plotModel.Series.Add(pieSeries);
            return plotModel;
        }


        /// <summary>
        /// Sets gridlines on all four axes of both line charts at once: true gives solid major and
        /// dashed minor lines, and false removes both.
        /// </summary>
        public void ShowOrHideGrid(bool showGrid)
        {
            if (showGrid)
            {
                AveLineSeries_yAxis.MajorGridlineStyle = LineStyle.Solid;
                AveLineSeries_xAxis.MajorGridlineStyle = LineStyle.Solid;
                AveLineSeries_yAxis.MinorGridlineStyle = LineStyle.Dash;
                AveLineSeries_xAxis.MinorGridlineStyle = LineStyle.Dash;
                RateLineSeries_yAxis.MajorGridlineStyle = LineStyle.Solid;
                RateLineSeries_xAxis.MajorGridlineStyle = LineStyle.Solid;
                RateLineSeries_yAxis.MinorGridlineStyle = LineStyle.Dash;
                RateLineSeries_xAxis.MinorGridlineStyle = LineStyle.Dash;
            }
            else
            {
                AveLineSeries_yAxis.MajorGridlineStyle = LineStyle.None;
                AveLineSeries_xAxis.MajorGridlineStyle = LineStyle.None;
                AveLineSeries_yAxis.MinorGridlineStyle = LineStyle.None;
                AveLineSeries_xAxis.MinorGridlineStyle = LineStyle.None;
                RateLineSeries_yAxis.MajorGridlineStyle = LineStyle.None;
                RateLineSeries_xAxis.MajorGridlineStyle = LineStyle.None;
                RateLineSeries_yAxis.MinorGridlineStyle = LineStyle.None;
                RateLineSeries_xAxis.MinorGridlineStyle = LineStyle.None;
            }
        }

        /// <summary>
        /// Counts one response by its status code. The enum name becomes the slice label. An
        /// existing slice with that label is replaced by one whose value is one higher, and a code
        /// not seen before gets a new slice of 1. For example, a second OK response turns slice
        /// (OK, 1) into (OK, 2). Values are raw counts, and the pie shows each one as its share of
        /// the total.
        /// </summary>
        internal void UpdateHttpStatusPlot(HttpStatusCode httpStatusCode)
        {
            // Oxyplot is not thread safe, so we use a lock
            var plotSeries = HttpStatusPlotModel.Series.FirstOrDefault();
            if (plotSeries != null)
            {
                var statusPieSeries = (PieSeries)plotSeries;
                var foundItem = false;
                var statusCodeStr = System.Enum.GetName(typeof(System.Net.HttpStatusCode), httpStatusCode);
                lock (this)
                {
                    for (var i = 0; i < statusPieSeries.Slices.Count; i++)
                    {
                        var slice = statusPieSeries.Slices[i];
                        // Matching is by label text, so the "Test Not Started" slice never matches
                        // a status name and is never counted up here. Writing the new slice back
                        // at the same index keeps its position, and copying Fill and IsExploded
                        // keeps its look.
                        if (slice.Label == statusCodeStr)
                        {
                            foundItem = true;
                            // A slice's value is read-only: the slice is replaced by one counted up.
                            statusPieSeries.Slices[i] = new PieSlice(slice.Label, slice.Value + 1) { IsExploded = slice.IsExploded, Fill = slice.Fill };
                        }
                    }
                    // A new slice goes into HttpStatusPieSeries, the same series found above, and
                    // starts exploded like the placeholder.
                    if (!foundItem)
                    {
                        HttpStatusPieSeries.Slices.Add(new PieSlice(statusCodeStr, 1) { IsExploded = true });
                    }
                }
            }
        }

    }
}
