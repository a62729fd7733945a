// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Forms its platform services
// (HeadlessPlatformServices, with the app's UI thread), stored Application.Properties, and shows the
// pages' alerts and prompts as the phone's dialogs; the addresses Essentials' Launcher opens go to the phone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		internal static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Platform.Android.HeadlessPlatformServices.Init();
			Device.PlatformServices = new AndroidPlatformServices();
			DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
			Platform.Android.FormsDialogs.Listen();
			Essentials.Launcher.Browser = uri => new AndroidPlatformServices().OpenUriAction(uri);
			IsInitialized = true;
		}

		/// <summary>Application.Properties, kept for the life of the process.</summary>
		class PropertiesStore : IDeserializer
		{
			IDictionary<string, object> properties = new Dictionary<string, object>();

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				return Task.FromResult(properties);
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				this.properties = new Dictionary<string, object>(properties);
				return Task.CompletedTask;
			}
		}

		/// <summary>Forms' work goes to the app's UI thread (the main looper); Device.OpenUri goes to the phone.</summary>
		class AndroidPlatformServices : Platform.Android.HeadlessPlatformServices
		{
			readonly Handler handler = new Handler(Looper.MainLooper);

			public override bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

			public override void BeginInvokeOnMainThread(Action action)
			{
				handler.Post(action);
			}

			public override void OpenUriAction(Uri uri)
			{
				Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));
			}
		}
	}
}
