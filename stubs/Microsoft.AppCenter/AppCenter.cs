// Stand-in for the Microsoft.AppCenter SDK family (AppCenter, Crashes, Analytics, Push): nothing is
// sent anywhere; reports are written to the console.
using System;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static bool Configured { get; private set; }

		public static void Start(string appSecret, params Type[] services)
		{
			Configured = true;
			foreach (var service in services)
				Console.WriteLine("AppCenter: started " + service.Name);
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError(Exception exception)
		{
			Console.WriteLine("AppCenter.Crashes: " + exception);
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent(string name)
		{
			Console.WriteLine("AppCenter.Analytics: " + name);
		}
	}
}

namespace Microsoft.AppCenter.Push
{
	public class PushNotificationReceivedEventArgs : EventArgs
	{
		public string Title { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// No push service here, so no notification ever arrives.
	/// </summary>
	public static class Push
	{
		public static event EventHandler<PushNotificationReceivedEventArgs> PushNotificationReceived;
	}
}
