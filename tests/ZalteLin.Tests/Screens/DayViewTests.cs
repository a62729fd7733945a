using System.Linq;
using Newtonsoft.Json;
using Xunit;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Screens
{
	public class DayViewTests
	{
		static MainScreen WithPremadePosts()
		{
			var main = new MainScreen();
			main.Device.Tap("buttonEveryDay");
			main.Device.Tap("buttonSaveSystemPosts");
			main.WaitLoaded();
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			return main;
		}

		/// <summary>The switch of the first day view row with this message.</summary>
		static string SwitchOf(MainScreen main, string message) => "selectedSwitch:" + (main.Screen().Split('\n')
			.Where(l => l.TrimStart().StartsWith("messageTextView ")).ToList().FindIndex(l => l.Contains(message)) + 1);

		/// <summary>DayViewLayout:826-855 (lists rebuilt on a worker while the UI thread reads them) and 377-380 (inflates left
		/// from the earlier refresh bound past the new list): the tab tapped again while its refresh still runs shows each post
		/// once, as one refresh does, and nothing crashes.</summary>
		[Fact]
		public void ARefreshDuringTheFirstShowsEachPostOnce()
		{
			var main = new MainScreen(premadePosts: new[] { 1, 11 });
			int Rows() => main.Screen().Split('\n').Count(l => l.TrimStart().StartsWith("messageTextView "));
			var day = main.Device.Find("DayViewButton");
			var calendar = main.Device.Find("CalenderButton");
			Android.StandIn.Phone.Ui.Invoke(() => { for (int i = 0; i < 5; i++) { day.PerformClick(); calendar.PerformClick(); } day.PerformClick(); });
			main.Device.Wait(2000);
			int rows = Rows();
			main.Device.Tap("CalenderButton");
			main.Device.Tap("DayViewButton");
			main.Device.Wait(2000);
			Assert.Empty(main.Crashes);
			Assert.True(rows > 0);
			Assert.Equal(Rows(), rows);
		}

		[Fact]
		public void SwitchingAnOwnPostOffAndOnReachesTheServer()
		{
			var main = new MainScreen();
			main.Device.Tap("buttonCustom");
			main.Device.Type("messageText", "Switch me");
			main.Device.Tap("timeFirstText");
			main.Device.Dialog("OK", "23:59");
			main.Device.Tap("saveOnDataButton");
			main.WaitLoaded();
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			bool Active() => JsonConvert.DeserializeObject<PostScheduling>(main.ServerList("postscheduling").Single().ToJsonString()).jS_Post.isActive;
			main.Device.Tap("selectedSwitch");
			Assert.True(main.Device.WaitFor(() => !Active(), 5000));
			main.Device.Tap("selectedSwitch");
			Assert.True(main.Device.WaitFor(Active, 5000));
		}

		/// <summary>Slips DayViewLayout:609-610 (a row whose image arrived stopped opening) and GetPostData:1120 (the link
		/// to the premade post was looked up by its own id): a premade post written over in the editor loses its link.</summary>
		[Fact]
		public void APremadePostEditedInTheEditorReplacesItsLink()
		{
			// the premade post with an image, on Mondays
			var main = new MainScreen(premadePosts: new[] { 1 });
			main.Device.Tap("DayViewButton");
			Assert.True(main.Device.WaitFor(() => main.Device.Find("imageImageView") != null, 10000));
			main.Device.Tap("postContainer");
			Assert.True(main.Device.WaitForActivity("GetPostData", 5000));
			main.Device.Type("messageText", "My own words");
			main.Device.Tap("saveOnDataButton");
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			Assert.Equal("My own words", (string)main.ServerList("postscheduling").Single()["jS_Post"]["message"]);
			Assert.Empty(main.ServerList("accountsystempostlink"));
		}

		/// <summary>A premade post edited from the day view and saved as read (Never, or "after N" for one ending on a date), or
		/// changed to Never, goes out in the coming days.</summary>
		[Theory]
		[InlineData(1, null)]
		[InlineData(11, null)]
		[InlineData(11, "radioEndNever")]
		public void APremadePostEditedInTheEditorGoesOut(int premadePost, string end)
		{
			var main = new MainScreen(premadePosts: new[] { premadePost });
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			main.Device.Tap("postContainer");
			Assert.True(main.Device.WaitForActivity("GetPostData", 5000));
			if (end != null)
				main.Device.Tap(end);
			main.Device.Tap("saveOnDataButton");
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			var saved = JsonConvert.DeserializeObject<PostScheduling>(main.ServerList("postscheduling").Single().ToJsonString());
			Assert.NotEmpty(GetPostsFromDB.GetDateTimes(saved, System.TimeSpan.FromDays(30), System.DateTime.Now));
		}

		/// <summary>The start re-links the pattern's premade posts only when no linked one without a weekday rule has dates next month:
		/// a weekly one removed by the popup, or one day's, stays removed.</summary>
		[Theory]
		[InlineData("10% off")]
		[InlineData("dish of the day")]
		public void APremadePostRemovedInTheDayViewStaysRemovedAtTheNextStart(string message)
		{
			var main = WithPremadePosts();
			int links = main.ServerList("accountsystempostlink").Count;
			main.Device.Tap(SwitchOf(main, message));
			if (main.Screen().Contains("popUpScreen"))
				main.Device.Tap("popupRemovePost");
			Assert.True(main.Device.WaitFor(() => main.ServerList("accountsystempostlink").Count == links - 1, 5000));
			main.Restart();
			Assert.Equal(links - 1, main.ServerList("accountsystempostlink").Count);
		}

		/// <summary>Slip DayViewLayout:119-134 with DayViewElement:127-135: Keep posts no second link; Remove does not reopen the popup.</summary>
		[Fact]
		public void KeepAndRemoveOfARepeatingPremadePost()
		{
			var main = WithPremadePosts();
			int links = main.ServerList("accountsystempostlink").Count;
			main.Device.Tap(SwitchOf(main, "10% off"));
			Assert.Contains("popUpScreen", main.Screen());
			main.Device.Tap("popupKeepPost");
			main.Device.Wait(1000);
			Assert.DoesNotContain("popUpScreen", main.Screen());
			Assert.Equal(links, main.ServerList("accountsystempostlink").Count);
			main.Device.Tap(SwitchOf(main, "10% off"));
			main.Device.Tap("popupRemovePost");
			main.Device.Wait(1000);
			Assert.DoesNotContain("popUpScreen", main.Screen());
			Assert.Equal(links - 1, main.ServerList("accountsystempostlink").Count);
		}
	}
}
