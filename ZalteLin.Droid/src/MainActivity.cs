/*
 * Hosts the Xamarin.Forms app. OnCreate initialises the libraries, loads App and handles the
 * intent that started the activity. Intents that arrive while the activity is open come through
 * OnNewIntent to the same CheckIntent. That method wakes the screen and shows the activity over
 * the lock screen for "bring_to_front" intents, then passes every intent on to
 * LocalNotificationService. The key handlers consume the configured hardware key and fire its
 * Click after a long enough hold. The lifecycle callbacks publish foreground, background and
 * closed states to BackgroundState.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Provider;
using Android.Views;
using Android.Net;
using ZalteLin.Common;
using ZalteLin.Model.Interfaces;
using ZalteLin.State;
using ActivityFlags = Android.Content.ActivityFlags;

namespace ZalteLin.Droid
{
    /// <summary>
    /// With SingleTop, an intent sent while this activity is already on top goes to OnNewIntent
    /// instead of creating a new instance.
    /// </summary>
    [Activity(Label = "FenveRa", Icon = "@mipmap/icon", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, ResizeableActivity = false)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
          Categories = new[] { Android.Content.Intent.ActionView, Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
          DataScheme = "fenvera",
          DataHost = "fenvera.example",
          DataPathPrefix = "/app",
          AutoVerify = false
          )]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        App _app;
        // Set once the hardware key has fired so a held key fires only once. It is cleared on key
        // up.
        bool hwKeyProcessed = false;
        public event Action<int, Result, Intent> ActivityResult;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The activity can be created again in the same process, and Forms is only initialised
            // the first time.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            _app = new App();

            LoadApplication(_app);

            _app.Activate();

            CheckIntent(Intent);

            // While this activity is in front, the volume keys adjust the music stream.
            VolumeControlStream = Stream.Music;
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // The handlers cast the injected key to LocalHWKey, so the registered ILocalHWKey must
            // be that class.
            var hwKey = (LocalHWKey)DI.Get<ILocalHWKey>();

            // Every event for the configured key is consumed while it is enabled, so the system
            // never sees it.
            if ((hwKey.Enabled()) && hwKey.HWKeyGetId() == (int)keyCode)
            {
                // until mobile SDK 28: LongPressDetection for a single key is done in onKeyDown
                if (hwKeyProcessed == false)
                {
                    if (e.Action == KeyEventActions.Down)
                    {
                        // Tracking the down event is what lets Android report a long press to
                        // OnKeyLongPress.
                        e.StartTracking();
                    }
                    // Each auto-repeat while the key is held raises RepeatCount by one. With a
                    // press duration of 3, the key fires on the event with RepeatCount 4.
                    if (e.RepeatCount > hwKey.PressDuration())
                    {
                        hwKeyProcessed = true;
                        // handled longpress of our hw key. 
                        hwKey.FireHWKey();
                    }

                }
                return true;
            }                
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            var hwKey = (LocalHWKey)DI.Get<ILocalHWKey>();

            if ((hwKey.Enabled()) && hwKey.HWKeyGetId() == (int)keyCode)
            {
                hwKeyProcessed = false;
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }

        // The long press is consumed only to suppress the default behaviour; firing happens in
        // OnKeyDown.
        public override bool OnKeyLongPress([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            var hwKey = (LocalHWKey)DI.Get<ILocalHWKey>();

            if ((hwKey.Enabled()) && hwKey.HWKeyGetId() == (int)keyCode)
            {
                return true;
            }
            return base.OnKeyLongPress(keyCode, e);
        }

        public override void OnBackPressed()
        {
            // The back key goes back in the site's history while the site has a page to go back to.
            if ((_app.MainPage as Xamarin.Forms.NavigationPage)?.CurrentPage is Pages.SmartSite smartSite && smartSite.CanGoBack)
            {
                smartSite.GoBack();
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnNewIntent(Intent intent)
        {
            CheckIntent(intent);
        }

        // App deactivation runs after the platform teardown.
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _app.Activatable.Deactivate();
        }

        // Xamarin.Essentials only sees permission results if they are forwarded here.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void CheckIntent(Intent intent)
        {
            // Only "bring_to_front" intents are passed to the notification service as unprocessed.
            bool processed = true;

            if (intent.HasExtra("bring_to_front"))
            {
                processed = false;

                // From API 27 the activity methods replace the window flags that older versions
                // need.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.OMr1)
                {
                    SetShowWhenLocked(true);
                    SetTurnScreenOn(true);
                    KeyguardManager keyguardManager = GetSystemService(KeyguardService) as KeyguardManager;
                    keyguardManager.RequestDismissKeyguard(this, null);
                }
                else
                {
                    Window.AddFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);
                }

                PowerManager pm = (PowerManager)GetSystemService(PowerService);

                // On a non-interactive screen, a 3000 ms wake lock with AcquireCausesWakeup turns
                // the screen on. The proximity lock is created once and then held, so covering the
                // sensor switches the screen off again.
                if (!pm.IsInteractive)
                {
                    global::Android.OS.PowerManager.WakeLock screenLock = pm.NewWakeLock(
                        WakeLockFlags.ScreenDim | WakeLockFlags.AcquireCausesWakeup,
                            "fenvera:notificationLock");
                    screenLock.Acquire(3000);
                    if (ProximitySensor.ProximityWakeLock == null)
                    {
                        ProximitySensor.ProximityWakeLock = ProximitySensor.CreateWakeLock(this);
                    }

                    DI.Get<ILocalLockScreen>().EnableProximityWakeLock();
                }
            }

            DI.Get<LocalNotificationService>().CheckIntent(intent, processed);

        }

        // Results go only to subscribers of ActivityResult; the base implementation is not called.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            ActivityResult?.Invoke(requestCode, resultCode, data);
        }

        #region android state handling
        protected override void OnPause()
        {
            // Background is published before the base pause and Foreground after the base resume,
            // so subscribers see the app as backgrounded before it is, and as foregrounded only
            // once it is.
            BackgroundState.currentState.OnNext(EBackgroundState.Background);
            base.OnPause();
        }
        protected override void OnRestart()
        {
            base.OnRestart();
        }
        protected override void OnResume()
        {
            base.OnResume();
            BackgroundState.currentState.OnNext(EBackgroundState.Foreground);
        }
        protected override void OnStart()
        {
            base.OnStart();
        }
        protected override void OnStop()
        {
            // Stop is reported as Closed, so Closed follows Background on every stop.
            BackgroundState.currentState.OnNext(EBackgroundState.Closed);
            base.OnStop();
        }
        #endregion
    }

}
