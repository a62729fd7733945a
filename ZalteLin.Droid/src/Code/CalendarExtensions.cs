using System;
using Java.Util;

namespace ZalteLin.Droid
{
	public static class CalendarExtensions
	{
		/// <summary>
		/// The date at midnight as a Java calendar (months start at 0 there).
		/// </summary>
		public static Calendar ToCalendar(this DateTime date)
		{
			Calendar calendar = Calendar.Instance;
			calendar.Set(date.Year, date.Month - 1, date.Day, 0, 0, 0);
			return calendar;
		}

		/// <summary>
		/// The calendar's day as a DateTime at midnight.
		/// </summary>
		public static DateTime ToDateTime(this Calendar calendar)
		{
			return new DateTime(calendar.Get(CalendarField.Year), calendar.Get(CalendarField.Month) + 1, calendar.Get(CalendarField.DayOfMonth));
		}

		/// <summary>
		/// True when both calendars are on the same day.
		/// </summary>
		public static bool CompareCalendars(this Calendar first, Calendar second)
		{
			return first.Get(CalendarField.Year) == second.Get(CalendarField.Year)
				&& first.Get(CalendarField.Month) == second.Get(CalendarField.Month)
				&& first.Get(CalendarField.DayOfMonth) == second.Get(CalendarField.DayOfMonth);
		}

		/// <summary>
		/// Week of the month from 1, with weeks starting on Sunday.
		/// </summary>
		public static int GetWeekOfMonth(this DateTime date)
		{
			int firstDay = (int)new DateTime(date.Year, date.Month, 1).DayOfWeek;
			return (date.Day + firstDay - 1) / 7 + 1;
		}
	}
}
