using System;
using System.Linq;
using Newtonsoft.Json;
using Xunit;
using Xunit.Abstractions;
using ZalteLin.Droid;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Screens
{
	public class PostEditorTests
	{
		readonly ITestOutputHelper output;
		public PostEditorTests(ITestOutputHelper output) { this.output = output; }

		/// <summary>Opens the editor from the calendar's Custom button (today is selected).</summary>
		static void OpenEditor(MainScreen main)
		{
			main.Device.Tap("buttonCustom");
			Assert.True(main.Device.WaitForActivity(nameof(GetPostData)));
		}

		/// <summary>Saves the editor's post and returns what the server stored.</summary>
		static PostScheduling Save(MainScreen main)
		{
			main.Device.Tap("saveOnDataButton");
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			return JsonConvert.DeserializeObject<PostScheduling>(main.ServerList("postscheduling").Last().ToJsonString());
		}

		[Fact]
		public void NewPostIsSavedAndShownInTheDayViewAndCalendar()
		{
			var main = new MainScreen();
			OpenEditor(main);
			main.Device.Tap("saveOnDataButton");
			Assert.Contains("Please Enter a message", main.Device.Toasts);
			Assert.Empty(main.ServerList("postscheduling"));
			main.Device.Type("messageText", "Fresh bread at noon");
			main.Device.Tap("timeFirstText");
			main.Device.Dialog("OK", "23:59");
			output.WriteLine(main.Screen());
			var saved = Save(main);
			Assert.Equal("Fresh bread at noon", saved.jS_Post.message);
			main.WaitLoaded();
			output.WriteLine(main.Screen());
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			output.WriteLine(main.Screen());
			Assert.Contains("Fresh bread at noon", main.Screen());
		}
	}
}
