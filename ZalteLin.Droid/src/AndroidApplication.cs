/*
 * Android application entry point that, on process start, sets up the shared app core,
 * Xamarin.Forms and dialogs, builds the dependency container with platform services, starts the
 * background service and then passes itself to DI.Inject. It registers itself for activity
 * lifecycle callbacks so the static ActivityContext follows the latest created, started or resumed
 * activity. It also records whether an accepted store installer installed the app, and routes
 * push-token requests to a manual token fetch.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.IO;
using Android.OS;
using Autofac;
using Android.Runtime;
using Android.Media;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using ZalteLin.Common;
using Android.Webkit;
using ReactiveUI;
using ZalteLin.State;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using AndroidNative = Android;
using Acr.UserDialogs;
using Xamarin.Forms.GoogleMaps.Android;
using ZalteLin;

namespace ZalteLin.Droid
{
    [Application]
    public class AndroidApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {

		/// <summary>
		/// Only the created, started and resumed callbacks write this, so after a pause, stop or
		/// destroy it still refers to the last activity seen.
		/// </summary>
		internal static Context ActivityContext { get; set; }
		public State.BackgroundState BackgroundState { get; set; }

        public AndroidApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownerShip)
            : base(handle, ownerShip)
        {
			
		}

        public override void OnCreate()
		{
			
			base.OnCreate();


			ZalteLin.App.Initialize();
			// Init runs only once and gets a null bundle, since no activity state exists at
			// application level.
			if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this,null);
            }

			UserDialogs.Init(this);

			// Notification, hardware-key and service-handler services are single instances; under
			// Autofac's default, the other types get a new instance for each resolve.
			DI.Initialize((builder) =>
			{
				builder.RegisterInstance(ApplicationContext).As<Context>();

                builder.RegisterType<LocalNotificationService>().AsSelf().AsImplementedInterfaces().SingleInstance();
				builder.RegisterType<LocalMotionActivityService>().AsImplementedInterfaces();
				builder.RegisterType<LocalLockScreen>().AsImplementedInterfaces();
				builder.RegisterType<LocalUpdateInterval>().AsImplementedInterfaces();
				builder.RegisterType<LocalHWKey>().AsImplementedInterfaces().SingleInstance();
				builder.RegisterType<LocalServiceHandler>().AsImplementedInterfaces().SingleInstance();
				builder.RegisterInstance(ApplicationContext);

            });

			BackgroundService.StartService();

			// Runs after DI.Initialize so that the container already holds these registrations.
			DI.Inject(this);

			RegisterActivityLifecycleCallbacks(this);

			API.isAppInstalledFromPlayOrAppStore = verifyInstallerId();
			
			

			ZalteLin.Common.PushToken.RequestTokenHandler += delegate (object sender, System.EventArgs arg) {
				FirebaseMessageService.GetTokenManual();
			};
		}

		public static bool verifyInstallerId()
		{
			// A list with valid installers package name
			List<string> validInstallers = new List<string>();
			validInstallers.Add("com.android.vending");
			validInstallers.Add("com.google.android.feedback");

			string installer;

			// The package name of the app that has installed your app
			if((int)Android.OS.Build.VERSION.SdkInt < 30) {
				installer = Android.App.Application.Context.PackageManager.GetInstallerPackageName(Android.App.Application.Context.PackageName);
			} else {
				installer = Android.App.Application.Context.PackageManager.GetInstallSourceInfo(Android.App.Application.Context.PackageName).InstallingPackageName;
			}

			// True if your app has been downloaded from Play Store
			return installer != null && validInstallers.Contains(installer);


		}

		
        public override void OnTerminate()
        {
            base.OnTerminate();

			UnregisterActivityLifecycleCallbacks(this);
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			ActivityContext = activity;
		}

		public void OnActivityResumed(Activity activity)
		{
			ActivityContext = activity;
		}

		public void OnActivityStarted(Activity activity)
		{
			ActivityContext = activity;
		}

		public void OnActivityDestroyed(Activity activity)
		{

		}

		public void OnActivityPaused(Activity activity)
		{

		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{

		}

		public void OnActivityStopped(Activity activity)
		{

		}

		
	}
}
