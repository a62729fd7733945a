using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Xunit;
using ZalteLin.Droid;
using ZalteLin.Droid.Authentication;
using ZalteLin.Droid.Code.Activitys;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Tests.Droid
{
	using Device = ZalteLin.Device.Device;

	/// <summary>A fresh stand-in device with the app installed and nobody signed in, against the test server.</summary>
	static class Handset
	{
		/// <summary>
		/// The file in the user's documents folder where the app keeps the saved login.
		/// </summary>
		public static string AuthPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + AuthenticationStore.LocalPath;

		/// <summary>
		/// The saved login is removed again when the test process exits, so none of the test
		/// accounts stays in the documents folder.
		/// </summary>
		static Handset() => AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(AuthPath);

		public static Device New()
		{
			TestServer.Start();
			File.Delete(AuthPath);
			AuthenticationStore.instance = null;
			AuthenticationStore.AccountInfo = null;
			AuthenticationStore.AccountPhoneNumber = null;
			AuthenticationStore.SubscriptionTime = default;
			SubscriptionActivity.redirectType = null;
			DataStore.UserSectors = null;
			DataStore.UserTags = null;
			// The purchase list is also changed under this lock by the tests, so it is cleared
			// under the same lock.
			lock (InAppBillingImplementation.Purchases) InAppBillingImplementation.Purchases.Clear();
			// The device is only created here: a test either calls Start to boot through the
			// splash screen or Launch to open one activity.
			return new Device(typeof(SplashScreenActivivty).Assembly);
		}

		public static void Launch(this Device device, Type activity)
		{
			// An activity is started directly, skipping the splash chain, and the test fails with
			// the screen dump if it does not come up.
			Application.Context.StartActivity(activity);
			Assert.True(device.WaitForActivity(activity.Name), device.Screen());
		}

		public static void Go(this Device device, string activity)
		{
			Assert.True(device.WaitForActivity(activity), device.Screen());
			// Go also fails if the device recorded any crash on the way.
			Assert.Empty(device.Crashes);
		}

		public static void Until(this Device device, Func<bool> condition)
		{
			Assert.True(device.WaitFor(condition), device.Screen());
		}

		/// <summary>
		/// The cast throws if the view is not a TextView, while a view that is not found gives
		/// null.
		/// </summary>
		public static string Text(this Device device, string id) => ((TextView)device.Find(id))?.Text;

		/// <summary>A new account on the server, subscribed when asked, its setup done when asked.</summary>
		public static AuthenticationInstance Account(bool subscribed, bool setUp = false, string password = "Passw0rd!")
		{
			var instance = TestServer.NewAccount(password);
			if (subscribed)
				TestServer.Server.SetPurchase(instance.SynolioTokenResponce.userName, "01_month_standard");
			if (setUp)
				Assert.NotNull(DatabaseController.PostEntry(new JS_AccountInfo { firstName = "Ann", lastName = "Lee", businessName = "Shop", setUpCompleet = true }, instance).Result);
			return instance;
		}

		/// <summary>
		/// Writes the instance as JSON where the app looks for a saved login, so Start can resume
		/// it.
		/// </summary>
		public static void Save(AuthenticationInstance instance) => File.WriteAllText(AuthPath, JsonConvert.SerializeObject(instance));

		/// <summary>
		/// Single throws if the server has no account with that email, or more than one.
		/// </summary>
		public static ZalteLin.AppServer.Account ServerAccount(string email) => TestServer.Server.State.Accounts.Single(a => a.Email == email);
	}
}
