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

		/// <summary>Writes the message and sets the first time (23:59 unless given).</summary>
		static void Write(MainScreen main, string message, string time = "23:59")
		{
			main.Device.Type("messageText", message);
			main.Device.Tap("timeFirstText");
			main.Device.Dialog("OK", time);
		}

		/// <summary>Saves the editor's post and returns what the server stored.</summary>
		static PostScheduling Save(MainScreen main)
		{
			main.Device.Tap("saveOnDataButton");
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			return JsonConvert.DeserializeObject<PostScheduling>(main.ServerList("postscheduling").Last().ToJsonString());
		}

		/// <summary>Opens the first post of the day view in the editor, once the main screen has loaded.</summary>
		static void OpenFromDayView(MainScreen main)
		{
			main.WaitLoaded();
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			main.Device.Tap("postContainer");
			Assert.True(main.Device.WaitForActivity(nameof(GetPostData)));
		}

		/// <summary>A one-off post at 00:00 UTC is marked too: its start was 00:00:00.800 of its day, before its one time.</summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void NewPostIsSavedAndShownInTheDayViewAndCalendar(bool atUtcMidnight)
		{
			var main = new MainScreen();
			OpenEditor(main);
			main.Device.Tap("saveOnDataButton");
			Assert.Contains("Please Enter a message", main.Device.Toasts);
			Assert.Empty(main.ServerList("postscheduling"));
			Write(main, "Fresh bread at noon", atUtcMidnight ? DateTime.UtcNow.Date.ToLocalTime().ToString("HH:mm") : "23:59");
			output.WriteLine(main.Screen());
			var saved = Save(main);
			Assert.Equal("Fresh bread at noon", saved.jS_Post.message);
			main.WaitLoaded();
			output.WriteLine(main.Screen());
			Assert.Contains("13 C".Replace("13", DateTime.Today.Day.ToString()), main.Line("schedule"));
			if (atUtcMidnight)
				return;
			main.Device.Tap("DayViewButton");
			main.Device.Wait(1500);
			Assert.Contains("messageTextView TextView \"Fresh bread at noon\"", main.Screen());
		}

		/// <summary>Picks a small PNG (or a JPEG's header, all the device reads) for the post in the editor, as a document
		/// or as a gallery's item (content://media/external/images/media/&lt;id&gt;).</summary>
		static void PickImage(MainScreen main, bool jpeg = false, bool gallery = false)
		{
			var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + (jpeg ? ".jpg" : ".png"));
			System.IO.File.WriteAllBytes(file, jpeg ? new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 4, 0, 4, 1, 1, 0x11, 0, 0xFF, 0xD9 }
				: Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAD0lEQVR42mP4jwQYiOMAANuQL9HXPgz1AAAAAElFTkSuQmCC"));
			main.Device.Tap("messageImage");
			if (!gallery)
				main.Device.Pick(file);
			else
				Android.StandIn.Phone.AnswerResult(Android.App.Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.Parse(
					"content://media/external/images/media/" + Android.StandIn.Phone.AddImage(file).PathSegments.Last().Split(':').Last())));
		}

		/// <summary>Find GetPostData:2183-2188: a gallery's item, whose row starts with its bare id, gave no path, so the upload
		/// threw and the app ended.</summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void APickedImageIsUploadedWithThePost(bool gallery)
		{
			var main = new MainScreen();
			OpenEditor(main);
			PickImage(main, gallery: gallery);
			Write(main, "With a picture");
			var saved = Save(main);
			Assert.True(main.Device.WaitFor(() => main.ServerList("custompostimage").Count == 1, 10000));
			Assert.Equal(saved.jS_Post.id, (int)main.ServerList("custompostimage").Single()["postID"]);
			Assert.Empty(main.Crashes);
		}

		/// <summary>Slips GetPostData:1646-1675: an edit that replaced the image left the cached post without its image id,
		/// so the day view showed no thumbnail; 1657-1668 with DayViewLayout:58,411: a JPEG put over a PNG left &lt;id&gt;.png
		/// beside &lt;id&gt;.jpg, which the editor and the day view could find first, and the day view kept the old bitmap.</summary>
		[Fact]
		public void AJpegPutOverAPngIsThePictureOfItsId()
		{
			var main = new MainScreen();
			OpenEditor(main);
			PickImage(main);
			Write(main, "With a picture");
			Save(main);
			Assert.True(main.Device.WaitFor(() => main.Device.Toasts.Count(t => t.StartsWith("Uploaded image")) == 1, 10000));
			main.Device.Tap("DayViewButton");
			Assert.True(main.Device.WaitFor(() => main.Device.Find("imageImageView") != null, 10000));
			main.Device.Tap("postContainer");
			Assert.True(main.Device.WaitForActivity(nameof(GetPostData)));
			PickImage(main, jpeg: true);
			Save(main);
			Assert.True(main.Device.WaitFor(() => main.Device.Toasts.Count(t => t.StartsWith("Uploaded image")) == 2, 10000));
			var name = (int)main.ServerList("custompostimage").Single()["id"] + ".jpg";
			Assert.Equal(new[] { name }, System.IO.Directory.GetFiles(DataStore.ImageStoragePath, System.IO.Path.ChangeExtension(name, ".*")).Select(System.IO.Path.GetFileName));
			main.Device.Tap("CalenderButton");
			main.Device.Tap("DayViewButton");
			string Shown(string id) => System.IO.Path.GetFileName((main.Device.Find(id) as Android.Widget.ImageView)?.Bitmap?.Source);
			Assert.True(main.Device.WaitFor(() => Shown("imageImageView") == name, 10000), Shown("imageImageView"));
			main.Device.Tap("postContainer");
			Assert.True(main.Device.WaitForActivity(nameof(GetPostData)));
			Assert.Equal(name, Shown("messageImage"));
		}

		/// <summary>Slip GetPostData:1908: a saved post with two times opened with the second time hidden and its toggle off.
		/// Slip GetPostData:302-313: a saved post with one time showed no second time when it was switched on, its picker
		/// opened at 00:00, and a save stored the time the editor opened.</summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void APostOpensWithTheSecondTimeThatASaveStores(bool twoTimes)
		{
			var main = new MainScreen();
			OpenEditor(main);
			Write(main, "Twice a day");
			if (twoTimes)
			{
				main.Device.Tap("timeSecondToggle");
				main.Device.Tap("timeSecondText");
				main.Device.Dialog("OK", "12:30");
			}
			Save(main);
			OpenFromDayView(main);
			if (!twoTimes)
				main.Device.Tap("timeSecondToggle");
			Assert.Equal("timeSecondToggle ToggleButton \"ON\" [x]", main.Line("timeSecondToggle"));
			var shown = main.Line("timeSecondText");
			if (twoTimes)
				Assert.Equal("timeSecondText EditText \"12:30\"", shown);
			// the picker opens at the shown time
			main.Device.Tap("timeSecondText");
			main.Device.Dialog("OK");
			Assert.Equal(shown, main.Line("timeSecondText"));
			var second = Save(main).jS_PostDays[1].postTime;
			Assert.Contains(new DateTime(DateTime.UtcNow.Date.Add(second).Ticks, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm"), shown);
		}

		/// <summary>Slip GetPostData:444-486: after a cancelled time picker, the next tap on the time opened nothing.</summary>
		[Fact]
		public void ACancelledTimePickerOpensAgain()
		{
			var main = new MainScreen();
			OpenEditor(main);
			main.Device.Tap("timeFirstText");
			main.Device.Dialog("Cancel");
			main.Device.Tap("timeFirstText");
			Assert.True(main.Device.Dialog("Cancel"));
		}

		/// <summary>Writes a daily post at 23:59 in the editor, ending after the given number of posts.</summary>
		static void WriteDaily(MainScreen main, int occurrences)
		{
			Write(main, "Daily special");
			main.Device.Type("repeatIntervalSpinner", "Days");
			main.Device.Tap("radioEndAfter");
			main.Device.Type("occurencesText", occurrences.ToString());
		}

		/// <summary>Slips GetPostData:279,283 (the day shown) and 1166-1226 ("ends after N" allowed N+1 posts).</summary>
		[Fact]
		public void EndsAfterNStoresASchedulOfNPostsFromTheChosenDay()
		{
			var main = new MainScreen();
			OpenEditor(main);
			var today = DateTime.Today;
			Assert.Equal($"startDateText TextView \"{today.Day}/{today.Month}/{today.Year}\"", main.Line("startDateText"));
			// more posts than are left in this month, so the count runs into the next
			int n = DateTime.DaysInMonth(today.Year, today.Month) - today.Day + 1 + 6;
			WriteDaily(main, n);
			var saved = Save(main);
			Assert.Equal(n, saved.jS_Post.remainingOccurences);
			Assert.Equal(n, GetPostsFromDB.GetDateTimes(saved, TimeSpan.FromDays(90), today).Length);
		}

		/// <summary>Slips GetPostData:1895-1901: a loaded post's UTC time is shown and saved as local (here UTC+1), so each
		/// edit moved it by the offset; 1896-1903: its time picker opened at 00:00.</summary>
		[Fact]
		public void AnEditedPostKeepsItsTime()
		{
			var zone = Environment.GetEnvironmentVariable("TZ");
			Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
			TimeZoneInfo.ClearCachedData();
			try
			{
				var main = new MainScreen();
				OpenEditor(main);
				main.Device.Type("messageText", "Evening post");
				main.Device.Tap("timeFirstText");
				main.Device.Dialog("OK", "23:58");
				var time = Save(main).jS_PostDays[0].postTime;
				OpenFromDayView(main);
				main.Device.Tap("timeFirstText");
				main.Device.Dialog("OK");
				Assert.Equal("timeFirstText EditText \"23:58\"", main.Line("timeFirstText"));
				Assert.Equal(time, Save(main).jS_PostDays[0].postTime);
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		/// <summary>Slip GetPostData:2081: a post repeating on four weeks of the month is edited and saved as four weeks.</summary>
		[Fact]
		public void FourWeeksOfTheMonthStayFourWeeksWhenEdited()
		{
			var main = new MainScreen();
			OpenEditor(main);
			Write(main, "Monthly tip");
			main.Device.Type("repeatIntervalSpinner", "Months");
			main.Device.Tap("buttonAll");
			// the chosen day's week is on already, so these leave the other four weeks on
			foreach (var week in new[] { "buttonWk1", "buttonWk2", "buttonWk3", "buttonWk4", "buttonWk5" })
				main.Device.Tap(week);
			var weeks = Save(main).jS_PostMonths.Select(w => w.postWeek).ToArray();
			Assert.Equal(4, weeks.Length);
			OpenFromDayView(main);
			Assert.Equal("messageText EditText \"Monthly tip\"", main.Line("messageText"));
			var edited = Save(main);
			Assert.Equal(weeks, edited.jS_PostMonths.Select(w => w.postWeek));
		}

		/// <summary>Slip GetPostData:1525 with GetPostsFromDB:350: the editor stored months 1-based while the library
		/// reads them as stored, 0-based, so a post every other month went out a month late (and a December one never).
		/// Find GetPostData:1362-1394: the interval's clamp let 0 through, so 0 weeks never stepped and the save hung.</summary>
		[Theory]
		[InlineData("Months", "2", 2)]
		[InlineData("Weeks", "0", 1)]
		public void ARepeatingPostGoesOutInTheChosenMonths(string unit, string interval, int months)
		{
			var main = new MainScreen();
			OpenEditor(main);
			Write(main, "Repeating tip");
			main.Device.Type("repeatIntervalSpinner", unit);
			main.Device.Type("intervalNumberText", interval);
			Assert.Equal($"intervalNumberText EditText \"{Math.Max(1, int.Parse(interval))}\"", main.Line("intervalNumberText"));
			var saved = Save(main);
			var today = DateTime.Today;
			var shown = GetPostsFromDB.GetDateTimes(saved, TimeSpan.FromDays(366), today).Select(d => d.Month).Distinct();
			Assert.Equal(Enumerable.Range(0, 6).Select(i => today.AddMonths(months * i).Month), shown.Take(6));
		}
	}
}
