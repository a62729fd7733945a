/*
 * Receives Firebase Cloud Messaging pushes and registration tokens on Android and hands them to
 * the shared Messages and PushToken services. Tokens pass through UpdateToken, which adds an
 * "android:" prefix, whether Firebase pushes them through OnNewToken or GetTokenManual fetches
 * them on demand. Incoming messages are acted on only when their data carries a "json" entry.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Firebase.Messaging;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using ZalteLin.Common;
using Xamarin.Essentials;

namespace ZalteLin.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseMessageService : FirebaseMessagingService
    {
        // Guards GetTokenManual so that a second call returns at once while a fetch is still in
        // progress.
        private static bool getTokenProcessRunning = false;

        public override void OnNewToken(string p0)
        {
            UpdateToken(p0 ?? string.Empty);

            base.OnNewToken(p0);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // Messages without a "json" data key are ignored. The value is parsed as a JSON object
            // and passed on with the alert, badge, sound and buzz options.
            if (message.Data.ContainsKey("json"))
            {
                var json = JObject.Parse(message.Data["json"]);
                Logger.D("SERVER", $"(push) Received: {json}");

                const Messages.NotificationPresentationOptions flags = Messages.NotificationPresentationOptions.Alert | Messages.NotificationPresentationOptions.Badge | Messages.NotificationPresentationOptions.Sound | Messages.NotificationPresentationOptions.Buzz;
                DI.Get<Messages>().OnMessageReceived(json, flags);
            }
        }

        public static void GetTokenManual()
        {
            if (getTokenProcessRunning)
            {
                return;
            }

            getTokenProcessRunning = true;

            Task.Run(async () =>
            {
                try
                {
                    UpdateToken(await GetToken());

                    string EventName = "GetTokenManual";
                    Analytics.TrackEvent(EventName);
                    Logger.D("FIREBASE", $"{EventName}");
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
                finally
                {
                    // The flag is cleared in finally, so a failed fetch (reported to AppCenter
                    // Crashes) does not block later attempts.
                    getTokenProcessRunning = false;
                }
            });
        }

        private static async Task<string> GetToken()
        {
            var tokenObject = await TaskEx.ToAwaitableTask(FirebaseMessaging.Instance.GetToken());
            return $"{tokenObject}";
        }

        private static void UpdateToken(string firebaseToken)
        {
            var pushToken = DI.Get<PushToken>();
            // Only up to the first four characters are logged. For example, "abcdef" prints
            // "abcd......." and the value handed on becomes "android:abcdef".
            Logger.D("FIREBASE", $"New token received: {firebaseToken.Substring(0, firebaseToken.Length > 4 ? 4 : firebaseToken.Length)}.......");
            pushToken.OnToken($"android:{firebaseToken}");
        }
    }
}
