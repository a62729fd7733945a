// Stands in for the Android platform API: Android.App (activities with their lifecycle and back stack, the application,
// services, dialogs, notifications, pending intents, the manifest attributes, the system's broadcasts to the app's receivers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme, Name;
		public bool MainLauncher, NoHistory, Exported, ResizeableActivity;
		public ScreenOrientation ScreenOrientation;
		public ConfigChanges ConfigurationChanges;
		public LaunchMode LaunchMode;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label, Icon, Theme, Name;
		public bool AllowBackup, Debuggable, UsesCleartextTraffic;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name, Permission;
		public bool Exported, Enabled;
		public ForegroundService ForegroundServiceType;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name;
		public bool Enabled, Exported;
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories;
		public string DataScheme, DataHost, DataPathPrefix, DataPath, DataPathPattern, DataMimeType, Label;
		public bool AutoVerify;
		public int Priority;

		/// <summary>Android's matching: action, then scheme, host and path exactly (host matching is case-sensitive on Android).</summary>
		public bool Matches(Intent intent)
		{
			// Categories, DataMimeType, DataPathPattern and Priority are never consulted here.
			// Android also requires an intent's categories and MIME type to match the filter.
			if (intent.Action == null || !Actions.Contains(intent.Action)) return false;
			var data = intent.Data;
			if (DataScheme == null) return data == null;
			if (data == null || data.Scheme != DataScheme) return false;
			if (DataHost != null && data.Host != DataHost) return false;
			var path = data.Path ?? "";
			if (DataPath != null && path != DataPath) return false;
			if (DataPathPrefix != null && !path.StartsWith(DataPathPrefix)) return false;
			return true;
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }
		public string Name { get; }
		public string Value, Resource;
	}

	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class ActionBar : Java.Lang.Object
	{
		public bool IsShowing { get; private set; } = true;
		public void Hide() => IsShowing = false;
		public void Show() => IsShowing = true;
	}

	public class Activity : ContextWrapper
	{
		Views.View content;
		internal bool resumed, started, destroyed;
		internal Activity resultTo;
		internal int requestCode = -1;
		Result resultCode = Result.Canceled;
		Intent resultData;
		LayoutInflater inflater;

		public Activity() { }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Intent Intent { get; set; }
		public ActionBar ActionBar { get; } = new ActionBar();
		public Window Window { get; } = new Window();
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed => destroyed;
		public Application Application => Phone.Application ?? (Application)Application.Context;
		public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);
		public Media.Stream VolumeControlStream { get; set; }
		public string Title { get; set; }
		public virtual Views.View ContentView => content;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		/// <summary>The back key is tracked on down and goes back on up (OnBackPressed), as Android's Activity does.</summary>
		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;
		public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back) return false;
			OnBackPressed();
			return true;
		}
		public virtual bool OnKeyLongPress([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

		public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
		public virtual void SetContentView(Views.View view) => content = view;
		public T FindViewById<T>(int id) where T : Views.View => content?.FindViewById<T>(id);
		public Views.View FindViewById(int id) => content?.FindViewById(id);

		public void RunOnUiThread(Action action)
		{
			if (Phone.Ui.IsCurrent) action(); else Phone.Ui.Enqueue(action);
		}

		public void SetResult([GeneratedEnum] Result resultCode) => SetResult(resultCode, null);
		public void SetResult([GeneratedEnum] Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }

		public virtual void StartActivityForResult(Intent intent, int requestCode) => Launcher.Start(this, intent, requestCode);
		public virtual void StartActivityForResult(Type activityType, int requestCode) => Launcher.Start(this, new Intent(this, activityType), requestCode);

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			Phone.Ui.Enqueue(() => Launcher.Destroy(this));
		}

		public void FinishActivity(int requestCode)
		{
			foreach (var a in Phone.Activities.Where(a => a.resultTo == this && a.requestCode == requestCode)) a.Finish();
		}

		/// <summary>No permission dialog here: every asked permission is granted, and the answer comes back as on a phone.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			Phone.Ui.Enqueue(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
		}

		/// <summary>
		/// Both calls are empty here. On Android they let the activity show over the lock screen
		/// and turn the screen on when it starts.
		/// </summary>
		public void SetShowWhenLocked(bool showWhenLocked) { }
		public void SetTurnScreenOn(bool turnScreenOn) { }

		// lifecycle steps, called by the launcher on the UI thread
		internal void DoCreate() { Lifecycle(c => c.OnActivityCreated(this, null)); OnCreate(null); }
		internal void DoStart(bool restart)
		{
			if (started || IsFinishing) return;
			if (restart) OnRestart();
			started = true; OnStart(); Lifecycle(c => c.OnActivityStarted(this));
		}
		internal void DoResume()
		{
			if (resumed || IsFinishing) return;
			resumed = true; OnResume(); OnPostResume(); Lifecycle(c => c.OnActivityResumed(this));
		}
		internal void DoPause() { if (!resumed) return; resumed = false; OnPause(); Lifecycle(c => c.OnActivityPaused(this)); }
		internal void DoStop() { if (!started) return; started = false; OnStop(); Lifecycle(c => c.OnActivityStopped(this)); }
		internal void DoDestroy() { if (destroyed) return; destroyed = true; IsFinishing = true; OnDestroy(); Lifecycle(c => c.OnActivityDestroyed(this)); }
		internal void DoNewIntent(Intent intent) => OnNewIntent(intent);
		internal void DoResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
		internal (Result, Intent) TakeResult() => (resultCode, resultData);

		static void Lifecycle(Action<Application.IActivityLifecycleCallbacks> call)
		{
			var app = Phone.Application;
			if (app == null) return;
			foreach (var c in app.LifecycleCallbacks.ToList()) call(c);
		}
	}

	/// <summary>Starts and ends activities as Android's activity manager does, on the UI thread.</summary>
	public static class Launcher
	{
		static IEnumerable<Type> AppTypes(Type baseType) =>
			Phone.App == null ? Enumerable.Empty<Type>() : Phone.App.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract);

		/// <summary>The app activity an intent goes to: its class, or the one whose [IntentFilter] matches.</summary>
		public static Type Resolve(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser) intent = (Intent)intent.GetParcelableExtra(Intent.ExtraIntent);
			if (intent.ComponentType != null) return intent.ComponentType;
			return Matching(typeof(Activity), intent).FirstOrDefault();
		}

		/// <summary>The app's classes of a kind (activities, services, receivers) whose [IntentFilter] takes the intent.</summary>
		public static IEnumerable<Type> Matching(Type baseType, Intent intent) =>
			AppTypes(baseType).Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));

		/// <summary>A broadcast from the system: each receiver of the app whose [IntentFilter] takes it gets it, on the UI thread.
		/// Returns the receivers' classes.</summary>
		public static List<Type> Broadcast(Intent intent)
		{
			var receivers = Matching(typeof(BroadcastReceiver), intent).ToList();
			foreach (var type in receivers) Phone.Ui.Enqueue(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application.Context, intent));
			return receivers;
		}

		internal static void Start(Context from, Intent intent, int requestCode)
		{
			var type = Resolve(intent);
			// When no app class takes the intent, nothing starts here. A web address goes to
			// Phone.BrowserUrls and anything else to Phone.OtherIntents, and a caller asking for a
			// result is only paused. Android would instead hand the intent to another app's
			// activity or throw ActivityNotFoundException.
			if (type == null)
			{
				var data = intent.Data;
				if (intent.Action == Intent.ActionView && data != null && (data.Scheme == "http" || data.Scheme == "https"))
					Phone.Record(Phone.BrowserUrls, data.ToString());
				else
					Phone.Record(Phone.OtherIntents, intent);
				if (requestCode >= 0 && from is Activity caller)
				{
					Phone.WaitingForResult = (caller, requestCode, intent);
					Phone.Ui.Enqueue(caller.DoPause);
				}
				return;
			}
			Phone.Ui.Enqueue(() => Launch(from as Activity, type, intent, requestCode));
		}

		static void Launch(Activity caller, Type type, Intent intent, int requestCode)
		{
			var attr = type.GetCustomAttribute<ActivityAttribute>();
			var top = Phone.CurrentActivity;
			if ((intent.Flags & ActivityFlags.ClearTop) != 0)
			{
				var existing = Phone.Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				if (existing != null)
				{
					foreach (var above in Phone.Activities.SkipWhile(a => a != existing).Skip(1)) Destroy(above);
					if (attr?.LaunchMode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0)
					{
						existing.DoNewIntent(intent); existing.DoStart(true); existing.DoResume();
						return;
					}
					Destroy(existing);
					top = Phone.CurrentActivity;
				}
			}
			if (top != null && top.GetType() == type && (attr?.LaunchMode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0))
			{
				top.DoPause(); top.DoNewIntent(intent); top.DoResume();
				return;
			}
			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			if (requestCode >= 0) { activity.resultTo = caller; activity.requestCode = requestCode; }
			top?.DoPause();
			lock (Phone.Stack) Phone.Stack.Add(activity);
			activity.DoCreate();
			activity.DoStart(false);
			activity.DoResume();
			if (top != null && !top.destroyed)
			{
				if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(top);
				else if (activity.resumed) top.DoStop();
			}
		}

		internal static void Destroy(Activity activity)
		{
			if (activity.destroyed) return;
			bool wasTop = Phone.Activities.LastOrDefault(a => !a.destroyed) == activity;
			activity.DoPause();
			lock (Phone.Stack) Phone.Stack.Remove(activity);
			var next = Phone.Activities.LastOrDefault();
			if (activity.resultTo != null && !activity.resultTo.destroyed)
			{
				var (code, data) = activity.TakeResult();
				activity.resultTo.DoResult(activity.requestCode, code, data);
			}
			if (wasTop && next != null && !next.IsFinishing) { next.DoStart(true); next.DoResume(); }
			activity.DoStop();
			activity.DoDestroy();
			foreach (var d in Phone.Dialogs.ToList().Where(d => d.Context == activity)) d.Dismiss();
		}

		/// <summary>The back key: pressed and let go on the top activity.</summary>
		public static void Back() => Phone.Ui.Invoke(() =>
		{
			var top = Phone.CurrentActivity;
			top?.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			top?.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
		});

		/// <summary>Creates the app's [Application] class (or a plain one) and calls OnCreate.</summary>
		public static Application StartApplication()
		{
			Application app = null;
			Phone.Ui.Invoke(() =>
			{
				var type = AppTypes(typeof(Application)).FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
				app = type == null ? new Application()
					: (Application)(type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null)
						?.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }) ?? Activator.CreateInstance(type, true));
				Phone.Application = app;
				app.OnCreate();
			});
			return app;
		}

		/// <summary>Starts the [Activity(MainLauncher = true)] class.</summary>
		public static void StartMain()
		{
			var main = AppTypes(typeof(Activity)).First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			var intent = new Intent(Application.Context, main).SetAction(Intent.ActionMain);
			Start(Application.Context, intent, -1);
		}
	}

	public class Application : ContextWrapper
	{
		static Application fallback;
		internal readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

		public Application() { }
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public static Context Context => Phone.Application ?? (fallback ??= new Application());

		public virtual void OnCreate() { }
		public virtual void OnTerminate() { }
		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Add(callback);
		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Remove(callback);

		public interface IActivityLifecycleCallbacks : IJavaObject
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }
	[Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public abstract class Service : ContextWrapper
	{
		public Service() { }
		protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		int foregroundId;
		public Notification ForegroundNotification { get; private set; }
		public virtual void OnCreate() { }
		[return: GeneratedEnum]
		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
		/// <summary>The service's notification is shown among the phone's notifications while it runs in the foreground.</summary>
		public void StartForeground(int id, Notification notification)
		{
			ForegroundNotification = notification;
			foregroundId = id;
			NotificationManager.Instance.Notify(id, notification);
		}
		public void StartForeground(int id, Notification notification, [GeneratedEnum] ForegroundService foregroundServiceType) => StartForeground(id, notification);
		public void StopForeground(bool removeNotification)
		{
			if (!removeNotification || ForegroundNotification == null) return;
			ForegroundNotification = null;
			NotificationManager.Instance.Cancel(foregroundId);
		}
		public void StopSelf() => StopService(new Intent(this, GetType()));
		public override string ToString() => GetType().Name + (ForegroundNotification != null ? " (foreground: " + ForegroundNotification + ")" : "");
	}

	public class Dialog : Java.Lang.Object
	{
		protected Dialog() { }
		public Dialog(Context context) { Context = context; }
		public Context Context { get; protected set; }
		public string Title { get; protected set; }
		public string Message { get; protected set; }
		public bool IsShowing { get; private set; }
		protected readonly List<(string Text, Action<string> Answer)> buttons = new List<(string, Action<string>)>();
		public IEnumerable<string> Buttons => buttons.Select(b => b.Text);

		public virtual void Show()
		{
			if (IsShowing) return;
			IsShowing = true;
			Phone.Record(Phone.Dialogs, this);
		}

		/// <summary>A shown dialog that goes away (a button, Cancel or Dismiss) raises DismissEvent.</summary>
		public virtual void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			lock (Phone.Dialogs) Phone.Dialogs.Remove(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler DismissEvent;

		public void Cancel() => Dismiss();
		public void SetTitle(string title) => Title = title;

		/// <summary>Presses a button by its text (the device's "dialog" command); input is the typed value a dialog may take (e.g. "14:30").</summary>
		public bool Answer(string buttonText, string input = null)
		{
			var b = buttons.FirstOrDefault(x => string.Equals(x.Text, buttonText, StringComparison.OrdinalIgnoreCase));
			if (b.Text == null) return false;
			Dismiss();
			b.Answer?.Invoke(input);
			return true;
		}

		public override string ToString() => $"[{Title}] {Message} {string.Join(" ", Buttons.Select(t => "<" + t + ">"))}".Replace("[] ", "");
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public class AlertDialog : Dialog
	{
		protected AlertDialog(Context context) : base(context) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;
			public Builder(Context context) { dialog = new AlertDialog(context); }
			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			/// <summary>
			/// The cancelable flag is ignored here, unlike Android, where it decides whether back
			/// or an outside touch closes the dialog.
			/// </summary>
			public Builder SetCancelable(bool cancelable) => this;
			Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.buttons.Add((text, _ => handler?.Invoke(dialog, new DialogClickEventArgs(which))));
				return this;
			}
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);
			/// <summary>
			/// Every Create and Show call returns the same dialog instance, so buttons added
			/// afterwards still change it. On Android each create builds a new AlertDialog from the
			/// builder's settings.
			/// </summary>
			public AlertDialog Create() => dialog;
			public AlertDialog Show() { dialog.Show(); return dialog; }
		}
	}

	public class TimePickerDialog : AlertDialog
	{
		/// <summary>
		/// is24HourView is ignored here. Android uses it to choose between a 24-hour picker and an
		/// AM/PM picker.
		/// </summary>
		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			Message = $"{hourOfDay:00}:{minute:00}";
			buttons.Add(("OK", input =>
			{
				var t = input == null ? new TimeSpan(hourOfDay, minute, 0) : TimeSpan.Parse(input);
				callBack?.Invoke(this, new TimeSetEventArgs(t.Hours, t.Minutes));
			}));
			buttons.Add(("Cancel", null));
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
	public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

	public class Notification : Java.Lang.Object
	{
		public string Title, Text, ChannelId;
		public int SmallIcon, Color;
		public bool Ongoing, AutoCancel;
		public PendingIntent ContentIntent;
		public override string ToString() => Title + ": " + Text;

		public class Style : Java.Lang.Object { internal string Big; }
		public class BigTextStyle : Style
		{
			public BigTextStyle BigText(string text) { Big = text; return this; }
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			/// <summary>
			/// The large icon is dropped here, whereas Android shows it in the notification.
			/// </summary>
			public Builder SetLargeIcon(Graphics.Bitmap icon) => this;
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			/// <summary>
			/// A big-text style replaces the content text here. Android keeps the content text for
			/// the collapsed notification and shows the big text only when it is expanded.
			/// </summary>
			public Builder SetStyle(Style style) { if (style?.Big != null) n.Text = style.Big; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			/// <summary>
			/// Visibility and the timeout are ignored here. On Android they set what the lock
			/// screen reveals and cancel the notification after the given milliseconds.
			/// </summary>
			public Builder SetVisibility(NotificationVisibility visibility) => this;
			public Builder SetTimeoutAfter(long durationMs) => this;
			public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
			public Builder SetColor(int argb) { n.Color = argb; return this; }
			public Notification Build() => n;
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public string Description { get; set; }
		public NotificationImportance Importance { get; set; }
		/// <summary>
		/// Empty here, unlike Android, where these turn the channel's light and vibration on or
		/// off.
		/// </summary>
		public void EnableLights(bool lights) { }
		public void EnableVibration(bool vibration) { }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		readonly List<NotificationChannel> channels = new List<NotificationChannel>();
		public IList<NotificationChannel> NotificationChannels => channels.ToList();
		public NotificationChannel GetNotificationChannel(string channelId) => channels.FirstOrDefault(c => c.Id == channelId);
		/// <summary>
		/// Creating a channel whose id already exists changes nothing here. Android updates the
		/// existing channel's name and description.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) { if (GetNotificationChannel(channel.Id) == null) channels.Add(channel); }
		public void DeleteNotificationChannel(string channelId) => channels.RemoveAll(c => c.Id == channelId);
		/// <summary>
		/// Always true here. On Android the user can turn off the app's notifications, and then
		/// this returns false.
		/// </summary>
		public bool AreNotificationsEnabled() => true;

		public void Notify(int id, Notification notification)
		{
			lock (Phone.Notifications)
			{
				Phone.Notifications.RemoveAll(n => n.Id == id);
				Phone.Notifications.Add(new ShownNotification { Id = id, Title = notification.Title, Text = notification.Text, Notification = notification });
			}
		}

		public void Cancel(int id) { lock (Phone.Notifications) Phone.Notifications.RemoveAll(n => n.Id == id); }
	}

	[Flags] public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

	public class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		public Context Context { get; private set; }
		public bool IsBroadcast { get; private set; }
		/// <summary>
		/// requestCode and flags are ignored, so every call gives a new PendingIntent. Android uses
		/// them to find, update or cancel an existing one.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { Context = context, Intent = intent };
		/// <summary>
		/// Send never delivers a broadcast PendingIntent here, while Android would broadcast its
		/// intent to the matching receivers.
		/// </summary>
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { Context = context, Intent = intent, IsBroadcast = true };
		/// <summary>What tapping a notification does.</summary>
		public void Send() { if (!IsBroadcast) Context.StartActivity(Intent); }
	}

	public class KeyguardManager : Java.Lang.Object
	{
		/// <summary>
		/// Empty here, so the callback is never called. On Android this asks the system to dismiss
		/// the lock screen and reports the outcome through the callback.
		/// </summary>
		public void RequestDismissKeyguard(Activity activity, KeyguardDismissCallback callback) { }
		public class KeyguardDismissCallback : Java.Lang.Object { }
	}
}
