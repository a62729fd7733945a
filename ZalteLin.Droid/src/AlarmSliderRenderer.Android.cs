/*
 * Hosts the shared AlarmSlider element on Android by creating its native AlarmSlider_Android
 * control once and linking the two before the element initializes.
 */
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using Android.Content;
using Android.Views;
using ZalteLin.Droid;
using ZalteLin.Views.Alarms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportRenderer(typeof(AlarmSlider), typeof(AlarmSliderRenderer_Android))]
namespace ZalteLin.Droid
{
    public class AlarmSliderRenderer_Android : ViewRenderer<AlarmSlider, AlarmSlider_Android>
    {
        public AlarmSliderRenderer_Android(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<AlarmSlider> e)
        {
            if (Control == null)
            {
                var sliderControl = new AlarmSlider_Android(Context, e.NewElement.SliderFromLeft);
                // This runs only while no native control exists. The element's Native is set
                // before Initialize is called, so the element can reach the control during
                // initialization.
                e.NewElement.Native = sliderControl;
                SetNativeControl(sliderControl);
                e.NewElement.Initialize();
            }
        }
    }
}
