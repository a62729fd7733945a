// Stands in for the AndroidX AppCompat activity and ViewPager and Android's web view cookie store,
// which the Forms head uses through the Forms platform, and Android.Hardware, which it imports.
using System.Collections.Generic;
using Android.Content;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Android.App.Activity
	{
	}
}

namespace AndroidX.ViewPager.Widget
{
	public class ViewPager : Android.Views.ViewGroup
	{
		public ViewPager(Context context) : base(context) { }
	}
}

namespace Android.Webkit
{
	/// <summary>The web views' cookies: "name=value" pairs kept per address for the life of the process.</summary>
	public class CookieManager : Java.Lang.Object
	{
		readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

		public static CookieManager Instance { get; } = new CookieManager();

		public void SetCookie(string url, string value)
		{
			var pair = value.Split(';')[0].Split(new[] { '=' }, 2);
			lock (cookies)
			{
				if (!cookies.TryGetValue(url, out var site)) cookies[url] = site = new Dictionary<string, string>();
				site[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
			}
		}

		/// <summary>The cookies of the address as "a=1; b=2", or null when it has none.</summary>
		public string GetCookie(string url)
		{
			lock (cookies)
			{
				return cookies.TryGetValue(url, out var site) && site.Count > 0 ? string.Join("; ", System.Linq.Enumerable.Select(site, c => c.Key + "=" + c.Value)) : null;
			}
		}
	}
}

namespace Android.Hardware
{
	public enum SensorType { Proximity = 8 }
}
