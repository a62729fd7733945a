/*
 * A RelativeLayout row that shows one scheduled post: its time, an optional image, its message and
 * an on/off switch. After inflation, OnFinishInflate wires the switch and the post container to
 * private handlers, then calls Initialize to copy the public properties into the child views.
 * Those properties must therefore be set before inflation, or Initialize must be called again.
 * Switch changes raise PostSwitchedEvent and tint the container, while SetSwitch changes the
 * switch without raising the event.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace ZalteLin.Droid.Code
{
    public class DayViewElement :RelativeLayout
    {
        public DayViewElement(Context context, IAttributeSet attributeSet, int defStyleAttr, int defStyleRes) : base(context, attributeSet, defStyleAttr, defStyleRes)
        {
        }

        public DayViewElement(Context context, IAttributeSet attributeSet, int defStyleAttr) : base(context, attributeSet, defStyleAttr)
        {
        }

        public DayViewElement(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
        }

        public DayViewElement(Context context) : base(context)
        {
        }

        /// <summary>
        /// Initialize overwrites both events with empty handlers, so subscribers must attach after
        /// it runs; the empty handlers also let the click handlers invoke the events without a null
        /// check.
        /// </summary>
        public event PostSwitched PostSwitchedEvent;
        public event PostClicked PostClickedEvent;

        public DateTime PostDate { get; set; }

        public TimeSpan postTime { get; set; }
        public Android.Graphics.Bitmap ImageBitmap { get; set; }
        public string MessageContent { get; set; }

        public DayViewTypes DayViewType { get; set; }

        public Color BackgroundColor { get; set; }

        public enum DayViewTypes
        {
            SystemPost,
            BasePost
        }

        public delegate void PostSwitched(bool state);
        public delegate void PostClicked();

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            FindViewById<Switch>(Resource.Id.selectedSwitch).CheckedChange += SelectedSwitchClick;

            FindViewById<RelativeLayout>(Resource.Id.postContainer).Click += PostContainerLayoutClick;
            Initialize();
        }

        private void PostContainerLayoutClick(object sender, EventArgs e)
        {
                PostClickedEvent();
        }

        private void SelectedSwitchClick(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            bool state = e.IsChecked;
            PostSwitchedEvent(state);
            // When switched off the container is tinted light gray; when switched on it goes back
            // to BackgroundColor.
            SetBackgroudColour((state) ? BackgroundColor : Color.LightGray);
        }
        public void Initialize()
        {
            // The backslash escapes the colon for TimeSpan formatting, so 9 h 5 min gives "09:05";
            // any whole days in the span are not shown.
            FindViewById<TextView>(Resource.Id.sideContentText2).Text = postTime.ToString("hh\\:mm");

            ImageView image = FindViewById<ImageView>(Resource.Id.imageImageView);
            // Without a bitmap the image view is set to Gone rather than Invisible, so it takes no
            // space in the row.
            if (ImageBitmap != null)
            {
                image.SetImageBitmap(ImageBitmap);
                image.Visibility = ViewStates.Visible;
            }
            else
            {
                image.Visibility = ViewStates.Gone;
            }

            FindViewById<TextView>(Resource.Id.messageTextView).Text = MessageContent;

            // The events are reset before the switch is set below, so turning it on notifies no
            // earlier subscriber.
            PostSwitchedEvent = (bool newState) => { };
            PostClickedEvent = () => { };

            Switch selectionSwitch = FindViewById<Switch>(Resource.Id.selectedSwitch);
            // If the switch was off, setting it fires SelectedSwitchClick, which tints the
            // container with BackgroundColor.
            selectionSwitch.Checked = true;
        }

        /// <summary>
        /// This overwrites the time text that Initialize put in sideContentText2; third defaults to
        /// an empty string.
        /// </summary>
        public void SetSidText(string first, string seccond, string third="")
        {
            FindViewById<TextView>(Resource.Id.sideContentText1).Text = first;
            FindViewById<TextView>(Resource.Id.sideContentText2).Text = seccond;
            FindViewById<TextView>(Resource.Id.sideContentText3).Text = third;
        }

        public void SetSwitch(bool value)
        {
            Switch selectionSwitch = FindViewById<Switch>(Resource.Id.selectedSwitch);
            // The switch is set without its change handler, so PostSwitchedEvent is not raised:
            // the caller has already done what the new state stands for.
            selectionSwitch.CheckedChange -= SelectedSwitchClick;
            selectionSwitch.Checked = value;
            selectionSwitch.CheckedChange += SelectedSwitchClick;
            SetBackgroudColour((value) ? BackgroundColor : Color.LightGray);
        }

        public void SetBackgroudColour(Color newColour)
        {
            View view = this.FindViewById<RelativeLayout>(Resource.Id.postContainer);
            // Any tint list is cleared first, so the single tint below is the one applied to the
            // container's background drawable.
            view.Background.SetTintList(null);
            view.Background.SetTint((int)newColour);
        }
    }
}
