using System;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;
using ZalteLin.Droid.Authentication;
using ZalteLin.Droid.Code.Activitys;
using ZalteLin.StandardLib.Controllers;
using static ZalteLin.Tests.Droid.Handset;

namespace ZalteLin.Tests.Droid
{
	public class StartChainTests
	{
		[Theory]
		[InlineData("none", "SignInActivity", false)]
		[InlineData("setUp", "MainScreenActivity", true)]
		[InlineData("notSetUp", "StartUpWizardActivity", true)]
		[InlineData("staleToken", "SignInActivity", false)]
		[InlineData("unsubscribed", "SignInActivity", false)]
		[InlineData("refusedToken", "SignInActivity", false)]
		public void Splash_resumes_a_saved_login_only_while_token_and_subscription_last(string saved, string next, bool kept)
		{
			var device = New();
			if (saved != "none")
			{
				var instance = Account(subscribed: saved != "unsubscribed", setUp: saved == "setUp");
				if (saved == "staleToken") instance.SynolioTokenResponce.expireTime = DateTime.UtcNow.AddHours(20);
				if (saved == "refusedToken") instance.SynolioTokenResponce.access_token = "revoked";
				Save(instance);
			}
			device.Start();
			device.Go(next);
			Assert.Equal(kept, File.Exists(AuthPath));
			Assert.Equal(saved == "setUp" || saved == "notSetUp", AuthenticationStore.instance != null && AuthenticationStore.SubscriptionTime > DateTime.UtcNow);
		}

		[Fact]
		public void Sign_in_refuses_a_wrong_password()
		{
			var device = New();
			var email = Account(subscribed: true).SynolioTokenResponce.userName;
			device.Launch(typeof(SignInActivity));
			device.Type("emailEditText", email);
			device.Type("emailPassword", "Wrong0ne!");
			device.Tap("loginButton");
			device.Until(() => device.Toasts.Contains("Incorrect Username and/or Password"));
			Assert.IsType<SignInActivity>(device.CurrentActivity);
			Assert.Null(device.Find("loadingLayout"));
		}
	}
}
