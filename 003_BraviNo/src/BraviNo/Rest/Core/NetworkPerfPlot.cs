/*
 * Keeps the data behind five OxyPlot line charts of HttpWebRequest counters: RatesPlot holds
 * created, aborted and failed requests per second, and AvePlot holds average lifetime and queue
 * time. Each chart's series reads its points straight from a List<DatePoint> field. The Add
 * methods append to that list and then call InvalidatePlot(true) so OxyPlot reads the data again;
 * Reset clears the lists and redraws the charts empty. RatesPlot builds its models with AvePlot's
 * static createPlotModel and createSeries, so all five charts share one axis layout. RatesPlot
 * also keeps two size lists that have no chart of their own.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace BraviNo.Rest.Core
{
    /// <summary>
    /// RatesPlot holds three plots for Created/Sec, Failed/Sec and Aborted/Sec
    /// </summary>
    [Serializable]
    public class RatesPlot
    {
        internal List<DatePoint> createdPerSecPoints;
        internal List<DatePoint> abortedPerSecPoints;
        internal List<DatePoint> failedPerSecPoints;
        /// <summary>
        /// Filled by AddSizePerSecPoint but not bound to any plot model here, so adding to it needs
        /// no redraw.
        /// </summary>
        internal List<DatePoint> sizePerSecPoints;
        /// <summary>
        /// Pairs an agent count (x) with a size value (y) for each AddSizePerSecPoint call.
        /// </summary>
        internal List<XyPoint> sizePerAgentCountPoints;
        internal PlotModel failedPerSecPlotModel;
        internal PlotModel createdPerSecPlotModel;
        internal PlotModel abortedPerSecPlotModel;

        public RatesPlot()
        {
            this.createdPerSecPoints = new List<DatePoint>();
            this.abortedPerSecPoints = new List<DatePoint>();
            this.failedPerSecPoints = new List<DatePoint>();
            this.sizePerSecPoints = new List<DatePoint>();
            this.sizePerAgentCountPoints = new List<XyPoint>();
            // Each series is built over the same list instance that the Add methods append to;
            // assigning a new list to the field later would leave the chart drawing the old list.
            this.createdPerSecPlotModel = AvePlot.createPlotModel("HttpWebRequests Created/sec", AvePlot.createSeries("Created", this.createdPerSecPoints));
            this.abortedPerSecPlotModel = AvePlot.createPlotModel("HttpWebRequests Aborted/sec", AvePlot.createSeries("Aborted", this.abortedPerSecPoints));
            this.failedPerSecPlotModel = AvePlot.createPlotModel("HttpWebRequests Failed/sec", AvePlot.createSeries("Failed", this.failedPerSecPoints));
        }

        public void AddCreatedPerSecPoint(DatePoint p)
        {
            this.createdPerSecPoints.Add(p);
            // Without this call, OxyPlot keeps drawing the data it read before; passing true makes
            // it read ItemsSource again.
            this.createdPerSecPlotModel.InvalidatePlot(true);
        }

        public void AddAbortedPerSecPoint(DatePoint p)
        {
            this.abortedPerSecPoints.Add(p);
            this.abortedPerSecPlotModel.InvalidatePlot(true);
        }

        public void AddFailedPerSecPoint(DatePoint p)
        {
            this.failedPerSecPoints.Add(p);
            this.failedPerSecPlotModel.InvalidatePlot(true);
        }

        public void AddSizePerSecPoint(int agentCount, DatePoint p)
        {
            // Example: agentCount 5 and a point with value 2.5 add the pair (5.0, 2.5).
            this.sizePerAgentCountPoints.Add(new XyPoint { xValue = Convert.ToDouble(agentCount), yValue = p.value });
            this.sizePerSecPoints.Add(p);
        }

        public void Reset()
        {
            this.sizePerAgentCountPoints.Clear();
            this.createdPerSecPoints.Clear();
            this.failedPerSecPoints.Clear();
            this.abortedPerSecPoints.Clear();
            this.sizePerSecPoints.Clear();
            // Clearing the lists does not redraw anything, so each chart is invalidated to show as
            // empty.
            this.failedPerSecPlotModel.InvalidatePlot(true);
            this.createdPerSecPlotModel.InvalidatePlot(true);
            this.abortedPerSecPlotModel.InvalidatePlot(true);
        }

        public PlotModel CreatedPerSecPlotModel { get { return this.createdPerSecPlotModel; } }

        public PlotModel FailedPerSecPlotModel { get { return this.failedPerSecPlotModel; } }

        public PlotModel AbortedPerSecPlotModel { get { return this.abortedPerSecPlotModel; } }
    }

    /// <summary>
    /// AvePlot holds two plots for AverageLifetime and AverageQueueTime
    /// </summary>
    [Serializable]
    public class AvePlot
    {
        internal List<DatePoint> aveLifetimePoints;
        internal List<DatePoint> aveQueuetimePoints;
        internal PlotModel aveLifeTimePlotModel;
        internal PlotModel aveQueueTimePlotModel;

        public AvePlot()
        {
            this.aveLifetimePoints = new List<DatePoint>();
            this.aveQueuetimePoints = new List<DatePoint>();
            this.aveLifeTimePlotModel = createPlotModel("HttpWebRequest Average Lifetime", createSeries("Lifetime", this.aveLifetimePoints));
            this.aveQueueTimePlotModel = createPlotModel("HttpWebRequest Average Queue Time", createSeries("Queue time", this.aveQueuetimePoints));
        }

        /// <summary>
        /// A line over the points' times and values, read from the list at each redraw.
        /// </summary>
        internal static Series createSeries(string title, List<DatePoint> points)
        {
            return new LineSeries
            {
                Title = title,
                ItemsSource = points,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((DatePoint)item).Timestamp), ((DatePoint)item).value)
            };
        }

        public void AddAveLifetimePoint(DatePoint p)
        {
            this.aveLifetimePoints.Add(p);
            this.aveLifeTimePlotModel.InvalidatePlot(true);
        }

        public void AddAveQueuetimePoint(DatePoint p)
        {
            this.aveQueuetimePoints.Add(p);
            this.aveQueueTimePlotModel.InvalidatePlot(true);
        }

        public void Reset()
        {
            this.aveLifetimePoints.Clear();
            this.aveQueuetimePoints.Clear();
            // As in RatesPlot.Reset, the invalidation is what makes the emptied lists show.
            this.aveQueueTimePlotModel.InvalidatePlot(true);
            this.aveLifeTimePlotModel.InvalidatePlot(true);
        }

        public PlotModel AveQueueTimePlotModel { get { return this.aveQueueTimePlotModel; } }

        public PlotModel AveLifeTimePlotModel { get { return this.aveLifeTimePlotModel; } }

        internal static PlotModel createPlotModel(string plotTitle, Series series)
        {
            var plotModel = new PlotModel();
            plotModel.Title = plotTitle;
            plotModel.TitleFontSize = 13.0;
            plotModel.IsLegendVisible = true;
            // Values run on the left axis, whose lower end is fixed at -1 so a series at zero sits
            // above the axis line; MaximumPadding leaves 10% room above the highest value.
            var valueAxis = new LinearAxis
            {
                Title = "Value",
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dot,
                Position = AxisPosition.Left,
                IsAxisVisible = true,
                MaximumPadding = 0.1,
                MinimumPadding = 0.1,
                Minimum = -1.0
            };

            // The time axis labels only minutes and seconds, so times an hour apart show the same
            // label; zooming is enabled on it.
            var timeAxis = new DateTimeAxis
            {
                Title = "Time",
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dot,
                Position = AxisPosition.Bottom,
                StringFormat = "mm:ss",
                IsZoomEnabled = true,
                MaximumPadding = 0.1,
                MinimumPadding = 0.1
            };
            plotModel.Axes.Add(valueAxis);
            plotModel.Axes.Add(timeAxis);
            // Each model holds only the one series it is given, drawn against the two axes added
            // just before.
            plotModel.Series.Add(series);
            return plotModel;
        }
    }
}
