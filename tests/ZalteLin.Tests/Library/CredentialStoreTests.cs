/*
 * Round-trips an AuthenticationInstance through JsonConvert as the app stores it, and checks that
 * the token, its UTC expiry and the provider logins survive while an unset Twitter login stays
 * null.
 */
using System;
using Newtonsoft.Json;
using Xunit;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;

namespace ZalteLin.Tests.Library
{
	public class CredentialStoreTests
	{
		// The app writes the instance to its file with JsonConvert and reads it back at start-up.
		[Fact]
		public void SavedInstance_ReadsBackWithTokenAndLogins()
		{
			var expires = new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			var saved = new AuthenticationInstance
			{
				SynolioTokenResponce = JsonConvert.DeserializeObject<SynolioTokenResponce>("{\"access_token\":\"abc\",\"token_type\":\"bearer\",\"userName\":\"a@localhost\",\"expireTime\":\"2027-01-01T00:00:00Z\"}"),
				FacebookCredential = new JS_FacebookCredential { ID = 4, oauthToken = "fb", userId = "10" },
				GoogleCredential = new JS_GoogleCredential { id = 5, oauthToken = "gp" },
			};

			var read = JsonConvert.DeserializeObject<AuthenticationInstance>(JsonConvert.SerializeObject(saved));

			Assert.Equal("abc", read.SynolioTokenResponce.access_token);
			Assert.Equal("a@localhost", read.SynolioTokenResponce.userName);
			// Converted to UTC so that the comparison holds whatever kind the reader gives the
			// date.
			Assert.Equal(expires, read.SynolioTokenResponce.expireTime.ToUniversalTime());
			// The stored token must also still be valid for at least a day.
			Assert.True(read.SynolioTokenResponce.expireTime >= DateTime.Now.ToUniversalTime().AddDays(1));
			Assert.Equal(4, read.FacebookCredential.ID);
			Assert.Equal("gp", read.GoogleCredential.oauthToken);
			// A login never set is written as null and read back as null.
			Assert.Null(read.TwitterCredential);
		}
	}
}
