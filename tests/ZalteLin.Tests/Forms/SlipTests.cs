/*
 * Each test runs one user job end to end against the local site: quick-login patterns, password
 * encoding, the update prompt and external links. SitePage.Open waits out the domain-list refresh
 * that a SmartSite page starts on first load. FormsHost.Until polls every 50 ms up to 200 times,
 * so a condition that never holds still reaches the assertions after about 10 seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FaulandCc.XF.GesturePatternView;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZalteLin.Helpers;
using ZalteLin.Models;
using ZalteLin.Pages;

namespace ZalteLin.Tests.Forms
{
	/// <summary>The 001 entries of slips.md, each through the job it spoils.</summary>
	public class SlipTests
	{
		[Fact]
		public async Task A_failed_background_refresh_of_the_domain_list_leaves_the_next_start_working()
		{
			FormsHost.Start();
			var domain = await FormsHost.OpenDomain();
			FormsHost.Site.SetUp("api", false);
			FormsHost.Site.SetUp("api-b", false);

			// Both API paths are down while Open waits, so the refresh this page starts fails
			// before they come back.
			await SitePage.Open(new SmartSite(domain.LoginPage));
			FormsHost.Site.SetUp("api", true);
			FormsHost.Site.SetUp("api-b", true);
			var app = new App();
			var login = (Login)app.MainPage;
			login.SendAppearing();
			// This waits for either outcome, the signed-in navigation page or the refresh button,
			// so the assertion below tells which one was reached.
			await FormsHost.Until(() => app.MainPage is NavigationPage || login.LoginViewModel.IsRefreshButtonShow);

			Assert.IsType<NavigationPage>(app.MainPage);
		}

		[Fact]
		public async Task Removing_a_quick_login_type_the_user_does_not_have_does_not_add_it()
		{
			FormsHost.Start();
			var site = await SitePage.Open(new SmartSite((await FormsHost.OpenDomain()).LoginPage));
			new LocalLoginSetting().FastLoginList = new List<FastLogin> { new FastLogin { UserName = "u1", Password = "p", FastLoginType = FastLoginType.Biometric } };
			site.Answers["userName"] = "\"u1\"";

			// The entry has only Biometric, so removing Graphics must leave its type as it was.
			site.Navigate("zaltelin://fastLoginType-removeGraphics");

			Assert.Equal(FastLoginType.Biometric, new LocalLoginSetting().FastLoginList.Single().FastLoginType);
		}

		[Fact]
		public void A_29_character_password_is_padded_like_any_shorter_one()
		{
			var password = new string('a', 29);

			// Expects the 29-character password to encode exactly as it does with character 21
			// appended.
			Assert.Equal(CryptoHelper.CfsEncode(password + (char)21), CryptoHelper.CfsEncode(password));
		}

		[Fact]
		public void A_password_with_non_ASCII_letters_is_encoded()
		{
			Assert.NotEqual(CryptoHelper.CfsEncode("passwort"), CryptoHelper.CfsEncode("paßwört"));
		}

		[Fact]
		public async Task A_newer_version_asks_for_an_update_in_a_comma_decimal_culture()
		{
			var app = FormsHost.Start();
			FormsHost.Site.Version = "v1.1";
			var login = (Login)app.MainPage;
			var culture = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma. The finally block restores the culture even if
			// waiting throws, so later tests keep the original one.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				login.SendAppearing();
				await FormsHost.Until(() => app.MainPage is NavigationPage || login.LoginViewModel.IsUpdateButtonShow);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			Assert.True(login.LoginViewModel.IsUpdateButtonShow);
		}

		[Fact]
		public async Task A_right_pattern_saves_the_reset_error_count()
		{
			var app = FormsHost.Start();
			var site = new SmartSite((await FormsHost.OpenDomain()).LoginPage);
			app.MainPage = new NavigationPage(site);
			// The entry starts from two wrong attempts, so the test can see the count return to 0
			// in storage.
			new LocalLoginSetting().FastLoginList = new List<FastLogin> { new FastLogin { UserName = "u1", Password = "p", FastLoginType = FastLoginType.Graphic, GraphicsLoginPassword = "123", GraphicsLoginErrorCount = 2 } };
			var popup = new GraphicsLogin("graphic", site.FindByName<WebView>("MainWebView"), null, "u1");
			await PopupNavigation.Instance.PushAsync(popup);

			popup.FindByName<GesturePatternView>("MyGesturePatternView").Draw(new[] { 0, 1, 2 });
			// The popup closes after a right pattern, and the count is read only once it has left
			// the stack.
			await FormsHost.Until(() => PopupNavigation.Instance.PopupStack.Count == 0);

			Assert.Equal(0, new LocalLoginSetting().FastLoginList.Single().GraphicsLoginErrorCount);
		}

		[Fact]
		public async Task A_pattern_drawn_after_the_site_removed_the_quick_login_says_it_is_not_enabled()
		{
			FormsHost.Start();
			var site = await SitePage.Open(new SmartSite((await FormsHost.OpenDomain()).LoginPage));
			new LocalLoginSetting().FastLoginList = new List<FastLogin> { new FastLogin { UserName = "u1", Password = "p", FastLoginType = FastLoginType.Graphic, GraphicsLoginPassword = "123" } };
			site.Answers["$('#UserName').val()"] = "\"u1\"";
			site.Navigate("zaltelin://graphic");
			// The popup must be open before the site removes the quick login, so the draw below
			// comes after the removal.
			await FormsHost.Until(() => PopupNavigation.Instance.PopupStack.Count == 1);
			site.Navigate("zaltelin://fastLoginRemove");

			PopupNavigation.Instance.PopupStack.Single().FindByName<GesturePatternView>("MyGesturePatternView").Draw(new[] { 0, 1, 2 });
			await FormsHost.Until(() => FormsHost.Alerts.Count > 0);
			// Clears the popup so it does not stay on the stack for the next test.
			await PopupNavigation.Instance.PopAllAsync();

			Assert.Equal(new[] { "Pattern login is not enabled for this account." }, FormsHost.Alerts);
		}

		[Fact]
		public async Task The_external_browser_marker_is_stripped_keeping_the_other_parameters()
		{
			FormsHost.Start();
			var domain = await FormsHost.OpenDomain();
			var site = await SitePage.Open(new SmartSite(domain.LoginPage));

			// Expects Navigate to return false for this link. The launcher should get the same
			// address with only the ExternalBrowser parameter removed.
			Assert.False(site.Navigate(domain.FullDomain + "/pay.aspx?ExternalBrowser&b=2"));

			Assert.Equal(new Uri(domain.FullDomain + "/pay.aspx?b=2"), Launcher.Opened.Single());
		}
	}
}
