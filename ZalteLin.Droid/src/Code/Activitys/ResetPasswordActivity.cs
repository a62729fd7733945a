/*
 * Sends a password reset request for the typed email address and closes once the call completes.
 * The screen closes whatever the outcome of the call.
 */
using System;
using Android.App;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    public class ResetPasswordActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.ResetPasswordLayout);
            FindViewById<Button>(Resource.Id.submitButton).Click += SendButton_Click;
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            // The call is awaited so that Finish waits for it. Any value it returns is not
            // checked.
            await AuthenticationController.ResetPasswordWithSynolio(FindViewById<EditText>(Resource.Id.infoEmailText).Text);
            Finish();
        }
    }
}
