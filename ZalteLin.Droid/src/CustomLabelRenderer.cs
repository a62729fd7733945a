/*
 * Provides two Android-side pieces. The first is a label renderer that adds nothing to the fast
 * Xamarin.Forms label renderer beyond its two constructors. The second is an update-interval
 * provider whose rate depends on the Android API level the app is running on.
 */
using System;
using Android.Widget;
using ZalteLin.Droid;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Graphics;
using ZalteLin.Common;
using Android.OS;

namespace ZalteLin.Droid
{

    public class CustomLabelRenderer : Xamarin.Forms.Platform.Android.FastRenderers.LabelRenderer
    {

        public CustomLabelRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public CustomLabelRenderer(IntPtr handle, JniHandleOwnership transfer)
        {
        }
    }

    public class LocalUpdateInterval : IUpdateInterval
    {
        public int GetUpdateIntervalRate()
        {
            // Levels above OMr1 get 500 and levels below O get 3500, so only O and OMr1 themselves
            // fall through to 2000.
            if (Build.VERSION.SdkInt > BuildVersionCodes.OMr1)
            {
                return 500;
            }
            else if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return 3500;
            }
            else
            {
                return 2000;
            }
        }
    }
}
