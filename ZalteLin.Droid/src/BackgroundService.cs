/*
 * Runs a foreground service that follows the user's sign-in state. OnStartCommand builds an
 * ongoing notification that opens the splash screen, recreates its notification channel on Android
 * O and later, and enters the foreground. It then injects dependencies on a pool thread and, once
 * per process, subscribes to UserSession sign-in events. Each event calls the static StartService
 * or StopService, which share the serviceStarted flag with OnStartCommand, so an intent is only
 * sent when the flag says the service is in the other state.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using ZalteLin.Common;
using ZalteLin.State;
using ZalteLin.Utility;

namespace ZalteLin.Droid
{
	[Service(Exported = false, Enabled = true, ForegroundServiceType = ForegroundService.TypeLocation | ForegroundService.TypeMicrophone)]
	public class BackgroundService : Service
	{
		public BackgroundServices BackgroundServices { get; set; }

		/// <summary>
		/// Filled by DI.Inject on the pool thread in OnStartCommand and read right after it.
		/// </summary>
		public UserSession UserSession { get; set; }

		/// <summary>
		/// Id of the foreground notification; Android rejects an id of zero for StartForeground.
		/// </summary>
		private const int BACKGROUND_NOTIFICATION_ID = 1;

		/// <summary>
		/// The one channel kept when old channels are deleted, and the channel the notification
		/// posts to on Android O and later.
		/// </summary>
		public const string CHANNEL_ID = "notification";

		/// <summary>
		/// Static so that repeated OnStartCommand calls subscribe to sign-in events only once per
		/// process; 1 once subscribed, set atomically since those calls run on pool threads.
		/// </summary>
		static int startStopActive;

		/// <summary>
		/// Set by OnStartCommand and StartService, cleared by StopService.
		/// </summary>
		static bool serviceStarted;

		public override void OnCreate()
		{
			base.OnCreate();
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			base.OnStartCommand(intent, flags, startId);
			// Running however it was started (a sticky restart too), so StopService stops it.
			serviceStarted = true;

			var intentMainActivity = new Intent(this, typeof(Code.Activitys.SplashScreenActivivty));

			PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intentMainActivity, 0);

			Notification.Builder notificationBuilder = Build.VERSION.SdkInt >= BuildVersionCodes.O
														? new Notification.Builder(this, CHANNEL_ID)
														: new Notification.Builder(this);

			notificationBuilder.SetSmallIcon(Resource.Drawable.ic_notification_white)
					.SetLargeIcon(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.notificationlogo_final))
					.SetContentTitle(PlatformStrings.android_notification_title)
					.SetContentText(PlatformStrings.android_notification_text)
					.SetStyle(new Notification.BigTextStyle().BigText(PlatformStrings.android_notification_text))
					.SetContentIntent(pendingIntent)
					.SetOngoing(true);

			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				NotificationChannel channel = new NotificationChannel(CHANNEL_ID, PlatformStrings.android_notification_channel_alarm_alert_name, NotificationImportance.High)
				{
					Description = PlatformStrings.android_notification_channel_alarm_alert_description
				};
				channel.EnableLights(true);
				channel.EnableVibration(true);
				channel.Importance = NotificationImportance.High;

				
				NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);
				
				// Remove old notification channel with old description but handle race conditions when notification already removed
				try
				{
					var notificationChannels = manager.NotificationChannels;
					
					var oldChannel = notificationChannels.Where(existingChannel => existingChannel.Id.Equals(CHANNEL_ID)).FirstOrDefault();
					if (oldChannel != null)
					{
						// Dropping the current channel from the fetched list keeps it out of the
						// delete loop below, so only the other channels are deleted.
						notificationChannels.Remove(oldChannel);
					}

					// Removes the foreground notification before channels are deleted; a
					// SecurityException is reported and channel creation still goes ahead.
					StopForeground(true);
					foreach (var notificationChannel in notificationChannels)
					{
						manager.DeleteNotificationChannel(notificationChannel.Id);
					}
				}
				catch (Java.Lang.SecurityException e)
				{
					Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
				}
				
				manager.CreateNotificationChannel(channel);
				notificationBuilder.SetChannelId(CHANNEL_ID);
			}

			var notification = notificationBuilder.Build();

			// On Android O and later this must come soon after StartForegroundService, so it runs
			// before the slower injection work.
			StartForeground(notification);

			Task.Run(() =>
			{
				DI.Inject(this);
				StartStopService(UserSession);
			});

			Logger.D("BACKGROUNDSERVICE", "Started");
			// Sticky asks Android to recreate the service after killing it, which runs
			// OnStartCommand again.
			return StartCommandResult.Sticky;
		}

		public override IBinder OnBind(Intent intent)
		{
			// Binding is unsupported; the service is only started and stopped.
			return null;
		}

		private void StartForeground(Notification notification)
		{
			// The overload taking foreground service types exists from Android Q; the types match
			// those in the Service attribute.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
			{
				StartForeground(BACKGROUND_NOTIFICATION_ID, notification, ForegroundService.TypeLocation | ForegroundService.TypeMicrophone);
			}
			else
			{
				StartForeground(BACKGROUND_NOTIFICATION_ID, notification);
			}
		}

		private static void StartStopService(UserSession userSession)
		{
			// Exchange returns the old value, so only the first caller sees 0 and subscribes;
			// later calls return at once.
			if (Interlocked.Exchange(ref startStopActive, 1) == 0)
			{
				userSession.IsSignedInEvents()
					.Subscribe(serviceShouldBeActive =>
					{
						if (serviceShouldBeActive)
						{
							StartService();
						}
						else
						{
							StopService();
						}
					});
			}
		}

		public static void StartService()
		{
			if (!serviceStarted)
			{
				var intentService = new Intent(Application.Context, typeof(BackgroundService));

				// Below O a plain start is used; from O the foreground start obliges
				// OnStartCommand to call StartForeground.
				if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				{
					Logger.D("BACKGROUNDSERVICE", "StartService");
					Application.Context.StartService(intentService);
				}
				else
				{
					Logger.D("BACKGROUNDSERVICE", "StartForegroundService");
					Application.Context.StartForegroundService(intentService);
				}
			}

			serviceStarted = true;
		}

		public static void StopService()
		{
			// The stop intent goes out only when the flag is set; the flag always ends false, so a
			// repeated sign-out event does nothing.
			if (serviceStarted)
			{
				var intentService = new Intent(Application.Context, typeof(BackgroundService));
				Application.Context.StopService(intentService);
				Logger.D("BACKGROUNDSERVICE", "StopService");
			}

			serviceStarted = false;
		}
	}
}
