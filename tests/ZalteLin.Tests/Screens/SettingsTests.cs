/*
 * Drives the settings screens of a freshly signed-in account on the device and checks either what
 * the test server then stores for that account or which screen is current afterwards. Each test
 * builds its own MainScreen, so every test has a new account and an empty cache. Most tests enter
 * through OpenSettings, then wait for the activity their next tap opens before typing or
 * asserting.
 */
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using ZalteLin.Droid;
using ZalteLin.Droid.Authentication;

namespace ZalteLin.Tests.Screens
{
	public class SettingsTests
	{
		readonly ITestOutputHelper output;
		public SettingsTests(ITestOutputHelper output) { this.output = output; }

		/// <summary>
		/// Returns right after the tap with no wait, so each caller must wait for the screen it
		/// opens next.
		/// </summary>
		static MainScreen OpenSettings()
		{
			var main = new MainScreen();
			main.Device.Tap("SettingsButton");
			return main;
		}

		[Fact]
		public void SectorsAndTagsAreSaved()
		{
			var main = new MainScreen();
			// Saves premade posts for every day first, so that the account has system post links
			// to compare after the change.
			main.Device.Tap("buttonEveryDay");
			main.Device.Tap("buttonSaveSystemPosts");
			main.WaitLoaded();
			// The later check that no id survives relies on the server giving re-created links new
			// ids.
			var before = main.ServerList("accountsystempostlink").Select(l => (int)l["id"]).ToArray();
			main.Device.Tap("SettingsButton");
			main.Device.Tap("tagsSectorsButton");
			Assert.True(main.Device.WaitForActivity("TagSectorSettingsActivity"));
			// MainScreen gives the account sector 1 and tag 1; after these taps and the save, both
			// lists must hold exactly 1 and 2.
			main.Device.Tap("Hospitality");
			main.Device.Tap("Events");
			main.Device.Tap("save");
			main.Device.Tap("continueBackfall");
			// The wait allows 20 seconds because confirming rebuilds the calendar before the main
			// screen returns.
			Assert.True(main.Device.WaitForActivity("MainScreenActivity", 20000));
			Assert.Equal(new[] { 1, 2 }, main.ServerList("accountsectorlink").Select(l => (int)l["sectorId"]).OrderBy(i => i));
			Assert.Equal(new[] { 1, 2 }, main.ServerList("accounttaglink").Select(l => (int)l["tagId"]).OrderBy(i => i));
			// the links are cleared and the premade posts chosen again for the days that had them
			var after = main.ServerList("accountsystempostlink").Select(l => (int)l["id"]).ToArray();
			Assert.NotEmpty(after);
			Assert.Empty(after.Intersect(before));
		}

		/// <summary>Issue 23 find 23: a save whose calendar rebuild fails closed as if it were saved.</summary>
		[Fact]
		public void ASaveWhoseRequestsFailStaysOpen()
		{
			var main = OpenSettings();
			main.Device.Tap("tagsSectorsButton");
			Assert.True(main.Device.WaitForActivity("TagSectorSettingsActivity"));
			main.Device.Tap("Events");
			main.Device.Tap("save");
			// the sign-in lapses on the server while the confirmation is shown
			TestServer.Server.State.Tokens[main.Account.SynolioTokenResponce.access_token].Expires = System.DateTime.UtcNow;
			main.Device.Tap("continueBackfall");
			// This passes only if the settings screen stays current with its save button still
			// present.
			Assert.True(main.Device.WaitFor(() => main.Device.CurrentActivity is ZalteLin.Droid.Code.Activitys.TagSectorSettingsActivity && main.Device.Find("save") != null, 20000));
		}

		/// <summary>
		/// There are three cases: a new password that is too short, two new passwords that differ,
		/// and a valid change that returns to the account screen without a checked toast.
		/// </summary>
		[Theory]
		[InlineData("Passw0rd!", "Abc1!", "Abc1!", "Your new password must be 6 characters or longer", "ChangePasswordActivity")]
		[InlineData("Passw0rd!", "Newpassw0rd!", "Other", "The Two new passwords do not match", "ChangePasswordActivity")]
		[InlineData("Passw0rd!", "Newpassw0rd!", "Newpassw0rd!", null, "AccountInfoActivity")]
		public void PasswordChangeAnswers(string current, string next, string confirm, string toast, string screenAfter)
		{
			var main = OpenSettings();
			main.Device.Tap("accountInfoButton");
			Assert.True(main.Device.WaitForActivity("AccountInfoActivity"));
			// "Ann" is the first name MainScreen seeds into the account info.
			Assert.Contains("infoFirstNameText EditText \"Ann\"", main.Screen());
			main.Device.Tap("changePasswordButton");
			Assert.True(main.Device.WaitForActivity("ChangePasswordActivity"));
			main.Device.Type("currentPasswordText", current);
			main.Device.Type("newPasswordText", next);
			main.Device.Type("confirmPasswordText", confirm);
			main.Device.Tap("changeButton");
			Assert.True(main.Device.WaitForActivity(screenAfter));
			if (toast != null)
				Assert.Contains(toast, main.Device.Toasts);
		}

