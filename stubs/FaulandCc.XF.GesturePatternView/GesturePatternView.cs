// Stands in for FaulandCc.XF.GesturePatternView: a grid of touch points the user draws a pattern
// over. The completed pattern is raised as one character per touched point, points counted row by
// row from the top left.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FaulandCc.XF.GesturePatternView
{
	public class GesturePatternCompletedEventArgs : EventArgs
	{
		public GesturePatternCompletedEventArgs(string gesturePatternValue)
		{
			GesturePatternValue = gesturePatternValue;
		}

		public string GesturePatternValue { get; }
	}

	public class GesturePatternView : View
	{
		private const string PointIds = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

		public int HorizontalTouchPoints { get; set; } = 3;

		public int VerticalTouchPoints { get; set; } = 3;

		/// <summary>The pattern drawn so far.</summary>
		public string Pattern { get; private set; } = string.Empty;

		public event EventHandler<GesturePatternCompletedEventArgs> GesturePatternCompleted;

		public void Clear()
		{
			Pattern = string.Empty;
		}

		/// <summary>The user drags over the given points (0-based, row by row) and lifts the finger.</summary>
		public void Draw(IEnumerable<int> points)
		{
			var count = Math.Min(HorizontalTouchPoints * VerticalTouchPoints, PointIds.Length);
			Pattern = new string(points.Select(point => point >= 0 && point < count ? PointIds[point] : throw new ArgumentOutOfRangeException(nameof(points))).ToArray());
			GesturePatternCompleted?.Invoke(this, new GesturePatternCompletedEventArgs(Pattern));
		}
	}
}
