/*
 * Acts as the launcher screen: it starts App Center analytics and push, then on each resume picks
 * the first real screen. Setup runs on a background task, loads a saved login from the documents
 * folder, refreshes its credentials and asks the server for the subscription end date and account
 * info. Depending on these it opens the main screen, the setup wizard or sign-in, and it deletes
 * the saved login whenever it is unusable. Any exception thrown by setup sends the user to
 * sign-in.
 */
using System;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.App;
using Android.OS;
using System.IO;
using Newtonsoft.Json;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using Java.Net;
using Android.Content;
using ZalteLin.StandardLib.Models.API;
using Microsoft.AppCenter.Push;
using Microsoft.AppCenter;
using ZalteLin.StandardLib.Models.Setup;
using Microsoft.AppCenter.Analytics;
using Android.Graphics;
using Android.Support.V4.App;
using Java.Nio;

namespace ZalteLin.Droid.Code.Activitys
{
    /// <summary>
    /// NoHistory keeps the splash out of the back stack once another screen starts.
    /// </summary>
    [Activity(Theme = "@style/ZalteLinTheme.Splash", Icon = "@drawable/Applogo", Label = "Smart", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreenActivivty : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The push handler is attached only while App Center is not yet configured, so
            // creating the activity again does not add a second handler.
            if (!AppCenter.Configured)
            {
                Push.PushNotificationReceived += (sender, e) =>
                {                    
                    ShowNotification(e.Message, e.Title);
                };

            }
            // Starts App Center with the analytics and push services.
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Push));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, off the UI thread, because setup does file and network I/O. A
            // failure (e.g. an unreadable saved login) leads to sign-in instead of ending the app.
            Task task = Task.Run(RunSetup);
            // The continuation runs only when RunSetup faults, for example on a malformed login
            // file or a failed request.
            task.ContinueWith(t => { StartActivity(typeof(SignInActivity)); this.Finish(); }, TaskContinuationOptions.OnlyOnFaulted);
        }
        private async Task RunSetup()
        {

            // The component license is registered first, before any other setup step.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Path of the saved login: the documents folder followed by the store's relative path.
            var AuthPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + AuthenticationStore.LocalPath;
            if (System.IO.File.Exists(AuthPath))
            {
                AuthenticationInstance auth;
                using (StreamReader streamReader = new StreamReader(AuthPath))
                {
                    auth = JsonConvert.DeserializeObject<AuthenticationInstance>(await streamReader.ReadToEndAsync());
                }
                // The token must stay valid for at least one more day, compared in UTC; a token
                // expiring in 20 hours fails and its file is deleted.
                if (auth.SynolioTokenResponce.expireTime >= DateTime.Now.ToUniversalTime() + TimeSpan.FromDays(1))
                {
                    // Credentials are refreshed and awaited before the instance is put in the
                    // store, which later requests use.
                    auth.GetCredetials(AuthenticationInstance.CredetialReuqest.AccessTokenAndApi).GetAwaiter().GetResult();
                    AuthenticationStore.instance = auth;

                    string authVar = await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, AuthenticationStore.instance);
                    if (authVar != null)
                    {
                        // The server may return the date as a quoted JSON string, so quotes are
                        // removed before parsing.
                        authVar = authVar.Replace("\"", "");
                    }
                    DateTime dateTime  = DateTime.UtcNow;
                    // A missing or unparseable date is treated like a failed login: sign-in opens,
                    // the file is deleted and account info is cleared.
                    if (authVar == null || !DateTime.TryParse(authVar, out dateTime))
                    {
                        StartActivity(typeof(SignInActivity));
                        this.Finish();
                        System.IO.File.Delete(AuthPath);
                        AuthenticationStore.AccountInfo = null;
                        return;
                    }
                    AuthenticationStore.SubscriptionTime = dateTime;
                    // A subscription end at or before now gets the same treatment; the parsed time
                    // is stored either way.
                    if (dateTime <= DateTime.UtcNow)
                    {
                        StartActivity(typeof(SignInActivity));
                        this.Finish();
                        System.IO.File.Delete(AuthPath);
                        AuthenticationStore.AccountInfo = null;
                        return;
                    }

                    // A null result leads to sign-in and file deletion; here AccountInfo is left
                    // as it is.
                    JS_AccountInfo[] accountInfo = await DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, AuthenticationStore.instance);
                    if (accountInfo == null)
                    {
                        StartActivity(typeof(SignInActivity));
                        this.Finish();
                        System.IO.File.Delete(AuthPath);
                        return;
                    }
                    else if(accountInfo.Length > 0 && accountInfo[0].setUpCompleet)
                    {
                        AuthenticationStore.AccountInfo = accountInfo[0];
                        StartActivity(typeof(MainScreenActivity));
                        this.Finish();
                        return;
                    }
                    // Reached when the list is empty or its first entry has not finished setup;
                    // the wizard opens with that entry, or with null for an empty list.
                    AuthenticationStore.AccountInfo = accountInfo.Length > 0 ? accountInfo[0] : null;
                    StartActivity(typeof(StartUpWizardActivity));
                    this.Finish();
                    return;
                    
                }                
                else
                {
                    // Token too close to expiry: the file is deleted, account info is cleared, and
                    // control falls through to sign-in.
                    System.IO.File.Delete(AuthPath);
                    AuthenticationStore.AccountInfo = null;
                }

            }
            // Reached when no saved login exists or its token was too close to expiry.
            StartActivity(typeof(SignInActivity));
            this.Finish();
        }
        /// <summary>
        /// Builds a push notification whose tap reopens this splash with ClearTop, so routing runs
        /// again; AutoCancel removes it once tapped.
        /// </summary>
        public void ShowNotification(string body, string Header)
        {
            Android.Support.V4.App.NotificationCompat.Builder builder =
                new NotificationCompat.Builder(this);
            builder.SetSmallIcon(Resource.Drawable.AppLogo);

            Intent intent = new Intent(this, typeof(SplashScreenActivivty));
            intent.AddFlags(ActivityFlags.ClearTop);
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
            builder.SetContentIntent(pendingIntent);
            builder.SetLargeIcon( BitmapFactory.DecodeResource(Resources, Resource.Drawable.AppLogo));
            builder.SetColor((int)Color.ParseColor("#3ACFD5"));

            builder.SetContentTitle(Header);

            builder.SetContentText(body);
            builder.SetAutoCancel(true);

            // We can now issue the notification
            NotificationManager notificationManager =
                (NotificationManager)GetSystemService(NotificationService);
            // The fixed id 1 means a newer notification replaces one still on screen.
            notificationManager.Notify(1, builder.Build());
        }
    }
}
