// Stands in for the Android platform API: Android.OS (Bundle, Handler/Looper on the one UI thread, Build, PowerManager),
// Android.Runtime, Android.Util, Android.Net.Uri, Android.Text, Android.Provider, Android.Database, Android.Media, Android.Manifest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE", WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE",
				SendSms = "android.permission.SEND_SMS", Internet = "android.permission.INTERNET";
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
	public interface IJavaObject : IDisposable { IntPtr Handle { get; } }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute { public bool AllMembers; }

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Map;
		public Bundle() { Map = new Dictionary<string, object>(); }
		internal Bundle(Dictionary<string, object> map) { Map = new Dictionary<string, object>(map); }
		public void PutString(string key, string value) => Map[key] = value;
		public void PutInt(string key, int value) => Map[key] = value;
		public void PutBoolean(string key, bool value) => Map[key] = value;
		public string GetString(string key) => Map.TryGetValue(key, out var v) ? v as string : null;
		public int GetInt(string key) => Map.TryGetValue(key, out var v) && v is int i ? i : 0;
		public bool GetBoolean(string key) => Map.TryGetValue(key, out var v) && v is bool b && b;
		public bool ContainsKey(string key) => Map.ContainsKey(key);
		public ICollection<string> KeySet() => Map.Keys.ToList();
	}

	public interface IBinder : Android.Runtime.IJavaObject { }

	public class Looper : Java.Lang.Object
	{
		static readonly Looper main = new Looper();
		public static Looper MainLooper => main;
		public static Looper MyLooper() => Phone.Ui.IsCurrent ? main : null;
	}

	/// <summary>Every handler posts to the one UI thread (the main looper).</summary>
	public class Handler : Java.Lang.Object
	{
		public Handler() { }
		public Handler(Looper looper) { }
		public bool Post(Action action) { Phone.Ui.Enqueue(action); return true; }
		public bool PostDelayed(Action action, long delayMillis)
		{
			Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Phone.Ui.Enqueue(action));
			return true;
		}
		public bool Post(Java.Lang.IRunnable r) => Post(r.Run);
	}

	public enum BuildVersionCodes { Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34 }

	public static class Build
	{
		/// <summary>
		/// Build reports fixed values in this stub (maker "StandIn", model "Device", SDK level P,
		/// release "9"), unlike Android, which reports the device's own.
		/// </summary>
		public static string Manufacturer => "StandIn";
		public static string Model => "Device";
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
			public static string Release => "9";
		}
	}

	[Flags] public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, ProximityScreenOff = 32, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

	public class PowerManager : Java.Lang.Object
	{
		internal static readonly PowerManager Instance = new PowerManager();
		/// <summary>
		/// Both answers are fixed in this stub, unlike Android's PowerManager, which reports the
		/// device's screen state and the app's battery-optimization setting.
		/// </summary>
		public bool IsInteractive => true;
		public bool IsIgnoringBatteryOptimizations(string packageName) => false;
		/// <summary>
		/// The level flags and tag are ignored in this stub; every call gives a plain counted lock.
		/// </summary>
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

		public class WakeLock : Java.Lang.Object
		{
			int held;
			public bool IsHeld => held > 0;
			public void Acquire() => held++;
			/// <summary>
			/// The timeout is ignored in this stub, so the lock stays held until Release, unlike
			/// Android, which releases it when the timeout passes.
			/// </summary>
			public void Acquire(long timeout) => held++;
			/// <summary>
			/// An extra Release is silently ignored in this stub, unlike Android, where releasing a
			/// reference-counted lock that is not held throws.
			/// </summary>
			public void Release() { if (held > 0) held--; }
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		string GetAttributeValue(string namespaceUri, string name);
		int AttributeCount { get; }
	}

	public enum DisplayMetricsDensity { Low = 120, Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480 }

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed screen values in this stub (density 2, 1080 x 1920 pixels), unlike Android, which
		/// reports the device's display.
		/// </summary>
		public DisplayMetricsDensity DensityDpi => DisplayMetricsDensity.Xhigh;
		public float Density => 2f;
		public int WidthPixels => 1080;
		public int HeightPixels => 1920;
	}

	public static class Log
	{
		/// <summary>
		/// Nothing is written and 0 is returned in this stub, unlike Android's Log, which writes to
		/// logcat.
		/// </summary>
		public static int Debug(string tag, string msg) => 0;
		public static int Info(string tag, string msg) => 0;
		public static int Error(string tag, string msg) => 0;
	}
}

