// Stand-in for the Syncfusion circular gauge view (Syncfusion.Xamarin.SfGauge.Android):
// holds its scales, ranges and headers; the device prints it as its header text and filled value.
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Views;

namespace Com.Syncfusion.Gauges.SfCircularGauge
{
	/// <summary>
	/// It only holds its settings and draws nothing, unlike the Syncfusion gauge, which renders its
	/// scales, ranges and headers on screen.
	/// </summary>
	public class SfCircularGauge : View, IDeviceScreen
	{
		public SfCircularGauge(Context context) : base(context)
		{
		}

		public ObservableCollection<Header> Headers { get; } = new ObservableCollection<Header>();
		public ObservableCollection<CircularScale> CircularScales { get; set; } = new ObservableCollection<CircularScale>();

		/// <summary>
		/// The headers' text and the first range's end on each scale, e.g. "3 (50/100)".
		/// </summary>
		public string Describe()
		{
			string ranges = string.Join(" ", CircularScales.Where(s => s.CircularRanges.Count > 0)
				.Select(s => $"({s.CircularRanges[0].EndValue:0.##}/{s.EndValue:0.##})"));
			return (string.Join(" ", Headers.Select(h => h.Text)) + " " + ranges).Trim();
		}

		public bool Command(string verb, string target, string text) => false;
	}

	public class CircularScale
	{
		public double StartValue { get; set; }
		public double EndValue { get; set; }
		public double StartAngle { get; set; }
		public double SweepAngle { get; set; }
		public double RimWidth { get; set; }
		public double RadiusFactor { get; set; }
		public bool ShowLabels { get; set; }
		public bool ShowTicks { get; set; }
		public ObservableCollection<CircularRange> CircularRanges { get; } = new ObservableCollection<CircularRange>();
	}

	public class CircularRange
	{
		public double StartValue { get; set; }
		public double EndValue { get; set; }
		public double Offset { get; set; }
		public double Width { get; set; }
		public ObservableCollection<GaugeGradientStop> GradientStops { get; set; } = new ObservableCollection<GaugeGradientStop>();
	}

	public class GaugeGradientStop
	{
		public double Value { get; set; }
		public int Color { get; set; }
	}

	public class Header
	{
		public string Text { get; set; }
		public PointF Position { get; set; }
		public int TextColor { get; set; }
		public Typeface TextStyle { get; set; }
		public double TextSize { get; set; }
	}
}
