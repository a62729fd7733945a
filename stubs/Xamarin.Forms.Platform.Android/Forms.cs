// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Forms its platform services
// (the app's UI thread, timers, sizes) and the services an Application needs (system resources,
// stored properties), and takes the pages' alerts and prompts to show them as dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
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
			Device.PlatformServices = new AndroidPlatformServices();
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
			DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
			Platform.Android.FormsDialogs.Listen();
			IsInitialized = true;
		}

		class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources()
			{
				return new ResourceDictionary();
			}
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

		class AndroidPlatformServices : IPlatformServices
		{
			readonly Handler handler = new Handler(Looper.MainLooper);

			public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action)
			{
				handler.Post(action);
			}

			public Ticker CreateTicker()
			{
				return new TimerTicker();
			}

			public Assembly[] GetAssemblies()
			{
				return AppDomain.CurrentDomain.GetAssemblies();
			}

			public string GetHash(string input)
			{
				return GetMD5Hash(input);
			}

			public string GetMD5Hash(string input)
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
				{
					return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
				}
			}

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Large: return 22;
					default: return 18;
				}
			}

			public Color GetNamedColor(string name)
			{
				return Color.Default;
			}

			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				return new System.Net.Http.HttpClient().GetStreamAsync(uri);
			}

			public IIsolatedStorageFile GetUserStoreForApplication()
			{
				throw new NotSupportedException();
			}

			public void OpenUriAction(Uri uri)
			{
				Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));
			}

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => BeginInvokeOnMainThread(() =>
				{
					if (!callback())
					{
						timer.Dispose();
					}
				}), null, interval, interval);
			}

			public void QuitApplication()
			{
			}

			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				return new SizeRequest(new Size(0, 0));
			}
		}

		class TimerTicker : Ticker
		{
			Timer timer;

			protected override void EnableTimer()
			{
				timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
			}

			protected override void DisableTimer()
			{
				timer?.Dispose();
				timer = null;
			}
		}
	}
}
