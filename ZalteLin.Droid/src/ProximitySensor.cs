/*
 * Holds one process-wide proximity wake lock, which MainActivity creates on first need and
 * LocalLockScreen acquires and releases. While held, a ProximityScreenOff lock turns the screen
 * off when the proximity sensor is covered.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;

namespace ZalteLin.Droid
{
    public static class ProximitySensor
    {
        public static  global::Android.OS.PowerManager.WakeLock ProximityWakeLock { get; set; }
        // Create the wake lock
        public static  global::Android.OS.PowerManager.WakeLock CreateWakeLock(Context context)
        {
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            return powerManager.NewWakeLock(WakeLockFlags.ProximityScreenOff, "ProximityWakeLock");
        }
    }
}
