// Stands in for the Android platform API: the Java.* types of Mono.Android (Java.Lang, Java.Util.Calendar with Java's rules, Java.IO).
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable, IJavaObject
	{
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
		public IntPtr Handle { get; }
		internal object Value;
		internal static Object Wrap(object value) => new Object { Value = value };
		public static explicit operator int(Object o) => Convert.ToInt32(o.Value);
		public static explicit operator string(Object o) => o?.ToString();
		public override string ToString() => Value?.ToString() ?? base.ToString();
		public void Dispose() { Dispose(true); }
		protected virtual void Dispose(bool disposing) { }
	}

	public interface ICharSequence { }

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
	}
	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}
	public class SecurityException : Exception
	{
		public SecurityException(string message) : base(message) { }
	}
	public interface IRunnable { void Run(); }
	public class Integer : Object
	{
		public Integer(int value) { Value = value; }
		public short ShortValue() => (short)(int)Value;
	}
}

namespace Java.IO
{
	public class FileDescriptor : Java.Lang.Object { }
}

namespace Java.Net
{
	public class URL : Java.Lang.Object { }
}

namespace Java.Nio
{
	public class Buffer : Java.Lang.Object { }
}

namespace Java.Interop
{
	public interface IJavaPeerable { }
}

namespace Java.Util
{
	public enum CalendarField { Era = 0, Year = 1, Month = 2, WeekOfYear = 3, WeekOfMonth = 4, Date = 5, DayOfMonth = 5, DayOfYear = 6, DayOfWeek = 7, DayOfWeekInMonth = 8, AmPm = 9, Hour = 10, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14 }

	/// <summary>A lenient Gregorian calendar in local time with Java's rules: months 0-11, DAY_OF_WEEK 1 = Sunday,
	/// fields set out of range roll over when read, weeks counted by FirstDayOfWeek and MinimalDaysInFirstWeek.</summary>
	public class Calendar : Java.Lang.Object
	{
		public const int Sunday = 1, Monday = 2, Tuesday = 3, Wednesday = 4, Thursday = 5, Friday = 6, Saturday = 7;
		// raw field values, normalised on read (Java computes its fields lazily, so set(MONTH) then set(DAY_OF_MONTH) acts as one date)
		int year, month, day, hour, minute, second, ms;

		public static Calendar Instance => new Calendar(DateTime.Now);
		Calendar(DateTime t) { Load(t); }

		/// <summary>
		/// Sunday and 1 are fixed here, unlike Java, where both come from the default locale, for
		/// example Monday and 4 in much of Europe.
		/// </summary>
		public int FirstDayOfWeek { get; set; } = Sunday;
		public int MinimalDaysInFirstWeek { get; set; } = 1;

		void Load(DateTime t) { year = t.Year; month = t.Month - 1; day = t.Day; hour = t.Hour; minute = t.Minute; second = t.Second; ms = t.Millisecond; }

		DateTime Time()
		{
			var t = new DateTime(1, 1, 1).AddYears(year - 1).AddMonths(month).AddDays(day - 1)
				.AddHours(hour).AddMinutes(minute).AddSeconds(second).AddMilliseconds(ms);
			Load(t);
			return t;
		}

		public long TimeInMillis
		{
			get => new DateTimeOffset(DateTime.SpecifyKind(Time(), DateTimeKind.Local)).ToUnixTimeMilliseconds();
			set => Load(DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime);
		}

		static int Dow(DateTime t) => (int)t.DayOfWeek + 1;

		// week number within a span starting at 'first' (Java's WEEK_OF_MONTH / WEEK_OF_YEAR rule)
		int WeekOf(DateTime first, DateTime t)
		{
			int offset = (Dow(first) - FirstDayOfWeek + 7) % 7;
			return ((t - first).Days + offset) / 7 + (7 - offset >= MinimalDaysInFirstWeek ? 1 : 0);
		}

		public int Get(CalendarField field)
		{
			var t = Time();
			switch (field)
			{
				case CalendarField.Era: return 1;
				case CalendarField.Year: return t.Year;
				case CalendarField.Month: return t.Month - 1;
				case CalendarField.DayOfMonth: return t.Day;
				case CalendarField.DayOfYear: return t.DayOfYear;
				case CalendarField.DayOfWeek: return Dow(t);
				case CalendarField.DayOfWeekInMonth: return (t.Day - 1) / 7 + 1;
				case CalendarField.WeekOfMonth: return WeekOf(new DateTime(t.Year, t.Month, 1), t);
				// Weeks are counted from 1 January of the same year, so the last days of December
				// can give 53. In a year that starts on a Sunday, 31 December is 364 days on with
				// offset 0, which gives 364 / 7 + 1 = 53. Java, with Sunday and 1, counts those
				// days as week 1 of the next year.
				case CalendarField.WeekOfYear: return WeekOf(new DateTime(t.Year, 1, 1), t);
				case CalendarField.AmPm: return t.Hour / 12;
				case CalendarField.Hour: return t.Hour % 12;
				case CalendarField.HourOfDay: return t.Hour;
				case CalendarField.Minute: return t.Minute;
				case CalendarField.Second: return t.Second;
				default: return t.Millisecond;
			}
		}

