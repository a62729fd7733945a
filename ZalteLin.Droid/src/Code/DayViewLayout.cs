/*
 * Shows the scheduled posts of the next 30 days as a list grouped under date labels, and lets the
 * user open them, switch them on or off, or remove them. A refresh copies the shared post lists
 * off the UI thread, expands each schedule into dated occurrences and trims each day. It then
 * binds one row per occurrence, reusing pooled rows and labels before inflating new rows
 * asynchronously. indervidualPosts and indervidualViewElements stay index-aligned, and row
 * handlers capture that index to reach their post again. Row images come from a memory cache,
 * local files or a background download whose result is handed back on the main looper, and switch
 * changes and removals go to the server through DatabaseController.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models;
using ZalteLin.StandardLib.Models.API;


namespace ZalteLin.Droid.Code
{
    /// <summary>
    /// The layout XML must supply the child views looked up in Initalize and UpdateViewElements;
    /// this class fills the DayViewContainer list and toggles the loading and pop-up overlays.
    /// </summary>
    public class DayViewLayout : RelativeLayout, AsyncLayoutInflater.IOnInflateFinishedListener, IUpdateable
    {
        /// <summary>
        /// Inflates new rows off the UI thread; this class passes itself as the listener, so each
        /// finished view comes back through OnInflateFinished.
        /// </summary>
        private AsyncLayoutInflater asyncLayoutInflater;
        /// <summary>
        /// Pool of rows no longer shown; binding takes rows from its front before it asks for a new
        /// inflate.
        /// </summary>
        private List<DayViewElement> cacheIndervidualViewElements = new List<DayViewElement>();
        /// <summary>
        /// Rows currently bound; position n shows indervidualPosts[n], and Count doubles as the
        /// index of the next post to bind.
        /// </summary>
        private List<DayViewElement> indervidualViewElements = new List<DayViewElement>();
        /// <summary>
        /// Upcoming occurrences after sorting and per-day trimming, in display order.
        /// </summary>
        private List<DayViewDataModel> indervidualPosts = new List<DayViewDataModel>();
        private DayViewDataIndeviualSort dataIndeviualSort = new DayViewDataIndeviualSort();

        /// <summary>
        /// Date headers taken off screen by a refresh; CreateDateLable reuses these before it
        /// builds a new TextView.
        /// </summary>
        private List<TextView> cacheDateLables = new List<TextView>();
        /// <summary>
        /// Date headers shown by the current binding, in the order they were added.
        /// </summary>
        private List<TextView> dateLables = new List<TextView>();

        /// <summary>
        /// Resized bitmaps of custom images keyed by image id; system images, whose ids are their
        /// own, go to SystemLoadedImages. Used on the UI thread only; the post editor removes an id
        /// whose image it replaced.
        /// </summary>
        internal static readonly Dictionary<int, Bitmap> cachedImages = new Dictionary<int, Bitmap>();
        /// <summary>
        /// Resized system-image bitmaps keyed by image id, filled when a file is loaded from disk
        /// or downloaded.
        /// </summary>
        private Dictionary<int, Bitmap> SystemLoadedImages = new Dictionary<int, Bitmap>();

        private View loadingScreen;
        private View popUpScreen;
        /// <summary>
        /// Replaced on every UpdateViewElements and cancelled at the start of
        /// UpdateCurrentElements, so downloads started for an earlier binding can tell that their
        /// row may now show another post.
        /// </summary>
        private CancellationTokenSource sCancellationTokenSource;
        /// <summary>
        /// Cache of the account's system-post links, fetched on the first removal; it stays null
        /// until a fetch succeeds.
        /// </summary>
        private List<JS_AccountSystemPostLink> jS_AccountSystemPostLinks;

        /// <summary>
        /// Row background palette indexed by row position; SetIndervidualElement shows the cycle.
        /// </summary>
        private readonly Color[] colors = new[]
        {
            Color.ParseColor("#3ACFD5"),
            Color.ParseColor("#80DBEC"),
            Color.ParseColor("#29568F"),
            Color.ParseColor("#80DBEC")
        };

        /// <summary>
        /// Each constructor only forwards to RelativeLayout; setup waits for OnFinishInflate.
        /// </summary>
        public DayViewLayout(Context context, IAttributeSet attributeSet, int defStyleAttr,
            int defStyleRes) : base(context, attributeSet, defStyleAttr, defStyleRes)
        {
        }

        public DayViewLayout(Context context, IAttributeSet attributeSet, int defStyleAttr) : base(context,
            attributeSet, defStyleAttr)
        {
        }

        public DayViewLayout(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
        }

        public DayViewLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Android calls this after the XML children exist, which is the first point at which
        /// Initalize can look them up.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Initalize();
        }


        /// <summary>
        /// These lookups need children declared in the layout XML. A DayViewLayout created in code
        /// never reaches OnFinishInflate, so these fields stay null.
        /// </summary>
        private void Initalize()
        {
            asyncLayoutInflater = new AsyncLayoutInflater(Context);
            loadingScreen = FindViewById<View>(Resource.Id.LoadingScreen);
            popUpScreen = FindViewById<View>(Resource.Id.popUpScreen);
            // Both pop-up buttons act on the post whose index SwitchIndervidual stored in
            // currentPopUpId.
            FindViewById<Button>(Resource.Id.popupKeepPost).Click += KeepButton_Click;
            FindViewById<Button>(Resource.Id.popupRemovePost).Click += RemoveButton_Click;


        }

        /// <summary>
        /// Index into indervidualPosts of the post the pop-up is asking about; -1 means none.
        /// </summary>
        private int currentPopUpId = -1;
        /// <summary>
        /// The model is read here on the UI thread, then the link removal starts in the background
        /// while every row of that post is switched off at once.
        /// </summary>
        private void RemoveButton_Click(object sender, EventArgs e)
        {
            var model = indervidualPosts[currentPopUpId];

            Task.Run(() => RemoveSystemPost(model.systemPostSchedulingModle));

            SetAllOfElement(model, false);
            popUpScreen.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// The user switched off a repeating system post but chose to keep it, so every row of it
        /// is switched back on and the pending index is cleared.
        /// </summary>
        private void KeepButton_Click(object sender, EventArgs e)
        {
            popUpScreen.Visibility = ViewStates.Gone;
            SetAllOfElement(indervidualPosts[currentPopUpId], true);
            currentPopUpId = -1;
        }
        /// <summary>
        /// Rows count as the same post when they are system rows with the same time of day and
        /// message text. That matches the post's occurrences on every shown day, and also any other
        /// system row with identical text and time.
        /// </summary>
        private void SetAllOfElement(DayViewDataModel model, bool value)
        {
            foreach ( DayViewElement element in indervidualViewElements)
            {
                if(element.DayViewType == DayViewElement.DayViewTypes.SystemPost)
                {
                    if (element.PostDate.TimeOfDay == model.postTime.TimeOfDay && element.MessageContent == model.postScheduling.jS_Post.message)
                    {
                        element.SetSwitch(value);
                    }
                }
            }
        }



        /// <summary>
        /// Full refresh: clears the data and moves the current views and labels into the caches for
        /// reuse. Call this from the thread that owns the views, which also reads these lists;
        /// ForceInvokeOnMainThread moves only the binding of the views there.
        /// </summary>
        public void UpdatePosts(PostScheduling[] customPosts, SystemPostSchedulingModle[] systemPosts, bool ForceInvokeOnMainThread = false)
        {
            indervidualPosts.Clear();
            cacheIndervidualViewElements.AddRange(indervidualViewElements);
            indervidualViewElements.Clear();

            cacheDateLables.AddRange(dateLables);
            dateLables.Clear();

            AddPosts(customPosts, systemPosts, ForceInvokeOnMainThread);
        }
        /// <summary>
        /// Appends occurrences without clearing, so a fresh list has to go through UpdatePosts.
        /// Each schedule is asked for occurrences in a 30-day window from today's local date; past
        /// ones are dropped, the rest are converted to local time, sorted and trimmed per day, and
        /// then the rows are rebound.
        /// </summary>
        public void AddPosts(PostScheduling[] customPosts, SystemPostSchedulingModle[] systemPosts, bool ForceInvokeOnMainThread = false)
        {
            TimeZone localTimeZone = TimeZone.CurrentTimeZone;

            foreach (SystemPostSchedulingModle systemPostSchedulingModle in systemPosts)
            {
                var scheduling = systemPostSchedulingModle.postScedulingModel;
                var values = GetPostsFromDB.GetDateTimes(scheduling, TimeSpan.FromDays(30), DateTime.Now.Date);
                foreach (DateTime date in values)
                {
                    // Occurrences are compared with UtcNow, so they are taken as UTC, and
                    // ToLocalTime then gives the local time used for display and for grouping by
                    // day.
                    if (date > DateTime.UtcNow)
                    {
                        // System entries carry both models, while custom entries leave
                        // systemPostSchedulingModle null; that null decides row type, image source
                        // and switch behaviour later.
                        indervidualPosts.Add(new DayViewDataModel() { systemPostSchedulingModle = systemPostSchedulingModle, postScheduling = scheduling, postTime = localTimeZone.ToLocalTime(date) });
                    }
                }
            }
            foreach (PostScheduling customPost in customPosts)
            {
                var values = GetPostsFromDB.GetDateTimes(customPost, TimeSpan.FromDays(30), DateTime.Now.Date);
                foreach (DateTime date in values)
                {
                    if (date > DateTime.UtcNow)
                    {
                        indervidualPosts.Add(new DayViewDataModel() { postScheduling = customPost, postTime = localTimeZone.ToLocalTime(date) });
                    }
                }
            }

            // The day walk below advances i only while posts match the current day and moves on at
            // the first post that doesn't, so it expects this sort to leave posts in ascending
            // date order.
            indervidualPosts.Sort(dataIndeviualSort);

            var startPoint = DateTime.Now.Date;
            var endPoint = startPoint.AddDays(30);

            List<DayViewDataModel> dayViewDataModels = new List<DayViewDataModel>();
            // Walks 31 days, today through today plus 30, and carries i across days so each post
            // is visited once. Once four active posts are kept on a day, activePosts reaches 4 and
            // every later post that day is removed, active or not. A system post is also removed
            // when its time of day is not after timeSpan. timeSpan starts at midnight and moves to
            // five minutes after each kept active system post: with one at 09:00, a post at 09:03
            // is dropped and one at 09:06 stays.
            for (int i = 0; startPoint <= endPoint; startPoint = startPoint.AddDays(1))
            {
                dayViewDataModels.Clear();
                TimeSpan timeSpan = TimeSpan.Zero;
                int activePosts = 0;
                for (; i < indervidualPosts.Count; i++)
                {
                    if (indervidualPosts[i].postTime.Date == startPoint)
                    {
                        if (activePosts <= 3)
                        {
                            if (indervidualPosts[i].systemPostSchedulingModle != null)
                            {
                                if (indervidualPosts[i].postTime.TimeOfDay > timeSpan)
                                {
                                    dayViewDataModels.Add(indervidualPosts[i]);
                                    if (indervidualPosts[i].postScheduling.jS_Post.isActive)
                                    {
                                        activePosts++;
                                        timeSpan = indervidualPosts[i].postTime.TimeOfDay.Add(TimeSpan.FromMinutes(5));
                                    }
                                }
                                else
                                {
                                    // Removing shifts the next post into slot i, so i is stepped
                                    // back and the loop's i++ lands on that post.
                                    indervidualPosts.RemoveAt(i);
                                    i--;
                                }
                            }
                            else
                            {
                                // Custom posts are never dropped for spacing, but active ones
                                // still count toward the day's limit and do not move timeSpan.
                                dayViewDataModels.Add(indervidualPosts[i]);
                                if (indervidualPosts[i].postScheduling.jS_Post.isActive)
                                {
                                    activePosts++;
                                }
                            }
                        }
                        else
                        {
                            indervidualPosts.RemoveAt(i);
                            i--;
                        }

                    }
                    else
                    {
                        break;
                    }
                }


            }

            // Moves any rows bound since UpdatePosts into the pool as well, so UpdateViewElements
            // starts from an empty bound list and can rebind every post.
            cacheIndervidualViewElements.AddRange(indervidualViewElements);
            indervidualViewElements.Clear();
            // Callers off the UI thread pass true so that the views are only touched on the main
            // looper; the trimming above has already run on the caller's thread.
            if (ForceInvokeOnMainThread)
            {
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        UpdateViewElements();
                    });
                }
            }
            else
            {
                UpdateViewElements();
            }
        }

        /// <summary>
        /// Rebuilds the container from indervidualPosts. Each post takes a pooled row while any are
        /// left; after that an asynchronous inflate is queued and OnInflateFinished binds the post
        /// later. Pooled rows are bound here first, so they take the lower indices, and queued
        /// inflates, which finish after this method returns, take the following ones.
        /// </summary>
        private void UpdateViewElements()
        {
            LinearLayout linearLayout = FindViewById<LinearLayout>(Resource.Id.DayViewContainer);
            // Clearing the container detaches pooled rows and labels before they are reused.
            linearLayout.RemoveAllViews();

            foreach (var item in cacheDateLables)
            {
                item.Visibility = ViewStates.Gone;
            }
            foreach (var item in indervidualViewElements)
            {
                item.Visibility = ViewStates.Gone;
            }

            // A new source for each rebuild; downloads started by the binds below carry its token.
            sCancellationTokenSource = new CancellationTokenSource();
            int numberOfElements = indervidualPosts.Count;

            for (int i = 0; i < numberOfElements; i++)
            {
                if (cacheIndervidualViewElements.Count > 0)
                {
                    var baseDayView = cacheIndervidualViewElements[0];
                    cacheIndervidualViewElements.RemoveAt(0);
                    DayViewDataModel dayViewDataModel = indervidualPosts[i];
                    // A date header goes before the first row and before any post whose date
                    // differs from the previous bound post. indervidualViewElements.Count is this
                    // post's index, so Count - 1 is the previous post.
                    if (indervidualViewElements.Count == 0 ||
                        dayViewDataModel.postTime.Date != indervidualPosts[indervidualViewElements.Count - 1].postTime.Date)
                    {
                        CreateDateLable(dayViewDataModel.postTime.Date, linearLayout);
                    }

                    SetIndervidualElement(baseDayView, dayViewDataModel);

                    linearLayout.AddView(baseDayView);
                }
                else
                {
                    createElements(linearLayout);
                }
            }

            // With nothing to show, a single label built for today carries a hint message in place
            // of the date.
            if (indervidualPosts.Count == 0)
            {
                CreateDateLable(DateTime.Now, linearLayout);
                dateLables[0].Text = "No post selected. Go to the calender to select dates for premade posts, or create your own custom posts.";
                loadingScreen.Visibility = ViewStates.Gone;
            }
            else if(indervidualViewElements.Count > 0)
            {
                loadingScreen.Visibility = ViewStates.Gone;
            }
        }

        #region Create/Set Views from databindings.


        /// <summary>
        /// Queues one row inflate; AsyncLayoutInflater delivers the result to OnInflateFinished on
        /// the UI thread, with this container as the parent.
        /// </summary>
        private void createElements(ViewGroup linearLayout)
        {
            asyncLayoutInflater.Inflate(Resource.Layout.indervidual_day_view_post, linearLayout, this);
        }


        /// <summary>
        /// Relies on inflates finishing in request order: the inflated view is bound to the next
        /// unbound index, which is indervidualViewElements.Count. Inflates still pending from an
        /// earlier refresh count too, so a view left over once every post is bound is dropped.
        /// </summary>
        public void OnInflateFinished(View view, int resid, ViewGroup parent)
        {
            // Drops surplus views, for example inflates queued before a refresh that left fewer
            // posts.
            if (indervidualViewElements.Count >= indervidualPosts.Count)
                return;
            // The row element is found by id inside the inflated layout, and that element is what
            // gets bound and added.
            var baseDayView = view.FindViewById<DayViewElement>(Resource.Id.AaaThis);
            DayViewDataModel dayViewDataModel = indervidualPosts[indervidualViewElements.Count];

            if (indervidualViewElements.Count == 0 ||
                dayViewDataModel.postTime.Date != indervidualPosts[indervidualViewElements.Count - 1].postTime.Date)
            {
                CreateDateLable(dayViewDataModel.postTime.Date, parent);
            }

            SetIndervidualElement(baseDayView, dayViewDataModel);

            parent.AddView(baseDayView);
            loadingScreen.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Binds one occurrence onto a row, loads its image or schedules the download, wires the
        /// row's handlers and appends the row to indervidualViewElements, which advances the next
        /// index.
        /// </summary>
        private void SetIndervidualElement(DayViewElement baseDayView, DayViewDataModel dayViewDataModel)
        {
            baseDayView.DayViewType = dayViewDataModel.systemPostSchedulingModle == null ? DayViewElement.DayViewTypes.BasePost : DayViewElement.DayViewTypes.SystemPost;
            baseDayView.PostDate = dayViewDataModel.postTime;
            baseDayView.MessageContent = dayViewDataModel.postScheduling.jS_Post.message;
            baseDayView.postTime = dayViewDataModel.postTime.TimeOfDay;

            // Colour is chosen by position before the Add: positions 0, 1, 2 and 3 get colors[1],
            // colors[2], colors[3] and colors[0], and the cycle repeats.
            baseDayView.BackgroundColor = colors[(indervidualViewElements.Count + 1) % colors.Length];

            // Inactive posts are drawn light grey, but BackgroundColor keeps the palette colour.
            baseDayView.SetBackgroudColour(dayViewDataModel.postScheduling.jS_Post.isActive ? baseDayView.BackgroundColor : Color.LightGray);

            // Only the first custom image id is used, and a custom image wins over a system image
            // when both exist.
            if (dayViewDataModel.postScheduling.jS_CustomImageIds != null &&
                dayViewDataModel.postScheduling.jS_CustomImageIds.Length > 0)
            {
                int imageId = dayViewDataModel.postScheduling.jS_CustomImageIds[0];
                if (cachedImages.ContainsKey(imageId))
                {
                    baseDayView.ImageBitmap = (cachedImages[imageId]);
                }
                else
                {
                    var strPath = CheckForImageOnLocal(imageId);
                    if (strPath == null)
                    {

                        // The shared set, guarded by its lock, lets only one bind start a download
                        // for an id; a row that binds the same id meanwhile gets no bitmap from
                        // that download.
                        lock (DataStore.HandeldImagesLock)
                        {
                            if (!DataStore.currentlyHandeldImages.Contains(imageId))
                            {
                                DataStore.currentlyHandeldImages.Add(imageId);
                                Task.Run(() => DownloadImageToLocal(imageId, baseDayView, sCancellationTokenSource.Token));
                            }
                        }


                    }
                    else
                    {
                        // The local file is loaded through BitmapHelper at 300 by 300 and kept in
                        // cachedImages, so later binds skip the disk.
                        baseDayView.ImageBitmap = (cachedImages[imageId] = BitmapHelper.LoadAndResizeBitmap(strPath, 300, 300));
                    }
                }
            }
            else if (dayViewDataModel.systemPostSchedulingModle != null &&
                     dayViewDataModel.systemPostSchedulingModle.jS_SystemImage != null &&
                     dayViewDataModel.systemPostSchedulingModle.jS_SystemImage.Length > 0)
            {
                int imageId = dayViewDataModel.systemPostSchedulingModle.jS_SystemImage[0];
                // On every bind, system images are looked up on disk under the id with a system
                // suffix, which is the name DownloadSystemImageToLocal writes.
                var strPath = CheckForImageOnLocal(imageId, true);
                if (strPath == null)
                {
                    lock (DataStore.HandeldSystemImagesLock)
                    {
                        if (!DataStore.currentlyHandeldSystemImages.Contains(imageId))
                        {
                            DataStore.currentlyHandeldSystemImages.Add(imageId);
                            // Exceptions from the system download are caught and written to the
                            // console instead of escaping the background task.
                            Task.Run(async () =>
                            {
                                try
                                {
                                    await DownloadSystemImageToLocal(imageId, baseDayView, sCancellationTokenSource.Token);
                                }
                                catch (Exception ex)
                                {
                                    Console.Write(ex);
                                }
                            });
                        }
                    }
                }
                else
                {
                    baseDayView.ImageBitmap = (SystemLoadedImages[imageId] = BitmapHelper.LoadAndResizeBitmap(strPath, 300, 300));
                }
            }
            else
            {
                // Rows with no image id get a null bitmap, which replaces whatever a recycled row
                // held.
                baseDayView.ImageBitmap = (null);
            }


            // Initialize must run after ImageBitmap is set. The download callbacks show the bitmap
            // themselves once it arrives.
            baseDayView.Initialize();
            baseDayView.SetSwitch(dayViewDataModel.postScheduling.jS_Post.isActive);
            // The index is captured before Add, so it equals this element's position in both
            // lists. Handlers are added on every bind; Initialize above has dropped those of a
            // recycled view's earlier binds.
            int id = indervidualViewElements.Count;
            baseDayView.PostClickedEvent += () => BaseDayViewPostClickedEvent(id);
            // Switch changes go to the thread pool because SwitchIndervidual awaits server calls.
            baseDayView.PostSwitchedEvent += (val) => Task.Run(() => SwitchIndervidual(val,id));
            baseDayView.Visibility = ViewStates.Visible;
            indervidualViewElements.Add(baseDayView);
        }

        #endregion

        /// <summary>
        /// Reuses the oldest pooled label, or builds a bold, grey, padded one. It then sets the
        /// text to the weekday name, two-digit day and month name in the current culture, records
        /// the label in dateLables and appends it to parent.
        /// </summary>
        private void CreateDateLable(DateTime date, ViewGroup parent)
        {
            TextView tempDate;
            if (cacheDateLables.Count > 0)
            {
                tempDate = cacheDateLables[0];
                cacheDateLables.RemoveAt(0);
                tempDate.Visibility = ViewStates.Visible;
            }
            else
            {

                LinearLayout.LayoutParams imageParams = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                tempDate = new TextView(Context) { LayoutParameters = imageParams };

                tempDate.Gravity = GravityFlags.Center;
                tempDate.SetPadding(50, 50, 50, 50);
                tempDate.TextAlignment = TextAlignment.TextEnd;
                tempDate.SetTypeface(tempDate.Typeface, TypefaceStyle.Bold);
                tempDate.SetTextColor(Color.ParseColor("#747474"));
            }

            tempDate.Text = date.ToString("dddd dd MMMM");
            dateLables.Add(tempDate);
            parent.AddView(tempDate);
        }

        /// <summary>
        /// Finds a stored image by file-name pattern: custom images are saved as the id plus an
        /// extension, system ones as the id, "system" and an extension. A single match is returned.
        /// With several matches, the first path containing the id and a dot wins: for id 12 with
        /// 12.png and 12.jpg, that is whichever one GetFiles lists first. A missing folder or no
        /// match gives null.
        /// </summary>
        private string CheckForImageOnLocal(int id, bool systemPost = false)
        {
            if(!System.IO.Directory.Exists(DataStore.ImageStoragePath))
                return null;

            string[] paths = System.IO.Directory.GetFiles(DataStore.ImageStoragePath, id + (systemPost ? "system" : "") + ".*");
            if (paths.Length == 1)
                return paths[0];

            foreach (var item in paths)
            {
                if (item.Contains(id + "."))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Fetches the image record, downloads its leased URL to a file named by the id and the
        /// record's extension, then hands the resized bitmap to the row on the main looper. A
        /// missing record, an existing file or a cancelled token releases the id from the shared
        /// set and returns without touching the row.
        /// </summary>
        private async Task DownloadImageToLocal(int imageId, DayViewElement baseDayView, CancellationToken token)
        {
            CustomPostImage customPostImage = await DatabaseController.FetchEntry<CustomPostImage>(CustomPostImage.GetApiRefrence,
                imageId, AuthenticationStore.instance, 5);


            if (customPostImage == null)
            {
                lock (DataStore.HandeldImagesLock)
                {
                    DataStore.currentlyHandeldImages.Remove(imageId);
                }

                return;
            }

            // For id 12 with ".png" this builds a path ending in 12.png, which
            // CheckForImageOnLocal finds with "12.*". The path is plain concatenation, so
            // ImageStoragePath needs a trailing separator for the file to land inside that folder.
            var imagePath = DataStore.ImageStoragePath + imageId + customPostImage.fileExstention;

            if (System.IO.File.Exists(imagePath))
            {
                lock (DataStore.HandeldImagesLock)
                {
                    DataStore.currentlyHandeldImages.Remove(imageId);
                }
                return;
            }

            if (!System.IO.Directory.Exists(DataStore.ImageStoragePath))
            {
                System.IO.Directory.CreateDirectory(DataStore.ImageStoragePath);
            }

            var client = new WebClient();
            Uri uri = new Uri(customPostImage.leasedUrl);
            //Download Image
            var content = await client.DownloadDataTaskAsync(uri);

            //Save Image
            using (System.IO.FileStream fs =
                new System.IO.FileStream(imagePath, System.IO.FileMode.OpenOrCreate))
            {
                await fs.WriteAsync(content, 0, content.Length);
            }

            // Cancellation is checked only after the write, so the file stays on disk for a later
            // bind to find.
            if (token.IsCancellationRequested)
            {
                lock (DataStore.HandeldImagesLock)
                {
                    DataStore.currentlyHandeldImages.Remove(imageId);
                }
                return;
            }

            // Bitmap and view work is posted to the main looper. Initialize already ran during
            // binding, so the ImageView is set directly as well as ImageBitmap.
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {

                    baseDayView.ImageBitmap = (cachedImages[imageId] = BitmapHelper.LoadAndResizeBitmap(imagePath, 300, 300));
                    ImageView image = baseDayView.FindViewById<ImageView>(Resource.Id.imageImageView);
                    image.SetImageBitmap(baseDayView.ImageBitmap);
                    image.Visibility = ViewStates.Visible;
                });
            }
        }

        /// <summary>
        /// Same flow for system images: the thumbnail URL is saved under the id plus "system.jpg",
        /// and the id is released from the shared set once the file is written. Cancellation is
        /// checked on the main thread just before the row is touched.
        /// </summary>
        private async Task DownloadSystemImageToLocal(int imageId, DayViewElement baseDayView, CancellationToken token)
        {
            JS_SystemImage jS_SystemImage = await DatabaseController.FetchEntry<JS_SystemImage>(JS_SystemImage.GetApiRefrence,
                imageId, AuthenticationStore.instance, 5);

            if (jS_SystemImage == null)
            {
                lock (DataStore.HandeldSystemImagesLock)
                {
                    DataStore.currentlyHandeldSystemImages.Remove(imageId);
                }

                return;
            }

            // The name is fixed whatever the image's format, and it matches the pattern
            // CheckForImageOnLocal uses for system images.
            var imagePath = DataStore.ImageStoragePath + imageId + "system.jpg";

            if (System.IO.File.Exists(imagePath))
            {
                lock (DataStore.HandeldSystemImagesLock)
                {
                    DataStore.currentlyHandeldSystemImages.Remove(imageId);
                }
                return;
            }

            if (!System.IO.Directory.Exists(DataStore.ImageStoragePath))
            {
                System.IO.Directory.CreateDirectory(DataStore.ImageStoragePath);
            }

            var client = new WebClient();
            Uri uri = new Uri(jS_SystemImage.thumbnailPath);
            //Download Image
            var content = await client.DownloadDataTaskAsync(uri);


            using (System.IO.FileStream fs =
                new System.IO.FileStream(imagePath, System.IO.FileMode.OpenOrCreate))
            {
                await fs.WriteAsync(content, 0, content.Length);
            }


            lock (DataStore.HandeldSystemImagesLock)
            {
                DataStore.currentlyHandeldSystemImages.Remove(imageId);
            }
            

            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    // A refresh since the download started may have bound this view to another post.
                    if (token.IsCancellationRequested)
                        return;
                    baseDayView.ImageBitmap = (SystemLoadedImages[imageId] = BitmapHelper.LoadAndResizeBitmap(imagePath, 300, 300));
                    ImageView image = baseDayView.FindViewById<ImageView>(Resource.Id.imageImageView);
                    image.SetImageBitmap(baseDayView.ImageBitmap);
                    image.Visibility = ViewStates.Visible;
                });
            }
        }

        /// <summary>
        /// Opens the GetPostData screen for a tapped row. It passes the post's stored start date,
        /// not the tapped occurrence, with a zero-based month, so March goes as 2. Custom posts
        /// send their PostScheduling as JSON under PostData; system posts send their system model
        /// under SystemLink instead.
        /// </summary>
        private void BaseDayViewPostClickedEvent(int id)
        {
            var indervidualPost = indervidualPosts[id];


            var date = indervidualPost.postScheduling.jS_Post.startTime;
            Intent intent = new Intent(Context, typeof(GetPostData));
            intent.PutExtra("year", date.Year);
            intent.PutExtra("month", date.Month-1);
            intent.PutExtra("day", date.Day);

            if (indervidualPost.systemPostSchedulingModle == null)
            {
                intent.PutExtra("PostData", JsonConvert.SerializeObject(indervidualPost.postScheduling));
            }
            else
            {
                intent.PutExtra("SystemLink", JsonConvert.SerializeObject(indervidualPost.systemPostSchedulingModle));
            }

            Context.StartActivity(intent);
        }
        /// <summary>
        /// Deletes the account's link to a system post on the server and drops the post from
        /// DataStore.SystemPosts. The link list is fetched on first use and cached. If the post is
        /// not in the cache, the list is fetched once more; this covers links made by
        /// AddSystemPost, which are not added to the cache. A failed fetch leaves the cache null
        /// and returns, so the next call fetches again.
        /// </summary>
        private async Task RemoveSystemPost(SystemPostSchedulingModle systemPostSchedulingModle)
        {

            if (jS_AccountSystemPostLinks == null)
            {
                var systemPostLinks =
                    await DatabaseController.FetchUserEntry<JS_AccountSystemPostLink>(
                        JS_AccountSystemPostLink.GetAccountApiRefrence, AuthenticationStore.instance, 5);

                jS_AccountSystemPostLinks = systemPostLinks == null ? null : new List<JS_AccountSystemPostLink>(systemPostLinks);
                if (jS_AccountSystemPostLinks == null)
                {
                    return;
                }
            }

            var link =
                jS_AccountSystemPostLinks.Find(e => e.systemPostId == systemPostSchedulingModle.systemPostID);

            if (link != null)
            {
                await DatabaseController.DeleteEntry(link, link.id, AuthenticationStore.instance, 5);
                jS_AccountSystemPostLinks.Remove(link);
                lock (DataStore.SystemPostListLock)
                {
                    DataStore.SystemPosts.Remove(systemPostSchedulingModle);
                }
            }
            else
            {
                var systemPostLinks =
                    await DatabaseController.FetchUserEntry<JS_AccountSystemPostLink>(
                        JS_AccountSystemPostLink.GetAccountApiRefrence, AuthenticationStore.instance, 5);

                jS_AccountSystemPostLinks = systemPostLinks == null ? null : new List<JS_AccountSystemPostLink>(systemPostLinks);
                if (jS_AccountSystemPostLinks == null)
                {
                    return;
                }

                link =
                    jS_AccountSystemPostLinks.Find(e => e.systemPostId == systemPostSchedulingModle.systemPostID);

                if (link != null)
                {
                    await DatabaseController.DeleteEntry(link, link.id, AuthenticationStore.instance, 5);
                    jS_AccountSystemPostLinks.Remove(link);
                    lock (DataStore.SystemPostListLock)
                    {
                        DataStore.SystemPosts.Remove(systemPostSchedulingModle);
                    }
                }
            }
            
        }

        /// <summary>
        /// Creates a new account link for the system post, then adds the post to
        /// DataStore.SystemPosts only after the server call has been awaited.
        /// </summary>
        private async Task AddSystemPost(SystemPostSchedulingModle systemPostSchedulingModle)
        {
            await DatabaseController.PostEntry(
                new JS_AccountSystemPostLink() { systemPostId = systemPostSchedulingModle.systemPostID },
                AuthenticationStore.instance, 5);

            lock (DataStore.SystemPostListLock)
            {
                DataStore.SystemPosts.Add(systemPostSchedulingModle);
            }
        }

        /// <summary>
        /// Runs on the thread pool when a row's switch changes. Switching a system post on creates
        /// its link. Switching it off asks through the pop-up when jS_PostWeeks is non-empty, and
        /// otherwise removes the link at once. Custom posts update isActive in place and save the
        /// whole schedule, with no call when the flag already matches.
        /// </summary>
        private async Task SwitchIndervidual(bool value, int id)
        {
            DayViewDataModel data = indervidualPosts[id];

            if (data.systemPostSchedulingModle != null)
            {
                if (value)
                {
                    await AddSystemPost(data.systemPostSchedulingModle);
                }
                else
                {
                    if (data.postScheduling.jS_PostWeeks.Length > 0)
                    {
                        DisplayPopup();
                        // Stored so the pop-up buttons know which post to act on; they read it on
                        // the UI thread after the pop-up appears.
                        currentPopUpId = id;
                    }
                    else
                    {
                        await RemoveSystemPost(data.systemPostSchedulingModle);
                    }

                }
            }
            else if (data.postScheduling.jS_Post.isActive != value)
            {
                data.postScheduling.jS_Post.isActive = value;
                await DatabaseController.PostEntry(data.postScheduling, AuthenticationStore.instance, 5);
            }
        }

        /// <summary>
        /// Callers run on the thread pool, so the visibility change is posted to the main looper.
        /// </summary>
        private void DisplayPopup()
        {
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() =>
                {
                    popUpScreen.Visibility = ViewStates.Visible;
                });
            }
        }

        /// <summary>
        /// Starts a refresh from the UI thread: it shows the loading screen and leaves the waiting
        /// and copying to a background task.
        /// </summary>
        public void UpdateData()
        {
            loadingScreen.Visibility = ViewStates.Visible;
            Task.Run(() => UpdateCurrentElements());

        }

        /// <summary>
        /// Cancelling first lets downloads from the previous binding skip their hand-off. The
        /// method polls every half second until DataStore.SystemPosts exists, then copies both
        /// shared lists into arrays under their locks, so the lists can change while the rebuild
        /// runs.
        /// </summary>
        private async Task UpdateCurrentElements()
        {
            if (sCancellationTokenSource != null)
                sCancellationTokenSource.Cancel();
            while (DataStore.SystemPosts == null)
            await Task.Delay(500);

            SystemPostSchedulingModle[] scheduling;
            PostScheduling[] customScheduling;
            lock (DataStore.SystemPostListLock)
            {
                 scheduling = DataStore.SystemPosts.ToArray();
            }
            lock (DataStore.CutomPostListLock)
            {
                customScheduling = DataStore.CustomPosts.ToArray();
            }

            // The lists are rebuilt on the UI thread, which reads them when a row is bound or tapped.
            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() => UpdatePosts(customScheduling, scheduling));
            }
        }


    }
}
