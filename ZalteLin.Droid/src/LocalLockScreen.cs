/*
 * Brings MainActivity to the front with a notification id, and turns the shared proximity wake
 * lock in ProximitySensor on or off. The "bring_to_front" extra is what makes
 * MainActivity.CheckIntent wake the screen and show itself over the lock screen.
 */
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using ZalteLin.Model.Interfaces;

namespace ZalteLin.Droid
{
    public class LocalLockScreen : ILocalLockScreen
    {
        readonly Context context;

        public LocalLockScreen(Context context)
        {
            this.context = context;
        }

        public void ShowLockScreen(long id)
        {
            Intent it = new Intent(context, typeof(MainActivity));
            it.PutExtra("bring_to_front", true);
            it.PutExtra("notification_id", id);
            // NewTask is required to start an activity from a context that may not be an Activity,
            // such as an application or service context.
            it.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(it);
        }

        /// <summary>
        /// Returns true on every path, including when no wake lock has been created yet. The lock
        /// is acquired without a timeout, so it stays held until DisableProximityWakeLock releases
        /// it.
        /// </summary>
        public bool EnableProximityWakeLock()
        {
            global::Android.OS.PowerManager.WakeLock wl = ProximitySensor.ProximityWakeLock;
            if (wl != null)
            {
                if (wl.IsHeld)
                {
                    return true;
                }
                else
                {
                    wl.Acquire();
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the lock only if it is held, so repeated calls are harmless. Returns false on
        /// every path.
        /// </summary>
        public bool DisableProximityWakeLock()
        {
            global::Android.OS.PowerManager.WakeLock wl = ProximitySensor.ProximityWakeLock;
            if (wl != null && wl.IsHeld)
            {
                wl.Release();
            }
            return false;
        }
    }
}
