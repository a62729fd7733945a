using System.Linq;
using Xunit;

namespace ZalteLin.Tests.Screens
{
	public class CalendarTests
	{
		/// <summary>The shown month's days with a marker of the given kind ("S" premade, "C" own post).</summary>
		static int[] Marked(MainScreen main, string kind) =>
			main.Line("schedule").Split(":").Last().Split('|').Select(d => d.Trim().Split(' '))
				.Where(d => d.Length > 1 && d.Skip(1).Contains(kind)).Select(d => int.Parse(d[0])).ToArray();

		/// <summary>Saves the calendar's premade posts and waits until the calendar has loaded again.</summary>
		static void SavePattern(MainScreen main)
		{
			main.Device.Tap("buttonSaveSystemPosts");
			main.Device.Wait(1000);
			main.WaitLoaded();
		}

		[Fact]
		public void EveryDaySavedLinksThePremadePosts()
		{
			var main = new MainScreen();
			Assert.Empty(Marked(main, "S"));
			main.Device.Tap("buttonEveryDay");
			Assert.Equal(System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month), Marked(main, "S").Length);
			SavePattern(main);
			Assert.NotEmpty(main.ServerList("accountsystempostlink"));
			Assert.Equal(1, (int)main.ServerList("accountrecurrence").Single()["RecurenceType"]);
			Assert.NotEmpty(Marked(main, "S"));
			Assert.Empty(main.Crashes);
		}

		/// <summary>Every other day from an odd or an even day, and a double-tapped day, link the premade posts without a weekday
		/// rule on the chosen days: the days stay marked, after the save and at the next start. Slip CalendarActivity:685: a day
		/// double-tapped into a saved Every other day gave the pattern its phase, so its save linked every day after it.</summary>
		[Theory]
		[InlineData("tap 1")]
		[InlineData("tap 2")]
		[InlineData("double")]
		[InlineData("tap 1", 2)]
		public void EveryOtherDayAndATappedDayKeepTheirMarksWhenSaved(string choice, int addedDay = 0)
		{
			var main = new MainScreen();
			if (choice == "double")
				main.Device.Type("schedule", "double " + System.DateTime.Today.Day);
			else
			{
				main.Device.Type("schedule", choice);
				main.Device.Tap("buttonEveryOtherDay");
			}
			var chosen = Marked(main, "S");
			SavePattern(main);
			Assert.Equal(chosen, Marked(main, "S"));
			main.Restart();
			Assert.Equal(chosen, Marked(main, "S"));
			if (addedDay == 0)
				return;
			main.Device.Type("schedule", "double " + addedDay);
			SavePattern(main);
			Assert.Equal(chosen.Append(addedDay).OrderBy(d => d), Marked(main, "S"));
		}

		/// <summary>Slip CalendarActivity:689: the automatic extension at the start took Every other day's phase from the
		/// month's first appointment, an own post when there is one, so the next month got the opposite days.</summary>
		[Fact]
		public void TheExtensionAtTheStartKeepsEveryOtherDaysPhaseBesideAnOwnPost()
		{
			var main = new MainScreen();
			var today = System.DateTime.Today;
			var first = new System.DateTime(today.Year, today.Month, 1).AddMonths(-1);
			// an own post on a day of this month outside the pattern's days
			int ownDay = new[] { 20, 21 }.First(d => (new System.DateTime(today.Year, today.Month, d) - first).Days % 2 == 1);
			main.Device.Type("schedule", "tap " + ownDay);
			main.Device.Tap("buttonCustom");
			main.Device.Type("messageText", "Own post");
			main.Device.Tap("saveOnDataButton");
			main.WaitLoaded();
			main.Device.Tap("buttonPrev");
			main.WaitLoaded();
			main.Device.Type("schedule", "tap 15");
			main.Device.Tap("buttonEveryOtherDay");
			SavePattern(main);
			main.Restart();
			// the start's automatic save of the pattern, then its reload
			main.Device.Wait(1000);
			main.WaitLoaded();
			main.Device.Tap("buttonNext");
			main.WaitLoaded();
			var next = first.AddMonths(2);
			Assert.Equal(Enumerable.Range(1, System.DateTime.DaysInMonth(next.Year, next.Month)).Where(d => (next.AddDays(d - 1) - first).Days % 2 == 0),
				Marked(main, "S"));
		}

		/// <summary>Slip CalendarActivity:820-826 with 1426: Clear kept the unsaved pattern, so Every day after it switched
		/// the pattern off and the save linked nothing.</summary>
		[Fact]
		public void EveryDayAfterClearIsSavedAsEveryDay()
		{
			var main = new MainScreen();
			main.Device.Tap("buttonEveryDay");
			main.Device.Tap("buttonClearSystemPosts");
			Assert.Empty(Marked(main, "S"));
			main.Device.Tap("buttonEveryDay");
			SavePattern(main);
			Assert.NotEmpty(main.ServerList("accountsystempostlink"));
			Assert.Equal(1, (int)main.ServerList("accountrecurrence").Single()["RecurenceType"]);
		}

		/// <summary>Slip CalendarActivity:364-371: switching every other day off must clear all its days. Find
		/// CalendarActivity:231-245: a pattern switched off after one of its days was double-tapped away gave that day a post.</summary>
		[Theory]
		[InlineData("buttonEveryOtherDay", false)]
		[InlineData("buttonWeekends", true)]
		[InlineData("buttonWeekdays", true)]
		[InlineData("buttonEveryDay", true)]
		public void APatternSwitchedOffClearsEveryMarkedDay(string pattern, bool oneDayRemoved)
		{
			var main = new MainScreen();
			main.Device.Tap(pattern);
			Assert.True(Marked(main, "S").Length >= 8);
			if (oneDayRemoved)
				main.Device.Type("schedule", "double " + Marked(main, "S").First());
			// with the slip the switch-off loop toggles days back on and never ends
			Assert.True(System.Threading.Tasks.Task.Run(() => main.Device.Tap(pattern)).Wait(10000));
			Assert.Empty(Marked(main, "S"));
		}
	}
}
