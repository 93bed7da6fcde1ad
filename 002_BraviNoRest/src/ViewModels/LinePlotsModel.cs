/*
 * Plots response times per base URL on one OxyPlot chart. The constructor pre-creates 150 untitled
 * LineSeries; an untitled series is free, and a host claims one by giving it its base URL as
 * Title, which is also added to PlotTitles. NewUriDetectedMessage and AddDataPointMessage from
 * RestBus claim series and add points. DeletePlotCommand clears the selected series, or every
 * titled one for "All", emptying its points and title so it returns to the pool. The static KEY
 * lock is shared by every instance and guards ClearPlot, RefreshPlot and AddDataPoint.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Timers;
using BraviNo.Core.Extensions;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
	public class LinePlotsModel : ReactiveValidatedObject
	{
		private static object KEY = new object();
		private double _CanDeleteOpacity;
		public double CanDeleteOpacity
		{
			get { return _CanDeleteOpacity; }
			set { this.RaiseAndSetIfChanged(x => x.CanDeleteOpacity, ref _CanDeleteOpacity, value); }
		}
		private PlotModel _Plot;
		public PlotModel Plot
		{
			get { return _Plot; }
			set { this.RaiseAndSetIfChanged(x => x.Plot, ref _Plot, value); }
		}
		private ObservableAsPropertyHelper<System.Windows.Visibility> _HasLinePlots;

		public ReactiveAsyncCommand DeletePlotCommand { get; private set; }
		public ReactiveCollection<string> PlotTitles { get; private set; }

		public System.Windows.Visibility HasLinePlots { get { return _HasLinePlots.Value; } }


		private bool _CanDeletePlot;
		public bool CanDeletePlot
		{
			get { return _CanDeletePlot; }
			set { this.RaiseAndSetIfChanged(x => x.CanDeletePlot, ref _CanDeletePlot, value); }
		}

		private string _SelectedPlotTitle;
		public string SelectedPlotTitle
		{
			get { return _SelectedPlotTitle; }
			set
			{
				this.RaiseAndSetIfChanged(x => x.SelectedPlotTitle, ref _SelectedPlotTitle, value);
				// Deleting is enabled for any non-blank selection, including "All"; otherwise the
				// button is drawn at half opacity.
				CanDeletePlot = !String.IsNullOrWhiteSpace(SelectedPlotTitle);
				CanDeleteOpacity = CanDeletePlot ? 1 : 0.5;
			}
		}

		public LinePlotsModel()
		{
			CanDeleteOpacity = 0.5;
			Plot = new PlotModel();
			Plot.Axes.Add(new LinearAxis { Title = "Response time (msec)", MajorGridlineStyle = LineStyle.Dash, MinorGridlineStyle = LineStyle.Dot, Position = AxisPosition.Left });
			Plot.Axes.Add(new LinearAxis { Title = "# Calls", MajorGridlineStyle = LineStyle.Dash, MinorGridlineStyle = LineStyle.Dot, Position = AxisPosition.Bottom });
			for (int i = 0; i < 150; i++)
			{
				Plot.Series.Add(new LineSeries { MarkerType = MarkerType.Triangle });
			}
			this.PlotTitles = new ReactiveCollection<string>();
			this.PlotTitles.Add("All");
			// Every series is still untitled at this point, so PlotTitles begins with only "All".
			foreach (string t in Plot.Series.Where(r => !String.IsNullOrWhiteSpace(r.Title)).Select(r => r.Title))
			{
				this.PlotTitles.Add(t);
			}

			// Since "All" is in the list from the start, plots exist only when the count exceeds
			// one; the initial value is Collapsed.
			_HasLinePlots = this.PlotTitles.CollectionCountChanged.Select(
				count => (count > 1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
			).ToProperty(this, x => x.HasLinePlots, System.Windows.Visibility.Collapsed);

			DeletePlotCommand = new ReactiveAsyncCommand();
			DeletePlotCommand.Subscribe(_ =>
			{
				if (!String.IsNullOrWhiteSpace(SelectedPlotTitle))
				{
					if (SelectedPlotTitle == "All")
					{
						// ToArray takes a snapshot because ClearPlot removes each title from
						// PlotTitles while the loop runs.
						foreach (string title in this.PlotTitles.ToArray())
						{
							if (title != "All")
							{
								this.ClearPlot(title);
							}
						}
					}
					else {
						this.ClearPlot(SelectedPlotTitle);
					}
				}

			});

			RestBus.listen<NewUriDetectedMessage>().Subscribe(plot =>
			{
				// Only the exact "http" scheme claims a series here; other schemes can still get
				// one through AddDataPoint.
				if (plot.Uri.Scheme == "http")
				{
					string title = plot.Uri.GetBaseUrl();
					// A series is claimed when the number of series with this title is not exactly
					// one, normally because none has it yet.
					if (Plot.Series.Count(f => f.Title == title) != 1)
					{
						//Grab an item that hasn't yet been initialized for a Title.
						//No need to test if its null, since this shouldn't ever happen,
						//unless there are more than 150
						//Different hosts being tested!!!
						var line = Plot.Series.
									Cast<LineSeries>().
									First(f => String.IsNullOrWhiteSpace(f.Title));
						line.Title = plot.Uri.GetBaseUrl();
						this.raisePropertyChanged("Plot");
						this.PlotTitles.Add(line.Title);
					}
				}
			});

			RestBus.listen<AddDataPointMessage>().Subscribe(AddDataPoint);
		}

		private void ClearPlot(string plotToClear)
		{
			lock (KEY)
			{
				//Find On the Plot
				var seriesToClear = Plot.Series.FirstOrDefault(p => p.Title == plotToClear);
				if (seriesToClear != null)
				{
					// Reset all of the LineSerie data.
					(seriesToClear as LineSeries).Points.Clear();
					(seriesToClear as LineSeries).Title = null;

					// Purge the timestamps associated with this LineSerie
					UriInvokeTracker.Value.Clear(plotToClear);
					this.raisePropertyChanged("Plot");
					Plot.InvalidatePlot(true);
				}
				// The title leaves PlotTitles even when no series carried it.
				PlotTitles.Remove(plotToClear);
			}
		}
		/// <summary>
		/// Refreshes the plot.
		/// </summary>
		internal void RefreshPlot(bool p)
		{
			lock (KEY)
			{
				// p goes straight to InvalidatePlot, where true also has OxyPlot refresh the
				// series data before redrawing.
				Plot.InvalidatePlot(p);
			}
		}

		private void AddDataPoint(AddDataPointMessage pt)
		{
			lock (KEY)
			{
				// Points for an unseen base URL claim a free series first, so the title list stays
				// in step with the plot.
				var s = Plot.Series.FirstOrDefault(f => f.Title == pt.Uri.GetBaseUrl());
				if (s == null)
				{
					//Grab an item that hasn't yet been initialized for a Title
					s = Plot.Series.Cast<LineSeries>().First(f => String.IsNullOrWhiteSpace(f.Title));
					s.Title = pt.Uri.GetBaseUrl();
					PlotTitles.Add(s.Title);
				}
				if (s != null)
				{
					((LineSeries)s).Points.Add(new DataPoint(pt.X, pt.Y));
					this.raisePropertyChanged("Plot");
				}
			}
		}
	}
}
