/*
 * Shows four Syncfusion circular gauges that compare, for the current month, posts already sent
 * with posts still pending: one pair for Facebook and one for Twitter. Initalize starts two
 * background tasks. GetMonthPostHistory counts sent posts from the server's history, and
 * GetUpcomingPosts counts pending posts from the scheduling lists in DataStore. Each task then
 * posts LayoutCircles to the main thread, which draws only once the gauges exist; the first layout
 * pass creates them and later passes update them. UpdateData, from IUpdateable, reruns the pending
 * count, and isUpdateing stops runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.ModelCells;
using ZalteLin.StandardLib.Models;
using ZalteLin.StandardLib.Models.API;
using Syncfusion.Licensing;
using Android.Util;
using ZalteLin.Droid.Authentication;
using Newtonsoft.Json;
using Com.Syncfusion.Gauges.SfCircularGauge;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Content.Res;
using Com.Syncfusion.DataForm;
using Android.Graphics;

namespace ZalteLin.Droid.Code
{
    public class GraphLayout : LinearLayout, IUpdateable
    {
        /// <summary>
        /// This stays null until the history request succeeds. LayoutCircles leaves the gauges at
        /// their initial values until then, and Initalize requests the history only while it is
        /// null.
        /// </summary>
        private JS_PostHistory[] monthPostHistory;
        /// <summary>
        /// Comparer for the pending list; the day walk in GetUpcomingPosts only works if it leaves
        /// posts in ascending date order.
        /// </summary>
        private readonly DayViewDataIndeviualSort dataIndeviualSort = new DayViewDataIndeviualSort();
        private int postScedualedCountTwitter;   //used in posts pending count
        private int postScedualedCountFacebook;  //used in posts pending count
        private int pastFacebookPosts;           //used in past posts count
        private int pastTwitterPosts;            //used in past posts count
        private int? postsInNextMonth;           //used in total posts
        /// <summary>
        /// Slots 0 and 1 are the Facebook pending and sent gauges, and slots 2 and 3 are the
        /// Twitter ones. The array exists after Initalize, but its slots stay null until the first
        /// LayoutCircles call creates them.
        /// </summary>
        private SfCircularGauge[] sfCircularGauges;
        private GridLayout facebookGrid;
        private GridLayout twitterGrid;
        /// <summary>
        /// Set by UpdateData and cleared by GetUpcomingPosts just before it hands its counts to the
        /// main thread.
        /// </summary>
        private bool isUpdateing;

        public GraphLayout(Context context, IAttributeSet attributeSet, int defStyleAttr, int defStyleRes) : base(context, attributeSet, defStyleAttr, defStyleRes) { }

        public GraphLayout(Context context, IAttributeSet attributeSet, int defStyleAttr) : base(context, attributeSet, defStyleAttr) { }

        public GraphLayout(Context context, IAttributeSet attributeSet) : base(context, attributeSet) { }

        public GraphLayout(Context context) : base(context) { }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Initalize();
        }

        protected void Initalize()
        {
            // The license is registered before any gauge is created in LayoutCircles.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            facebookGrid = FindViewById<GridLayout>(Resource.Id.facebook_graph_grid);
            twitterGrid = FindViewById<GridLayout>(Resource.Id.twitter_graph_grid);

            sfCircularGauges = new SfCircularGauge[4];
            if (monthPostHistory == null)
            { 
                // History is fetched once per instance; later refreshes through UpdateData recount
                // only the pending posts.
                Task.Run(() => GetMonthPostHistory());
            }
            Task.Run(() => { GetUpcomingPosts(); });
        }

        /// <summary>
        /// gets posted content from the current month
        /// </summary>
        private async Task GetMonthPostHistory()
        {
            // startTime is the first of this month: on the 17th, AddDays(-16) gives the 1st, and
            // endTime is then the 1st of the next month.
            DateTime currentTime = DateTime.Today;
            DateTime startTime = currentTime.AddDays(-(currentTime.Day - 1));
            DateTime endTime = startTime.AddMonths(1);

            // The reply is raw JSON; a null reply leaves every count and gauge untouched.
            string returnJson = await DatabaseController.PostEntry<TimeFrameModel>(
                                                                new TimeFrameModel { StartTime = startTime, EndTime = endTime },
                                                                AuthenticationStore.instance,
                                                                5,
                                                                JS_PostHistory.PostTimeLimited);
            if (returnJson != null)
            {
                monthPostHistory = JsonConvert.DeserializeObject<JS_PostHistory[]>(returnJson);

                // Entries outside the current calendar month by the local clock are skipped; a
                // post with both platforms set counts once for each.
                DateTime currentTimeNow = DateTime.Now;
                foreach (JS_PostHistory monthPost in monthPostHistory)
                {
                    if (monthPost.postTime.Month == currentTimeNow.Month && monthPost.postTime.Year == currentTimeNow.Year)
                    {
                        if (monthPost.postToFacebook != null && monthPost.postToFacebook.Length > 0)
                        {
                            pastFacebookPosts++;
                        }
                        if (monthPost.postToTwitter != null && monthPost.postToTwitter.Length > 0)
                        {
                            pastTwitterPosts++;
                        }
                    }
                }

                // Before the gauges exist there is nothing to update, because the first layout
                // pass creates them and reads these counts. LayoutCircles touches views, so it is
                // posted to the main looper instead of running on this task's thread.
                if (sfCircularGauges[0] != null)
                {
                    using (Handler handler = new Handler(Looper.MainLooper))
                    {
                        handler.Post(LayoutCircles);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. It expands every system and custom schedule into post times,
        /// walks the days from today to the end of the month counting active posts per platform,
        /// and hands the counts to the main thread.
        /// </summary>
        private void GetUpcomingPosts()
        {
            SystemPostSchedulingModle[] systemPosts;
            PostScheduling[] customPosts;
            // The shared lists are copied to arrays under their locks, so the long expansion below
            // does not hold the locks; logout takes the same locks when it sets these lists to
            // null.
            lock (DataStore.SystemPostListLock)
            {
                systemPosts = DataStore.SystemPosts.ToArray();
            }
            lock (DataStore.CutomPostListLock)
            {
                customPosts = DataStore.CustomPosts.ToArray();
            }

            List<DayViewDataModel> postsToSort = new List<DayViewDataModel>();
            // Pending counts are rebuilt from scratch on each refresh, unlike the past counts. They
            // are counted here and handed to the UI thread, which draws from them, at the end.
            int scedualedCountFacebook = 0, scedualedCountTwitter = 0;
            int currentDayPosts = 0;

            foreach (SystemPostSchedulingModle systemPost in systemPosts)
            {
                PostScheduling postScheduling = systemPost.postScedulingModel;
                // GetDateTimes expands a schedule into concrete times over 30 days from today's
                // date. System posts keep only times still in the future, while custom posts keep
                // every time returned.
                DateTime[] postTimes = GetPostsFromDB.GetDateTimes(postScheduling, TimeSpan.FromDays(30), DateTime.Now.Date);
                foreach (DateTime time in postTimes)
                {
                    if (time > DateTime.Now)
                    {
                        postsToSort.Add(new DayViewDataModel { systemPostSchedulingModle = systemPost, postScheduling = postScheduling, postTime = time.ToLocalTime() });
                    }
                }
            }

            foreach (PostScheduling customPost in customPosts)
            {
                DateTime[] postTimes = GetPostsFromDB.GetDateTimes(customPost, TimeSpan.FromDays(30), DateTime.Now.Date);
                foreach (DateTime time in postTimes)
                {
                    DayViewDataModel currentPost = new DayViewDataModel { postScheduling = customPost, postTime = time.ToLocalTime() };
                    postsToSort.Add(currentPost);
                }
            }

            // The day walk below consumes this list from front to back, so earlier dates must come
            // first.
            postsToSort.Sort(dataIndeviualSort);
            DateTime currentTime = DateTime.Now.Date;

            // The end of the current month
            DateTime endOfMonth = currentTime.AddDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month) - currentTime.Day + 0.99);
            List<DayViewDataModel> currentDayDataModels = new List<DayViewDataModel>();

            int index = 0;
            // There is one pass per calendar day from today. index carries over between days, so
            // each sorted post is examined at most once, and posts dated after the month's end are
            // never reached.
            for (; currentTime <= endOfMonth; currentTime = currentTime.AddDays(1))
            {
                TimeSpan dayPost = new TimeSpan();

                currentDayDataModels.Clear();
                for (; index < postsToSort.Count && postsToSort[index].postTime.Date == currentTime; index++)
                {
                    // Custom posts, which have no system model, always pass this check; system
                    // posts pass only when the time of their first post day is not before dayPost.
                    if (postsToSort[index].systemPostSchedulingModle == null
                        || (!(postsToSort[index].postScheduling.jS_PostDays[0].postTime < dayPost) && currentDayDataModels.Count <= 4))
                    {
                        // Inactive schedules are skipped. An active post aimed at both platforms
                        // adds to both per-platform counts but only once to currentDayPosts.
                        if (postsToSort[index].postScheduling.jS_Post.isActive)
                        {
                            currentDayPosts++;
                            if (postsToSort[index].postScheduling.jS_Post.isPostingToFacebook)
                            {
                                scedualedCountFacebook++;
                            }
                            if (postsToSort[index].postScheduling.jS_Post.isPostingToTwitter)
                            {
                                scedualedCountTwitter++;
                            }
                        }
                    }
                }
            }
            // The total of active posts from today to the month's end, across both platforms.
            postsInNextMonth = currentDayPosts;

            // Cleared before the hand-off so that UpdateData can start the next refresh.
            isUpdateing = false;
            using (Handler handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    // The counts are assigned inside the posted action, on the main thread where
                    // LayoutCircles reads them, so both change together between draws.
                    postScedualedCountFacebook = scedualedCountFacebook;
                    postScedualedCountTwitter = scedualedCountTwitter;
                    if (sfCircularGauges[0] != null)
                    {
                        LayoutCircles();
                    }
                });
            }
        }

        /// <summary>
        /// Every layout pass after Initalize redraws the gauges: the first pass creates them, and
        /// later passes refresh them from the current counts.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (sfCircularGauges != null)
            {
                LayoutCircles();
            }
        }

        /// <summary>
        /// Must run on the main thread. The first call creates all four gauges at zero; later calls
        /// update them, but only once the sent-post history has loaded.
        /// </summary>
        public void LayoutCircles()
        {
            // Two gauges share each grid's width, and 100 pixels of height are left for the
            // caption under each one; the Twitter gauges are also sized from the Facebook grid.
            int width = facebookGrid.Width / 2;
            int height = facebookGrid.Height - 100;

            if (sfCircularGauges[0] == null)
            {
                CreateCircleDesplay(ref sfCircularGauges[0], facebookGrid, 0, width, height, "Post Pending");
                CreateCircleDesplay(ref sfCircularGauges[1], facebookGrid, 0, width, height, "Posts Sent");
                CreateCircleDesplay(ref sfCircularGauges[2], twitterGrid, 0, width, height, "Post Pending");
                CreateCircleDesplay(ref sfCircularGauges[3], twitterGrid, 0, width, height, "Posts Sent");
            }
            else if (monthPostHistory != null)
            {
                // Each platform's pair shows shares of one whole. With no sent posts, any pending
                // count fills its ring to 100; with none pending, the sent ring fills to 100; a
                // count of zero shows an empty ring.
                if (pastFacebookPosts == 0)
                {
                    UpdateCircleDesplay(ref sfCircularGauges[1], 0, "0");
                    if (postScedualedCountFacebook == 0)
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[0], 0, "0");
                    }
                    else
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[0], 100, postScedualedCountFacebook.ToString());
                    }
                }
                else if (postScedualedCountFacebook == 0)
                {
                    UpdateCircleDesplay(ref sfCircularGauges[0], 0, "0");
                    if (pastFacebookPosts == 0)
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[1], 0, "0");
                    }
                    else
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[1], 100, pastFacebookPosts.ToString());
                    }
                }
                else
                {
                    // Both counts are nonzero here, so the denominator is at least 2. With 3 sent
                    // and 1 pending, the rings show 75 and 25, each captioned with its count.
                    int denominator = pastFacebookPosts + postScedualedCountFacebook;
                    UpdateCircleDesplay(ref sfCircularGauges[1], (double)pastFacebookPosts / denominator * 100, pastFacebookPosts.ToString());
                    UpdateCircleDesplay(ref sfCircularGauges[0], (double)postScedualedCountFacebook / denominator * 100, postScedualedCountFacebook.ToString());
                }

                // The same rules as the Facebook pair, applied to the Twitter gauges in slots 2
                // and 3.
                if (pastTwitterPosts == 0)
                {
                    UpdateCircleDesplay(ref sfCircularGauges[3], 0, "0");
                    if (postScedualedCountTwitter == 0)
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[2], 0, "0");
                    }
                    else
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[2], 100, postScedualedCountTwitter.ToString());
                    }
                }
                else if (postScedualedCountTwitter == 0)
                {
                    UpdateCircleDesplay(ref sfCircularGauges[2], 0, "0");
                    if (pastTwitterPosts == 0)
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[3], 0, "0");
                    }
                    else
                    {
                        UpdateCircleDesplay(ref sfCircularGauges[3], 100, pastTwitterPosts.ToString());
                    }
                }
                else
                {
                    int denominator = pastTwitterPosts + postScedualedCountTwitter;
                    UpdateCircleDesplay(ref sfCircularGauges[3], (double)pastTwitterPosts / denominator * 100, pastTwitterPosts.ToString());
                    UpdateCircleDesplay(ref sfCircularGauges[2], (double)postScedualedCountTwitter / denominator * 100, postScedualedCountTwitter.ToString());
                }
            }
        }

        /// <summary>
        /// Builds one gauge into the given array slot through ref. The gauge has a 0–100 scale
        /// drawn from 45 degrees over a 270-degree sweep with no labels or ticks, a centred header,
        /// and one range filled up to outerCircleFill. The gauge and an optional caption are
        /// stacked in a vertical LinearLayout, which is added to the grid.
        /// </summary>
        private void CreateCircleDesplay(ref SfCircularGauge sfCircularGauge, GridLayout view, double outerCircleFill, int width, int height, string descriptorText = "", string valueText = "")
        {
            sfCircularGauge = new SfCircularGauge(view.Context);

            ObservableCollection<CircularScale> gaugeScales = new ObservableCollection<CircularScale>();

            sfCircularGauge.ScaleX = 1;
            sfCircularGauge.ScaleY = 1f;
            ViewGroup.LayoutParams layoutParams = new ViewGroup.LayoutParams(width, height);
            sfCircularGauge.LayoutParameters = layoutParams;

            CircularScale gaugeScale = new CircularScale
            {
                StartValue = 0,
                EndValue = 100,
                StartAngle = 45,
                SweepAngle = 270,
                RimWidth = 20,
                RadiusFactor = 0.9,
                ShowLabels = false,
                ShowTicks = false
            };
            gaugeScales.Add(gaugeScale);

            // The header shows valueText when given, otherwise the fill number; LayoutCircles
            // passes neither, so every new gauge reads "0".
            Header header;
            // Gauge labels
            if (valueText.Length == 0)
            {
                header = new Header { Text = $"{outerCircleFill.ToString()}", Position = new PointF(0.5f, 0.5f), TextColor = (int)Color.ParseColor("#000000"), TextStyle = Typeface.Create("calibri", TypefaceStyle.Bold), TextSize = 12 };
            }
            else
            {
                header = new Header { Text = $"{valueText}", Position = new PointF(0.5f, 0.5f), TextColor = (int)Color.ParseColor("#000000"), TextStyle = Typeface.Create("calibri", TypefaceStyle.Bold), TextSize = 12 };
            }

            sfCircularGauge.Headers.Add(header);

            // Custom range
            ObservableCollection<GaugeGradientStop> firstRangeColors = new ObservableCollection<GaugeGradientStop>();
            // The gradient runs from dark blue at 0 to light blue at the fill end.
            // UpdateCircleDesplay moves this second stop together with the range end, so the
            // gradient keeps spanning the filled arc.
            GaugeGradientStop firstStart = new GaugeGradientStop { Value = 0, Color = (int)Color.DarkBlue };
            firstRangeColors.Add(firstStart);
            GaugeGradientStop firstEnd = new GaugeGradientStop { Value = outerCircleFill, Color = (int)Color.LightBlue };
            firstRangeColors.Add(firstEnd);

            CircularRange firstRange = new CircularRange
            {
                StartValue = 0,
                EndValue = outerCircleFill,
                Offset = 0.9,
                Width = 20,
                GradientStops = firstRangeColors
            };
            gaugeScale.CircularRanges.Add(firstRange);

            sfCircularGauge.CircularScales = gaugeScales;

            LinearLayout linearLayout = new LinearLayout(base.Context);
            linearLayout.Orientation = Orientation.Vertical;
            linearLayout.AddView(sfCircularGauge);

            if (descriptorText.Length > 0)
            {
                TextView descriptor = new TextView(base.Context);
                descriptor.Text = descriptorText;
                descriptor.Gravity = GravityFlags.Center;
                descriptor.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                descriptor.SetTextColor(Android.Graphics.Color.CadetBlue);
                linearLayout.AddView(descriptor);
            }
            view.AddView(linearLayout);
        }

        /// <summary>
        /// Relies on the structure built by CreateCircleDesplay, since scale 0, range 0, gradient
        /// stop 1 and header 0 must exist; it can therefore run only after creation.
        /// </summary>
        private void UpdateCircleDesplay(ref SfCircularGauge sfCircularGauge, double outerCircleFill, string valueText = "")
        {
            CircularScale gaugeScale = sfCircularGauge.CircularScales[0];
            // The range is changed only when the fill differs, so an unchanged value leaves the
            // arc as it is.
            if (gaugeScale.CircularRanges[0].EndValue != outerCircleFill)
            {
                CircularRange range = gaugeScale.CircularRanges[0];
                range.EndValue = outerCircleFill;
                range.GradientStops[1].Value = outerCircleFill;
            }

            Header header = sfCircularGauge.Headers[0];
            // An empty valueText falls back to the fill number, as it does at creation.
            if (valueText.Length == 0)
            {
                header.Text = outerCircleFill.ToString();
            }
            else
            {
                header.Text = $"{valueText}";
            }
        }

        /// <summary>
        /// The request is skipped while a refresh is running; the flag is reset near the end of
        /// GetUpcomingPosts.
        /// </summary>
        public void UpdateData()
        {
            if (!isUpdateing)
            {
                isUpdateing = true;
                Task.Run(() => { GetUpcomingPosts(); });
            }
        }
    }
}
