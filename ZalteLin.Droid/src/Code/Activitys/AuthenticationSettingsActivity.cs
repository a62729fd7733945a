/*
 * Screen opened by the browser for links on the settingsauth host declared in the intent filter.
 * On create it sets the shared callback URL and passes the launching intent to the base class's
 * HandleIntnet, then shows the layout. Pressing back starts a Synolio credential upload before the
 * screen closes.
 */
using System.Net.Http;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
            Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
            DataScheme = "https",
            DataHost = "zaltelin.android.settingsauth",
            DataPathPrefix = "/")]
    public class AuthenticationSettingsActivity : AuthenticationHanderlerActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            // Must equal the DataHost in the intent filter above (the browser sends the host in
            // lower case), or the callback will not return to this screen.
            AuthenticationStore.CallbackUrl = "https://zaltelin.android.SettingsAuth/";
            // For a browser callback, the intent carries the link that matched the filter.
            HandleIntnet(Intent);
            SetContentView(Resource.Layout.AuthenticationPageLayout);
        }

        public override void OnBackPressed()
        {
            // The upload's result is not awaited, so the screen closes without waiting for it to
            // finish.
            AuthenticationStore.instance.UploadCredetials(CredetialReuqest.Synolio);
            base.OnBackPressed();
        }
    }
}
