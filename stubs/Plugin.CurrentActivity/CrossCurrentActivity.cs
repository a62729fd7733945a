// Stands in for the Plugin.CurrentActivity package: remembers the activity that called Init.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
	public class CrossCurrentActivity
	{
		public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

		public Activity Activity { get; private set; }

		public void Init(Activity activity, Bundle bundle)
		{
			Activity = activity;
		}
	}
}
