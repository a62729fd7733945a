// Stands in for the Android Support library, AndroidX and Play-services types the app calls (notification builders and
// managers, the async layout inflater, image tint helpers, the Play-services Task).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	public class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder b;
			public Builder(Context context) { b = new Notification.Builder(context); }
			public Builder(Context context, string channelId) { b = new Notification.Builder(context, channelId); }
			public Builder SetSmallIcon(int icon) { b.SetSmallIcon(icon); return this; }
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { b.SetLargeIcon(icon); return this; }
			public Builder SetColor(int argb) { b.SetColor(argb); return this; }
			public Builder SetContentTitle(string title) { b.SetContentTitle(title); return this; }
			public Builder SetContentText(string text) { b.SetContentText(text); return this; }
			public Builder SetContentIntent(PendingIntent intent) { b.SetContentIntent(intent); return this; }
			public Builder SetAutoCancel(bool autoCancel) { b.SetAutoCancel(autoCancel); return this; }
			public Notification Build() => b.Build();
		}
	}
}

namespace Android.Support.V4.View
{
	/// <summary>Inflates on the UI thread's queue (later, not inside the call) and hands the root, not attached, to the listener.</summary>
	public class AsyncLayoutInflater : Java.Lang.Object
	{
		readonly LayoutInflater inflater;
		public AsyncLayoutInflater(Context context) { inflater = new LayoutInflater(context); }

		public void Inflate(int resid, ViewGroup parent, IOnInflateFinishedListener callback) =>
			Phone.Ui.Enqueue(() => callback.OnInflateFinished(inflater.Inflate(resid, parent, false), resid, parent));

		public interface IOnInflateFinishedListener : Android.Runtime.IJavaObject
		{
			void OnInflateFinished(Android.Views.View view, int resid, ViewGroup parent);
		}
	}
}

namespace Android.Support.V4.Widget
{
	public static class ImageViewCompat
	{
		public static void SetImageTintList(ImageView imageView, ColorStateList tintList) => imageView.ImageTintList = tintList;
	}
}

namespace Android.Support.V4.Graphics
{
	public static class DrawableCompat { }
}

namespace Android.Support.V7.App
{
	public static class AppCompatDelegate { }
}

namespace AndroidX.Core.App
{
	public class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
		public void Cancel(int id) => NotificationManager.Instance.Cancel(id);
		/// <summary>
		/// Always true in this stub, unlike AndroidX, which reflects whether the user has blocked
		/// the app's notifications.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
	}
}

namespace AndroidX.Work
{
	public static class WorkManagerStandIn { }
}

namespace Android.Gms.Tasks
{
	/// <summary>A Play-services task: done with a result or an exception.</summary>
	public class Task : Java.Lang.Object
	{
		public Task(Java.Lang.Object result, Exception exception = null) { Result = result; Exception = exception; }
		/// <summary>
		/// Always true in this stub, unlike Play services, where a task can still be pending.
		/// </summary>
		public bool IsComplete => true;
		public bool IsSuccessful => Exception == null;
		public Java.Lang.Object Result { get; }
		public Exception Exception { get; }
	}
}
