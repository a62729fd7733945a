/*
 * Runs the sign-in step of the setup flow. It points the sign-in callback URL at this screen and
 * passes the starting intent to the inherited handler. Its Next button then starts the credential
 * upload and opens the contact preference step.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;
using ZalteLin.Droid.Authentication;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
            Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
            DataScheme = "https",
            DataHost = "zaltelin.android.setupauth",
            DataPathPrefix = "/")]
    public class SetupAuthActivity : AuthenticationHanderlerActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            // Must match the DataHost in the intent filter so the sign-in callback reopens this
            // screen.
            AuthenticationStore.CallbackUrl = "https://zaltelin.android.SetupAuth/";
            // The intent passed here is whichever one started this screen: the first launch, or
            // the browser callback that arrives through the filter above.
            HandleIntnet(Intent);
            SetContentView(Resource.Layout.AuthenticationSetuphLayout);
            FindViewById<Button>(Resource.Id.setupAuthNextButton).Click += NextButtonClick; 
        }

        private void NextButtonClick(object sender, System.EventArgs e)
        {
            // The upload is not awaited, so the next screen opens before it completes.
            AuthenticationStore.instance.UploadCredetials(CredetialReuqest.Synolio);
            // This screen is not finished, so pressing back on the next step returns here.
            StartActivity(typeof(SetupContactPrefActivity));
        }
    }
}
