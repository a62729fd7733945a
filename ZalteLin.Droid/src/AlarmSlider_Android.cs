/*
 * A native Android view that inflates one of two mirrored slider layouts, reports finger positions
 * to subscribers through four events, and lets shared code drive the slider's look through its
 * setters. A touch goes through ShouldTouchStart first, and the caller usually answers the events
 * by calling the width, offset, opacity, icon and text setters. Those setters convert dp values to
 * whole pixels and write them into ConstraintSets that persist for the life of the view, then
 * apply them. Most size and offset changes run inside an AutoTransition, so they animate. The
 * sliderFromLeft flag picks the layout and decides whether guidelines and margins are measured
 * from the start or the end.
 */
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using Android.Content;
using Android.Views;
using ZalteLin.Droid;
using ZalteLin.Views.Alarms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

namespace ZalteLin.Droid
{
    /// <summary>
    /// Native swipe slider. Touch positions go to the shared code in dp, and widths and offsets
    /// come back in dp and are turned into pixels.
    /// </summary>
    public class AlarmSlider_Android : FrameLayout, IAlarmSliderNative, Android.Views.View.IOnTouchListener
    {
        /// <summary>
        /// ShouldTouchStart acts as a gate. If nothing subscribes, the null check yields false, the
        /// touch is never claimed, and the other three events never fire.
        /// </summary>
        public event PointerEventHandler ShouldTouchStart;
        public event PointerEventHandler OnTouchDown;
        public event PointerEventHandler OnTouchMove;
        public event PointerEventHandler OnTouchUp;

        /// <summary>
        /// Each layout has its own ConstraintSet. A set is edited in place and reapplied, so a
        /// value written by one call stays until the same setter writes it again.
        /// </summary>
        private readonly ConstraintLayout sliderLayout;
        private readonly ConstraintSet sliderConstraints = new ConstraintSet();
        private readonly ConstraintLayout backgroundSliderLayout;
        private readonly ConstraintSet backgroundConstraints = new ConstraintSet();
        private readonly ConstraintLayout mainSliderLayout;
        private readonly ConstraintSet mainConstraints = new ConstraintSet();
        private readonly TextView backgroundLabel;
        private readonly ImageView backgroundArrow;

        private readonly Android.Views.View mainBlock;
        private readonly ImageView mainEndImageView;
        private readonly ImageView mainArrow;
        private readonly TextView mainLabel;

        private readonly ImageView iconImageView;
        /// <summary>
        /// This flag is read again by every width and offset setter, so it must match the layout
        /// that was inflated.
        /// </summary>
        private readonly bool sliderFromLeft;

        public AlarmSlider_Android(Context context, bool sliderFromLeft) : base(context)
        {
            this.sliderFromLeft = sliderFromLeft;

            // The reversed layout must use the same view ids, because every lookup below relies on
            // them.
            if (sliderFromLeft)
            {
                LayoutInflater
                .From(context)
                .Inflate(Resource.Layout.alarm_slider, this);
            }
            else
            {
                LayoutInflater
                .From(context)
                .Inflate(Resource.Layout.alarm_slider_reversed, this);
            }


            // These lookups must come after the inflate, because FindViewById only finds views
            // already attached under this FrameLayout. The ConstraintSet clones below depend on
            // these layouts.
            this.sliderLayout = FindViewById<ConstraintLayout>(Resource.Id.slider_layout);
            this.backgroundSliderLayout = FindViewById<ConstraintLayout>(Resource.Id.background_slider);
            this.mainSliderLayout = FindViewById<ConstraintLayout>(Resource.Id.main_slider);

            // Each ConstraintSet starts as a copy of its layout's constraints, so later edits
            // change only the guideline or margin that is set.
            sliderConstraints.Clone(sliderLayout);
            mainConstraints.Clone(this.mainSliderLayout);
            backgroundConstraints.Clone(backgroundSliderLayout);

            this.backgroundLabel = FindViewById<TextView>(Resource.Id.slider_background_label);
            this.backgroundArrow = FindViewById<ImageView>(Resource.Id.slider_background_arrow);

            this.mainBlock = FindViewById<Android.Views.View>(Resource.Id.main_slider_block);
            this.mainEndImageView = FindViewById<ImageView>(Resource.Id.main_slider_end_image_view);
            // The id is spelled "mail" and must match the layout resource as written.
            this.mainArrow = FindViewById<ImageView>(Resource.Id.mail_slider_arrow);
            this.mainLabel = FindViewById<TextView>(Resource.Id.main_slider_label);

            this.iconImageView = FindViewById<ImageView>(Resource.Id.slider_icon);

            // The view listens to its own touches.
            SetOnTouchListener(this);
        }


