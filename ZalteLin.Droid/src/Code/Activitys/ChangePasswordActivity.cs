/*
 * Lets the user change their password. It checks locally only that the two new-password entries
 * match, then posts the old password, the new password and the confirmation. The response string
 * decides the outcome: null means the request failed, an empty string means success and closes the
 * screen, and any other text is read as a server error message.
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
    public class ChangePasswordActivity : Activity
    {
        /// <summary>
        /// A single toast is reused for every message on this screen.
        /// </summary>
        private Toast notifcationTost;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.ChangePasswordLayout);

            FindViewById<Button>(Resource.Id.changeButton).Click += SubmitButtonClick;
            notifcationTost = Toast.MakeText(this, string.Empty, ToastLength.Short);
        }

        /// <summary>
        /// Being async void lets the post be awaited without holding the UI thread. The fields are
        /// read when the button is clicked, not when the screen is created.
        /// </summary>
        private async void SubmitButtonClick(object sender, EventArgs e)
        {
            EditText oldPasswordText = FindViewById<EditText>(Resource.Id.currentPasswordText);
            EditText newPasswordText = FindViewById<EditText>(Resource.Id.newPasswordText);
            EditText newPasswordTextConfirm = FindViewById<EditText>(Resource.Id.confirmPasswordText);

            // Only equality is checked here. Length and character rules are left to the server, so
            // "abc" typed twice is still posted, and the reply is then matched below.
            if (newPasswordText.Text != newPasswordTextConfirm.Text)
            {
                notifcationTost.SetText("The Two new passwords do not match");
                notifcationTost.Show();
                return;
            }
            var changePasswordModle = new ChangePasswordModle
            {
                OldPassword = oldPasswordText.Text,
                NewPassword = newPasswordText.Text,
                ConfirmPassword = newPasswordTextConfirm.Text
            };

            // The response is a string, or null when the request failed.
            var respont = await DatabaseController.PostEntry(changePasswordModle, AuthenticationStore.instance);
            if (respont == null)
            {
                notifcationTost.SetText("An error occurred, please try again");
                notifcationTost.Show();
                return;
            }
            // An empty reply is the only case treated as success.
            if (respont.Length == 0)
            {
                Finish();
                return;
            }
            // The server's error text is matched by fragment; a response that matches neither
            // fragment shows the general error.
            if (respont.Contains("characters long"))
            {
                notifcationTost.SetText("Your new password must be 6 characters or longer");
                notifcationTost.Show();
                return;
            }
            if (respont.Contains("must contain"))
            {
                notifcationTost.SetText("Your new password must contain a number and a special character");
                notifcationTost.Show();
                return;
            }
            notifcationTost.SetText("An error occurred, please try again");
            notifcationTost.Show();
        }
    }
}
