/*
 * Drives the app's start chain on a fresh Handset device against the test server: the splash
 * screen resuming a saved login, sign-in and sign-up errors, the plans screen, Google sign-in
 * through the browser callback, the password reset, and the setup wizard up to the main screen.
 * Each test first prepares the server account and saved state, then taps and types by view id or
 * button text and waits for activities or toasts. It then checks what the server stored (accounts,
 * records, outbox) and what the app holds in its statics.
 */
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
		/// <summary>
		/// Each case names the saved login, the activity the splash screen must reach and whether
		/// the saved file must still be there.
		/// </summary>
		[Theory]
		[InlineData("none", "SignInActivity", false)]
		[InlineData("setUp", "MainScreenActivity", true)]
		[InlineData("notSetUp", "StartUpWizardActivity", true)]
		[InlineData("staleToken", "SignInActivity", false)]
		[InlineData("unsubscribed", "SignInActivity", false)]
		[InlineData("refusedToken", "SignInActivity", false)]
		[InlineData("cutShort", "SignInActivity", true)]
		public void Splash_resumes_a_saved_login_only_while_token_and_subscription_last(string saved, string next, bool kept)
		{
			var device = New();
			if (saved != "none")
			{
				// Only "unsubscribed" lacks a purchase and only "setUp" has completed setup, so
				// "notSetUp" and the token cases start from a subscribed account.
				var instance = Account(subscribed: saved != "unsubscribed", setUp: saved == "setUp");
				// An expiry only 20 hours ahead must still send the user to sign in, and the saved
				// file is then deleted (kept is false).
				if (saved == "staleToken") instance.SynolioTokenResponce.expireTime = DateTime.UtcNow.AddHours(20);
				// The server does not know this token, so the saved login is refused.
				if (saved == "refusedToken") instance.SynolioTokenResponce.access_token = "revoked";
				Save(instance);
				// Cutting the saved JSON to 40 characters leaves a file that cannot be read. The
				// splash goes to sign in, but this case expects the file to stay on disk.
				if (saved == "cutShort") File.WriteAllText(AuthPath, File.ReadAllText(AuthPath).Substring(0, 40));
			}
			device.Start();
			device.Go(next);
			Assert.Equal(kept, File.Exists(AuthPath));
			// Only the two resumed logins may leave a signed-in instance with a subscription time
			// still ahead.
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
			// The test waits for the toast and then checks that the screen stays on sign-in with
			// its loading overlay gone.
			device.Until(() => device.Toasts.Contains("Incorrect Username and/or Password"));
			Assert.IsType<SignInActivity>(device.CurrentActivity);
			Assert.Null(device.Find("loadingLayout"));
		}

		[Theory]
		[InlineData("new", "Passw0rd!", "Passw0rd?", "The two Passwords do not match")]
		[InlineData("new", "Pa0!", "Pa0!", "Password must be 6 characters or longer")]
		[InlineData("taken", "Passw0rd!", "Passw0rd!", "Name {0} is already taken.")]
		[InlineData("not-an-email", "Passw0rd!", "Passw0rd!", "Email 'not-an-email' is invalid.")]
		[InlineData("new", "Passw0rd", "Passw0rd", "Passwords must have at least one non letter or digit character.")]
		[InlineData("new", "Password!", "Password!", "Passwords must have at least one digit ('0'-'9').")]
		[InlineData("new", "passw0rd!", "passw0rd!", "Passwords must have at least one uppercase ('A'-'Z').")]
		public void Sign_up_shows_why_an_account_is_refused(string email, string password, string confirm, string message)
		{
			var device = New();
			// The first 8 hex digits of a Guid give each run an address that no server account has
			// yet.
			if (email == "new") email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			// "taken" reuses the email of an account just made, so the server refuses it as a
			// duplicate.
			if (email == "taken") email = Account(subscribed: false).SynolioTokenResponce.userName;
			int accounts = TestServer.Server.State.Accounts.Count;
			device.Launch(typeof(SignUpActivity));
			device.Type("EmailFileld", email);
			device.Type("PasswordFileld", password);
			device.Type("PasswordFieldConferm", confirm);
			device.Tap("RegsterBtn");
			// string.Format fills {0} with the email in the "taken" message and leaves the other
			// messages as they are. The wait also covers the overlay going away, so the Assert
			// below sees the settled screen.
			device.Until(() => device.Toasts.Contains(string.Format(message, email)) && device.Find("loadingLayout") == null);
			Assert.IsType<SignUpActivity>(device.CurrentActivity);
			// An unchanged account count shows that the refused sign-up created nothing on the
			// server.
			Assert.Equal(accounts, TestServer.Server.State.Accounts.Count);
		}

		[Fact]
		public void Sign_up_creates_the_account_and_offers_the_plans_before_the_wizard()
		{
			var device = New();
			var email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			device.Launch(typeof(SignUpActivity));
			device.Type("EmailFileld", email);
			device.Type("PasswordFileld", "Passw0rd!");
			device.Type("PasswordFieldConferm", "Passw0rd!");
			device.Tap("RegsterBtn");
			device.Go("SubscriptionActivity");
			// After sign-up the account has no subscription yet, and buying is set to lead on to
			// the wizard.
			Assert.Null(ServerAccount(email).SubscriptionExpiry);
			Assert.Equal(typeof(StartUpWizardActivity), SubscriptionActivity.redirectType);
			Assert.Equal(email, AuthenticationStore.instance.SynolioTokenResponce.userName);
		}

		/// <summary>Slip SignInActivity:160-167, 185-189: Back from the plans showed the sign-in screen under its loading overlay.</summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Sign_in_of_an_unsubscribed_account_lists_the_plans(bool setupStarted)
		{
			var device = New();
			var instance = Account(subscribed: false);
			var email = instance.SynolioTokenResponce.userName;
			// Posting account info without setUpCompleet marks setup as started but not done, so
			// the redirect after buying must still be the wizard.
			if (setupStarted)
				Assert.NotNull(DatabaseController.PostEntry(new ZalteLin.StandardLib.Models.API.JS_AccountInfo { firstName = "Ann" }, instance).Result);
			device.Launch(typeof(SignInActivity));
			device.Type("emailEditText", email);
			device.Type("emailPassword", "Passw0rd!");
			device.Tap("loginButton");
			device.Go("SubscriptionActivity");
			// The plan buttons are read only after the loading screen is gone.
			device.Until(() => device.Find("subscriptionActivityLoadingScreen") == null);
			var plans = (LinearLayout)device.Find("subscriptionActivityContainer");
			var buttons = Enumerable.Range(0, plans.ChildCount).Select(plans.GetChildAt).OfType<Button>().Select(b => b.Text).ToList();
			// Four plans, each with the same buy label, and no Continue button while nothing has
			// been bought.
			Assert.Equal(4, buttons.Count(b => b == "Buy (store price)"));
			Assert.Null(device.Find("subscriptionActivityContinue"));
			Assert.Equal(typeof(StartUpWizardActivity), SubscriptionActivity.redirectType);
			// Back from the plans must show the sign-in screen without its loading overlay.
			device.Back();
			device.Go("SignInActivity");
			Assert.Null(device.Find("loadingLayout"));
		}

		[Fact]
		public void Subscription_screen_sells_nothing_without_payment()
		{
			var device = New();
			AuthenticationStore.instance = Account(subscribed: false);
			device.Launch(typeof(SubscriptionActivity));
			// Find and Tap accept a button's text as well as a view id.
			device.Until(() => device.Find("Buy (store price)") != null);
			device.Tap("Buy (store price)");
			device.Until(() => device.Toasts.Contains("Purchase Unsuccessful"));
			Assert.Null(ServerAccount(AuthenticationStore.instance.SynolioTokenResponce.userName).SubscriptionExpiry);
			Assert.True(AuthenticationStore.SubscriptionTime < DateTime.UtcNow);
			Assert.Null(device.Find("subscriptionActivityContinue"));
		}

		[Fact]
		public void Google_sign_in_comes_back_through_the_callback_signed_in()
		{
			var device = New();
			device.Launch(typeof(SignInActivity));
			device.Tap("googleButton");
			// Follows the page the app opened in the browser through to the app's callback.
			device.FollowBrowser();
			device.Go("SubscriptionActivity");
			Assert.Equal("google.user@localhost", AuthenticationStore.instance.SynolioTokenResponce.userName);
			Assert.NotEmpty(AuthenticationStore.instance.GoogleCredential.oauthToken);
		}

		[Fact]
		public void Reset_password_asks_the_server_for_the_mail_and_closes()
		{
			var device = New();
			var email = Account(subscribed: false).SynolioTokenResponce.userName;
			device.Launch(typeof(SignInActivity));
			device.Tap("forgotPasswordText");
			device.Go("ResetPasswordActivity");
			device.Type("infoEmailText", email);
			device.Tap("submitButton");
			device.Go("SignInActivity");
			// The mail the server sent is kept in its outbox, with the recipient under "to".
			Assert.Contains(TestServer.Server.State.Outbox, m => (string)m["to"] == email);
		}

		[Fact]
		public void A_subscribed_account_goes_through_wizard_setup_and_tutorial_to_the_main_screen()
		{
			var device = New();
			var email = Account(subscribed: true).SynolioTokenResponce.userName;
			device.Launch(typeof(SignInActivity));
			device.Type("emailEditText", email);
			device.Type("emailPassword", "Passw0rd!");
			device.Tap("loginButton");
			device.Go("StartUpWizardActivity");
			device.Type("edittext_name_first", "Ann");
			device.Type("edittext_name_last", "Lee");
			device.Type("edittext_profile_info_name_business", "Shop");
			device.Tap("button_next_to_payment");
			device.Go("SetupAuthActivity");
			device.Tap("setupAuthNextButton");
			device.Go("SetupContactPrefActivity");
			device.Tap("emailSwitch");
			device.Tap("preferenceContinueButton");
			device.Go("TutorialActivity");
			// The wizard, the auth step and the contact step together leave one account info
			// record on the server. Tapping emailSwitch turned emailCorrespondence on.
			var info = ServerAccount(email).List("accountinfo").Single();
			Assert.Equal("Ann", (string)info["firstName"]);
			Assert.True((bool)info["setUpCompleet"] && (bool)info["emailCorrespondence"]);
			Assert.True(File.Exists(AuthPath));
			// Five taps of Next lead through the tutorial to the main screen.
			for (int page = 0; page < 5; page++)
				device.Tap("nextButton");
			device.Go("MainScreenActivity");
		}

		[Fact]
		public void Subscription_screen_does_not_count_a_cancelled_purchase_as_current()
		{
			var device = New();
			AuthenticationStore.instance = Account(subscribed: false);
			lock (InAppBillingImplementation.Purchases)
				InAppBillingImplementation.Purchases.Add(new InAppBillingPurchase { Id = "GPA.1", PurchaseToken = "t1", ProductId = "01_month_standard_test", Payload = AuthenticationStore.instance.SynolioTokenResponce.userName, State = PurchaseState.Canceled });
			device.Launch(typeof(SubscriptionActivity));
			device.Until(() => device.Find("subscriptionActivityLoadingScreen") == null);
			// Since the purchase was cancelled, the buy button found as "Buy (store price):4" must
			// still be on screen.
			Assert.NotNull(device.Find("Buy (store price):4"));
		}

		[Fact]
		public void Tutorial_hides_prev_when_the_first_page_dot_is_tapped()
		{
			var device = New();
			device.Launch(typeof(TutorialActivity));
			device.Tap("nextButton");
			var firstDot = ((LinearLayout)device.Find("pageTickerHolder")).GetChildAt(0);
			// PerformClick returns a bool, so it is passed as the condition of WaitFor, which
			// waits until it is true. The click moves the tutorial back to the first page.
			device.WaitFor(() => firstDot.PerformClick());
			// On the first page Prev is hidden and Next stays.
			Assert.Null(device.Find("prevButton"));
			Assert.NotNull(device.Find("nextButton"));
		}

		[Fact]
		public void Setup_connects_a_Google_account_through_the_callback_and_uploads_it()
		{
			var device = New();
			AuthenticationStore.instance = Account(subscribed: true);
			device.Launch(typeof(SetupAuthActivity));
			device.Tap("connectGoogleButton");
			device.FollowBrowser();
			// The test waits until the callback has stored the Google credential while the setup
			// screen is still showing.
			device.Until(() => device.CurrentActivity is SetupAuthActivity && AuthenticationStore.instance.GoogleCredential != null);
			// Connecting Google during setup adds a credential but keeps the user signed in under
			// the existing account.
			Assert.NotEqual("google.user@localhost", AuthenticationStore.instance.SynolioTokenResponce.userName);
			device.Tap("setupAuthNextButton");
			device.Go("SetupContactPrefActivity");
			// Next uploads the credential: the account ends up with exactly one Google credential
			// record.
			device.Until(() => ServerAccount(AuthenticationStore.instance.SynolioTokenResponce.userName).List("googlecredential").Count == 1);
		}
	}
}
