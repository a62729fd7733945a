/*
 * Renders a carousel page through the stock AppCompat renderer, then sets the view pager's
 * EnableGesture property to false through reflection each time the element changes.
 */
using Android.Content;
using Android.Views;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.ViewPager.Widget;

namespace ZalteLin.Droid
{
    public class CustomCarouselPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.CarouselPageRenderer
    {
        public CustomCarouselPageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<CarouselPage> e)
        {
            base.OnElementChanged(e);

            // The pager is expected as the renderer's first child once base setup has run; if the
            // named type or property is not found, the reflection chain throws
            // NullReferenceException out of this method.
            if (ChildCount > 0 && GetChildAt(0) is ViewPager viewPager)
            {
                typeof(Xamarin.Forms.Platform.Android.AppCompat.CarouselPageRenderer).Assembly
                    .GetType("Xamarin.Forms.Platform.Android.AppCompat.FormsViewPager")
                    .GetProperty("EnableGesture")
                    .GetSetMethod()
                    .Invoke(viewPager, new object[] { false });
            }
        }
    }
}