		/// <summary>Slip AccountInfoActivity:73-96: a refused update stayed in the cached account info.</summary>
		[Fact]
		public void ARefusedAccountUpdateIsNotKept()
		{
			var main = OpenSettings();
			main.Device.Tap("accountInfoButton");
			Assert.True(main.Device.WaitForActivity("AccountInfoActivity"));
			main.Device.Type("infoFirstNameText", "Bea");
			// An empty business name is enough for the update to be refused.
			main.Device.Type("infoBusnessNameText", "");
			main.Device.Tap("UpdateProfileButton");
			Assert.Contains("First, last and business name can not be empty", main.Device.Toasts);
			main.Device.Tap("cansleButton");
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			// The main screen must still show the seeded name, not the typed "Bea".
			Assert.Equal("userNameTextView TextView \"Ann Lee\"", main.Line("userNameTextView"));
			main.Device.Tap("accountInfoButton");
			Assert.True(main.Device.WaitForActivity("AccountInfoActivity"));
			Assert.Equal("infoBusnessNameText EditText \"Shop\"", main.Line("infoBusnessNameText"));
		}

		[Fact]
		public void LogOutReturnsToSignIn()
		{
			var main = OpenSettings();
			Assert.Contains("emailTextView TextView \"" + main.Account.SynolioTokenResponce.userName + "\"", main.Screen());
			main.Device.Tap("logOutButton");
			Assert.True(main.Device.WaitForActivity("SignInActivity"));
			// Logging out clears both the signed-in instance and the cached premade posts.
			Assert.Null(AuthenticationStore.instance);
			Assert.Null(DataStore.SystemPosts);
		}

		[Fact]
		public void GeneralSettingsSaveTheContactChoicesAndFeedbackIsSent()
		{
			var main = OpenSettings();
			main.Device.Tap("generalSettingsButton");
			Assert.True(main.Device.WaitForActivity("GeneralSettingsActivity"));
			main.Device.Tap("emailSwitch");
			main.Device.Back();
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			// Leaving with Back is what sends the choice, and a single tap must leave the
			// account's one entry with email correspondence set.
			Assert.True((bool)main.ServerList("accountinfo").Single()["emailCorrespondence"]);
			main.Device.Tap("feedbackButton");
			Assert.True(main.Device.WaitForActivity("HelpFeedbackActivity"));
			main.Device.Type("messageText", "Lovely app");
			// the tap does not hold the UI thread while the feedback is sent (on a phone that wait never ends)
			var feedback = main.Device.CurrentActivity;
			var submit = main.Device.Find("submitButton");
			// The click and the check run in the same UI-thread call, so the screen must not
			// already be finishing when the click returns.
			Android.StandIn.Phone.Ui.Invoke(() => { submit.PerformClick(); Assert.False(feedback.IsFinishing); });
			Assert.True(main.Device.WaitForActivity("MainScreenActivity"));
			// This searches every account's feedback, so it does not depend on which account the
			// entry is filed under.
			Assert.True(main.Device.WaitFor(() => TestServer.Server.State.Accounts.Any(a => a.List("userfeedback").Any(f => (string)f["message"] == "Lovely app")), 5000));
		}

		/// <summary>Inventory 002 §6.30: the browser brings the callback host back in lower case, which the intent filter
		/// must match for the connection to reach the settings screen.</summary>
		[Fact]
		public void AuthenticationSettingsConnectAGoogleAccountAndUploadIt()
		{
			var main = OpenSettings();
			main.Device.Tap("authenticationButton");
			Assert.True(main.Device.WaitForActivity("AuthenticationSettingsActivity"));
			main.Device.Tap("connectGoogleButton");
			// After the browser step, the app must come back to the same screen with a Google
			// credential set.
			main.Device.FollowBrowser();
			Assert.True(main.Device.WaitFor(() => main.Device.CurrentActivity is ZalteLin.Droid.Code.Activitys.AuthenticationSettingsActivity
				&& AuthenticationStore.instance.GoogleCredential != null, 10000));
			main.Device.Back();
			Assert.True(main.Device.WaitFor(() => main.ServerList("googlecredential").Count == 1, 10000));
		}

		/// <summary>Slip SettingsLayout:113: a hold of more than 2 seconds opens the plans.</summary>
		[Fact]
		public void HoldingTheHiddenButtonOpensThePlans()
		{
			var main = OpenSettings();
			// 2500 ms is held, just past the two-second threshold.
			main.Device.Hold("devButton", 2500);
			Assert.True(main.Device.WaitForActivity("SubscriptionActivity", 5000));
		}
	}
}
