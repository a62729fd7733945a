/*
 * Signs a user in by email and password, or starts a Google or Facebook sign-in through a VIEW
 * intent, then sends them to the next screen. OnCreate wires up the buttons. The email and
 * password handler shows the loading overlay and runs LogUserIn on a thread-pool task. LogUserIn
 * authenticates, reads the subscription end date and the account info, and stores them on
 * AuthenticationStore. It posts every screen change back to the main thread. The next screen
 * depends on whether setup is complete and whether the subscription has ended.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code.Activitys
{
    // The intent filter below lets a VIEW intent for an https link on host zaltelin.android.login,
    // with any path, open this activity; the callback URL set in OnCreate points at that host.
    [Activity(Icon = "@drawable/Applogo", Label = "Smart",
#pragma warning disable CS0612 // Type or member is obsolete
             ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
#pragma warning restore CS0612 // Type or member is obsolete
    [IntentFilter(new[] { Intent.ActionView },
              Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "zaltelin.android.login",
              DataPathPrefix = "/")]
    public class SignInActivity : AuthenticationHanderlerActivity
    {
        private TextView errorText;
        private EditText emailField;
        private EditText PasswordFileld;
        private RelativeLayout loadingLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();

            // Passes the Intent that started the activity to HandleIntnet; that Intent may be a
            // callback link matching the filter above.
            HandleIntnet(Intent);
            ActionBar.Hide();
            // Base for the provider callbacks: Google appends gp/ and Facebook appends fb/. It is
            // set here, so it is in place before either button can be clicked.
            AuthenticationStore.CallbackUrl = @"https://ZalteLin.Android.login/";
            SetContentView(Resource.Layout.activity_login_layout);

            //this is local path required for android. It's where the logon token is stored locally
            String localPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                + AuthenticationStore.LocalPath;


            errorText = FindViewById<TextView>(Resource.Id.errorTextView);
            emailField = FindViewById<EditText>(Resource.Id.emailEditText);
            PasswordFileld = FindViewById<EditText>(Resource.Id.emailPassword);
            loadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingLayout);
            // The overlay starts hidden and is shown while a sign-in runs. It is hidden again on
            // every failure path and every subscription path. Paths that call Finish leave it as
            // it is.
            loadingLayout.Visibility = ViewStates.Gone;

            Button signInSynolio = FindViewById<Button>(Resource.Id.loginButton);
            signInSynolio.Click += SignInSynolio; ;

            Button signInFacecbook = FindViewById<Button>(Resource.Id.facebookButton);
            signInFacecbook.Click += SignInFacebook;

            Button signInGoogle = FindViewById<Button>(Resource.Id.googleButton);
            signInGoogle.Click += SignInGoogle;

            Button signUpButton = FindViewById<Button>(Resource.Id.signUpButton);
            signUpButton.Click += SignUpButton_Click; ;

            TextView forgotPasswordButton = FindViewById<TextView>(Resource.Id.forgotPasswordText);
            forgotPasswordButton.Click += ForgotPassword_Click;
            forgotPasswordButton.Clickable = true;


        }

        private void SignUpButton_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(SignUpActivity));
        }

        private void ForgotPassword_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ResetPasswordActivity));
        }

        private void SignInGoogle(object sender, EventArgs e)
        {
            // Google's flow is given only the callback URL. The address it returns is opened
            // through a VIEW intent.
            string url = AuthenticationController.InitalizeAuthWithGoogle(AuthenticationStore.CallbackUrl + "gp/");//android call back
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }

        private void SignInFacebook(object sender, EventArgs e)
        {
            // AuthenticationStore.instance is created on first use, so the Facebook flow always
            // receives an instance.
            if(AuthenticationStore.instance == null)
            {
                AuthenticationStore.instance = new AuthenticationInstance();
            }
            string url = AuthenticationController.InitalizeAuthWithFacebook(AuthenticationStore.CallbackUrl + "fb/", AuthenticationStore.instance);
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }

        private void SignInSynolio(object sender, EventArgs e)
        {
            if (AuthenticationStore.instance == null)
            {
                AuthenticationStore.instance = new AuthenticationInstance();
            }
            loadingLayout.Visibility = ViewStates.Visible;
            // The sign-in runs off the UI thread, so LogUserIn must post every view and activity
            // call to the main looper. The field texts are read inside the lambda when the task
            // runs.
            Task.Run(() => { LogUserIn(emailField.Text, PasswordFileld.Text); });
        }
        // Outcomes: bad credentials or an unreadable subscription date show a toast. No account
        // entry, or an unfinished setup, leads to the setup wizard, through the subscription
        // screen if the subscription has ended. A finished setup saves the authentication and
        // leads to the main screen, again through the subscription screen if the subscription has
        // ended.
        private async void LogUserIn(String email, String password)
        {
            // AuthenticationStore.instance is passed by ref, so this call may replace it. A false
            // result goes to the credentials toast at the end.
            if (AuthenticationController.AuthWithSynolio(email, password, ref AuthenticationStore.instance))//Token is now stored and we can authenticate with the database now
            {
                await AuthenticationStore.instance.GetCredetials(AuthenticationInstance.CredetialReuqest.UserType);//gets the current users type
                string result = await DatabaseController.FetchNonTypedData("api/AccountSubscriptions/Get", null, AuthenticationStore.instance);
                DateTime subscriptionUpTo = DateTime.UtcNow.AddHours(-1);
                {
                    // Double quotes are stripped before parsing, so a quoted date in the body
                    // parses as a plain date. A null body or text that will not parse is treated
                    // as a connection failure.
                    result = result?.Replace("\"", "");
                    if (result == null || !DateTime.TryParse(result, out subscriptionUpTo))
                    {
                        using (Handler handler = new Handler(Looper.MainLooper))
                        {
                            handler.Post(() =>
                            {
                                Toast.MakeText(this, "Unable to connect to server, Please try again", ToastLength.Long).Show();
                                loadingLayout.Visibility = ViewStates.Gone;
                            });
                        }
                        return;
                    }
                    else
                    {
                        AuthenticationStore.SubscriptionTime = subscriptionUpTo;
                    }
                }
                var Info = await DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, AuthenticationStore.instance);
                // An empty result is routed the same way as an unfinished setup below, except that
                // AuthenticationStore.AccountInfo is left unchanged.
                if (Info.Length == 0)
                {
                    using (Handler handler = new Handler(Looper.MainLooper))
                    {
                        handler.Post(() =>
                        {
                            // Because the test is <=, a subscription ending exactly now counts as
                            // ended. The wizard type is stored in
                            // SubscriptionActivity.redirectType before that screen is started.
                            if (AuthenticationStore.SubscriptionTime <= DateTime.UtcNow)
                            {
                                SubscriptionActivity.redirectType = typeof(StartUpWizardActivity);
                                // Finish is not called on the subscription route, so this screen
                                // stays on the back stack.
                                StartActivity(typeof(SubscriptionActivity));
                                loadingLayout.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                StartActivity(typeof(StartUpWizardActivity));
                                Finish();
                            }
                        });
                    }
                }
                else
                {
                    // Only index 0 is used as the user's entry; any further entries are ignored.
                    if (!Info[0].setUpCompleet)
                    {
                        AuthenticationStore.AccountInfo = Info[0];
                        using (Handler handler = new Handler(Looper.MainLooper))
                        {
                            handler.Post(() =>
                            {
                                if (AuthenticationStore.SubscriptionTime <= DateTime.UtcNow)
                                {
                                    SubscriptionActivity.redirectType = typeof(StartUpWizardActivity);
                                    StartActivity(typeof(SubscriptionActivity));
                                    loadingLayout.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    StartActivity(typeof(StartUpWizardActivity));
                                    Finish();
                                }
                            });
                        }
                    }
                    else
                    {
                        // Only this branch calls SaveAuthentication, and it does so after
                        // AccountInfo is assigned.
                        AuthenticationStore.AccountInfo = Info[0];
                        AuthenticationStore.SaveAuthentication();
                        // This test uses the local subscriptionUpTo, which holds the value parsed
                        // above and also stored in SubscriptionTime.
                        if(subscriptionUpTo <= DateTime.UtcNow)
                        {
                            using (Handler handler = new Handler(Looper.MainLooper))
                            {
                                handler.Post(() =>
                                {
                                    // Here the subscription screen is pointed at the main screen
                                    // rather than the wizard, and this activity is not finished.
                                    SubscriptionActivity.redirectType = typeof(MainScreenActivity);
                                    StartActivity(typeof(SubscriptionActivity));
                                    loadingLayout.Visibility = ViewStates.Gone;

                                });
                            }
                        }
                        else
                        {
                            using (Handler handlerS = new Handler(Looper.MainLooper))
                            {
                                handlerS.Post(() =>
                                {
                                    StartActivity(typeof(MainScreenActivity));
                                    Finish();
                                });
                            }
                        }

                    }
                }

            }
            else
            {
                // Reached only when AuthWithSynolio returns false.
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        Toast.MakeText(this, "Incorrect Username and/or Password", ToastLength.Long).Show();
                        loadingLayout.Visibility = ViewStates.Gone;
                    });
                }
            }
        }

        public override void OnBackPressed()
        {
            //native android activities have their own stack
            //managment system, this allows the user to navigate
            //back to a point rather then a specific activity.
            //we want to prevent the user backing out of the login
            //page hence why this method is overriden, the method does
            //nothing.
        }
    }
}
