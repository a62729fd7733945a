// Stands in for Firebase Cloud Messaging on Android (Xamarin.Firebase.Messaging): the device's push
// token, and the messaging service that gets each push. A push comes as the MESSAGING_EVENT
// intent that starts the service, its data in the intent's extras (FirebaseMessaging.Deliver).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public class FirebaseMessaging : Java.Lang.Object
	{
		string token;

		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

		/// <summary>This install's token, made on first use and kept until deleted.</summary>
		public Android.Gms.Tasks.Task GetToken()
		{
			lock (this)
			{
				token = token ?? Guid.NewGuid().ToString("N");
				return new Android.Gms.Tasks.Task(new Token(token));
			}
		}

		public Android.Gms.Tasks.Task DeleteToken()
		{
			lock (this)
			{
				token = null;
			}
			return new Android.Gms.Tasks.Task(null);
		}

		/// <summary>A push for this app arrives: as the phone's Firebase client does, it starts the app's messaging service
		/// (the one whose intent filter takes MESSAGING_EVENT) with the push's data as the intent's extras.</summary>
		public static void Deliver(IDictionary<string, string> data)
		{
			var intent = new Intent(FirebaseMessagingService.MessagingEvent);
			intent.SetClass(Application.Context, Launcher.Matching(typeof(FirebaseMessagingService), intent).Single());
			foreach (var entry in data)
			{
				intent.PutExtra(entry.Key, entry.Value);
			}
			Application.Context.StartService(intent);
		}

		class Token : Java.Lang.Object
		{
			readonly string value;

			public Token(string value)
			{
				this.value = value;
			}

			public override string ToString() => value;
		}
	}

	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(Bundle bundle)
		{
			foreach (var key in bundle.KeySet())
			{
				Data[key] = bundle.GetString(key);
			}
		}

		public System.Collections.Generic.IDictionary<string, string> Data { get; } = new System.Collections.Generic.Dictionary<string, string>();
	}

	public class FirebaseMessagingService : Service
	{
		public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

		public virtual void OnNewToken(string p0)
		{
		}

		public virtual void OnMessageReceived(RemoteMessage message)
		{
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			if (intent?.Action == MessagingEvent)
			{
				OnMessageReceived(new RemoteMessage(intent.Extras ?? new Bundle()));
			}
			return StartCommandResult.NotSticky;
		}

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}
	}
}
