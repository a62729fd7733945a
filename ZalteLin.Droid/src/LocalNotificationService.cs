/*
 * Posts local notifications that reopen MainActivity, and turns the notification id carried back
 * in the launching intent into a NotificationClicked event. Intents passed to CheckIntent are
 * checked for that id on the main thread. Clicks are replayed to subscribers that join within five
 * seconds. The service also deletes the Firebase messaging token on request.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using ZalteLin.Common;
using Xamarin.Forms;

namespace ZalteLin.Droid
{
    public class LocalNotificationService : ILocalNotificationService
    {
        readonly Context context;
        /// <summary>
        /// Keeps clicks for five seconds, so a subscriber attaching shortly after the intent was
        /// handled still receives the event.
        /// </summary>
        readonly ReplaySubject< NotificationClickedEvent > notificationClickedSubject = new ReplaySubject< NotificationClickedEvent >( TimeSpan.FromSeconds( 5 ) );

        public LocalNotificationService( Context context )
        {
            this.context = context;
        }

        public IObservable< NotificationClickedEvent > NotificationClicked => this.notificationClickedSubject.AsObservable();

        public void ShowNotification( long id, string title, string text )
        {
            var intent = new Intent( this.context, typeof( MainActivity ) );
            intent.PutExtra( "notification_id", id );

            // The id doubles as the request code and, below, as the notification id, and both are
            // truncated to int. OneShot lets the pending intent be used once.
            var pendingIntent = PendingIntent.GetActivity( this.context, (int)id, intent, PendingIntentFlags.OneShot );

            var builder = Build.VERSION.SdkInt >= BuildVersionCodes.O
                                   ? new Notification.Builder( context, "notification" )
                                   : new Notification.Builder( this.context );

            builder.SetContentTitle( title )
                   .SetContentText( text )
                   .SetContentIntent( pendingIntent )
                   .SetStyle( new Notification.BigTextStyle().BigText( text ) )
                   .SetAutoCancel( true )
                   .SetSmallIcon( Resource.Drawable.notification_icon )
                   .SetLargeIcon( BitmapFactory.DecodeResource( this.context.Resources, FormsApp.CurrentCustomization.IconResourceID ) )
                   .SetVisibility( NotificationVisibility.Public );

            // From Android 8 (API 26), the "notification" channel is used and the notification is
            // removed after 120 minutes (7,200,000 ms).
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetTimeoutAfter((long)TimeSpan.FromMinutes(120).TotalMilliseconds).SetChannelId("notification");
            }

            var notificationManager = NotificationManagerCompat.From(this.context);
            notificationManager.Notify((int)id, builder.Build());
        }

        public void CheckIntent(Intent intent, bool manualTapped)
        {
            Device.BeginInvokeOnMainThread(() => CheckIntentSync(intent, manualTapped));
        }

        private void CheckIntentSync(Intent intent, bool manualTapped)
        {
            // A value of -1 marks an intent without the extra, so a notification shown with id -1
            // produces no event.
            var id = intent.GetLongExtra("notification_id", -1);
            if (id != -1)
            {
                this.notificationClickedSubject.OnNext(new NotificationClickedEvent() { AlertId = id, manualTapped = manualTapped });
            }
        }

        public void ResetFirebase()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                // Runs in the background and is not awaited, so callers return before the token
                // deletion completes.
                await TaskEx.ToAwaitableTask(Firebase.Messaging.FirebaseMessaging.Instance.DeleteToken());
            });
        }
    }
}
