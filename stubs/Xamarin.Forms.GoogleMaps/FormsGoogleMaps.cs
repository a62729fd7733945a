// Stands in for Xamarin.Forms.GoogleMaps' Android start (Xamarin.FormsGoogleMaps.Init); no map is
// shown by the built code.
namespace Xamarin
{
	public static class FormsGoogleMaps
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config = null)
		{
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.GoogleMaps.Android
{
	public class PlatformConfig
	{
	}
}
