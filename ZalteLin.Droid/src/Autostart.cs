/*
 * Declares a receiver enabled for boot-completed and quick-boot power-on broadcasts in the default
 * category; its handler takes no action when either arrives.
 */
using Android.App;
using Android.Content;

namespace ZalteLin.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class Autostart : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
