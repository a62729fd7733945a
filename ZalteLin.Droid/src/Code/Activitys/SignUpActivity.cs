/*
 * Runs account sign-up, checking the two typed passwords on the UI thread and then registering on
 * a background task. On a successful registration it signs in with the same credentials and moves
 * to the subscription screen. Google and Facebook buttons open an external browser at a URL built
 * from the stored callback URL, and the intent filter routes links on that callback host back to
 * this activity. Background work reaches the UI only through handlers posted to the main looper,
 * which show the shared toast or hide the loading overlay.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using ZalteLin.Droid.Authentication;
using Android.Graphics;
using Android.Content.Res;
using Android.Text.Method;
using System.Threading.Tasks;
using Android.Text;
using static ZalteLin.StandardLib.Controllers.AuthenticationController;
using ZalteLin.StandardLib.Controllers;
using Android.Content.PM;
using Android.Net;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Code.Activitys
{
    /// <summary>
    /// Matches VIEW links with the https scheme, this host and any path starting with "/", so a
    /// browser redirect to the callback URL set in OnCreate can reopen this activity.
    /// </summary>
    [Activity(Label = "Smart", Icon = "@drawable/Applogo", ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "zaltelin.android.signup",
        DataPathPrefix = "/")]
    public class SignUpActivity : AuthenticationHanderlerActivity
    {
        EditText emailField;
        EditText PasswordFileld;
        EditText PasswordConfermFileld;
        // One Toast is created in OnCreate and reused for every message, with SetText replacing
        // its text each time.
        Toast toast;
        // Loading overlay: hidden at start, shown while registration runs, and hidden again if
        // registration does not succeed.
        RelativeLayout loadingLayout;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.ActionBar.Hide();
            // The launching intent, which may be a browser callback carrying a sign-in result, is
            // passed to the base-class handler.
            this.HandleIntnet(this.Intent);
            this.ActionBar.Hide();
            // An instance already held by the store is kept; a new empty one is created only when
            // none exists, because the Facebook call and AuthWithSynolio both use it.
            if (AuthenticationStore.instance == null)
            {
                AuthenticationStore.instance = new ZalteLin.StandardLib.Controllers.AuthenticationInstance();
            }
            // Base callback URL; the Google and Facebook handlers append "gp/" and "fb/" to it.
            AuthenticationStore.CallbackUrl = "https://ZalteLin.Android.Signup/";

          
            SetContentView(ZalteLin.Droid.Resource.Layout.SignUp_Screen);
            emailField = FindViewById<EditText>(Resource.Id.EmailFileld);
            PasswordFileld = FindViewById<EditText>(Resource.Id.PasswordFileld);
            PasswordConfermFileld = FindViewById<EditText>(Resource.Id.PasswordFieldConferm);
            loadingLayout = FindViewById<RelativeLayout>(Resource.Id.loadingLayout);
            loadingLayout.Visibility = Android.Views.ViewStates.Gone;
            Button signUpButton = FindViewById<Button>(Resource.Id.RegsterBtn);
            signUpButton.Click += SignUpButton_Click;


            // Get our button from the layout resource,
            // and attach an event to it
            Button buttonFaceBook = FindViewById<Button>(Resource.Id.Signup_FaceBook);

            buttonFaceBook.Click += SignUpFacebook;

            // Get our button from the layout resource,
            // and attach an event to it
            Button buttonGoogle = FindViewById<Button>(Resource.Id.Signup_Google);

            buttonGoogle.Click += SignUpGoogle;
            
            TextView EULABox = FindViewById<TextView>(Resource.Id.EUlaSignup);
            // The HTML holds two anchor tags, and LinkMovementMethod on the next line makes them
            // tappable.
            EULABox.TextFormatted = Html.FromHtml("By pressing Signup Now you agree to our <a href=\"http://legal-pages.example/eula.html\">Terms of Service</a> and<a href=\"http://legal-pages.example/privacy.html\"> Privacy Policy </a>");
            EULABox.MovementMethod = LinkMovementMethod.Instance;



            toast = Toast.MakeText(this, "Welcome", ToastLength.Short);
        }

        private void SignUpGoogle(object sender, EventArgs e)
        {
            // The controller returns a URL string, which is opened with ACTION_VIEW in an external
            // app; the callback passed is the base URL plus "gp/".
            var uri = Android.Net.Uri.Parse(AuthenticationController.InitalizeAuthWithGoogle(AuthenticationStore.CallbackUrl  + "gp/"));
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void SignUpFacebook(object sender, EventArgs e)
        {
            // Unlike Google, the Facebook start call also receives the shared authentication
            // instance.
            var uri = Android.Net.Uri.Parse(AuthenticationController.InitalizeAuthWithFacebook(AuthenticationStore.CallbackUrl + "fb/", AuthenticationStore.instance));
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        // Checks run in order: mismatch first, then length. For example "abc12" typed twice passes
        // the match check but fails on length (5 < 6), and two empty fields match but fail with
        // length 0. Rules on special characters, digits and case come back later as exceptions
        // from registration.
        private void SignUpButton_Click(object sender, EventArgs e)
        {
           
            if( PasswordFileld.Text != PasswordConfermFileld.Text)
            {
                toast.SetText("The two Passwords do not match");
                toast.Show();
                return;
            }
            if(PasswordFileld.Text.Length < 6)
            {
                toast.SetText("Password must be 6 characters or longer");
                toast.Show();
                return;
            }
            // The overlay is shown before the task starts; SignUpUser hides it again on failure.
            loadingLayout.Visibility = Android.Views.ViewStates.Visible;
            // Field text is read here on the UI thread and passed in as arguments.
            Task.Run(() => this.SignUpUser(emailField.Text, PasswordFileld.Text, PasswordConfermFileld.Text));
        }

        // Posting to a handler on the main looper lets background code update the toast on the UI
        // thread.
        void ShowToast(string message)
        {
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    toast.SetText(message);
                    toast.Show();
                });
            }
        }

        // Registers, then tries to sign in with the same email and password. Any failure leaves
        // success false, so the overlay is hidden and the method returns.
        async void SignUpUser(string email, string password, string passwordConfermation)
        {
            bool success = false;
            try
            {
                // Each typed validation exception shows its own message; any other exception is
                // written to the console and shows a generic retry message.
                success = await ZalteLin.StandardLib.Controllers.AuthenticationController.RegisterWithSynolio(email, password, passwordConfermation);
            }
            catch(UserExisitsExseption e)
            {
                ShowToast(e.Message);
            }
            catch(PasswordInvalidException e)
            {
                ShowToast(e.Message);
            }
            catch (EmailInvalidException e)
            {
                ShowToast(e.Message);
            }
            catch (PasswordNoSpeshal e)
            {
                ShowToast(e.Message);
            }
            catch (PasswordNoNumerics e)
            {
                ShowToast(e.Message);
            }
            catch (PasswordAllOneCase e)
            {
                ShowToast(e.Message);
            }
            catch (Exception e)
            {
                System.Console.Write(e);
                ShowToast("An error occered. Please Try again");
            }

            if (!success)
            {
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        loadingLayout.Visibility = Android.Views.ViewStates.Gone;
                    });
                }
                return;
            }

            // Passing the store field by ref lets the sign-in call replace the shared instance.
            if(ZalteLin.StandardLib.Controllers.AuthenticationController.AuthWithSynolio(email, password, ref AuthenticationStore.instance))
            {
                // Sets the stored subscription time one hour before now, so it is already in the
                // past when the subscription screen opens.
                AuthenticationStore.SubscriptionTime = DateTime.UtcNow.AddHours(-1);
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        // Static field set before the subscription screen starts, naming the
                        // wizard as the next screen.
                        SubscriptionActivity.redirectType = typeof(StartUpWizardActivity);
                        Intent intent = new Intent(this, typeof(SubscriptionActivity));
                        this.StartActivity(intent);
                        this.Finish();
                    });
                }
            }
            else
            {
                // The account exists but sign-in failed, so the user is told and sent to the
                // sign-in screen; this activity is not finished.
                ShowToast("Account Created");
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        StartActivity(typeof(SignInActivity));
                    });
                }
            }
        }
    }
}
