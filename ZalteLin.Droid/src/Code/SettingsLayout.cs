/*
 * A settings screen that shows the signed-in user's name and email. Its buttons open the account,
 * settings, feedback and subscription activities or social pages. Initialize needs the account
 * info: when it is missing, it fetches it on a worker thread and posts Initialize back to the main
 * thread, and only then fills the text and wires the buttons. Logging out deletes the stored
 * sign-in file, clears the static account state and data lists, and opens the sign-in activity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.Droid.Code.Activitys;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code
{
    public class SettingsLayout : LinearLayout, IUpdateable
    {
        /// <summary>
        /// Set on each press of the dev button; until the first press it holds the construction
        /// time, so a release without a press measures from then.
        /// </summary>
        public DateTime lastDown = DateTime.Now;  // last time the dev button was clicked

        public SettingsLayout(Context context, IAttributeSet attributeSet, int defStyleAttr, int defStyleRes) : base(context, attributeSet, defStyleAttr, defStyleRes) { }

        public SettingsLayout(Context context, IAttributeSet attributeSet, int defStyleAttr) : base(context, attributeSet, defStyleAttr) { }

        public SettingsLayout(Context context, IAttributeSet attributeSet) : base(context, attributeSet) { }

        public SettingsLayout(Context context) : base(context) { }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Initialize();
        }

        private void Initialize()
        {
            // Returning here leaves the buttons unwired; LoadUserAccountInfo calls Initialize
            // again once the info arrives, and that second run wires them.
            if (AuthenticationStore.AccountInfo == null)
            {
                Task.Run(() => LoadUserAccountInfo());
                return;
            }

            UpdateData();
            FindViewById<Button>(Resource.Id.accountInfoButton).Click += AccountInfoButtonClick;
            FindViewById<Button>(Resource.Id.generalSettingsButton).Click += GeneralSettingsButtonClick;
            FindViewById<Button>(Resource.Id.tagsSectorsButton).Click += TagsSectorsButtonClick;
            FindViewById<Button>(Resource.Id.authenticationButton).Click += AuthenticationButtonClick;
            FindViewById<Button>(Resource.Id.logOutButton).Click += LogOutButtonClick;
            FindViewById<Button>(Resource.Id.feedbackButton).Click += FeedbackButton_Click;
            FindViewById<Button>(Resource.Id.devButton).Touch += DevButton_Touch;
            FindViewById<ImageButton>(Resource.Id.facebookButton).Click += FacebookButton_Click;
            FindViewById<ImageButton>(Resource.Id.twitterButton).Click += TwitterButton_Click;
            FindViewById<ImageButton>(Resource.Id.instagramButton).Click += InstagramButton_Click;
            FindViewById<ImageButton>(Resource.Id.linkedInButton).Click += LinkedInButton_Click;
        }

        private void LinkedInButton_Click(object sender, EventArgs e)
        {
            // Each social button hands its page address to whichever installed app handles
            // ACTION_VIEW for it.
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://linkedin.example/company/samplecompany/about/");
            Intent intent = new Intent(Intent.ActionView, uri);
            Context.StartActivity(intent);
        }

        private void InstagramButton_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://instagram.example/samplecompany/");
            Intent intent = new Intent(Intent.ActionView, uri);
            Context.StartActivity(intent);
        }

        private void TwitterButton_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://twitter.example/samplecompany");
            Intent intent = new Intent(Intent.ActionView, uri);
            Context.StartActivity(intent);
        }

        private void FacebookButton_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://facebook.example/samplecompany");
            Intent intent = new Intent(Intent.ActionView, uri);
            Context.StartActivity(intent);
        }

        //this is used to help make sure theo nly devs can access the subscription page
        private void DevButton_Touch(object sender, View.TouchEventArgs e)
        {
            // Only presses and releases are handled, and the hold time is measured between them.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    {
                        lastDown = DateTime.Now;
                        break;
                    }
                case MotionEventActions.Up:
                    {
                        TimeSpan period = DateTime.Now - lastDown;
                        // A hold of more than 2 seconds opens the page.
                        if (period.TotalSeconds > 2)
                        {
                            Context.StartActivity(typeof(SubscriptionActivity));
                        }
                        break;
                    }
            }
        }

        private void FeedbackButton_Click(object sender, EventArgs e)
        {
            Context.StartActivity(typeof(HelpFeedbackActivity));
        }

        private void LogOutButtonClick(object sender, EventArgs e)
        {
            // The file path is built by plain string concatenation, so LocalPath has to supply its
            // own separator.
            System.IO.File.Delete(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + AuthenticationStore.LocalPath); ;
            // With AccountInfo and instance cleared, UpdateData cannot run again until a new
            // sign-in sets them.
            AuthenticationStore.AccountInfo = null;
            AuthenticationStore.AccountPhoneNumber = null;
            AuthenticationStore.instance = null;
            AuthenticationStore.CallbackUrl = null;
            AuthenticationStore.AccountRecurrenceModel = null;
            // Each list is set to null under the same lock that readers such as GraphLayout take
            // when copying it.
            lock (DataStore.SystemPostListLock)
            {
                DataStore.SystemPosts = null;
            }
            lock (DataStore.CutomPostListLock)
            {
                DataStore.CustomPosts = null;
            }
            lock (DataStore.UserTagsListLock)
            {
                DataStore.UserTags = null;
            }
            lock (DataStore.UserSectorsListLock)
            {
                DataStore.UserSectors = null;
            }
            Context.StartActivity(typeof(SignInActivity));
        }

        private void AuthenticationButtonClick(object sender, EventArgs e)
        {
            Context.StartActivity(typeof(AuthenticationSettingsActivity));
        }

        public void UpdateData()
        {
            // Needs AccountInfo and instance to be set. The name is the first and last name joined
            // by one space, and the email is the token response's user name.
            FindViewById<TextView>(Resource.Id.userNameTextView).Text = AuthenticationStore.AccountInfo.firstName + " " + AuthenticationStore.AccountInfo.lastName;
            FindViewById<TextView>(Resource.Id.emailTextView).Text = AuthenticationStore.instance.SynolioTokenResponce.userName;
        }

        private void TagsSectorsButtonClick(object sender, EventArgs e)
        {
            Context.StartActivity(typeof(TagSectorSettingsActivity));
        }

        private void GeneralSettingsButtonClick(object sender, EventArgs e)
        {
            Context.StartActivity(typeof(GeneralSettingsActivity));
        }

        private void AccountInfoButtonClick(object sender, EventArgs e)
        {
            Context.StartActivity(typeof(AccountInfoActivity));
        }

        /// <summary>
        /// Runs on a worker thread and takes the first element of the fetched array as the account
        /// info.
        /// </summary>
        public async Task LoadUserAccountInfo()
        {
            AuthenticationStore.AccountInfo = (await DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, AuthenticationStore.instance, 5))[0];
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                // Views may only be touched on the main thread, so Initialize is posted to the
                // main looper rather than called here.
                handler.Post(Initialize);
            }
        }
    }
}
