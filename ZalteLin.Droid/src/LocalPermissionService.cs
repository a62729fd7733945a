/*
 * Wraps Android settings screens and permission checks behind ILocalPermissionService. Most Open*
 * methods launch a settings intent through StartActivityAction. That method waits for the activity
 * result, or for the overlay permission to appear, and then for the main activity to resume.
 * Several public Open* methods fall back to the app details screen and then the home settings
 * screen when the first launch throws. Request* methods open a screen and then re-read the real
 * system state. The constructor filters a static list of model-specific setting screens, which the
 * model-specific methods then index by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Work;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Movin.Android;
using ZalteLin.Common;
using ZalteLin.Model;
using Xamarin.Essentials;

namespace ZalteLin.Droid
{
    public class LocalPermissionService : ILocalPermissionService
    {
        /// <summary>
        /// Turns one StartActivityForResult round trip into an awaitable bool. It subscribes to the
        /// main activity's ActivityResult event on construction and unsubscribes on the first
        /// callback it sees, or on Dispose.
        /// </summary>
        private class ActivityResultListener : IDisposable
        {
            public Task<bool> Task => _activityResultListener.Task;

            /// <summary>
            /// Completed at most once: TrySetResult makes later completions from OnActivityResult
            /// or Dispose no-ops.
            /// </summary>
            private TaskCompletionSource<bool> _activityResultListener = new TaskCompletionSource<bool>();

            private int _requestCode;

            public ActivityResultListener(int requestCode)
            {
                _requestCode = requestCode;
                ((MainActivity)AndroidApplication.ActivityContext).ActivityResult += OnActivityResult;
            }

            /// <summary>
            /// The handler unsubscribes on the first result it receives, even one carrying another
            /// request code. Only a non-Ok result with the matching code yields false; every other
            /// callback, including a non-Ok result for a different code, completes the task with
            /// true.
            /// </summary>
            private void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                Logger.D("LOCALPERMISSION", $"OnActivityResult: {_requestCode} - {requestCode}, {resultCode}");
                ((MainActivity)AndroidApplication.ActivityContext).ActivityResult -= OnActivityResult;
                if ((resultCode != Result.Ok) && (requestCode == _requestCode))
                {
                    _activityResultListener.TrySetResult(false);
                    return;
                }

                _activityResultListener.TrySetResult(true);
            }

            /// <summary>
            /// Unsubscribes in case no result ever arrived, and completes the task with false so
            /// nothing awaiting it stays pending.
            /// </summary>
            public void Dispose()
            {
                ((MainActivity)AndroidApplication.ActivityContext).ActivityResult -= OnActivityResult;
                _activityResultListener.TrySetResult(false);
                Task.Dispose();
            }
        }

        private readonly Context context;
        /// <summary>
        /// Request codes passed to StartActivityForResult and matched by ActivityResultListener.
        /// The model-specific code is a base offset: item 2 uses 208 + 2 = 210.
        /// </summary>
        private const int RESULT_LISTENER_REQUEST_DISABLE_BATTERY_OPTIMISATION_SETTING = 100;
        private const int RESULT_LISTENER_OPEN_BATTERY_OPTIMISATION_SETTING = 201;
        private const int RESULT_LISTENER_OPEN_BLUETOOTH_SETTING = 202;
        private const int RESULT_LISTENER_OPEN_APPLICATION_DETAIL_SETTING = 203;
        private const int RESULT_LISTENER_OPEN_HOME_SETTING = 204;
        private const int RESULT_LISTENER_OPEN_OVERLAY_SETTING = 205;
        private const int RESULT_LISTENER_OPEN_NOTIFICATIONS_SETTING = 206;
        private const int RESULT_LISTENER_OPEN_LOCATIONSOURCE_SETTINGS = 207;
        private const int RESULT_LISTENER_OPEN_MODELSPECIFIC_SETTING = 208;

        /// <summary>
        /// Builds a bare intent with just the action set, then delegates to the intent overload.
        /// </summary>
        private async Task<bool> StartActivityAction(string action, int requestCode, Bundle extra = null, Uri data = null)
        {
            var intent = new Intent();
            intent.SetAction(action);

            return await StartActivityAction(intent, requestCode, extra, data);
        }

        /// <summary>
        /// Returns true when launching and waiting finish without an exception, and false when any
        /// step throws, for example when no activity handles the intent. The bool carried by the
        /// listener is not used as the result, so true means the screen was shown and left, not
        /// that the user changed anything.
        /// </summary>
        private async Task<bool> StartActivityAction(Intent intent, int requestCode, Bundle extra = null, Uri data = null)
        {
            MainActivity activity = (MainActivity)AndroidApplication.ActivityContext;
            // Subscribed before the activity starts so that a fast result is not missed.
            ActivityResultListener listener = new ActivityResultListener(requestCode);
            bool result = false;

            {
                // A copy is made so that adding extras or data does not change the caller's
                // intent, which for model-specific settings is stored and reused.
                Intent localintent = new Intent(intent);
                CancellationTokenSource cts = new CancellationTokenSource();

                try
                {
                    if (extra != null)
                    {
                        localintent.PutExtras(extra);
                    }
                    
                    if (data != null)
                    {
                        localintent.SetData(data);
                    }

                    activity.StartActivityForResult(localintent, requestCode);
                    // The overlay settings screen is watched by polling as well as by waiting for
                    // its result.
                    if (localintent.Action != null && localintent.Action.Equals(Settings.ActionManageOverlayPermission))
                    {
                        var verifyPermissions = Task.Run(async () =>
                        {
                            // Checks the overlay permission every 500 ms until it is granted or
                            // the wait is cancelled.
                            while (!IsOverlayPermissionEnabled() && !cts.Token.IsCancellationRequested)
                            {
                                await Task.Delay(TimeSpan.FromMilliseconds(500));
                            }

                            cts.Cancel();
                            await Task.Delay(TimeSpan.FromMilliseconds(500));
                            // Closes the settings screen this call opened once the permission is
                            // seen, after a 500 ms pause.
                            activity.FinishActivity(requestCode);
                        });

                        // Whichever finishes first ends the wait: the user returning or the
                        // permission being detected.
                        await Task.WhenAny(listener.Task, verifyPermissions);
                    }
                    else
                    {
                        await listener.Task;
                    }
                    result = true;
                }
                catch (Exception crash)
                {
                    Crashes.TrackError(crash);
                    Logger.D("LOCALPERMISSION", $"Crash: {crash}");
                }
                finally
                {
                    // Cancelling here stops the overlay polling loop when the listener finished
                    // first.
                    cts.Cancel();
                    cts.Dispose();
                    localintent.Dispose();
                    listener.Dispose();
                }

                // Waits, polling every 10 ms but for at most one second, for the main activity to
                // be resumed again. Callers that re-check a setting right after this returns then
                // read it with the app in the foreground.
                var dummy = Task.Run(async () =>
                {
                    while (activity.Lifecycle.CurrentState != AndroidX.Lifecycle.Lifecycle.State.Resumed)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(10));
                    }
                });
                await Task.WhenAny(dummy, Task.Delay(TimeSpan.FromSeconds(1)));
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Static and appended to by every constructor call. Entries are addressed by index in
        /// OpenModelSpecificSetting and OpenModelSpecificSettingDescription.
        /// </summary>
        private static readonly List<ModelSpecificSettingData> modelSpecificSettingDataList = new List<ModelSpecificSettingData>();

        public LocalPermissionService(Context context)
        {
            this.context = context;
            // Entries flagged for an exact manufacturer match are kept only when the names match
            // case-insensitively; unflagged entries are kept for every device. An entry is then
            // dropped when its resolveInfo is null or its declared permission is not granted.
            modelSpecificSettingDataList.AddRange(ModelSpecificSettingsList.modelSpecificSettingList.Where((settings) =>
            {
                bool availableManufacturer = true;

                if (settings.manufacturerExactMatch)
                {
                    availableManufacturer = settings.manufacturer.ToLower().Equals(DeviceInfo.Manufacturer.ToLower());
                }

                return availableManufacturer;
            }).Select(settings =>
            {
                ModelSpecificSettingData modelSpecificSettingData = new ModelSpecificSettingData(settings);
                return modelSpecificSettingData;
            }).Where((data) => 
            {
                return data.resolveInfo != null && IsModelSpecificPermissonGranted(data);
            }));
        }

        public bool IsBatteryOptimizationSettingDisabled()
        {
            // Always false below API 23; from API 23 on it asks PowerManager whether this package
            // is exempt.
            return (Build.VERSION.SdkInt >= BuildVersionCodes.M
                && ((global::Android.OS.PowerManager)Application.Context.GetSystemService(Context.PowerService)).IsIgnoringBatteryOptimizations(GetPackageName));
        }

        public bool IsOverlayPermissionEnabled()
        {
            // Below API 23 this is treated as granted without asking the system.
            return (Build.VERSION.SdkInt < BuildVersionCodes.M
                || Settings.CanDrawOverlays(context));
        }

        [Obsolete]
        public Task<PermissionStatus> CheckLocationAlwaysPermission()
        {
            // Up to API 28 this reports Granted. Above that it reports Unknown rather than
            // querying the system.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.P)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            else
            {
                return Task.FromResult(PermissionStatus.Unknown);
            }
        }

        public bool IsBluetoothEnabled()
        {
            return BluetoothAdapter.DefaultAdapter.IsEnabled;
        }

        public bool IsMotionEnabled()
        {
            return true;
        }

        public bool IsBackgroundRefreshEnabled()
        {
            return true;
        }

        private bool AreNotidficationsEnabled()
        {
            // From API 26 it uses the platform NotificationManager; earlier versions use the
            // AndroidX compat wrapper.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                return notificationManager.AreNotificationsEnabled();
            }
            else
            {
                NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(context);
                return notificationManagerCompat.AreNotificationsEnabled();
            }
        }

        /// <summary>
        /// From API 26 a channel counts as enabled only at High importance. Earlier versions have
        /// no channels, so the app-wide setting is used.
        /// </summary>
        private bool IsNotificationChannelEnabled(string channelId)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                var channel = notificationManager.GetNotificationChannel(channelId);
                return (channel.Importance == NotificationImportance.High);
            }
            else
            {
                NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(context);
                return notificationManagerCompat.AreNotificationsEnabled();
            }
        }

        public bool IsNotificationEnabled()
        {
            // Both the app-wide switch and the "notification" channel must be on;
            // OpenNotificationSettings targets the same channel id.
            return (AreNotidficationsEnabled() && IsNotificationChannelEnabled("notification"));
        }

        private bool IsImproveLocationAccuracyEnabled()
        {
            // These global settings read 0 when absent, so a missing key counts as off.
            return (Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "assisted_gps_enabled", 0) == 1);
        }

        private bool IsWifiScanningEnabled()
        {
            return (Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "wifi_scan_always_enabled", 0) == 1);
        }

        private bool IsBluetoothScanningEnabled()
        {
            return (Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "ble_scan_always_enabled", 0) == 1);
        }

        public bool IsLocationImproveAccuracyEnabled()
        {
            // True only when Wi-Fi scanning, Bluetooth scanning and assisted GPS are all on.
            return (IsWifiScanningEnabled() && IsBluetoothScanningEnabled() && IsImproveLocationAccuracyEnabled());
        }

        public bool AreModelSpecificSettingsAvailable()
        {
            return modelSpecificSettingDataList.Count() > 0;
        }

        public int GetNrOfModelSpecificSettings()
        {
            return modelSpecificSettingDataList.Count();
        }

        public Task<bool> IsCriticalAlertsEnabled()
        {
            return Task.FromResult(false);
        }

        public bool IsCriticalAlertSettingAvailable()
        {
            return false;
        }

        public async Task<bool> RequestBatteryOptimizationDisabled()
        {
            // The launch result is ignored; the return value is read afresh from PowerManager
            // after the screen closes.
            await StartActivityAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, RESULT_LISTENER_REQUEST_DISABLE_BATTERY_OPTIMISATION_SETTING, null, GetAppPackageUri);

            return await Task.FromResult(IsBatteryOptimizationSettingDisabled());
        }

        public async Task<bool> RequestOverlayPermissionEnabled()
        {
            // As with the other Request methods, the answer comes from re-checking the system
            // after the screen returns, not from whether it opened.
            await OpenOverlayPermissionSettings();

            return await Task.FromResult(IsOverlayPermissionEnabled());
        }

        public async Task<bool> RequestBluetoothEnabled()
        {
            await OpenBluetoothSettings();

            return await Task.FromResult(IsBluetoothEnabled());
        }

        public async Task<bool> RequestLocationImproveAccuracyEnabled()
        {
            await OpenLocationSourceSettings();
            
            return await Task.FromResult(IsLocationImproveAccuracyEnabled());
        }

        public Task<bool> RequestCriticalAlertsAuthorization()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Check if Permissions are granted
        /// </summary>
        private bool IsModelSpecificPermissonGranted(ModelSpecificSettingData modelSpecificSettingData)
        {
            // An activity that declares no permission counts as granted.
            Permission permission = Permission.Granted;

            if (modelSpecificSettingData.resolveInfo.ActivityInfo.Permission != null)
            {
                permission = ContextCompat.CheckSelfPermission(global::Android.App.Application.Context, modelSpecificSettingData.resolveInfo.ActivityInfo.Permission);
            }

            if (permission != Permission.Granted)
            {
                // A denial is logged and sent to analytics along with the device model,
                // manufacturer, name and OS version.
                Logger.D("LOCALPERMISSION", "No permission for Package: " + modelSpecificSettingData.intent.Component.PackageName + ", Class: " + modelSpecificSettingData.intent.Component.ClassName + ", Model: " + DeviceInfo.Model + ", Manufacturer: " + DeviceInfo.Manufacturer + ", Name: " + DeviceInfo.Name + ", Version: " + DeviceInfo.VersionString);
                Analytics.TrackEvent("No permission for Package: " + modelSpecificSettingData.intent.Component.PackageName + ", Class: " + modelSpecificSettingData.intent.Component.ClassName + ", Model: " + DeviceInfo.Model + ", Manufacturer: " + DeviceInfo.Manufacturer + ", Name: " + DeviceInfo.Name + ", Version: " + DeviceInfo.VersionString);
                return false;
            }

            return true;
        }

        public async Task<bool> OpenModelSpecificSetting(int item)
        {
            // ElementAt throws for an index outside 0..count-1, so callers should stay below
            // GetNrOfModelSpecificSettings.
            var setting = modelSpecificSettingDataList.ElementAt(item);
            Logger.D("LOCALPERMISSION", string.Format("Model specific intent ({0}): {1}", item, setting.intent.Component.ClassName));

            return await StartActivityAction(setting.intent, RESULT_LISTENER_OPEN_MODELSPECIFIC_SETTING + item);
        }

        public async Task<bool> OpenModelSpecificSettingDescription(int item)
        {
            var setting = modelSpecificSettingDataList.ElementAt(item);
            Logger.D("LOCALPERMISSION", string.Format("Model specific url ({0}): {1}", item, setting.manualUri));

            // Opens the entry's manualUri after a reachability check; nothing is read from the
            // device settings.
            return await Task.FromResult(await Utility.Utility.OpenUriCheckReachable(setting.manualUri));
        }

        private async Task<bool> OpenBatteryOptimizationSettingsLocal()
        {
            return await StartActivityAction(Settings.ActionIgnoreBatteryOptimizationSettings, RESULT_LISTENER_OPEN_BATTERY_OPTIMISATION_SETTING);
        }

        public async Task<bool> OpenBatteryOptimizationSettings()
        {
            // Falls back to the generic app screens when the battery optimisation list cannot be
            // opened.
            bool result = await OpenBatteryOptimizationSettingsLocal();

            if (!result)
            {
                result = await OpenGenericSetting();
            }

            return result;
        }

        private async Task<bool> OpenOverlayPermissionSettingsLocal()
        {
            // Below API 30 the package URI goes to this app's own overlay entry. From API 30 on no
            // data URI is set.
            var uri = (Build.VERSION.SdkInt >= BuildVersionCodes.R) ? null : GetAppPackageUri;

            return await StartActivityAction(Settings.ActionManageOverlayPermission, RESULT_LISTENER_OPEN_OVERLAY_SETTING, null, uri);
        }

        public async Task<bool> OpenOverlayPermissionSettings()
        {
            bool result = await OpenOverlayPermissionSettingsLocal();

            if (!result)
            {
                result = await OpenGenericSetting();
            }

            return result;
        }

        private async Task<bool> OpenBluetoothSettingsLocal()
        {
            // Starts the system prompt that asks to switch Bluetooth on rather than a settings
            // page.
            return await StartActivityAction(BluetoothAdapter.ActionRequestEnable, RESULT_LISTENER_OPEN_BLUETOOTH_SETTING);
        }

        public async Task<bool> OpenBluetoothSettings()
        {
            bool result = await OpenBluetoothSettingsLocal();

            if (!result)
            {
                result = await OpenGenericSetting();
            }

            return result;
        }

        private async Task<bool> OpenApplicationDetailSettings()
        {
            return await StartActivityAction(Settings.ActionApplicationDetailsSettings, RESULT_LISTENER_OPEN_APPLICATION_DETAIL_SETTING, null, GetAppPackageUri);
        }

        private async Task<bool> OpenLocationSourceSettingsLocal()
        {
            return await StartActivityAction(Settings.ActionLocationSourceSettings, RESULT_LISTENER_OPEN_LOCATIONSOURCE_SETTINGS);
        }

        public async Task<bool> OpenLocationSourceSettings()
        {
            // Opens the guide page first and then the location settings screen. The guide call's
            // result does not affect the return value.
            await Utility.Utility.OpenUriCheckReachable(Utility.CreateCultureSpecificSettingsUri("https://guide.example/quickguide/{0}maximum_location_accuracy"));
            bool result = await OpenLocationSourceSettingsLocal();

            if (!result)
            {
                result = await OpenGenericSetting();
            }

            return result;
        }

        public async Task<bool> OpenNotificationSettings()
        {
            Bundle extra = new Bundle();

            // Up to API 25 the screen reads the package and uid from the literal "app_package" and
            // "app_uid" extras. Later versions use Settings.ExtraAppPackage.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.NMr1)
            {
                extra.PutString("app_package", GetPackageName);
                extra.PutInt("app_uid", GetApplicationUid);
            }
            else
            {
                extra.PutString(Settings.ExtraAppPackage, GetPackageName);
            }

            // When notifications are off app-wide, the app notification screen is opened.
            // Otherwise the channel screen for "notification" is opened, since only that channel's
            // importance can still be wrong.
            if (!AreNotidficationsEnabled())
            {
                return await StartActivityAction(Settings.ActionAppNotificationSettings, RESULT_LISTENER_OPEN_NOTIFICATIONS_SETTING, extra);
            }
            else
            {
                extra.PutString(Settings.ExtraChannelId, "notification");
                return await StartActivityAction(Settings.ActionChannelNotificationSettings, RESULT_LISTENER_OPEN_NOTIFICATIONS_SETTING, extra);
            }
        }

        private async Task<bool> OpenHomeSettings()
        {
            return await StartActivityAction(Settings.ActionHomeSettings, RESULT_LISTENER_OPEN_HOME_SETTING);
        }

        private async Task<bool> OpenGenericSetting()
        {
            // Tries the app details screen first and the home settings screen only when that
            // throws; false means both failed.
            bool result = await OpenApplicationDetailSettings();

            if (!result)
            {
                result = await OpenHomeSettings();
            }

            return result;
        }

        public async Task<bool> OpenApplicationSettings()
        {
            bool result = await OpenGenericSetting();

            return result;
        }

        /// <summary>
        /// Builds a "package:" URI for this app's package, used by actions that target a single
        /// app.
        /// </summary>
        private Uri GetAppPackageUri => Uri.Parse("package:" + GetPackageName);
        private string GetPackageName => context.ApplicationInfo.PackageName;
        private int GetApplicationUid => context.ApplicationContext.ApplicationInfo.Uid;

        public async Task<PermissionStatus> CheckSendSmsPermission()
        {
            return await Permissions.CheckStatusAsync<SendSms>();
        }

        public async Task<PermissionStatus> RequestSendSmsPermission()
        {
            return await Permissions.RequestAsync<SendSms>();
        }

        /// <summary>
        /// Xamarin.Essentials permission covering just SEND_SMS, marked as a runtime permission so
        /// CheckStatusAsync and RequestAsync handle it.
        /// </summary>
        public class SendSms : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new List<(string androidPermission, bool isRuntime)>
                    {
                        (Android.Manifest.Permission.SendSms, true)
                    };

                    return permissions.ToArray();
                }
            }
        }
    }
}
