using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Library
{
	public class ScheduleTests
	{
		static PostScheduling Post(DateTime start, DateTime end, int[] days, int[] weeks, int[] months, params string[] times) => new PostScheduling
		{
			jS_Post = new JS_Post { startTime = start, endTime = end },
			jS_PostDays = times.Select(t => new JS_PostDay { postTime = TimeSpan.Parse(t) }).ToArray(),
			jS_PostWeeks = days.Select(d => new JS_PostWeek { postDay = d }).ToArray(),
			jS_PostMonths = weeks.Select(w => new JS_PostMonth { postWeek = w }).ToArray(),
			jS_PostYears = months.Select(m => new JS_PostYear { postMonth = m }).ToArray(),
		};

		static string Days(DateTime[] dates) => string.Join(" ", dates.Select(d => d.ToString("MM-dd HH:mm")));

		[Fact]
		public void GetDateTimes_ListsEachSendTimeOfTheWeekdaysInTheWindow()
		{
			var post = Post(new DateTime(2025, 1, 1), new DateTime(2026, 1, 1), new[] { 1, 3 }, new int[0], new int[0], "09:00", "17:00");

			var dates = post.GetDateTimes(TimeSpan.FromDays(7), new DateTime(2025, 1, 6, 8, 0, 0));

			Assert.Equal("01-06 09:00 01-06 17:00 01-08 09:00 01-08 17:00", Days(dates));
		}

		// Window: Mon 25 Nov 2024 for 14 days, one send at 09:00. Stored months and weeks start
		// at 0 (003's convention: 11 is December), weekdays at 0 = Sunday.
		[Theory]
		[InlineData("months", "12-01 12-02 12-03 12-04 12-05 12-06 12-07 12-08")]
		[InlineData("weeks", "12-01 12-02 12-03 12-04 12-05 12-06 12-07")]
		[InlineData("weekends", "11-30 12-01 12-07 12-08")]
		[InlineData("end", "11-25 11-26 11-27")]
		[InlineData("late start", "12-05 12-06 12-07 12-08")]
		[InlineData("mid-day end", "")]                    // slip: a time past the end was listed
		[InlineData("mid-day start", "12-06 12-07 12-08")] // slip: a time before the start was listed
		[InlineData("no times", "")]
		public void GetDateTimes_Rules(string rule, string expected)
		{
			DateTime start = new DateTime(2024, 1, 1), end = new DateTime(2026, 1, 1);
			int[] none = new int[0], days = none, weeks = none, months = none;
			var times = new[] { "09:00" };
			switch (rule)
			{
				case "months": months = new[] { 11 }; break;
				case "weeks": weeks = new[] { 0 }; break;
				case "weekends": days = new[] { 0, 6 }; break;
				case "end": end = new DateTime(2024, 11, 27, 12, 0, 0); break;
				case "late start": start = new DateTime(2024, 12, 5); break;
				case "mid-day end": end = new DateTime(2024, 11, 25, 8, 0, 0); break;
				case "mid-day start": start = new DateTime(2024, 12, 5, 10, 0, 0); break;
				case "no times": times = new string[0]; break;
			}

			var dates = GetPostsFromDB.GetDateTimes(Post(start, end, days, weeks, months, times), TimeSpan.FromDays(14), new DateTime(2024, 11, 25));

			Assert.Equal(expected, string.Join(" ", dates.Select(d => d.ToString("MM-dd"))));
			Assert.All(dates, d => Assert.Equal(9, d.Hour));
		}

		// Slip GetPostsFromDB:42-50, 165-171: skipping to the next valid month went past the window's end.
		[Fact]
		public void GetDateTimes_EndsWithTheWindowWhenTheNextValidMonthIsPastIt()
		{
			// Fridays in May only (months stored from 0); 1 May 2026 is a Friday
			var post = Post(new DateTime(2026, 4, 1), new DateTime(2027, 1, 1), new[] { 5 }, new int[0], new[] { 4 }, "08:00");

			Assert.Empty(post.GetDateTimes(TimeSpan.FromDays(30), new DateTime(2026, 4, 1)));
			Assert.Equal("04-01 08:00", Days(GetPostsFromDB.GetDateTimes(post, TimeSpan.FromDays(29))));
		}

		// Slips: a time past the limit, or before a mid-day post start, was listed. The first send is
		// the start plus the first post time.
		[Theory]
		[InlineData(0, 1, "01-06 09:00")]
		[InlineData(12, 22, "01-06 21:00 01-06 17:00 01-07 09:00 01-07 17:00")]
		public void GetDateTimes_FromTheStartListsNothingBeforeItOrPastTheLimit(int startHour, int limitHours, string expected)
		{
			var post = Post(new DateTime(2025, 1, 6, startHour, 0, 0), new DateTime(2026, 1, 1), new int[0], new int[0], new int[0], "09:00", "17:00");

			Assert.Equal(expected, Days(GetPostsFromDB.GetDateTimes(post, TimeSpan.FromHours(limitHours))));
		}

		// Slips: N remaining occurrences gave N + 1 or more new times; rules that no date meets
		// (week six of February) ran on to year 9999 and threw.
		[Theory]
		[InlineData(new int[0], new int[0], "01-06 09:00 01-06 17:00 01-07 09:00 01-07 17:00")]
		[InlineData(new[] { 5 }, new[] { 1 }, "01-06 09:00")]
		public void GetDateTimes_ListsTheRemainingOccurrences(int[] weeks, int[] months, string expected)
		{
			var post = Post(new DateTime(2025, 1, 6), new DateTime(2027, 1, 1), new int[0], weeks, months, "09:00", "17:00");
			post.jS_Post.remainingOccurences = 3;

			Assert.Equal(expected, Days(GetPostsFromDB.GetDateTimes(post)));
		}

		// Slip: two posts with the same start, one without post times, could not be sorted.
		[Fact]
		public void SystemPostIndeviualSort_PutsAPostWithoutTimesLastAmongEqualStarts()
		{
			SystemPostSchedulingModle Model(params string[] times) => new SystemPostSchedulingModle { postScedulingModel = Post(new DateTime(2025, 1, 1), new DateTime(2026, 1, 1), new int[0], new int[0], new int[0], times) };
			var posts = new List<SystemPostSchedulingModle> { Model(), Model("09:00"), Model("17:00") };

			posts.Sort(new SystemPostIndeviualSort());

			Assert.Equal("17:00 09:00 none", string.Join(" ", posts.Select(p => p.postScedulingModel.jS_PostDays.FirstOrDefault()?.postTime.ToString(@"hh\:mm") ?? "none")));
		}

		// Slips: the weekday rules were matched against the day of the month, and the post time was
		// not read (a check within the limit before midnight matched).
		[Theory]
		[InlineData(15, "10:00", true)]   // Wednesday 15 January 2025
		[InlineData(3, "10:00", false)]   // Friday 3 January 2025
		[InlineData(15, "11:15", true)]
		[InlineData(15, "23:30", false)]
		public void GetPostGoingOut_MatchesTheWeekdayRuleAndAPostTime(int dayOfMonth, string time, bool expected)
		{
			var post = Post(new DateTime(2025, 1, 1), new DateTime(2026, 1, 1), new[] { (int)DayOfWeek.Wednesday }, new int[0], new int[0], "10:30");

			Assert.Equal(expected, GetPostsFromDB.GetPostGoingOut(post, new DateTime(2025, 1, dayOfMonth).Add(TimeSpan.Parse(time)), TimeSpan.FromHours(1)));
		}
	}
}
