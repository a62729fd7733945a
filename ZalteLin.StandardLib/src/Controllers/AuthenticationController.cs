using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Tweetinvi.Models;
using ZalteLin.StandardLib.Interfaces;
using ZalteLin.StandardLib.Models;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.StandardLib.Controllers
{
    /// <summary>
    /// Signs in, registers and resets passwords on the app's own (Synolio) server, starts the
    /// external logins there, and reads the user's profile from the providers with the stored
    /// tokens.
    /// </summary>
    public static class AuthenticationController
    {
        /// <summary>
        /// The server's bearer token reply; saved to disk inside AuthenticationInstance.
        /// </summary>
        public class SynolioTokenResponce
        {
            public string access_token { get; set; }
            public string userName { get; set; }
            /// <summary>
            /// UTC.
            /// </summary>
            public DateTime expireTime { get; set; }
        }

        public class UserExisitsExseption : Exception { public UserExisitsExseption(string message) : base(message) { } }
        public class PasswordInvalidException : Exception { public PasswordInvalidException(string message) : base(message) { } }
        public class EmailInvalidException : Exception { public EmailInvalidException(string message) : base(message) { } }
        public class PasswordNoSpeshal : Exception { public PasswordNoSpeshal(string message) : base(message) { } }
        public class PasswordNoNumerics : Exception { public PasswordNoNumerics(string message) : base(message) { } }
        public class PasswordAllOneCase : Exception { public PasswordAllOneCase(string message) : base(message) { } }

        /// <summary>
        /// Password sign-in. On success the token is stored on instance (a new instance when there
        /// is none or it belongs to another user); false when the server refuses or cannot be
        /// reached.
        /// </summary>
        public static bool AuthWithSynolio(string email, string password, ref AuthenticationInstance instance)
        {
            try
            {
                HttpClient request = new HttpClient();
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", email }, { "password", password } });
                HttpResponseMessage response = request.PostAsync(Utils.ServerURL + "Token", form).Result;
                if (!response.IsSuccessStatusCode)
                    return false;

                var token = JsonConvert.DeserializeObject<SynolioTokenResponce>(response.Content.ReadAsStringAsync().Result);
                if (instance == null || instance.SynolioTokenResponce?.userName != token.userName)
                    instance = new AuthenticationInstance();
                instance.SynolioTokenResponce = token;
                return true;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates the account. A refusal throws the exception of the first rule the server names;
        /// other refusals give false.
        /// </summary>
        public static async Task<bool> RegisterWithSynolio(string email, string password, string confirmPassword)
        {
            HttpClient request = new HttpClient();
            var body = new StringContent(JsonConvert.SerializeObject(new { Email = email, Password = password, ConfirmPassword = confirmPassword }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await request.PostAsync(Utils.ServerURL + "api/Account/Register", body);
            if (response.IsSuccessStatusCode)
                return true;
            if (response.StatusCode != HttpStatusCode.BadRequest)
                return false;

            var modelState = JObject.Parse(await response.Content.ReadAsStringAsync())["ModelState"] as JObject;
            foreach (string message in modelState?.Properties().SelectMany(p => p.Value.Values<string>()) ?? Enumerable.Empty<string>())
            {
                if (message.Contains("is already taken"))
                    throw new UserExisitsExseption(message);
                if (message.Contains("characters long"))
                    throw new PasswordInvalidException(message);
                if (message.StartsWith("Email"))
                    throw new EmailInvalidException(message);
                if (message.Contains("non letter or digit"))
                    throw new PasswordNoSpeshal(message);
                if (message.Contains("digit"))
                    throw new PasswordNoNumerics(message);
                if (message.Contains("uppercase") || message.Contains("lowercase"))
                    throw new PasswordAllOneCase(message);
            }
            return false;
        }

        /// <summary>
        /// Asks the server to send a reset mail; no sign-in needed. False when it fails.
        /// </summary>
        public static async Task<bool> ResetPasswordWithSynolio(string email)
        {
            return await DatabaseController.PostEntry(new ForgotPassword { Email = email }, null) != null;
        }

        /// <summary>
        /// The address to open in the browser for a Google sign-in through the server, which comes
        /// back to callbackUrl.
        /// </summary>
        public static string InitalizeAuthWithGoogle(string callbackUrl)
        {
            string reply = new HttpClient().GetStringAsync(Utils.ServerURL + "api/Account/ExternalLogins?returnUrl=" + Uri.EscapeDataString(callbackUrl) + "&generateState=true").Result;
            var logins = JsonConvert.DeserializeObject<ExternalLoginViewModel[]>(reply);
            return Utils.ServerURLNoSlash + logins.First(x => x.Name == "Google").Url;
        }

        /// <summary>
        /// The address to open in the browser for a Facebook sign-in, made by the server, which comes
        /// back to callbackUrl. A signed-in instance links the login to its account.
        /// </summary>
        public static string InitalizeAuthWithFacebook(string callbackUrl, AuthenticationInstance instance)
        {
            string reply = DatabaseController.PostEntry(new FacebookURLRequest { TrueRedirect = callbackUrl }, instance?.SynolioTokenResponce == null ? null : instance).Result;
            return JsonConvert.DeserializeObject<string>(reply);
        }

        /// <summary>
        /// The Facebook profile of the stored Facebook login; empty when it cannot be read.
        /// </summary>
        public static IUserData GetUserDetailsFaceBook(AuthenticationInstance instance)
        {
            string reply = Utils.CreateWebRequest(FaceBookTypes.RequestURL + FaceBookTypes.UserDetails + FaceBookTypes.AcccessToken + instance.FacebookCredential.oauthToken);
            return reply == null ? new FacebookDataModels.UserDetails() : JsonConvert.DeserializeObject<FacebookDataModels.UserDetails>(reply);
        }

        /// <summary>
        /// The Google profile of the stored Google login; empty when it cannot be read.
        /// </summary>
        public static IUserData GetUserDetailsGoogle(AuthenticationInstance instance)
        {
            string reply = Utils.CreateWebRequest(GoogleUserDetails.UserInfoURL + instance.GoogleCredential.oauthToken);
            return reply == null ? new GoogleUserDetails() : JsonConvert.DeserializeObject<GoogleUserDetails>(reply);
        }

        /// <summary>
        /// Rebuilds the live Twitter session from the stored Twitter login and the app's consumer
        /// keys, both from the server. Called while the instance is loading, so the login is read
        /// from the server rather than from the instance.
        /// </summary>
        public static async Task<ITwitterCredentials> CreateTwitterAuth(AuthenticationInstance instance)
        {
            var stored = (await DatabaseController.FetchUserEntry<JS_TwitterCredential>(JS_TwitterCredential.GetApiRefrence, instance))[0];
            var context = JsonConvert.DeserializeObject<AuthenticationContext>(await DatabaseController.PostEntry(new TwitterAuthModle(), instance));
            var consumer = context.Token.ConsumerCredentials;
            return new TwitterCredentials(consumer.ConsumerKey, consumer.ConsumerSecret, stored.oauthKey, stored.oauthSecret);
        }
    }
}
