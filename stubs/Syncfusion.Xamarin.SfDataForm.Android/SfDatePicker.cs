// Stand-in for the Syncfusion DataForm date editor (Syncfusion.Xamarin.SfDataForm.Android):
// holds the chosen date; the device prints it and sets it from typed text.
using System;
using System.Globalization;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Syncfusion.Android.DataForm.Editors
{
	public class SfDatePicker : View
	{
		public SfDatePicker(Context context) : base(context)
		{
		}

		public SfDatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DateTime? Date { get; set; }
		public int TextColor { get; set; }

		/// <summary>
		/// Sets the date from text such as "2027-01-31" (what a user picks).
		/// </summary>
		public void PickDate(string text)
		{
			Date = DateTime.Parse(text, CultureInfo.InvariantCulture).Date;
		}

		public override string ToString()
		{
			return Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
		}
	}
}

namespace Com.Syncfusion.DataForm
{
	/// <summary>
	/// The data form's own namespace; nothing of it is used.
	/// </summary>
	internal static class DataFormNamespace
	{
	}
}
