/*
 * This is the last setup step. It writes the email and text contact choices and the
 * setup-completed flag into the cached AccountInfo. It then uploads the account, as a POST when
 * its id is 0 and a PUT otherwise, followed by the Synolio credentials. Only when none of these
 * throws does it save authentication locally and open TutorialActivity.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Plugin.InAppBilling;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;
using Android.App;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    public class SetupContactPrefActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.ContactPreflayout);
            FindViewById<Button>(Resource.Id.preferenceContinueButton).Click += FinishButtonClick;
        }

        private async void FinishButtonClick(object sender, System.EventArgs e)
        {
            var emailSwitch = FindViewById<Switch>(Resource.Id.emailSwitch);
            var textSwitch = FindViewById<Switch>(Resource.Id.textSwitch);

            // The cache is changed before the upload, so these values stay in memory even when the
            // upload fails.
            AuthenticationStore.AccountInfo.emailCorrespondence = emailSwitch.Checked;
            AuthenticationStore.AccountInfo.textCorrespondence = textSwitch.Checked;
            AuthenticationStore.AccountInfo.setUpCompleet = true;
            var uploaded = false;
            try
            {
                // An id of 0 is taken to mean the account has no server record yet.
                if (AuthenticationStore.AccountInfo.id == 0)
                {
                    await DatabaseController.PostEntry(AuthenticationStore.AccountInfo, AuthenticationStore.instance);
                }
                else
                {
                    await DatabaseController.PutEntry(AuthenticationStore.AccountInfo, AuthenticationStore.AccountInfo.id, AuthenticationStore.instance);
                }
                await AuthenticationStore.instance.UploadCredetials(CredetialReuqest.Synolio);
                // This is set only after both awaits complete without throwing. Their results are
                // not inspected, so only an exception counts as failure.
                uploaded = true;
            }
            catch (Exception j)
            {
                // On an exception the error is written to the console and the screen stays open,
                // so the button can be pressed again.
                Console.Write(j);
            }
            if (uploaded)
            {
                AuthenticationStore.SaveAuthentication();
                StartActivity(typeof(TutorialActivity));
                Finish();
            }
        }
    }
}