		public void Set(CalendarField field, int value)
		{
			switch (field)
			{
				case CalendarField.Year: year = value; return;
				case CalendarField.Month: month = value; return;
				case CalendarField.DayOfMonth: day = value; return;
				case CalendarField.HourOfDay: hour = value; return;
				case CalendarField.Hour: hour = Get(CalendarField.AmPm) * 12 + value; return;
				case CalendarField.Minute: minute = value; return;
				case CalendarField.Second: second = value; return;
				case CalendarField.Millisecond: ms = value; return;
				case CalendarField.DayOfYear: Time(); month = 0; day = value; return;
				case CalendarField.DayOfWeek: // stays in the same week, counted from FirstDayOfWeek
					day += (value - FirstDayOfWeek + 7) % 7 - (Get(CalendarField.DayOfWeek) - FirstDayOfWeek + 7) % 7; return;
				case CalendarField.WeekOfMonth:
				case CalendarField.WeekOfYear:
					day += 7 * (value - Get(field)); return;
				// Era, AmPm and DayOfWeekInMonth throw ArgumentException here, unlike Java, whose
				// set accepts these fields.
				default: throw new ArgumentException("field " + field);
			}
		}

		public void Set(int year, int month, int date) { this.year = year; this.month = month; day = date; }
		public void Set(int year, int month, int date, int hourOfDay, int minute) { Set(year, month, date); hour = hourOfDay; this.minute = minute; }
		public void Set(int year, int month, int date, int hourOfDay, int minute, int second) { Set(year, month, date, hourOfDay, minute); this.second = second; }

		public void Add(CalendarField field, int amount)
		{
			var t = Time();
			switch (field)
			{
				case CalendarField.Year: t = t.AddYears(amount); break;
				case CalendarField.Month: t = t.AddMonths(amount); break;
				case CalendarField.WeekOfMonth:
				case CalendarField.WeekOfYear:
				case CalendarField.DayOfWeekInMonth: t = t.AddDays(7 * amount); break;
				case CalendarField.DayOfMonth:
				case CalendarField.DayOfYear:
				case CalendarField.DayOfWeek: t = t.AddDays(amount); break;
				case CalendarField.Hour:
				case CalendarField.HourOfDay: t = t.AddHours(amount); break;
				case CalendarField.Minute: t = t.AddMinutes(amount); break;
				case CalendarField.Second: t = t.AddSeconds(amount); break;
				case CalendarField.Millisecond: t = t.AddMilliseconds(amount); break;
				case CalendarField.AmPm: t = t.AddHours(12 * amount); break;
			}
			Load(t);
		}

		static int Wrap(int v, int lo, int count) => ((v - lo) % count + count) % count + lo;

		/// <summary>Changes one field within its range without touching the larger fields.</summary>
		public void Roll(CalendarField field, int amount)
		{
			var t = Time();
			int days = DateTime.DaysInMonth(t.Year, t.Month);
			switch (field)
			{
				case CalendarField.Year: year += amount; day = Math.Min(day, DateTime.DaysInMonth(year, month + 1)); return;
				case CalendarField.Month: month = Wrap(month + amount, 0, 12); day = Math.Min(day, DateTime.DaysInMonth(year, month + 1)); return;
				case CalendarField.DayOfMonth: day = Wrap(day + amount, 1, days); return;
				case CalendarField.DayOfYear: Load(t.AddDays(Wrap(t.DayOfYear - 1 + amount, 0, DateTime.IsLeapYear(t.Year) ? 366 : 365) - (t.DayOfYear - 1))); return;
				case CalendarField.DayOfWeek:
					int pos = (Dow(t) - FirstDayOfWeek + 7) % 7;
					day += Wrap(pos + amount, 0, 7) - pos; return;
				case CalendarField.HourOfDay: hour = Wrap(hour + amount, 0, 24); return;
				case CalendarField.Hour: hour = hour / 12 * 12 + Wrap(hour % 12 + amount, 0, 12); return;
				case CalendarField.Minute: minute = Wrap(minute + amount, 0, 60); return;
				case CalendarField.Second: second = Wrap(second + amount, 0, 60); return;
				case CalendarField.Millisecond: ms = Wrap(ms + amount, 0, 1000); return;
				// WeekOfMonth, WeekOfYear and DayOfWeekInMonth go through Add here, so a roll can
				// carry into the next month or year, unlike Java's roll, which leaves the larger
				// fields unchanged.
				default: Add(field, amount); return;
			}
		}

		public int GetActualMaximum(CalendarField field)
		{
			var t = Time();
			switch (field)
			{
				case CalendarField.DayOfMonth: return DateTime.DaysInMonth(t.Year, t.Month);
				case CalendarField.DayOfYear: return DateTime.IsLeapYear(t.Year) ? 366 : 365;
				case CalendarField.Month: return 11;
				case CalendarField.DayOfWeek: return 7;
				case CalendarField.WeekOfMonth: var last = new DateTime(t.Year, t.Month, DateTime.DaysInMonth(t.Year, t.Month)); return WeekOf(new DateTime(t.Year, t.Month, 1), last);
				case CalendarField.HourOfDay: return 23;
				case CalendarField.Minute:
				case CalendarField.Second: return 59;
				// Year, WeekOfYear, DayOfWeekInMonth, AmPm, Hour and Millisecond give int.MaxValue
				// here, unlike Java, which returns their real maximum, such as 1 for AM_PM, 11 for
				// HOUR and 999 for MILLISECOND.
				default: return int.MaxValue;
			}
		}

		public Java.Lang.Object Clone() => (Calendar)MemberwiseClone();
		public bool Before(Java.Lang.Object when) => when is Calendar c && TimeInMillis < c.TimeInMillis;
		public bool After(Java.Lang.Object when) => when is Calendar c && TimeInMillis > c.TimeInMillis;
		public override bool Equals(object obj) => obj is Calendar c && c.TimeInMillis == TimeInMillis && c.FirstDayOfWeek == FirstDayOfWeek && c.MinimalDaysInFirstWeek == MinimalDaysInFirstWeek;
		public override int GetHashCode() => TimeInMillis.GetHashCode();
		public override string ToString() => Time().ToString("yyyy-MM-dd HH:mm:ss");
	}
}
