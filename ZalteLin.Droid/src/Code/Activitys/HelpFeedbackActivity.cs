/*
 * Sends a typed feedback message, tagged with the device name, to the server and closes. The
 * replay button reopens StartUpWizardActivity and closes this screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(Label = "HelpFeedbackActivity")]

    public class HelpFeedbackActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.HelpFeedbackLayout);
            FindViewById<Button>(Resource.Id.replayButton).Click += ReplayButton_Click;
            FindViewById<Button>(Resource.Id.submitButton).Click += SendButton_Click;
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            var feedbackText = FindViewById<EditText>(Resource.Id.messageText);
            var modle = new JS_UserFeedback
            {
                message = feedbackText.Text,
                device = Build.Manufacturer + Build.Model
            };
            // The result is ignored; the screen closes whether or not the feedback was stored. The
            // UI thread is not held while the feedback is sent.
            await DatabaseController.PostEntry(modle, AuthenticationStore.instance);
            Finish();
        }

        private void ReplayButton_Click(object sender, EventArgs e)
        {
            // The wizard is started before Finish, so it is the screen showing once this one
            // closes.
            StartActivity(typeof(StartUpWizardActivity));
            Finish();
        }
    }
}
