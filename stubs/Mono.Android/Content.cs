// Stands in for the Android platform API: Android.Content (Context, Intent with extras, receivers), .PM and .Res.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification", PowerService = "power", KeyguardService = "keyguard", AudioService = "audio",
			InputMethodService = "input_method", ConnectivityService = "connectivity", AlarmService = "alarm";

		protected Context() { }
		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Context ApplicationContext => Application.Context;
		public virtual Resources Resources { get; } = new Resources();
		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
		public virtual string PackageName => "zaltelin.droid";
		public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName, Uid = 10001 };
		public virtual PackageManager PackageManager { get; } = new PackageManager();

		public virtual void StartActivity(Intent intent) => Launcher.Start(this, intent, -1);
		public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

		/// <summary>
		/// Only the notification, power and keyguard services exist here. Audio, input method,
		/// connectivity, alarm and any other name give null, whereas Android returns the matching
		/// manager.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case NotificationService: return NotificationManager.Instance;
				case PowerService: return PowerManager.Instance;
				case KeyguardService: return new KeyguardManager();
				default: return null;
			}
		}

		/// <summary>
		/// Every permission is reported granted here, whatever the user chose. On Android, a
		/// dangerous permission the user has not granted gives Denied.
		/// </summary>
		[return: GeneratedEnum]
		public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

		/// <summary>Creates the service on its first start (OnCreate), then calls OnStartCommand, on the UI thread.</summary>
		public virtual ComponentName StartService(Intent service)
		{
			var type = service.ComponentType;
			if (type == null || !typeof(Service).IsAssignableFrom(type)) { Phone.Record(Phone.OtherIntents, service); return null; }
			Phone.Ui.Enqueue(() =>
			{
				Service s;
				lock (Phone.Services) s = Phone.Services.FirstOrDefault(x => x.GetType() == type);
				if (s == null)
				{
					s = (Service)Activator.CreateInstance(type, true);
					Phone.Record(Phone.Services, s);
					s.OnCreate();
				}
				// Flags are always 0 and startId always 1 here. Android gives each start of a
				// running service a new, higher startId.
				s.OnStartCommand(service, 0, 1);
			});
			return service.Component;
		}

		public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

		public virtual bool StopService(Intent name)
		{
			Service s;
			lock (Phone.Services) s = Phone.Services.FirstOrDefault(x => x.GetType() == name.ComponentType);
			if (s == null) return false;
			lock (Phone.Services) Phone.Services.Remove(s);
			s.StopForeground(true);
			Phone.Ui.Enqueue(s.OnDestroy);
			return true;
		}

		/// <summary>
		/// The receiver is never registered and gets no broadcast here. Android delivers later
		/// broadcasts matching the filter to it, and returns a matching sticky intent when one
		/// exists.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) { }
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, MultipleTask = 0x08000000, ClearTop = 0x04000000,
		ForwardResult = 0x02000000, PreviousIsTop = 0x01000000, ExcludeFromRecents = 0x00800000, BroughtToFront = 0x00400000,
		ReorderToFront = 0x00020000, NoAnimation = 0x00010000, ClearTask = 0x00008000
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public string PackageName { get; }
		public string ClassName { get; }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW", ActionMain = "android.intent.action.MAIN", ActionGetContent = "android.intent.action.GET_CONTENT",
			ActionChooser = "android.intent.action.CHOOSER", ActionBootCompleted = "android.intent.action.BOOT_COMPLETED", ActionSend = "android.intent.action.SEND",
			CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryLauncher = "android.intent.category.LAUNCHER",
			CategoryOpenable = "android.intent.category.OPENABLE", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { ComponentType = type; }
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; ComponentType = o.ComponentType;
			foreach (var kv in o.extras) extras[kv.Key] = kv.Value;
		}

		/// <summary>The class an explicit intent names.</summary>
		public Type ComponentType { get; private set; }
		public ComponentName Component => ComponentType == null ? null : new ComponentName("zaltelin.droid", ComponentType.FullName);
		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string DataString => Data?.ToString();
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Bundle Extras => extras.Count == 0 ? null : new Bundle(extras);

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetClass(Context packageContext, Type cls) { ComponentType = cls; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		/// <summary>
		/// The category is dropped here, unlike Android, which adds it to the intent's categories
		/// for matching.
		/// </summary>
		public Intent AddCategory(string category) => this;

		Intent Put(string name, object value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, double value) => Put(name, value);
		public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);
		public Intent PutExtras(Bundle extras) { foreach (var kv in extras.Map) Put(kv.Key, kv.Value); return this; }

		public bool HasExtra(string name) => extras.ContainsKey(name);
		T Get<T>(string name, T dflt) => extras.TryGetValue(name, out var v) && v is T t ? t : dflt;
		public string GetStringExtra(string name) => Get<string>(name, null);
		public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
		public Java.Lang.Object GetParcelableExtra(string name) => Get<Java.Lang.Object>(name, null);

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

		public override string ToString() =>
			"Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data, Type == null ? null : "typ=" + Type,
				ComponentType == null ? null : "cmp=" + ComponentType.Name }.Where(x => x != null)) + " }";
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Action = action; }
		public string Action { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public BroadcastReceiver() { }
		public abstract void OnReceive(Context context, Intent intent);
	}

	/// <summary>The media provider holds the images the device's user picked (Phone.AddImage): a picked document
	/// (content://…documents/document/image:N) gives its document id, the media table gives its _data path.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var id = Phone.ImageId(uri) ?? (uri.Equals(Android.Provider.MediaStore.Images.Media.ExternalContentUri) && selectionArgs?.Length == 1 ? selectionArgs[0] : null);
			if (id == null || !Phone.Images.TryGetValue(id, out var path)) return null;
			return uri.Path.Contains("/document/") ? new Cursor(("document_id", "image:" + id)) : new Cursor(("_id", id), ("_data", path));
		}

		sealed class Cursor : Java.Lang.Object, Android.Database.ICursor
		{
			readonly (string Name, string Value)[] row;
			public Cursor(params (string, string)[] row) { this.row = row; }
			public bool MoveToFirst() => true;
			public string GetString(int columnIndex) => row[columnIndex].Value;
			public int GetColumnIndex(string columnName) => Array.FindIndex(row, c => c.Name == columnName);
			public int GetColumnIndexOrThrow(string columnName) => GetColumnIndex(columnName) is int i && i >= 0 ? i : throw new ArgumentException(columnName);
			public void Close() { }
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
	public enum Permission { Granted = 0, Denied = -1 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	[Flags] public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Keyboard = 0x10, KeyboardHidden = 0x20, Locale = 0x4 }
	[Flags] public enum ForegroundService { TypeNone = 0, TypeDataSync = 1, TypeMediaPlayback = 2, TypePhoneCall = 4, TypeLocation = 8, TypeConnectedDevice = 16, TypeMediaProjection = 32, TypeCamera = 64, TypeMicrophone = 128 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName;
		public int Uid;
	}

	public class InstallSourceInfo : Java.Lang.Object
	{
		public string InstallingPackageName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>The stand-in phone installed the app itself: no store is the installer.</summary>
		public string GetInstallerPackageName(string packageName) => null;
		public InstallSourceInfo GetInstallSourceInfo(string packageName) => new InstallSourceInfo();
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Java.Lang.Exception
		{
			public NotFoundException(string name) : base(name) { }
		}

		public string[] GetStringArray(int id) => Phone.StringArray(id);
		public string GetString(int id) => Phone.Text("@string/" + Phone.ResourceName("String", id));
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var t = Phone.ResourceClass(char.ToUpper(defType[0]) + defType.Substring(1));
			return t?.GetField(name)?.GetValue(null) is int i ? i : 0;
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int color) { DefaultColor = color; }
		public int DefaultColor { get; }
		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
		public ColorStateList WithAlpha(int alpha) => new ColorStateList((DefaultColor & 0xFFFFFF) | (alpha << 24));
		public override string ToString() => "#" + DefaultColor.ToString("X8");
	}
}
