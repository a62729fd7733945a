/*
 * Runs the account library's sign-up, sign-in, password reset and external-login helpers against
 * the local TestServer, which the constructor starts for every test. Registration rule failures
 * map to typed exceptions, or to false for a mismatched confirmation. Provider logins uploaded
 * under one sign-in are read back by a later sign-in, as on another start of the app.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using ZalteLin.StandardLib;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;

namespace ZalteLin.Tests.Library
{
	public class AuthenticationTests
	{
		const string Password = "Secret1!";

		/// <summary>
		/// xUnit builds a new instance for each test, so the server start runs before every one.
		/// </summary>
		public AuthenticationTests() => TestServer.Start();

		/// <summary>
		/// Eight hex characters of a new GUID give each test its own unregistered address.
		/// </summary>
		static string NewEmail() => "lib." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@localhost";

		[Fact]
		public async Task RegisterSignInAndReset_AgainstTheServer()
		{
			string email = NewEmail();
			// AuthWithSynolio fills the instance through ref; it starts null and is filled by the
			// sign-in.
			AuthenticationInstance instance = null;

			Assert.True(await RegisterWithSynolio(email, Password, Password));
			// A wrong password returns false rather than throwing.
			Assert.False(AuthWithSynolio(email, "Wrong1!x", ref instance));
			Assert.True(AuthWithSynolio(email, Password, ref instance));

			Assert.Equal(email, instance.SynolioTokenResponce.userName);
			// The token's expiry, in UTC, must be at least a day ahead.
			Assert.True(instance.SynolioTokenResponce.expireTime >= DateTime.Now.ToUniversalTime().AddDays(1));
			// Fetching the account's sector link with the new token shows the server's data routes
			// accept it.
			Assert.NotNull(await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, instance));
			Assert.True(await ResetPasswordWithSynolio(email));
		}

		// The browser opens the address, the provider stand-in sends it back to the callback with the
		// provider's token, and the profile is read with that token from the provider's host.
		[Theory]
		[InlineData("Google", "google.user@localhost")]
		[InlineData("Facebook", "facebook.user@localhost")]
		public void ExternalLogin_StartsAtTheServerAndReadsTheProfile(string provider, string email)
		{
			const string callback = "https://zaltelin.android.setupauth/";
			var instance = new AuthenticationInstance();
			// Google's start takes only the callback, while Facebook's also takes the instance.
			string url = provider == "Google" ? InitalizeAuthWithGoogle(callback + "gp/") : InitalizeAuthWithFacebook(callback + "fb/", instance);

			// Redirects are not followed, so the Location header holding the provider's answer to
			// the callback can be read.
			var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
			string back = browser.GetAsync(url).Result.Headers.Location.ToString();
			// 15 is the length of "provider_token=", and the token runs up to the next '&':
			// "...#provider_token=abc&x=1" gives "abc".
			string token = back.Substring(back.IndexOf("provider_token=") + 15).Split('&')[0];
			instance.GoogleCredential = new JS_GoogleCredential { oauthToken = token };
			// Both credentials get the token, since only the one matching the provider is read.
			instance.FacebookCredential = new JS_FacebookCredential { oauthToken = token };

			Assert.StartsWith(callback + (provider == "Google" ? "gp/#" : "fb/#"), back);
			Assert.Equal(email, (provider == "Google" ? GetUserDetailsGoogle(instance) : GetUserDetailsFaceBook(instance)).email);
		}

		// The server's first failed rule decides the exception; a mismatch it names but no exception
		// covers gives false.
		[Theory]
		[InlineData("taken", Password, Password, typeof(UserExisitsExseption))]
		[InlineData("new", "Ab1!", "Ab1!", typeof(PasswordInvalidException))]
		[InlineData("not an email", Password, Password, typeof(EmailInvalidException))]
		[InlineData("new", "Secret12", "Secret12", typeof(PasswordNoSpeshal))]
		[InlineData("new", "Secret!!", "Secret!!", typeof(PasswordNoNumerics))]
		[InlineData("new", "secret1!", "secret1!", typeof(PasswordAllOneCase))]
		[InlineData("new", Password, "Secret2!", null)]
		public async Task Register_RuleFailures(string email, string password, string confirm, Type expected)
		{
			// "taken" registers a fresh address first, so the second registration meets the
			// existing-user rule; "new" swaps in a fresh address; other values are sent as given.
			if (email == "taken")
			{
				email = NewEmail();
				await RegisterWithSynolio(email, Password, Password);
			}
			else if (email == "new")
				email = NewEmail();

			// The task is kept unawaited, so the same call can either be awaited for false or be
			// handed to Record.ExceptionAsync.
			var call = RegisterWithSynolio(email, password, confirm);

			// A null expected type marks the mismatched confirmation row, which must return false.
			if (expected == null)
				Assert.False(await call);
			else
				Assert.IsType(expected, await Record.ExceptionAsync(() => call));
		}

		// The logins linked during setup are uploaded, then found again after signing in afresh, as
		// on another start of the app.
		[Fact]
		public async Task UploadedLogins_AreReadBackAfterTheNextSignIn()
		{
			string email = NewEmail();
			AuthenticationInstance instance = null;
			await RegisterWithSynolio(email, Password, Password);
			AuthWithSynolio(email, Password, ref instance);
			instance.GoogleCredential = new JS_GoogleCredential { oauthToken = "gp-token" };
			instance.FacebookCredential = new JS_FacebookCredential { oauthToken = "fb-token", userId = "77" };
			instance.TwitterCredential = new JS_TwitterCredential { oauthKey = "tw-key", oauthSecret = "tw-secret", userId = "5" };
			// The logins are uploaded under this sign-in's token; a fresh sign-in below is needed
			// to see that they were kept.
			await instance.UploadCredetials(CredetialReuqest.Synolio);

			AuthenticationInstance next = null;
			AuthWithSynolio(email, Password, ref next);
			// AccessTokenAndApi reads the tokens back and also fills TwitterUserCradentials,
			// including a consumer key the test never set.
			await next.GetCredetials(CredetialReuqest.AccessTokenAndApi);

			Assert.Equal("gp-token", next.GoogleCredential.oauthToken);
			Assert.Equal(instance.FacebookCredential.ID, next.FacebookCredential.ID);
			Assert.Equal("77", next.FacebookCredential.userId);
			Assert.Equal("tw-key", next.TwitterUserCradentials.AccessToken);
			Assert.NotNull(next.TwitterUserCradentials.ConsumerKey);

			// Slip: a refused upload was dropped, so the caller took the logins as saved.
			next.SynolioTokenResponce = new SynolioTokenResponce { access_token = "expired" };
			await Assert.ThrowsAnyAsync<Exception>(() => next.UploadCredetials(CredetialReuqest.Google));
		}
	}
}
