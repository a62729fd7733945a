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

		[Fact]
		public void EveryDaySavedLinksThePremadePosts()
		{
			var main = new MainScreen();
			Assert.Empty(Marked(main, "S"));
			main.Device.Tap("buttonEveryDay");
			Assert.Equal(System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month), Marked(main, "S").Length);
			main.Device.Tap("buttonSaveSystemPosts");
			main.Device.Wait(1000);
			main.WaitLoaded();
			Assert.NotEmpty(main.ServerList("accountsystempostlink"));
			Assert.Equal(1, (int)main.ServerList("accountrecurrence").Single()["RecurenceType"]);
			Assert.NotEmpty(Marked(main, "S"));
			Assert.Empty(main.Crashes);
		}

		/// <summary>Every other day from an odd or an even day, and a double-tapped day, link the premade posts without a weekday
		/// rule on the chosen days: the days stay marked, after the save and at the next start.</summary>
		[Theory]
		[InlineData("tap 1")]
		[InlineData("tap 2")]
		[InlineData("double")]
		public void EveryOtherDayAndATappedDayKeepTheirMarksWhenSaved(string choice)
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
			main.Device.Tap("buttonSaveSystemPosts");
			main.Device.Wait(1000);
			main.WaitLoaded();
			Assert.Equal(chosen, Marked(main, "S"));
			main.Restart();
			Assert.Equal(chosen, Marked(main, "S"));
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
			main.Device.Tap("buttonSaveSystemPosts");
			main.Device.Wait(1000);
			main.WaitLoaded();
			Assert.NotEmpty(main.ServerList("accountsystempostlink"));
			Assert.Equal(1, (int)main.ServerList("accountrecurrence").Single()["RecurenceType"]);
		}

		/// <summary>Slip CalendarActivity:364-371: switching every other day off must clear all its days.</summary>
		[Fact]
		public void EveryOtherDayOffClearsEveryMarkedDay()
		{
			var main = new MainScreen();
			main.Device.Tap("buttonEveryOtherDay");
			Assert.True(Marked(main, "S").Length >= 14);
			// with the slip the switch-off loop toggles days back on and never ends
			Assert.True(System.Threading.Tasks.Task.Run(() => main.Device.Tap("buttonEveryOtherDay")).Wait(10000));
			Assert.Empty(Marked(main, "S"));
		}
	}
}
