/*
 * Shared flags, fixed strings and small contracts used across the app. Static holders keep values
 * that other code sets, such as the install flag and the notification icon id. The interfaces
 * declare notification and update-interval services whose implementations are not in this file.
 */
using System;
using System.Reactive.Subjects;

namespace ZalteLin.Common
{
    public static class API
    {
        public static bool isAppInstalledFromPlayOrAppStore { get; set; }
    }

    public static class PlatformStrings
    {
        /// <summary>
        /// These strings are the title and text of Android's background notification and the name
        /// and description of the alarm channel.
        /// </summary>
        public static string android_notification_title => "FenveRa";
        public static string android_notification_text => "FenveRa is running in the background.";
        public static string android_notification_channel_alarm_alert_name => "Alarms";
        public static string android_notification_channel_alarm_alert_description => "Alarm alerts and the running app";
    }

    /// <summary>
    /// Tells whether a user is signed in; nothing signs in through the Forms part, so no event comes.
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// A plain Subject keeps no last value, so a subscriber sees only values pushed after it
        /// subscribes.
        /// </summary>
        readonly Subject<bool> signedIn = new Subject<bool>();

        public IObservable<bool> IsSignedInEvents()
        {
            return signedIn;
        }
    }

    public class BackgroundServices
    {
    }

    public static class FormsApp
    {
        /// <summary>
        /// There is one shared instance; code elsewhere sets its icon resource id.
        /// </summary>
        public static Customization CurrentCustomization { get; } = new Customization();

        public class Customization
        {
            public int IconResourceID { get; set; }
        }
    }

    public interface ILocalNotificationService
    {
        IObservable<NotificationClickedEvent> NotificationClicked { get; }
        /// <summary>
        /// The id is passed through unchanged; Messages sends -1 when a message has no "id".
        /// </summary>
        void ShowNotification(long id, string title, string text);
        void ResetFirebase();
    }

    public class NotificationClickedEvent
    {
        public long AlertId { get; set; }
        /// <summary>
        /// This lowercase flag is separate from AlertId and marks a tap made by hand.
        /// </summary>
        public bool manualTapped { get; set; }
    }

    public interface IUpdateInterval
    {
        int GetUpdateIntervalRate();
    }
}
