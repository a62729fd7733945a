/*
 * Reads the sign-in result that the browser hands back to an activity and acts on it.
 * SetContentView wires connect buttons that open the server's Google or Facebook login page in the
 * browser. HandleIntnet, given the returning intent, parses the address fragment into key/value
 * pairs. A login or signup host stores the server token on the shared
 * AuthenticationStore.instance, and SignIn then runs on a background task: it fetches the
 * subscription and account entry and posts back to the main thread to choose the next screen. Any
 * other host only stores the provider token on the instance's Google or Facebook credential.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ZalteLin.Droid.Code.Activitys;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Authentication
{
    /// <summary>
    /// Base of the screens that a Google or Facebook sign-in returns to. The browser comes back to
    /// CallbackUrl + "gp/" or "fb/" with the app token, the user name and the provider's token in
    /// the address fragment. On the sign-in and sign-up screens that signs the user in; on the
    /// setup and settings screens it connects the account, which those screens upload.
    /// </summary>
    public class AuthenticationHanderlerActivity : Activity
    {
        public override void SetContentView(int layoutResID)
        {
            // The layout must be set first, or the FindViewById calls below find nothing.
            base.SetContentView(layoutResID);
            // The setup and settings layouts carry connect buttons that no subclass wires.
            var google = FindViewById<Button>(Resource.Id.connectGoogleButton);
            // Layouts without the button give null, so screens without connect buttons skip the
            // wiring.
            if (google != null)
            {
                // The server builds the login address when the button is clicked; the "gp/" suffix
                // is what HandleIntnet later tests to tell a Google return from a Facebook one.
                google.Click += (s, e) => OpenBrowser(AuthenticationController.InitalizeAuthWithGoogle(AuthenticationStore.CallbackUrl + "gp/"));
            }
            var facebook = FindViewById<Button>(Resource.Id.connectFacebookButton);
            if (facebook != null)
            {
                // The current instance is passed so that an already signed-in user's Facebook
                // login is tied to that account.
                facebook.Click += (s, e) => OpenBrowser(AuthenticationController.InitalizeAuthWithFacebook(AuthenticationStore.CallbackUrl + "fb/", AuthenticationStore.instance));
            }
        }

        private void OpenBrowser(string url)
        {
            // An ACTION_VIEW intent for a web address hands it to the browser, which later returns
            // through the callback address.
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        protected void HandleIntnet(Intent intent)
        {
            // An ordinary launch carries no data, so there is nothing to handle.
            if (intent?.Data == null)
            {
                return;
            }
            var callback = new System.Uri(intent.Data.ToString());
            var values = callback.Fragment.TrimStart('#').Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => System.Uri.UnescapeDataString(p[1]));
            bool google = callback.AbsolutePath.StartsWith("/gp/");
            // && binds tighter than ||, so this returns when there is no token, or when the path
            // is neither "/gp/" nor "/fb/".
            if (!values.ContainsKey("access_token") || !google && !callback.AbsolutePath.StartsWith("/fb/"))
            {
                return;
            }
            // Both branches below write onto the instance, so one is created when none exists yet.
            if (AuthenticationStore.instance == null)
            {
                AuthenticationStore.instance = new AuthenticationInstance();
            }
            // expires_in counts seconds from now; 3600 gives a UTC expiry one hour ahead.
            var expires = DateTime.UtcNow.AddSeconds(int.Parse(values["expires_in"]));
            if (callback.Host == "zaltelin.android.login" || callback.Host == "zaltelin.android.signup")
            {
                // The server token is stored before SignIn starts, so SignIn's requests run as
                // this user.
                AuthenticationStore.instance.SynolioTokenResponce = new AuthenticationController.SynolioTokenResponce { access_token = values["access_token"], userName = values["userName"], expireTime = expires };
                // SignIn awaits network calls, so it runs off the UI thread and posts its UI work
                // back to the main looper.
                Task.Run(() => SignIn(google, values["provider_token"], expires));
            }
            else
            {
                // Connecting only changes the provider credential; the server token already on the
                // instance stays as it is.
                SetProviderCredential(google, values["provider_token"], expires);
            }
        }

        /// <summary>
        /// An existing credential is reused, so only its token and expiry change and its other
        /// fields are kept.
        /// </summary>
        private void SetProviderCredential(bool google, string token, DateTime expires)
        {
            var instance = AuthenticationStore.instance;
            if (google)
            {
                var credential = instance.GoogleCredential ?? new JS_GoogleCredential();
                credential.oauthToken = token;
                credential.oauthExspireTime = expires;
                instance.GoogleCredential = credential;
            }
            else
            {
                var credential = instance.FacebookCredential ?? new JS_FacebookCredential();
                credential.oauthToken = token;
                credential.oauthExspireTime = expires;
                instance.FacebookCredential = credential;
            }
        }

        // Goes on as the e-mail sign-in does: subscription and account entry decide the next screen.
        private async Task SignIn(bool google, string providerToken, DateTime expires)
        {
            var instance = AuthenticationStore.instance;
            // This is awaited before SetProviderCredential, so the provider token just received is
            // applied after whatever GetCredetials loads.
            await instance.GetCredetials(AuthenticationInstance.CredetialReuqest.UserType);
            SetProviderCredential(google, providerToken, expires);
            // The reply is a quoted date string; the quotes are stripped before it is parsed
            // below.
            string result = await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, instance);
            var info = await DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, instance);
            // Toasts and StartActivity need the UI thread, and this method is running on a pool
            // thread.
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    // Any failed fetch or unparseable date shows the toast and leaves the user on
                    // this screen.
                    if (result == null || info == null || !DateTime.TryParse(result.Replace("\"", ""), out DateTime subscriptionUpTo))
                    {
                        Toast.MakeText(this, "Unable to connect to server, Please try again", ToastLength.Long).Show();
                        return;
                    }
                    AuthenticationStore.SubscriptionTime = subscriptionUpTo;
                    AuthenticationStore.AccountInfo = info.Length > 0 ? info[0] : null;
                    // setUpCompleet counts only when an account entry exists; an empty list goes
                    // to the setup wizard.
                    bool setUp = info.Length > 0 && info[0].setUpCompleet;
                    if (setUp)
                    {
                        // The session is written to disk only once setup is complete.
                        AuthenticationStore.SaveAuthentication();
                    }
                    var next = setUp ? typeof(MainScreenActivity) : typeof(StartUpWizardActivity);
                    // An expired subscription detours through SubscriptionActivity, and
                    // redirectType tells it which screen comes next.
                    if (subscriptionUpTo <= DateTime.UtcNow)
                    {
                        SubscriptionActivity.redirectType = next;
                        StartActivity(typeof(SubscriptionActivity));
                    }
                    else
                    {
                        StartActivity(next);
                    }
                    // The callback screen is closed, so Back does not return to it.
                    Finish();
                });
            }
        }
    }
}