        /// <summary>
        /// GetX and GetY are relative to this view. They are converted to dp before any event
        /// fires, so subscribers never see raw pixels.
        /// </summary>
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            double x = px2dp(e.GetX(), Context);
            double y = px2dp(e.GetY(), Context);

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // A touch is claimed only if ShouldTouchStart says true. Returning false lets
                    // the parent take it, and the later moves never reach this view.
                    if (ShouldTouchStart?.Invoke(x, y) ?? false)
                    {
                        OnTouchDown?.Invoke(x, y);
                        return true;
                    }
                    return false;
                case MotionEventActions.Move:
                    // A move fires on every report of the finger position, with no threshold or
                    // throttling.
                    OnTouchMove?.Invoke(x, y);
                    return true;
                case MotionEventActions.Up:
                // Cancel is handled like Up, so the slider always gets a release event.
                case MotionEventActions.Cancel:
                    OnTouchUp?.Invoke(x, y);
                    return true;
            }
            // Any other action value, such as a second finger's pointer event, ends up here and is
            // not consumed.
            return false;
        }


        /// <summary>
        /// Opacity is used directly as View.Alpha, so it is expected in the 0 to 1 range. The label
        /// and its arrow always fade together.
        /// </summary>
        public void SetBackgroundLabelOpacity(double opacity)
        {

            this.backgroundLabel.Alpha = (float)(opacity);
            this.backgroundArrow.Alpha = (float)(opacity);
        }
        /// <summary>
        /// The delayed transition must begin before ApplyTo. It records the current layout first
        /// and then animates to the new guideline. Calling it after ApplyTo would make the change
        /// jump without animation.
        /// </summary>
        public void SetBackgroundSliderWidth(double width, TimeSpan animationSpeed)
        {
            var autoTransition = new AutoTransition();
            // The cast truncates fractional milliseconds, so a TimeSpan below 1 ms gives a
            // zero-length transition.
            autoTransition.SetDuration((long)animationSpeed.TotalMilliseconds);
            TransitionManager.BeginDelayedTransition(this.backgroundSliderLayout, autoTransition);

            // The cast truncates. For example, at 420 dpi, 10 dp is 26.25 px and becomes 26.
            var widthPixels = (int)dp2px(width, Context);
            if (sliderFromLeft)
            {
                // The guideline is placed from the start or the end, whichever the slider fills
                // from.
                this.backgroundConstraints.SetGuidelineBegin(Resource.Id.background_slider_left_anchor, widthPixels);
            }
            else
            {
                this.backgroundConstraints.SetGuidelineEnd(Resource.Id.background_slider_left_anchor, widthPixels);
            }

            this.backgroundConstraints.ApplyTo(this.backgroundSliderLayout);
        }
        public void SetMainLabelOpacity(double opacity)
        {
            // The alpha is 0 to 255 of the current text colour; for example, opacity 0.5 gives
            // 127.
            mainLabel.SetTextColor(mainLabel.TextColors.WithAlpha((int)(opacity * 255)));
        }
        /// <summary>
        /// Unlike the background width, animation here is optional and its duration is fixed at 500
        /// ms. When animated is false, the guideline moves at once.
        /// </summary>
        public void SetMainSliderWidth(double width, bool animated = false)
        {
            if (animated)
            {
                var autoTransition = new AutoTransition();
                autoTransition.SetDuration(500);
                TransitionManager.BeginDelayedTransition(this.mainSliderLayout, autoTransition);
            }
            var widthPixels = (int)dp2px(width, Context);
            if (sliderFromLeft)
            {

                this.mainConstraints.SetGuidelineBegin(Resource.Id.main_slider_right_anchor, widthPixels);
            }
            else
            {
                this.mainConstraints.SetGuidelineEnd(Resource.Id.main_slider_right_anchor, widthPixels);
            }
            this.mainConstraints.ApplyTo(this.mainSliderLayout);
        }
        /// <summary>
        /// The offset shifts the whole slider content inside sliderLayout. For example, at 480 dpi
        /// an offset of 20 dp becomes a margin of -60 px.
        /// </summary>
        public void SetOffset(double offset, TimeSpan duration)
        {
            var autoTransition = new AutoTransition();
            autoTransition.SetDuration((long)duration.TotalMilliseconds);
            TransitionManager.BeginDelayedTransition(this.sliderLayout, autoTransition);

            // The margin is negative, so the content slides past its edge by the offset.
            var offsetPixels = -(int)dp2px(offset, Context);
            if (sliderFromLeft)
            {
                // A slider that fills from the left moves by its end margin, and the reversed one
                // moves by its start margin. In both cases the content travels in the direction
                // the slider fills.
                this.sliderConstraints.SetMargin(Resource.Id.slider_content, (int)ConstraintSet.End, offsetPixels);
            }
            else
            {
                this.sliderConstraints.SetMargin(Resource.Id.slider_content, (int)ConstraintSet.Start, offsetPixels);
            }
            this.sliderConstraints.ApplyTo(sliderLayout);
        }

        /// <summary>
        /// DensityDpi is an enum, so it is cast to int before the division. At 420 dpi, for
        /// example, the scale is 2.625. The result is not rounded here; callers cast it to int.
        /// </summary>
        private static double dp2px(double dp, Android.Content.Context context)
        {
            // DensityDpi over 160 is the scale factor; at 480 dpi, 10 dp becomes 30 px.
            return (dp * ((int)context.Resources.DisplayMetrics.DensityDpi / 160.0f));
        }

        private static double px2dp(double px, Android.Content.Context context)
        {
            // This is the inverse of dp2px; at 480 dpi, 30 px becomes 10 dp.
            return (px / ((int)context.Resources.DisplayMetrics.DensityDpi / 160.0f));
        }

        /// <summary>
        /// An enum value not listed in this switch leaves the current arrow image as it is.
        /// </summary>
        public void SetArrowIcon(AlarmSlider.ArrowIcon icon)
        {
            switch (icon)
            {
                case AlarmSlider.ArrowIcon.Inactive:
                    this.mainArrow.SetImageResource(Resource.Drawable.slider_end_inactive);
                    break;
                case AlarmSlider.ArrowIcon.Acitve:
                    this.mainArrow.SetImageResource(Resource.Drawable.slider_end_active);
                    break;
            }
        }

        /// <summary>
        /// As with the arrow, an unlisted value keeps whatever icon is already shown.
        /// </summary>
        public void SetSliderIcon(AlarmSlider.SliderIcon icon)
        {
            switch (icon)
            {
                case AlarmSlider.SliderIcon.Default:
                    this.iconImageView.SetImageResource(Resource.Drawable.slider_icon);
                    break;
                case AlarmSlider.SliderIcon.Unknown:
                    this.iconImageView.SetImageResource(Resource.Drawable.slider_icon_unknown);
                    break;
                case AlarmSlider.SliderIcon.Present:
                    this.iconImageView.SetImageResource(Resource.Drawable.slider_icon_present);
                    break;
                case AlarmSlider.SliderIcon.NotPresent:
                    this.iconImageView.SetImageResource(Resource.Drawable.slider_icon_not_present);
                    break;
            }
        }

        /// <summary>
        /// Only the text changes; the label's current alpha, set by SetMainLabelOpacity, is kept.
        /// </summary>
        public void SetMainLabelText(string text)
        {
            this.mainLabel.Text = text;
        }

        public void SetBackgroundLabelText(string text)
        {
            this.backgroundLabel.Text = text;
        }

        public void SetAppearance(AlarmSlider.SliderAppearanceState appearance, Xamarin.Forms.Color color)
        {
            // The block colour is always set; the end image changes only for the four listed
            // states.
            mainBlock.SetBackgroundColor(color.ToAndroid());


            switch (appearance)
            {
                case AlarmSlider.SliderAppearanceState.MainInactiveBackgroundInactive:
                    this.mainEndImageView.SetImageResource(Resource.Drawable.slider_end_main_inactive_background_inactive);
                    break;
                case AlarmSlider.SliderAppearanceState.MainActiveBackgroundInactive:
                    this.mainEndImageView.SetImageResource(Resource.Drawable.slider_end_main_active_background_inactive);
                    break;
                case AlarmSlider.SliderAppearanceState.MainInactiveBackgroundActive:
                    this.mainEndImageView.SetImageResource(Resource.Drawable.slider_end_main_inactive_background_active);
                    break;
                case AlarmSlider.SliderAppearanceState.MainActiveBackgroundActive:
                    this.mainEndImageView.SetImageResource(Resource.Drawable.slider_end_main_active_background_active);
                    break;
            }
        }
    }
}
