// Stands in for the platform services that Xamarin.Forms' Android platform gives Forms
// (Device.PlatformServices and the system resources), for running Forms pages without Android.
// Forms.Init of this platform calls HeadlessPlatformServices.Init() and then puts the UI thread in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class HeadlessPlatformServices : IPlatformServices
	{
		private static bool _isInitialized;

		/// <summary>Sets the services once; pages can be made after this.</summary>
		internal static void Init()
		{
			if (_isInitialized)
				return;
			_isInitialized = true;
			Device.PlatformServices = new HeadlessPlatformServices();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
		}

		/// <summary>
		/// Always false here, so callers never marshal to another thread, whereas Android's
		/// platform compares the current looper with the main one.
		/// </summary>
		public virtual bool IsInvokeRequired => false;

		public string RuntimePlatform => Device.Android;

		/// <summary>
		/// Fixed at Light here, whereas Android's platform reads the device's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		/// <summary>
		/// Runs the action at once on the calling thread, whereas Android's platform posts it to
		/// the main looper to run later.
		/// </summary>
		public virtual void BeginInvokeOnMainThread(Action action) => action();

		public Ticker CreateTicker() => new TimerTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input)
		{
			using (var md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty);
		}

		public string GetMD5Hash(string input) => GetHash(input);

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 12;
				case NamedSize.Medium: return 16;
				case NamedSize.Large: return 20;
				case NamedSize.Subtitle: return 18;
				case NamedSize.Title: return 24;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("No image download without a platform.");

		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage without a platform.");

		public virtual void OpenUriAction(Uri uri) => throw new NotSupportedException("Device.OpenUri has no browser without a platform.");

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ =>
			{
				if (!callback())
					timer.Dispose();
			}, null, interval, interval);
		}

		public void QuitApplication()
		{
		}

		private class TimerTicker : Ticker
		{
			private Timer _timer;

			protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);

			protected override void DisableTimer() => _timer?.Dispose();
		}

		private class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}
	}
}
