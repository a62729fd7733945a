/*
 * Sends text messages through the Android SmsManager and builds the alarm message body. The
 * constructor registers two broadcast receivers, one for the "sent" action and one for the
 * "delivered" action. Each receiver records whether its broadcast reported success. SendSmsAsync
 * resets both flags, hands the message to SmsManager with pending intents carrying those actions,
 * then polls the delivered flag until it is set, the timeout passes or the caller cancels. Message
 * builds the semicolon-separated body with a short hash, and Dispose unregisters both receivers.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Telephony;
using ZalteLin.Model;
using ZalteLin.Model.Interfaces;
using Xamarin.Essentials;
using Alarm = ZalteLin.Model.Alarm;

namespace ZalteLin.Droid
{
    public class LocalSMSSender : ILocalSMSSender, IDisposable
    {
        /// <summary>
        /// The same action strings are used for the pending intents and for the receivers' filters
        /// and checks, so a mismatch would leave the flags false.
        /// </summary>
        public static readonly string SMS_SENT = "SMS_SENT";
        public static readonly string SMS_DELIVERED = "SMS_DELIVERED";
        private SmsBroadcastReceiver _smsSentReceiver;
        private SmsBroadcastReceiver _smsDeliveredReceiver;
        readonly Context context;

        public LocalSMSSender(Context ctxt)
        {
            context = ctxt;
            // A registration failure is logged and swallowed, so construction still succeeds.
            try
            {
                _smsSentReceiver = new SmsBroadcastReceiver(SMS_SENT);
                context.RegisterReceiver(_smsSentReceiver, new IntentFilter(SMS_SENT));
            }
            catch (Exception)
            {
                Common.Logger.D("SMS", "PendingIntent SmsSent was already registered!");
            }

            try
            {
                _smsDeliveredReceiver = new SmsBroadcastReceiver(SMS_DELIVERED);
                context.RegisterReceiver(_smsDeliveredReceiver, new IntentFilter(SMS_DELIVERED));
            }
            catch (Exception)
            {
                Common.Logger.D("SMS", "PendingIntent SmsDelivered was already registered");
            }
        }

        public class SmsBroadcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Stays false until a broadcast with the matching action arrives carrying Result.Ok.
            /// </summary>
            public bool result { get; private set; } = false;

            /// <summary>
            /// The flags belong to the sender, not to one message, so each send must reset them
            /// before it starts.
            /// </summary>
            public void Init()
            {
                result = false;
            }

            string _action = string.Empty;
            public SmsBroadcastReceiver(string actionfilter)
            {
                _action = actionfilter;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // A broadcast with the matching action sets the flag to whether it reports success.
                if (intent.Action == _action)
                {
                    // ResultCode is the code the SMS system set for this broadcast. Any error code
                    // stores false.
                    result = ResultCode == Result.Ok;
                    Common.Logger.D("SMS", "Event:" + _action);
                }
            }
        }

        /// <summary>
        /// Returns once the delivered flag is set, reading the sent flag as it stands at that
        /// moment; the sent flag is not waited on. A timeout raises TimeoutException and caller
        /// cancellation raises OperationCanceledException. For example, with a 30-second timeout
        /// and a delivery report after 5 seconds, the next one-second check ends the loop and
        /// returns sent and delivered as true.
        /// </summary>
        public async Task<smsResult> SendSmsAsync(string recipient, string messageText, TimeSpan timeoutParam, CancellationToken cancelationToken)
        {
            SmsManager smsManager = SmsManager.Default;
            Intent sentIntent = new Intent(SMS_SENT);
            // Request code 0 with UpdateCurrent reuses the same PendingIntent on every call and
            // only refreshes its data.
            PendingIntent sentPI = PendingIntent.GetBroadcast(context, 0, sentIntent, PendingIntentFlags.UpdateCurrent);
            _smsSentReceiver.Init();

            Intent deliveredIntent = new Intent(SMS_DELIVERED);
            PendingIntent deliveredPI = PendingIntent.GetBroadcast(context, 0, deliveredIntent, PendingIntentFlags.UpdateCurrent);
            _smsDeliveredReceiver.Init();

            Common.Logger.D("LOCALSMSSENDER", "Send message:" + recipient);
            smsManager.SendTextMessage(recipient, null, messageText, sentPI, deliveredPI);

            // The timeout starts counting only after SendTextMessage has returned.
            CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(timeoutParam);

            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, cancelationToken);

            try
            {
                while (!_smsDeliveredReceiver.result && !linkedTokenSource.IsCancellationRequested)
                {
                    // Passing the linked token makes a cancellation end the wait at once instead
                    // of after the full second.
                    await Task.Delay(TimeSpan.FromSeconds(1), linkedTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // The timeout is checked first, so if it and the caller's token both fired, a
                // TimeoutException is raised.
                if (timeoutTokenSource.IsCancellationRequested)
                {
                    Common.Logger.D("LOCALSMSSENDER", "Timeout exception");
                    throw new TimeoutException();
                }

                if (cancelationToken.IsCancellationRequested)
                {
                    Common.Logger.D("LOCALSMSSENDER", "Operation canceled exception");
                    throw new OperationCanceledException();
                }
            }
            finally
            {
                linkedTokenSource.Dispose();
                timeoutTokenSource.Dispose();
            }

            Common.Logger.D("LOCALSMSSENDER", $"Message send: {_smsSentReceiver.result} - Message delivered: {_smsDeliveredReceiver.result}");

            return new smsResult
            {
                IsMessageSent = _smsSentReceiver.result,
                IsMessageDelivered = _smsDeliveredReceiver.result
            };
        }

        /// <summary>
        /// Builds a body such as "U:&lt;user&gt;;H:&lt;10
        /// hex&gt;;A:E;S:A;L:&lt;lat&gt;,&lt;lng&gt;,&lt;acc&gt;;B:&lt;battery&gt;;V:2;I:&lt;id&gt;;T:&lt;unix
        /// seconds&gt;;". Type or state values outside the listed cases leave their field empty,
        /// and a missing location gives "L:,,;".
        /// </summary>
        public string Message(string userId, string deviceToken, OutgoingAlarm alarm)
        {
            int alarmVersion = 2;
            var at = "";
            switch (alarm.Type)
            {
                case Alarm.AlarmType.Emergency:
                    at = "E";
                    break;
                case Alarm.AlarmType.Alert:
                    at = "A";
                    break;
                case Alarm.AlarmType.Message:
                    at = "M";
                    break;

            }

            var state = "";
            switch (alarm.State)
            {
                case Alarm.AlarmState.Raised:
                    state = "A";
                    break;
                case Alarm.AlarmState.Escalated:
                    state = "E";
                    break;
                case Alarm.AlarmState.Resolved:
                    state = "R";
                    break;

            }

            string lat = null;
            string lng = null;
            string acc = null;

            if (alarm.Location != null)
            {
                // Coordinates are rounded to 6 decimals. The comma is replaced because ToString
                // uses the current culture, which may write the decimal separator as a comma.
                lat = Math.Round(alarm.Location.Value.Coordinates.Latitude, 6).ToString().Replace(",", ".");
                lng = Math.Round(alarm.Location.Value.Coordinates.Longitude, 6).ToString().Replace(",", ".");
                acc = Math.Round(alarm.Location.Value.Accuracy.Value, 1).ToString().Replace(",", ".");
            }


            string time;
            // The time is the resolution time if there is one, otherwise the escalation time,
            // otherwise the creation time.
            if (alarm.ClientResolvedOn != null)
            {
                time = alarm.ClientResolvedOn.Value.ToUnixTimeSeconds().ToString();
            }
            else if (alarm.ClientAlarmToEmergencyOn != null)
            {
                time = alarm.ClientAlarmToEmergencyOn.Value.ToUnixTimeSeconds().ToString();
            }
            else
            {
                time = alarm.ClientAlarmCreatedOn.ToUnixTimeSeconds().ToString();
            }

            // The identifier's text is lowercased and stripped of hyphens. It is hashed together
            // with the device token, and only the first 10 hex characters of the hash are sent.
            string uaiShort = alarm.UniqueAlarmIdentifier.ToString().ToLowerInvariant().Replace("-", "");
            string checksum = ComputeSha256Hash(deviceToken + uaiShort).Substring(0, 10);

            // ChargeLevel is a fraction, so 0.5 becomes 50.
            var batteryLevel = (Battery.ChargeLevel * 100);

            var msgBody = $"U:{userId};" +
                          $"H:{checksum};" +
                          $"A:{at};" +
                          $"S:{state};" +
                          $"L:{lat},{lng},{acc};" +
                          $"B:{batteryLevel};" +
                          $"V:{alarmVersion};" +
                          $"I:{uaiShort};" +
                          $"T:{time};";

            return msgBody;
        }
        /// <summary>
        /// Returns the hash as 64 lowercase hex characters, two for each byte.
        /// </summary>
        private string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        public void CheckIntent(Intent myIntent)
        {
            Common.Logger.D("SMS", $"intent={myIntent}");
        }

        /// <summary>
        /// Both receivers must be unregistered from the same context they were registered with.
        /// </summary>
        public void Dispose()
        {
            context.UnregisterReceiver(_smsSentReceiver);
            _smsSentReceiver.Dispose();
            context.UnregisterReceiver(_smsDeliveredReceiver);
            _smsDeliveredReceiver.Dispose();
        }
    }
}
