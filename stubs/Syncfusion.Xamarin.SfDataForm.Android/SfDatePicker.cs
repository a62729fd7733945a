// Stand-in for the Syncfusion DataForm date editor (Syncfusion.Xamarin.SfDataForm.Android):
// holds the chosen date; the device prints it and sets it by "type onDatePicker 2027-01-31".
using System;
using System.Globalization;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Syncfusion.Android.DataForm.Editors
{
	public class SfDatePicker : View, IDeviceScreen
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
		/// The device's "type" on this view: a date such as "2027-01-31" (what a user picks).
		/// </summary>
		public bool Command(string verb, string target, string text)
		{
			if (verb != "type" || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
				return false;
			Date = date.Date;
			return true;
		}

		public string Describe()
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