namespace Android.Net
{
	/// <summary>Android's Uri: parsed as written (no case change), with decoded parts.</summary>
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString) => new StringUri(uriString);
		public abstract string Scheme { get; }
		public abstract string Authority { get; }
		public abstract string Host { get; }
		public abstract int Port { get; }
		public abstract string Path { get; }
		public abstract string Query { get; }
		public abstract string EncodedQuery { get; }
		public abstract string Fragment { get; }
		public abstract string EncodedFragment { get; }
		public abstract string GetQueryParameter(string key);
		public abstract IList<string> PathSegments { get; }
		public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
		public override int GetHashCode() => ToString().GetHashCode();

		sealed class StringUri : Uri
		{
			readonly string s, scheme, authority, path, query, fragment;
			public StringUri(string s)
			{
				this.s = s;
				string rest = s;
				int hash = rest.IndexOf('#');
				if (hash >= 0) { fragment = rest.Substring(hash + 1); rest = rest.Substring(0, hash); }
				int colon = rest.IndexOf(':');
				if (colon > 0 && rest.IndexOfAny(new[] { '/', '?' }) is int sep && (sep < 0 || colon < sep)) { scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
				int q = rest.IndexOf('?');
				if (q >= 0) { query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
				if (rest.StartsWith("//"))
				{
					int slash = rest.IndexOf('/', 2);
					authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
					rest = slash < 0 ? "" : rest.Substring(slash);
				}
				path = rest;
			}

			static string Decode(string x) => x == null ? null : System.Uri.UnescapeDataString(x);
			public override string Scheme => scheme;
			public override string Authority => Decode(authority);
			public override string Host
			{
				get
				{
					if (authority == null) return null;
					var h = authority.Substring(authority.LastIndexOf('@') + 1);
					int p = h.LastIndexOf(':');
					return Decode(p >= 0 && !h.EndsWith("]") ? h.Substring(0, p) : h);
				}
			}
			public override int Port => authority != null && int.TryParse(authority.Substring(authority.LastIndexOf(':') + 1), out int p) && authority.Contains(':') ? p : -1;
			public override string Path => Decode(path);
			public override string Query => Decode(query);
			public override string EncodedQuery => query;
			public override string Fragment => Decode(fragment);
			public override string EncodedFragment => fragment;
			public override IList<string> PathSegments => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();

			public override string GetQueryParameter(string key)
			{
				if (query == null) return null;
				foreach (var pair in query.Split('&'))
				{
					int eq = pair.IndexOf('=');
					var k = Decode(eq < 0 ? pair : pair.Substring(0, eq));
					if (k == key) return eq < 0 ? "" : Decode(pair.Substring(eq + 1).Replace('+', ' '));
				}
				return null;
			}

			public override string ToString() => s;
		}
	}
}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs { }

	public static class Html
	{
		/// <summary>Keeps the text and drops the markup (no spans are drawn here).</summary>
		public static ISpanned FromHtml(string source) => new Spanned(System.Text.RegularExpressions.Regex.Replace(source ?? "", "<br\\s*/?>", "\n"));

		internal class Spanned : Java.Lang.Object, ISpanned
		{
			readonly string text;
			public Spanned(string html) { text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", "")); }
			public override string ToString() => text;
		}
	}

}

namespace Android.Text.Method
{
	public interface IMovementMethod { }
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		static readonly LinkMovementMethod instance = new LinkMovementMethod();
		public static IMovementMethod Instance => instance;
	}
}

namespace Android.Text.Style
{
	public class URLSpan : Java.Lang.Object { }
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst();
		string GetString(int columnIndex);
		int GetColumnIndex(string columnName);
		int GetColumnIndexOrThrow(string columnName);
		void Close();
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
				/// <summary>
				/// The ContentResolver argument is ignored in this stub, unlike Android, which
				/// reads the image through it.
				/// </summary>
				public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver cr, Android.Net.Uri url) =>
					Android.Graphics.BitmapFactory.DecodeFile(Phone.Images.TryGetValue(Phone.ImageId(url) ?? "", out var path) ? path : url.Path) ?? throw new Java.IO.FileNotFoundException(url.ToString());
			}
		}
	}
}

namespace Java.IO
{
	public class FileNotFoundException : Java.Lang.Exception
	{
		public FileNotFoundException(string message) : base(message) { }
	}
}

namespace Android.Media
{
	public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
}

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		public WebView(Android.Content.Context context) : base(context) { }
	}
}
