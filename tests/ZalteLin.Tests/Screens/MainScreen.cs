using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using ZalteLin.Droid;
using ZalteLin.Droid.Authentication;
using ZalteLin.Droid.Code.Activitys;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Screens
{
	/// <summary>
	/// A signed-in account with finished setup, on the device at the main screen (as SignInActivity leaves it).
	/// </summary>
	public class MainScreen
	{
		public readonly ZalteLin.Device.Device Device;
		public readonly AuthenticationInstance Account;

		public MainScreen(int[] sectors = null, int[] tags = null, int[] premadePosts = null)
		{
			Account = TestServer.NewAccount();
			Device = new ZalteLin.Device.Device(typeof(MainScreenActivity).Assembly);
			// a fresh phone: no images downloaded yet
			if (System.IO.Directory.Exists(DataStore.ImageStoragePath))
				System.IO.Directory.Delete(DataStore.ImageStoragePath, true);
			DataStore.SystemPosts = null;
			DataStore.CustomPosts = null;
			DataStore.UserSectors = null;
			DataStore.UserTags = null;
			AuthenticationStore.AccountRecurrenceModel = null;
			AuthenticationStore.AccountPhoneNumber = null;
			AuthenticationStore.instance = Account;
			foreach (var id in sectors ?? new[] { 1 })
				DatabaseController.PostEntry(new JS_AccountSectorLink { sectorId = id }, Account).GetAwaiter().GetResult();
			foreach (var id in tags ?? new[] { 1 })
				DatabaseController.PostEntry(new JS_AccountTagLink { tagId = id }, Account).GetAwaiter().GetResult();
			foreach (var id in premadePosts ?? new int[0])
				DatabaseController.PostEntry(new JS_AccountSystemPostLink { systemPostId = id }, Account).GetAwaiter().GetResult();
			DatabaseController.PostEntry(new JS_AccountInfo { firstName = "Ann", lastName = "Lee", businessName = "Shop", setUpCompleet = true }, Account).GetAwaiter().GetResult();
			AuthenticationStore.AccountInfo = DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, Account).GetAwaiter().GetResult()[0];
			AuthenticationStore.SubscriptionTime = DateTime.UtcNow.AddDays(30);
			Launcher.StartApplication();
			Application.Context.StartActivity(new Intent(Application.Context, typeof(MainScreenActivity)));
			Device.WaitForActivity(nameof(MainScreenActivity));
			WaitLoaded();
		}

		/// <summary>Waits until the calendar has loaded the posts and its progress bar is gone.</summary>
		public void WaitLoaded()
		{
			Device.WaitFor(() => DataStore.SystemPosts != null && DataStore.CustomPosts != null
				&& Device.CurrentActivity.FindViewById<View>(ZalteLin.Droid.Resource.Id.progressBar).Visibility != ViewStates.Visible, 20000);
			Device.Wait(300);
		}

		/// <summary>The app started again: nothing cached, the main screen opened anew and loaded.</summary>
		public void Restart()
		{
			DataStore.SystemPosts = null;
			DataStore.CustomPosts = null;
			DataStore.UserSectors = null;
			DataStore.UserTags = null;
			AuthenticationStore.AccountRecurrenceModel = null;
			Application.Context.StartActivity(new Intent(Application.Context, typeof(MainScreenActivity)));
			Device.Wait(2000);
			WaitLoaded();
		}

		public string Screen() => Device.Screen();

		/// <summary>The screen's line for a view id (the first shown).</summary>
		public string Line(string id) => Screen().Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(id + " "))?.Trim();

		/// <summary>The server's entries of this account under a route name (e.g. "accountsystempostlink").</summary>
		public System.Collections.Generic.List<System.Text.Json.Nodes.JsonObject> ServerList(string name)
		{
			var account = TestServer.Server.State.Accounts.Single(a => a.Email == Account.SynolioTokenResponce.userName);
			lock (TestServer.Server.State) return account.List(name).ToList();
		}

		public string[] Crashes => Device.Crashes.Select(c => c.ToString()).ToArray();
	}
}
