using System.Linq;
using Newtonsoft.Json;
using Xunit;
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

		/// <summary>Slip DayViewLayout:119-134 with DayViewElement:127-135: Keep posts no second link; Remove does not reopen the popup.</summary>
		[Fact]
		public void KeepAndRemoveOfARepeatingPremadePost()
		{
			var main = WithPremadePosts();
			int links = main.ServerList("accountsystempostlink").Count;
			main.Device.Tap("selectedSwitch");
			Assert.Contains("popUpScreen", main.Screen());
			main.Device.Tap("popupKeepPost");
			main.Device.Wait(1000);
			Assert.DoesNotContain("popUpScreen", main.Screen());
			Assert.Equal(links, main.ServerList("accountsystempostlink").Count);
			main.Device.Tap("selectedSwitch");
			main.Device.Tap("popupRemovePost");
			main.Device.Wait(1000);
			Assert.DoesNotContain("popUpScreen", main.Screen());
			Assert.Equal(links - 1, main.ServerList("accountsystempostlink").Count);
		}
	}
}
