/*
 * Hosts four pages, calendar, day view, statistics and settings, in one activity and switches
 * between them with a bar of image buttons. OnCreate inflates every page at once into its own
 * wrapper inside viewLayout, with only the calendar visible. lastState holds the index of the
 * shown page (0 calendar, 1 day view, 2 statistics, 3 settings). BarButtonClick uses it to swap
 * visibility and button images and to refresh the page. OnResume refreshes the page at that index,
 * and the back button is overridden to do nothing.
 */
using System;
using System.Linq.Expressions;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Widget;
using ZalteLin.StandardLib.Models.API;
using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;
using Android.App;
using Android.OS;
using Android.Views;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart", Icon = "@drawable/Applogo")]
    public class MainScreenActivity : Activity
    {
        /// <summary>
        /// The four views are the wrapper layouts that hold each page; the page objects below are
        /// found inside them.
        /// </summary>
        private View calenderView;
        private View dayView;
        private View statisitcsView;
        private View settingsView;
        private CalendarActivity calendarActivity;
        private DayViewLayout dayViewLayout;
        private GraphLayout graphLayout;
        private SettingsLayout settingsLayout;
        /// <summary>
        /// Starts at 0 to match the calendar being the only page left visible in OnCreate.
        /// </summary>
        private int lastState = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.MainScreenLayout);
            var parentLayout = FindViewById<RelativeLayout>(Resource.Id.viewLayout);

            // Each wrapper copies the parent's layout parameters, so all four occupy the same area
            // and overlap. Visibility alone decides which one shows.
            var calenderLayout = new RelativeLayout(this)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(parentLayout.LayoutParameters)
            };
            parentLayout.AddView(calenderLayout);
            // Because a root is given, Inflate attaches the layout to calenderLayout and returns
            // that root. Hiding calenderView therefore hides the whole wrapper. The calendar is
            // not set to Gone, so it is the page shown at start.
            calenderView = LayoutInflater.Inflate(Resource.Layout.CalendarLayout, calenderLayout);
            calendarActivity = calenderView.FindViewById<CalendarActivity>(Resource.Id.calendar);

            var statisitcsLayout = new RelativeLayout(this)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(parentLayout.LayoutParameters)
            };
            parentLayout.AddView(statisitcsLayout);
            statisitcsView = LayoutInflater.Inflate(Resource.Layout.GraphLayout, statisitcsLayout);
            // The other three pages start hidden.
            statisitcsView.Visibility = ViewStates.Gone;
            graphLayout = statisitcsView.FindViewById<GraphLayout>(Resource.Id.graphPage);

            var dayViewViewLayout = new RelativeLayout(this)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(parentLayout.LayoutParameters)
            };
            parentLayout.AddView(dayViewViewLayout);
            dayView = LayoutInflater.Inflate(Resource.Layout.DayViewLayout, dayViewViewLayout);
            dayView.Visibility = ViewStates.Gone;
            dayViewLayout = dayView.FindViewById<DayViewLayout>(Resource.Id.dayViewPage);

            var settingsViewLayout = new RelativeLayout(this)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(parentLayout.LayoutParameters)
            };
            parentLayout.AddView(settingsViewLayout);
            settingsView = LayoutInflater.Inflate(Resource.Layout.SettingsLayout, settingsViewLayout);
            settingsView.Visibility = ViewStates.Gone;
            settingsLayout = settingsView.FindViewById<SettingsLayout>(Resource.Id.settingPage);

            var calendarButton = FindViewById<ImageButton>(Resource.Id.CalenderButton);
            var dayViewButton = FindViewById<ImageButton>(Resource.Id.DayViewButton);
            var statisiticsButton = FindViewById<ImageButton>(Resource.Id.StatisiticsButton);
            var settingsButton = FindViewById<ImageButton>(Resource.Id.SettingsButton);

            // Each lambda passes a fixed index, and these indices must match the cases in OnResume
            // and BarButtonClick. The sender is forwarded because BarButtonClick casts it to set
            // the tapped button's image.
            calendarButton.Click += (sender, e) =>
            {
                BarButtonClick(sender, e, 0);
            };

            dayViewButton.Click += (sender, e) =>
            {
                BarButtonClick(sender, e, 1);
            };

            statisiticsButton.Click += (sender, e) =>
            {
                BarButtonClick(sender, e, 2);
            };

            settingsButton.Click += (sender, e) =>
            {
                BarButtonClick(sender, e, 3);
            };
        }

        /// <summary>
        /// OnResume runs after OnCreate and on every return to this activity, and it refreshes only
        /// the visible page. For example, with lastState 3 only settingsLayout.UpdateData runs.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            switch(lastState)
            {
                case 0:
                    calendarActivity.UpdateData();
                    break;
                case 1:
                    dayViewLayout.UpdateData();
                    break;
                case 2:
                    graphLayout.UpdateData();
                    break;
                case 3:
                    settingsLayout.UpdateData();
                    break;
                default:
                    break;
            }



        }


        private void BarButtonClick(object sender, EventArgs e, int id)
        {
            // Tapping the tab that is already shown changes nothing and does not refresh the page.
            if (id == lastState)
            {
                return;
            }
            // The button of the page being left gets a new image before the tapped button's image
            // is set.
            switch (lastState)
            {
                case 0:
                    FindViewById<ImageButton>(Resource.Id.CalenderButton).SetImageResource(Resource.Drawable.CalenderSelectedTab);
                    break;
                case 1:
                    FindViewById<ImageButton>(Resource.Id.DayViewButton).SetImageResource(Resource.Drawable.Dayviewtab);
                    break;
                case 2:
                    FindViewById<ImageButton>(Resource.Id.StatisiticsButton).SetImageResource(Resource.Drawable.StatisticsTab);
                    break;
                case 3:
                    FindViewById<ImageButton>(Resource.Id.SettingsButton).SetImageResource(Resource.Drawable.SettinsTab);
                    break;
            }



            // The cast relies on the lambdas above forwarding the tapped ImageButton as sender.
            var button = (ImageButton)sender;
            // For example, tapping statistics from the calendar (lastState 0) gives the calendar
            // button a new image, shows only statisitcsView, sets StatisticsSelectedTab on the
            // tapped button and calls graphLayout.UpdateData. lastState then becomes 2.
            switch (id)
            {
                case 0:
                    calenderView.Visibility = ViewStates.Visible;
                    dayView.Visibility = ViewStates.Gone;
                    statisitcsView.Visibility = ViewStates.Gone;
                    settingsView.Visibility = ViewStates.Gone;
                    button.SetImageResource(Resource.Drawable.CalenderSelected);
                    calendarActivity.UpdateData();
                    break;
                case 1:
                    calenderView.Visibility = ViewStates.Gone;
                    dayView.Visibility = ViewStates.Visible;
                    statisitcsView.Visibility = ViewStates.Gone;
                    settingsView.Visibility = ViewStates.Gone;
                    button.SetImageResource(Resource.Drawable.Dayviewselected);
                    dayViewLayout.UpdateData();

                    break;
                case 2:
                    calenderView.Visibility = ViewStates.Gone;
                    dayView.Visibility = ViewStates.Gone;
                    statisitcsView.Visibility = ViewStates.Visible;
                    settingsView.Visibility = ViewStates.Gone;
                    button.SetImageResource(Resource.Drawable.StatisticsSelectedTab);
                    graphLayout.UpdateData();
                    break;
                case 3:
                    calenderView.Visibility = ViewStates.Gone;
                    dayView.Visibility = ViewStates.Gone;
                    statisitcsView.Visibility = ViewStates.Gone;
                    settingsView.Visibility = ViewStates.Visible;
                    button.SetImageResource(Resource.Drawable.SettinsSelected);
                    settingsLayout.UpdateData();
                    break;
            }
            // Recorded last, so the next tap resets the correct button and OnResume refreshes the
            // right page.
            lastState = id;
        }

        /// <summary>
        /// The empty body means the back button never leaves this screen.
        /// </summary>
        public override void OnBackPressed()
        {

        }
    }
}
