// Stand-in for the Syncfusion schedule view (Syncfusion.Xamarin.SfSchedule.Android), month view only:
// holds the appointments and settings the app sets, raises MonthCellLoaded for each cell it lays out
// and CellDoubleTapped when a day is double-tapped; the device prints the month's marked days and
// taps a day by "type schedule tap 15" or "type schedule double 15".
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Com.Syncfusion.Schedule.Enums;
using Java.Util;

namespace Com.Syncfusion.Schedule
{
	public class SfSchedule : View, IDeviceScreen
	{
		private DateTime visibleMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

		public SfSchedule(Context context) : base(context)
		{
		}

		public SfSchedule(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<CellTappedEventArgs> CellDoubleTapped;
		public event EventHandler<MonthCellLoadedEventArgs> MonthCellLoaded;

		public Calendar SelectedDate { get; set; }
		public ScheduleView ScheduleView { get; set; }
		public bool EnableNavigation { get; set; }
		/// <summary>Java day constant: 1 = Sunday, 2 = Monday.</summary>
		public int FirstDayOfWeek { get; set; } = 1;
		public double HeaderHeight { get; set; }
		public double ViewHeaderHeight { get; set; }
		public object ItemsSource { get; set; }
		public MonthViewSettings MonthViewSettings { get; set; }

		public void Backward()
		{
			visibleMonth = visibleMonth.AddMonths(-1);
		}

		public void Forward()
		{
			visibleMonth = visibleMonth.AddMonths(1);
		}

		/// <summary>
		/// A user's double tap on a day of the shown month: selects it and raises CellDoubleTapped.
		/// </summary>
		public void DoubleTapDay(int day)
		{
			TapDay(day);
			CellDoubleTapped?.Invoke(this, new CellTappedEventArgs { Calendar = SelectedDate });
		}

		/// <summary>
		/// A user's tap on a day of the shown month: selects it.
		/// </summary>
		public void TapDay(int day)
		{
			SelectedDate = ToCalendar(visibleMonth.AddDays(day - 1));
		}

		/// <summary>
		/// Lays out the month's cells (six weeks from FirstDayOfWeek), raising MonthCellLoaded for each,
		/// and describes the shown month's days that carry appointments, e.g. "3 S C" for a day with a
		/// "System Post" and a "Custom Post".
		/// </summary>
		public string Describe()
		{
			int offset = ((int)visibleMonth.DayOfWeek - (FirstDayOfWeek - 1) + 7) % 7;
			DateTime first = visibleMonth.AddDays(-offset);
			var shown = new System.Collections.Generic.List<DateTime>();
			for (int i = 0; i < 42; i++)
			{
				DateTime day = first.AddDays(i);
				var args = new MonthCellLoadedEventArgs
				{
					Calendar = ToCalendar(day),
					IsPreviousMonthDate = day < visibleMonth,
					IsNextMonthDate = day >= visibleMonth.AddMonths(1),
					IsToday = day == DateTime.Today
				};
				MonthCellLoaded?.Invoke(this, args);
				if (args.View == null && !args.IsPreviousMonthDate && !args.IsNextMonthDate)
					shown.Add(day);
			}
			var appointments = (ItemsSource as IEnumerable)?.OfType<ScheduleAppointment>().ToList() ?? new System.Collections.Generic.List<ScheduleAppointment>();
			var marks = shown.Select(day => new
			{
				day,
				subjects = appointments.Where(a => a.StartTime != null && ToDate(a.StartTime) == day)
					.Select(a => (a.Subject ?? "?").Substring(0, 1)).Distinct().OrderBy(s => s).ToList()
			}).Where(m => m.subjects.Count > 0).Select(m => m.day.Day + " " + string.Join(" ", m.subjects));
			string selected = SelectedDate == null ? "" : " selected " + ToDate(SelectedDate).ToString("yyyy-MM-dd");
			return visibleMonth.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + selected + ": " + string.Join(" | ", marks);
		}

		/// <summary>
		/// The device's "type" on this view: "tap 15" or "double 15" for the 15th of the shown month.
		/// </summary>
		public bool Command(string verb, string target, string text)
		{
			var words = (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (verb != "type" || words.Length != 2 || !int.TryParse(words[1], out int day))
				return false;
			if (words[0] == "double")
				DoubleTapDay(day);
			else
				TapDay(day);
			return true;
		}

		private static Calendar ToCalendar(DateTime day)
		{
			Calendar calendar = Calendar.Instance;
			calendar.Set(day.Year, day.Month - 1, day.Day, 0, 0, 0);
			return calendar;
		}

		private static DateTime ToDate(Calendar calendar)
		{
			return new DateTime(calendar.Get(CalendarField.Year), calendar.Get(CalendarField.Month) + 1, calendar.Get(CalendarField.DayOfMonth));
		}
	}

	public class ScheduleAppointmentCollection : ObservableCollection<ScheduleAppointment>
	{
	}

	public class ScheduleAppointment
	{
		public Calendar StartTime { get; set; }
		public Calendar EndTime { get; set; }
		public string Subject { get; set; }
		public double MinHeight { get; set; }
		public int Color { get; set; }
	}

	public class MonthViewSettings
	{
		public int TodayBackgroundColor { get; set; }
	}

	public class CellStyle
	{
		public float TextSize { get; set; }
		public int TextColor { get; set; }
	}

	public class MonthCellLoadedEventArgs : EventArgs
	{
		public Calendar Calendar { get; set; }
		public bool IsNextMonthDate { get; set; }
		public bool IsPreviousMonthDate { get; set; }
		public bool IsToday { get; set; }
		public View View { get; set; }
		public CellStyle CellStyle { get; set; }
	}

	public class CellTappedEventArgs : EventArgs
	{
		public Calendar Calendar { get; set; }
	}
}

namespace Com.Syncfusion.Schedule.Enums
{
	public enum ScheduleView
	{
		DayView,
		WeekView,
		WorkWeekView,
		MonthView
	}
}
