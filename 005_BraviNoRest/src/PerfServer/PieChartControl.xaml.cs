/*
 * Builds an OxyPlot pie chart of response codes that starts with a single placeholder slice.
 * Callers set a slice's value by its label, and a label not seen before gets a new exploded slice.
 * PieChartControl creates the view model and makes it the data context before it loads its XAML.
 */
using System.Linq;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace BraviNo.Rest.PerfServer
{
	public class PieChartViewModel
	{
		public PieChartViewModel()
		{
			HttpStatusPlotModel = SetupHttpStatusPlot();
		}
		public PlotModel HttpStatusPlotModel { get; private set; }
		public PieSeries HttpStatusPieSeries { get; set; }

		/// <summary>
		/// Labels are matched exactly, and a matching slice keeps its fill and exploded state.
		/// Nothing here removes the "Test Not Started" slice, so it stays beside the real codes.
		/// The lock is taken on this view model.
		/// </summary>
		internal void UpdateHttpStatusPlot( string httpStatusCode, double value )
		{
			var mainSeries = HttpStatusPlotModel.Series.FirstOrDefault();
			if( mainSeries != null )
			{
				var pieSeries = (PieSeries)mainSeries;

				bool exists = false;

				// We must lock in order to prevent received results from colliding with each other
				//
				lock( this )
				{
					for( var i = 0; i < pieSeries.Slices.Count; i++ )
					{
						var slice = pieSeries.Slices[i];
						if( slice.Label == httpStatusCode )
						{
							exists = true;

							// A slice's value is read-only: the slice is replaced by one with the new value.
							pieSeries.Slices[i] = new PieSlice( slice.Label, value ) { IsExploded = slice.IsExploded, Fill = slice.Fill };
						}
					}

					if( !exists )
					{
						// New slices go to HttpStatusPieSeries, which is the series that
						// SetupHttpStatusPlot put first in the model, unless that property has
						// been reassigned since.
						HttpStatusPieSeries.Slices.Add( new PieSlice( httpStatusCode, value ) { IsExploded = true } );
					}
				}
			}
		}

		private PlotModel SetupHttpStatusPlot()
		{
			PlotModel plotModel = new PlotModel { Title = "Response Codes", TitleFontSize = 14 };

			PieSeries series = new PieSeries();
			series.Slices.Add( new PieSlice( "Test Not Started", 100 ) { IsExploded = true } );

			// A 360-degree span starting at angle 0 draws a full ring, and an inner diameter of
			// 0.2 leaves a hole in the middle.
			series.InnerDiameter = 0.2;
			series.ExplodedDistance = 0.0;
			series.Stroke = OxyColors.Black;
			series.StrokeThickness = 1.0;
			series.AngleSpan = 360;
			series.StartAngle = 0;

			this.HttpStatusPieSeries = series;

			plotModel.Series.Add( series );

			return plotModel;
		}
	}


	/// <summary>
	/// Interaction logic for PieChartControl.xaml
	/// </summary>
	public partial class PieChartControl : UserControl
	{
		public PieChartViewModel ViewModel;

		public PieChartControl()
		{
			ViewModel = new PieChartViewModel();

			DataContext = ViewModel;

			InitializeComponent();
		}
	}
}
