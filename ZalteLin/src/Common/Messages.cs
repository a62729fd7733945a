using System;
using Newtonsoft.Json.Linq;

namespace ZalteLin.Common
{
    /// <summary>
    /// Server messages from push: one asked to alert is shown as a notification (its "id", "title" and "text").
    /// </summary>
    public class Messages
    {
        [Flags]
        public enum NotificationPresentationOptions
        {
            Alert = 1,
            Badge = 2,
            Sound = 4,
            Buzz = 8
        }

        readonly ILocalNotificationService notificationService;

        public Messages(ILocalNotificationService notificationService)
        {
            this.notificationService = notificationService;
        }

        public void OnMessageReceived(JObject message, NotificationPresentationOptions options)
        {
            if (options.HasFlag(NotificationPresentationOptions.Alert))
            {
                notificationService.ShowNotification((long?)message["id"] ?? -1, (string)message["title"], (string)message["text"]);
            }
        }
    }
}
