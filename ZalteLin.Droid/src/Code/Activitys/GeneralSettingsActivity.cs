/*
 * Shows the email and text correspondence switches together with three buttons that open web pages
 * in an outside viewer. The switches are loaded from AuthenticationStore.AccountInfo when the
 * screen is created. On back, any changed values are put to the server on the UI thread, and the
 * cache is replaced only when that call succeeds. A failed call shows a toast, and the screen
 * still closes.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using System;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    public class GeneralSettingsActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.GeneralSettingsLayout);
            FindViewById<Button>(Resource.Id.privacyPolicyButton).Click += PrivacyPolicyButtonClick;
            FindViewById<Button>(Resource.Id.TosButton).Click += TosButtonClick;
            FindViewById<Button>(Resource.Id.aboutButton).Click += AboutButtonClick;
            // The switches start from the cached account info, which must already be loaded.
            FindViewById<Switch>(Resource.Id.emailSwitch).Checked = AuthenticationStore.AccountInfo.emailCorrespondence;
            FindViewById<Switch>(Resource.Id.textSwitch).Checked = AuthenticationStore.AccountInfo.textCorrespondence;
        }

        /// <summary>
        /// Preferences are saved only on back, and only if a switch differs from the cache; other
        /// ways of leaving do not save.
        /// </summary>
        public override void OnBackPressed()
        {
            var uploadSwtich = FindViewById<Switch>(Resource.Id.uploadSwtich);
            var emailSwitch = FindViewById<Switch>(Resource.Id.emailSwitch);
            var textSwitch = FindViewById<Switch>(Resource.Id.textSwitch);
            // Example: the cache holds email on and text off, and the user turns text on. The
            // second comparison is true, so both switch values are sent, not only the changed one.
            if (emailSwitch.Checked != AuthenticationStore.AccountInfo.emailCorrespondence || textSwitch.Checked != AuthenticationStore.AccountInfo.textCorrespondence)
            {
                // A copy of the cached object: the new values reach the cache only once uploaded.
                var accountInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<JS_AccountInfo>(AuthenticationStore.AccountInfo.ToPost());
                accountInfo.emailCorrespondence = emailSwitch.Checked;
                accountInfo.textCorrespondence = textSwitch.Checked;
                // GetResult blocks the UI thread until the put returns. A null result counts as a
                // failed upload, and the cache then keeps its old values.
                if (DatabaseController.PutEntry(accountInfo, accountInfo.id, AuthenticationStore.instance).GetAwaiter().GetResult() != null)
                    AuthenticationStore.AccountInfo = accountInfo;
                else
                    Toast.MakeText(this, "Failed to upload changes. Please check connection", ToastLength.Long).Show();
            }
            // This runs after the upload attempt in every case, so a failed save does not keep the
            // user on this screen.
            base.OnBackPressed();
        }

        private void AboutButtonClick(object sender, EventArgs e)
        {
            // Each of the three page buttons hands its address to an ActionView intent, and the
            // system chooses the app that opens it.
            var uri = Android.Net.Uri.Parse("http://product-site.example/");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void TosButtonClick(object sender, EventArgs e)
        {
            var uri = Android.Net.Uri.Parse("http://product-site.example/eula.html");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void PrivacyPolicyButtonClick(object sender, EventArgs e)
        {
            var uri = Android.Net.Uri.Parse("http://product-site.example/privacy.html");
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }
    }
}
