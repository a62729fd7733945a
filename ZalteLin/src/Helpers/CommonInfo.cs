using Xamarin.Forms;

namespace ZalteLin.Helpers
{
    public static class CommonInfo
    {
        /// <summary>
        /// The platform the app runs on ("Android", "iOS"), compared without case.
        /// </summary>
        public static string AppType => Device.RuntimePlatform;
    }
}
