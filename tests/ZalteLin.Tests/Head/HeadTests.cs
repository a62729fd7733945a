/*
 * Drives the Forms app through a simulated phone (HeadPhone) and a shared test site
 * (FormsHost.Site), then checks the screen text, dialogs, scripts run in the web view and stored
 * quick-login entries. Site availability and version are set before Open, because start-up reads
 * them. Saved logins and fingerprint answers are set before PlaySite so the flows see them.
 * Quick-login flows start from in-app links on the zaltelin scheme and finish with taps, typed
 * text and dialog answers in the order the app asks for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZalteLin.Common;
using ZalteLin.Droid;
using ZalteLin.Helpers;
using ZalteLin.Model.Interfaces;
using ZalteLin.Models;
using ZalteLin.Pages;
using ZalteLin.Tests.Forms;

namespace ZalteLin.Tests.Head
{
	/// <summary>The Forms app's jobs on the phone, through MainActivity hosting App.</summary>
	public class HeadTests
	{
		/// <summary>
		/// The plain password the tests type; stored entries and login scripts hold only its
		/// CfsEncode form.
		/// </summary>
		const string Pwd = "Passw0rd";

		/// <summary>
		/// Builds a saved quick-login entry for user1 with the encoded password, so a test can
		/// start with quick login already on; "123" is the same pattern value the pattern test
		/// expects to find stored.
		/// </summary>
		static FastLogin Entry(FastLoginType type) => new FastLogin { UserName = "user1", Password = CryptoHelper.CfsEncode(Pwd), FastLoginType = type, GraphicsLoginPassword = "123" };

		[Fact]
		public void TheLinkOpensLoginWhichFindsADomainAndShowsTheSite()
		{
			// The default constructor opens the app, so the site can be awaited straight away.
			var phone = new HeadPhone();
			Assert.True(phone.WaitForSite());
			Assert.IsType<NavigationPage>(phone.App.MainPage);
			// The login page is loaded with a language query appended to the domain's login page.
			Assert.Contains("web: " + SmartDomainHelper.AvailableDomain.LoginPage + "?lang=", phone.Screen);
		}

		[Fact]
		public void WithTheSiteDownLoginShowsTheErrorAndRefreshOpensTheSiteOnceItIsBack()
		{
			// Every host the domain search could pick is marked down, so no domain is found and
			// the error page is shown.
			foreach (var name in new[] { "www1", "www2", "api", "api-b" })
				FormsHost.Site.SetUp(name, false);
			var phone = new HeadPhone(open: false);
			// Repeated after construction and before Open, so the hosts are down when start-up
			// runs.
			foreach (var name in new[] { "www1", "www2", "api", "api-b" })
				FormsHost.Site.SetUp(name, false);
			phone.Open();
			// WaitFor polls until the Refresh button is drawn; the error code text is checked only
			// once it is there.
			Assert.True(phone.Device.WaitFor(() => phone.Screen.Contains("button [Refresh]")));
			Assert.Contains("ErrorCode:", phone.Screen);
			foreach (var name in new[] { "www1", "www2", "api", "api-b" })
				FormsHost.Site.SetUp(name, true);
			phone.Device.Tap("Refresh");
			Assert.True(phone.WaitForSite());
		}

		[Fact]
		public void ANewerVersionShowsUpdateWhichOpensTheDownload()
		{
			var phone = new HeadPhone(open: false);
			// Set after construction but before Open, so the start-up version check sees a newer
			// release.
			FormsHost.Site.Version = "v1.1";
			phone.Open();
			Assert.True(phone.Device.WaitFor(() => phone.Screen.Contains("button [Update]")));
			phone.Device.Tap("Update");
			// BrowserUrls records each URL handed to the system browser; the last one must be the
			// domain's download link.
			Assert.Equal(SmartDomainHelper.AvailableDomain.DownloadLink, phone.Device.BrowserUrls.Last());
		}

		[Fact]
		public void AnExternalLinkGoesToTheBrowserAndTheSiteStays()
		{
			var phone = new HeadPhone();
			phone.PlaySite();
			// The ExternalBrowser marker sends the link to the browser without the marker
			// ("...?id=1&ExternalBrowser" opens as "...?id=1"), while the web view stays on the
			// login page.
			phone.Link("http://localhost:49205/www1/pay.aspx?id=1&ExternalBrowser");
			Assert.Equal("http://localhost:49205/www1/pay.aspx?id=1", phone.Device.BrowserUrls.Last());
			Assert.Contains("web: " + SmartDomainHelper.AvailableDomain.LoginPage, phone.Screen);
		}

		[Fact]
		public void PatternLoginIsTurnedOnThenLogsIn()
		{
			var phone = new HeadPhone();
			phone.PlaySite();
			// The addGraphics link starts pattern setup: the pattern is drawn twice with a dialog
			// between, then the account password is typed to authorise it.
			phone.Link("zaltelin://fastLoginType-addGraphics");
			phone.Device.Command("draw", "0 1 2");
			Assert.Equal("Draw the pattern again to confirm", phone.Dialog);
			phone.Device.Dialog("OK");
			phone.Device.Command("draw", "0 1 2");
			phone.Device.Dialog("OK");
			phone.Device.Type("Password", Pwd);
			phone.Device.Tap("Confirm");
			phone.Device.Dialog("OK");
			// Exactly one entry is stored, of Graphic type, holding the encoded password and the
			// drawn pattern value.
			var entry = Assert.Single(phone.FastLogins);
			Assert.Equal((FastLoginType.Graphic, CryptoHelper.CfsEncode(Pwd), "123"), (entry.FastLoginType, entry.Password, entry.GraphicsLoginPassword));

			// Drawing the saved pattern after the graphic link makes the app run an auto-login
			// script filling user1 and the stored encoded password; WaitFor polls the scripts run.
			phone.Link("zaltelin://graphic");
			phone.Device.Command("draw", "0 1 2");
			Assert.True(phone.Device.WaitFor(() => phone.Scripts.Contains("IsAutoLogin=true; FillCaptcha('user1','" + entry.Password + "');")));
			Assert.DoesNotContain("popup", phone.Screen);
		}

		[Fact]
		public void BiometricLoginIsTurnedOnThenLogsIn()
		{
			// The fingerprint plugin is given a sensor, availability and a succeeding answer
			// before the phone starts, so the biometric prompt passes without a user.
			CrossFingerprint.Current.Sensor = AuthenticationType.Fingerprint;
			CrossFingerprint.Current.Availability = FingerprintAvailability.Available;
			CrossFingerprint.Current.Answer = FingerprintAuthenticationResultStatus.Succeeded;
			var phone = new HeadPhone();
			phone.PlaySite();
			phone.Link("zaltelin://fastLoginType-addBiometric");
			phone.Device.Type("Password", Pwd);
			phone.Device.Tap("Confirm");
			phone.Device.Dialog("OK");
			Assert.Equal(FastLoginType.Biometric, Assert.Single(phone.FastLogins).FastLoginType);

			phone.Link("zaltelin://touchid");
			// The biometric login fills an empty user name, unlike the pattern login's 'user1'.
			Assert.Contains("IsAutoLogin=true; FillCaptcha('','" + CryptoHelper.CfsEncode(Pwd) + "');", phone.Scripts);
		}

		[Fact]
		public void TurningOffTheLastQuickLoginAsksThenLogsOut()
		{
			var phone = new HeadPhone();
			// Set before PlaySite, so the app starts with biometric quick login on and no other
			// kind.
			phone.FastLogins = new List<FastLogin> { Entry(FastLoginType.Biometric) };
			phone.PlaySite();
			phone.Link("zaltelin://fastLoginType-removeBiometric");
			// Because that entry is the only quick login, removing it asks first; confirming
			// empties the list and loads the site's logout page.
			Assert.Equal("Turning off your last quick login logs you out. Continue?", phone.Dialog);
			phone.Device.Dialog("Confirm");
			Assert.Empty(phone.FastLogins);
			Assert.Contains("web: " + SmartDomainHelper.AvailableDomain.LogoutPage, phone.Screen);
		}

		[Fact]
		public void ForgettingAUserRemovesItsQuickLogin()
		{
			var phone = new HeadPhone();
			// The flags combine with |, so one entry holds both kinds, and fastLoginRemove drops
			// the whole entry rather than one flag.
			phone.FastLogins = new List<FastLogin> { Entry(FastLoginType.Biometric | FastLoginType.Graphic) };
			phone.PlaySite();
			phone.Link("zaltelin://fastLoginRemove");
			Assert.Empty(phone.FastLogins);
		}

		[Fact]
		public void AfterAQuickLoginAWithdrawalAsksForThePassword()
		{
			CrossFingerprint.Current.Availability = FingerprintAvailability.Available;
			CrossFingerprint.Current.Answer = FingerprintAuthenticationResultStatus.Succeeded;
			var phone = new HeadPhone();
			phone.FastLogins = new List<FastLogin> { Entry(FastLoginType.Biometric) };
			phone.PlaySite();
			// A touchid login comes first, so the withdrawal link follows a quick login.
			phone.Link("zaltelin://touchid");
			phone.Link("zaltelin://passwordVerify-withdraw");
			// The second argument is the text typed into the prompt; a wrong password shows the
			// error dialog.
			phone.Device.Dialog("Confirm", "wrong");
			Assert.Equal("The password is incorrect.", phone.Dialog);
			phone.Device.Dialog("OK");
			phone.Link("zaltelin://passwordVerify-withdraw");
			phone.Device.Dialog("Confirm", Pwd);
			Assert.Contains("loadHtmlInsertBlock('withdraw')", phone.Scripts);
			// A correct password loads the withdraw block and sets the entry's
			// WithdrawalValidateTime more than 44 minutes ahead.
			Assert.True(Assert.Single(phone.FastLogins).WithdrawalValidateTime > DateTime.Now.AddMinutes(44));
		}
	}
}
