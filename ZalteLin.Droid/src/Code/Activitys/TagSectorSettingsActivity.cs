/*
 * Lets the signed-in user choose which sectors and tags their account follows, along with a
 * general-posts switch, and saves the difference to the server. OnCreate loads the full sector and
 * tag catalogues and the account's current links. It records each id's selected state in two
 * dictionaries and shows them as toggle buttons, two per row, whose clicks flip those entries.
 * Saving runs on a background task: it re-reads the server links, works out which links to create
 * and which to delete, waits for the user to confirm in an overlay, then applies the changes and
 * updates the shared DataStore caches under their locks. Last, it clears the account's system post
 * links, requests system posts for the new selection over a two-month window, links those that
 * fall on days that already had posts, and closes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models.API;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using System.Threading;
using ZalteLin.StandardLib.Models;
using Microsoft.AppCenter.Push;
using Android.OS;
using Microsoft.AppCenter.Crashes;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(Label = "Smart", Icon = "@drawable/Applogo",
       ScreenOrientation = ScreenOrientation.Portrait)]

    public class TagSectorSettingsActivity : Activity
    {
        /// <summary>
        /// Background tint for a checked capsule; the selected background colour is reused as the
        /// unselected text colour, so the two states swap colours.
        /// </summary>
        Color selecedBackgroundColor = Color.ParseColor("#2D486A");
        Color unselecedBackgroundColor = Color.ParseColor("#E6E6E6");

        Color selecedTextColor = Color.ParseColor("#FFFFFF");
        Color unselecedTextColor = Color.ParseColor("#2D486A");

        /// <summary>
        /// Maps each catalogue sector id to whether it is selected. It is filled once in OnCreate,
        /// flipped by SectorButton, and compared with the server's links when saving.
        /// </summary>
        Dictionary<int, bool> selectedSectors = new Dictionary<int, bool>();
        /// <summary>
        /// Same role as selectedSectors, for tag ids, flipped by TagButton.
        /// </summary>
        Dictionary<int, bool> selectedTags = new Dictionary<int, bool>();

        /// <summary>
        /// Static, so it is shared by every instance of this activity. Each save replaces it with a
        /// new source, and its token is checked between server steps, so a cancel stops the
        /// remaining steps.
        /// </summary>
        static CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Set on the UI thread when a save starts and cleared in the task's finally block. Extra
        /// taps on save during a running save are ignored.
        /// </summary>
        bool savingTagsSectors = false;

        /// <summary>
        /// Written by the overlay's Continue and Cancel handlers on the UI thread, and polled by
        /// PopupChangeConfermaition on the background task.
        /// </summary>
        PopupState currentPopupState;
        /// <summary>
        /// Full sector catalogue. OnCreate fetches it only when it is null, and it is used later to
        /// map button text back to ids and ids back to names.
        /// </summary>
        private JS_Sector[] jS_Sectors;
        private JS_Tag[] jS_Tags;
        /// <summary>
        /// Its Checked value is read on the UI thread when save is pressed and handed to the upload
        /// task as a plain bool.
        /// </summary>
        private Switch generalPostSwitch;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.TagSectorSettingsLayout);
            FindViewById<Button>(Resource.Id.save).Click += NextButton;
            FindViewById<Button>(Resource.Id.cancelBackfall).Click += CancelButton_Click;
            FindViewById<Button>(Resource.Id.continueBackfall).Click += ContinueButton_Click;

            generalPostSwitch = FindViewById<Switch>(Resource.Id.postSwitch);
            // With no AccountInfo, the switch keeps the state set in the layout.
            if (AuthenticationStore.AccountInfo != null)
            {
                generalPostSwitch.Checked = AuthenticationStore.AccountInfo.generalPost;
            }

            LinearLayout linearLayoutSector = FindViewById<LinearLayout>(Resource.Id.linearLayout_Sectors);
            if (jS_Sectors is null)
            {
                // Blocks on the server call with GetAwaiter().GetResult(), so the screen is not
                // built until the catalogue arrives.
                jS_Sectors = DatabaseController.FetchUserEntry<JS_Sector>(JS_Sector.GetApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
            }
            // A sector counts as selected when any of the account's existing links carries its id.
            var accountSectors = DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();

            foreach (JS_Sector sector in jS_Sectors)
            {
                // Dictionary.Add throws ArgumentException if the catalogue holds the same id
                // twice.
                selectedSectors.Add(sector.id, accountSectors.Any(e => e.sectorId == sector.id));
            }

            LinearLayout.LayoutParams linearLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            LinearLayout.LayoutParams buttonParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
            // The same LayoutParams instance is shared by every sector and tag button, giving each
            // one 25 px right and bottom margins.
            buttonParams.SetMargins(0, 0, 25, 25);
            // Steps by two so each row holds up to two buttons; for example, five sectors give
            // rows (0,1), (2,3) and (4).
            for (int i = 0, l = jS_Sectors.Length; i < l; i += 2)
            {
                LinearLayout linearLayout = new LinearLayout(this)
                {
                    Orientation = Android.Widget.Orientation.Horizontal,
                    LayoutParameters = linearLayoutParams
                };
                linearLayout.SetGravity(GravityFlags.Center);

                // TextOn and TextOff are both set to the name, so toggling never changes the
                // label. SectorButton relies on this to find the sector from the button text.
                var firstButton = new ToggleButton(this)
                {
                    Checked = selectedSectors[jS_Sectors[i].id],
                    Text = jS_Sectors[i].name,
                    TextOff = jS_Sectors[i].name,
                    TextOn = jS_Sectors[i].name
                };
                firstButton.SetBackgroundResource(Resource.Drawable.shape_capsule);
                // The initial tint and text colour follow the initial checked state; the click
                // handler repeats this after each toggle.
                firstButton.Background.SetTint(firstButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                firstButton.SetTextColor(firstButton.Checked ? selecedTextColor : unselecedTextColor);
                firstButton.Click += SectorButton;
                firstButton.LayoutParameters = buttonParams;
                linearLayout.AddView(firstButton);

                // With an odd count, the last row gets only the first button.
                if (i + 1 < l)
                {
                    var secondButton = new ToggleButton(this)
                    {
                        Checked = selectedSectors[jS_Sectors[i + 1].id],
                        Text = jS_Sectors[i + 1].name,

                    };
                    secondButton.SetBackgroundResource(Resource.Drawable.shape_capsule);
                    // The chained assignment sets both Text and TextOff to the sector name.
                    secondButton.TextOff = secondButton.Text = jS_Sectors[i + 1].name;
                    secondButton.TextOn = jS_Sectors[i + 1].name;
                    secondButton.Background.SetTint(secondButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                    secondButton.SetTextColor(secondButton.Checked ? selecedTextColor : unselecedTextColor);
                    secondButton.Click += SectorButton;
                    secondButton.LayoutParameters = buttonParams;
                    linearLayout.AddView(secondButton);
                }


                linearLayoutSector.AddView(linearLayout);
            }

            LinearLayout linearLayoutTag = FindViewById<LinearLayout>(Resource.Id.linearLayout_Tags);
            // Tags are loaded and laid out the same way as sectors, except that tag rows are not
            // given centred gravity.
            if (jS_Tags is null)
            {
                jS_Tags = DatabaseController.FetchUserEntry<JS_Tag>(JS_Tag.GetApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
            }
            var accountTags = DatabaseController.FetchUserEntry<JS_AccountTagLink>(JS_AccountTagLink.GetApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();

            foreach (JS_Tag tag in jS_Tags)
            {
                selectedTags.Add(tag.id, accountTags.Any(e => e.tagId == tag.id));
            }
            for (int i = 0, l = jS_Tags.Length; i < l; i += 2)
            {
                LinearLayout linearLayout = new LinearLayout(this)
                {
                    Orientation = Android.Widget.Orientation.Horizontal,
                    LayoutParameters = linearLayoutParams
                };

                var firstButton = new ToggleButton(this)
                {
                    Checked = selectedTags[jS_Tags[i].id],
                    Text = jS_Tags[i].name,
                    TextOff = jS_Tags[i].name,
                    TextOn = jS_Tags[i].name,
                };
                firstButton.SetBackgroundResource(Resource.Drawable.shape_capsule);
                firstButton.Background.SetTint(firstButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                firstButton.SetTextColor(firstButton.Checked ? selecedTextColor : unselecedTextColor);
                firstButton.Click += TagButton;
                firstButton.LayoutParameters = buttonParams;
                linearLayout.AddView(firstButton);

                if (i + 1 < l)
                {
                    var secondButton = new ToggleButton(this)
                    {
                        Checked = selectedTags[jS_Tags[i + 1].id],
                        Text = jS_Tags[i + 1].name,

                    };
                    secondButton.SetBackgroundResource(Resource.Drawable.shape_capsule);
                    secondButton.TextOff = secondButton.Text = jS_Tags[i + 1].name;
                    secondButton.TextOn = jS_Tags[i + 1].name;
                    secondButton.Background.SetTint(secondButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                    secondButton.SetTextColor(secondButton.Checked ? selecedTextColor : unselecedTextColor);
                    secondButton.Click += TagButton;
                    secondButton.LayoutParameters = buttonParams;
                    linearLayout.AddView(secondButton);
                }


                linearLayoutTag.AddView(linearLayout);
            }

        }

        private void NextButton(object sender, System.EventArgs e)
        {
            // A save is already running, so this tap does nothing.
            if (savingTagsSectors)
            {
                return;
            }
            else
            {
                var savingLayout = FindViewById<RelativeLayout>(Resource.Id.savingLayout);
                // Shows the saving overlay and hides the save button, so it cannot be pressed
                // again until the finally block restores both.
                savingLayout.Visibility = ViewStates.Visible;
                ((Button)sender).Visibility = ViewStates.Gone;

                cancellationTokenSource = new CancellationTokenSource();
                savingTagsSectors = true;
                // The switch is read here on the UI thread, so the background task never touches
                // the widget.
                bool generalPosts = generalPostSwitch.Checked;
                // Start schedules the lambda on the thread pool. The outer Task ends at the
                // lambda's first await, but the try/catch/finally inside covers the whole upload.
                // Because the token goes to the Task constructor, a task whose token is already
                // canceled never runs.
                new Task(async () =>
                {
                    try
                    {
                        await UploadUserSelection(cancellationTokenSource.Token, generalPosts);
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged and reported with a toast on the UI thread.
                        // This includes the InvalidOperationException raised by AddSystemPosts,
                        // and in that case the activity stays open because Finish is not reached.
                        System.Console.Write(ex);
                        RunOnUiThread(() => Toast.MakeText(this, "Failed to upload changes. Please check connection", ToastLength.Long).Show());
                    }
                    finally
                    {
                        // This code runs on a background thread, so the view changes are posted to
                        // the main looper.
                        using (Handler handler = new Handler(Looper.MainLooper))
                        {
                            handler.Post(() => {
                                savingLayout.Visibility = ViewStates.Gone;
                                ((Button)sender).Visibility = ViewStates.Visible;
                            });
                        }
                        // Cleared off the UI thread once the upload, the popup cancel or the
                        // failure has finished.
                        savingTagsSectors = false;
                    }
                }, cancellationTokenSource.Token).Start();
            }
        }

        private void TagButton(object sender, EventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            // The label equals the tag name, because OnCreate sets Text, TextOn and TextOff to the
            // name.
            var title = button.Text;
            // The ToggleButton has already flipped Checked by the time Click fires, so the colours
            // follow the new state.
            button.Background.SetTint(button.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
            button.SetTextColor(button.Checked ? selecedTextColor : unselecedTextColor);
            // Linear search by name; only the first tag with a matching name is flipped. The entry
            // is flipped rather than set from Checked, so it stays in step with the button only
            // because both started equal in OnCreate.
            for (int i = 0, l = jS_Tags.Length; i < l; i++)
            {
                if (jS_Tags[i].name == title)
                {
                    selectedTags[jS_Tags[i].id] = !selectedTags[jS_Tags[i].id];
                    break;
                }
            }
        }

        private void SectorButton(object sender, EventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            var title = button.Text;
            // Same handling as TagButton, applied to sectors.
            button.Background.SetTint(button.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
            button.SetTextColor(button.Checked ? selecedTextColor : unselecedTextColor);
            for (int i = 0, l = jS_Sectors.Length; i < l; i++)
            {
                if (jS_Sectors[i].name == title)
                {
                    selectedSectors[jS_Sectors[i].id] = !selectedSectors[jS_Sectors[i].id];
                    break;
                }
            }
        }

        private async Task UploadUserSelection(CancellationToken token, bool generalPosts)
        {
            // Sector upload start
            var userSectors = await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(JS_AccountSectorLink.GetApiRefrence, AuthenticationStore.instance);
            // New links to create, and existing server links to delete, worked out against the
            // server's current state rather than the lists loaded in OnCreate.
            List<JS_AccountSectorLink> sectoresToUpload = new List<JS_AccountSectorLink>();
            List<JS_AccountSectorLink> sectoresToRemove = new List<JS_AccountSectorLink>();
            // Example: selectedSectors {1:true, 2:false, 3:true} with server links for 1 and 2
            // gives a link for 3 to upload and the link for 2 to remove; sector 1 is left alone.
            foreach (int sectorId in selectedSectors.Keys)
            {
                if (selectedSectors[sectorId])
                {
                    int tempSectorId = sectorId;
                    // With no server links, every selected id is new. This is a shortcut for the
                    // loop below finding no match.
                    if (userSectors.Length == 0)
                    {
                        sectoresToUpload.Add(new JS_AccountSectorLink() { sectorId = tempSectorId });
                        continue;
                    }
                    else
                    {
                        bool shouldAdd = true;
                        foreach (var sector in userSectors)
                        {
                            if (sector.sectorId == tempSectorId)
                            {
                                shouldAdd = false;
                                break;
                            }
                        }
                        if (shouldAdd)
                        {
                            sectoresToUpload.Add(new JS_AccountSectorLink() { sectorId = tempSectorId });
                            continue;
                        }
                    }
                }
                else
                {
                    // For an unselected id, every server link carrying it is queued, so duplicate
                    // links are all deleted.
                    if (userSectors.Length != 0)
                    {
                        int tempSectorId = sectorId;
                        foreach (var sector in userSectors)
                        {
                            if (sector.sectorId == tempSectorId)
                            {
                                sectoresToRemove.Add(sector);
                            }
                        }
                    }
                }
            }
            // Stops before the tag fetch if the save was canceled.
            token.ThrowIfCancellationRequested();

            // Tag upload start
            var userTags = await DatabaseController.FetchUserEntry<JS_AccountTagLink>(JS_AccountTagLink.GetApiRefrence, AuthenticationStore.instance);
            List<JS_AccountTagLink> tagsToUpload = new List<JS_AccountTagLink>();
            List<JS_AccountTagLink> tagsToRemove = new List<JS_AccountTagLink>();
            // Same diff as for sectors, applied to tag links.
            foreach (int tagId in selectedTags.Keys)
            {
                if (selectedTags[tagId])
                {
                    int tempTagId = tagId;
                    if (userTags.Length == 0)
                    {
                        tagsToUpload.Add(new JS_AccountTagLink() { tagId = tempTagId });
                        continue;
                    }
                    else
                    {
                        bool shouldAdd = true;
                        foreach (var tag in userTags)
                        {
                            if (tag.tagId == tempTagId)
                            {
                                shouldAdd = false;
                                break;
                            }
                        }
                        if (shouldAdd)
                        {
                            tagsToUpload.Add(new JS_AccountTagLink() { tagId = tempTagId });
                            continue;
                        }
                    }
                }
                else
                {
                    if (userTags.Length != 0)
                    {
                        int tempTagId = tagId;
                        foreach (var tag in userTags)
                        {
                            if (tag.tagId == tempTagId)
                            {
                                tagsToRemove.Add(tag);
                            }
                        }
                    }
                }
            }
            token.ThrowIfCancellationRequested();

            //Popup
            if (!await PopupChangeConfermaition())
            {
                // When the user cancels the popup, the method returns normally without writing
                // anything. NextButton's finally block restores the UI, and the activity stays
                // open.
                return;
            }

            //Upload generalPosts
            AuthenticationStore.AccountInfo.generalPost = generalPosts;
            // The cached account object is changed first and then sent whole, together with its
            // id.
            await DatabaseController.PutEntry(AuthenticationStore.AccountInfo, AuthenticationStore.AccountInfo.id, AuthenticationStore.instance);


            // Sector delete start
            foreach(var accountSector in sectoresToRemove)
            {
                // Deletes run before creates, one request at a time, with the token checked after
                // each. A cancel partway leaves the requests already sent applied on the server.
                await DatabaseController.DeleteEntry(accountSector, accountSector.id, AuthenticationStore.instance);
                token.ThrowIfCancellationRequested();
            }
            // Sector upload start
            foreach (var sector in sectoresToUpload)
            {
                await DatabaseController.PostEntry(sector, AuthenticationStore.instance);
                token.ThrowIfCancellationRequested();
            }
            // Tag delete start
            foreach (var tag in tagsToRemove)
            {
                await DatabaseController.DeleteEntry(tag, tag.id, AuthenticationStore.instance);
                token.ThrowIfCancellationRequested();
            }
            foreach (var tag in tagsToUpload)
            {
                await DatabaseController.PostEntry(tag, AuthenticationStore.instance);
                token.ThrowIfCancellationRequested();
            }

            // Brings the local tag cache in line with the server changes. First always finds a
            // name, because every queued id came from the keys built from jS_Tags.
            lock (DataStore.UserTagsListLock)
            {
                var storedTags = DataStore.UserTags;
                if (storedTags==null)
                {
                    storedTags = new List<JS_Tag>();
                }
                foreach (var tag in tagsToUpload)
                {
                    storedTags.Add(new JS_Tag() { id = tag.tagId, name = jS_Tags.First(e => e.id == tag.tagId).name });
                }
                // Removes every cached tag whose id matches a removed link.
                storedTags.RemoveAll(e => tagsToRemove.Any(b => b.tagId == e.id));
            }

            // Same cache update for sectors, under the sector lock.
            lock (DataStore.UserSectorsListLock)
            {
                var storedSectors = DataStore.UserSectors;
                if (storedSectors == null)
                {
                    storedSectors = new List<JS_Sector>();
                }
                foreach (var sector in sectoresToUpload)
                {
                    storedSectors.Add(new JS_Sector() { id = sector.sectorId, name = jS_Sectors.First(e => e.id == sector.sectorId).name });
                }
                storedSectors.RemoveAll(e => sectoresToRemove.Any(b => b.sectorId == e.id));
            }

            // Deletes all of the account's system post links on the server, so
            // CalculateNewCalender relinks them from scratch for the new selection.
            await DatabaseController.DeleteEntry<SystemPostSchedulingModle>(JS_AccountSystemPostLink.DeleteAllAccountApiRefrence, AuthenticationStore.instance);
            await CalculateNewCalender();
            // Reached only when every step succeeded and the user confirmed.
            Finish();
        }

        async Task<bool> PopupChangeConfermaition()
        {
            // Reset to waiting before the overlay is shown, so the loop cannot see the result of
            // an earlier popup.
            currentPopupState = PopupState.waiting;
            using (Handler handler = new Handler(Looper.MainLooper)) {
                // This runs on the background task, so the overlay is shown through the main
                // looper.
                handler.Post(() => {
                    FindViewById<RelativeLayout>(Resource.Id.backfall).Visibility =
                                ViewStates.Visible;
                });
            }
            // Polls every 500 ms until Continue or Cancel is tapped. The cancellation token is not
            // checked here, so the wait lasts until a button is pressed.
            while(currentPopupState == PopupState.waiting) {
                await Task.Delay(500);
            }
            // True only for Continue; Cancel yields false.
            return currentPopupState == PopupState.continued;
        }

        void ContinueButton_Click(object sender, System.EventArgs e)
        {
            // Ends the polling loop with a true result and hides the overlay.
            currentPopupState = PopupState.continued;
            FindViewById<RelativeLayout>(Resource.Id.backfall).Visibility =
                       ViewStates.Gone;
        }

        void CancelButton_Click(object sender, System.EventArgs e)
        {
            // Ends the polling loop with a false result, so no changes are uploaded.
            currentPopupState = PopupState.canceled;
            FindViewById<RelativeLayout>(Resource.Id.backfall).Visibility =
                           ViewStates.Gone;
        }


        async Task CalculateNewCalender()
        {
            // Distinct calendar days that had system posts before the change.
            List<DateTime> addDateTimes = new List<DateTime>();
            var dateTimeNow = DateTime.Now;
            // The window starts on the first day of the current month; 62 days from 1 March, for
            // example, reach 2 May.
            var startDate = new DateTime(dateTimeNow.Year, dateTimeNow.Month, 1);
            var searchTimespane = TimeSpan.FromDays(62);

            lock (DataStore.SystemPostListLock)
            {
                foreach (var systemPost in DataStore.SystemPosts)
                {
                    foreach (var dateTime in GetPostsFromDB.GetDateTimes(systemPost.postScedulingModel, searchTimespane, startDate))
                    {
                        // Only the Date part is kept, and repeated days are skipped.
                        if (!addDateTimes.Contains(dateTime.Date))
                        {
                            addDateTimes.Add(dateTime.Date);
                        }
                    }
                }
                // The cache is emptied after its days are collected, matching the server-side
                // delete done just before this call.
                DataStore.SystemPosts.Clear();
            }

            //system posts
            try
            {
                List<SystemPostSchedulingModle> postSystemSchedulingModels = new List<SystemPostSchedulingModle>();
                List<SystemPostSchedulingModle> addList = new List<SystemPostSchedulingModle>();
                SystemPostSchedulingModle[] list;
                // Requests end two calendar months after the start, for example 1 March to 1 May.
                var saveTimeFrame = startDate.AddMonths(2);
                JS_Sector[] sectorIds;
                JS_Tag[] tagIds;
                // This branch takes UserSectorsListLock, and the tag branch below takes
                // UserTagsListLock, as UploadUserSelection does.
                lock (DataStore.UserSectorsListLock)
                {
                    // When there is no cached list, the account's sectors are fetched while the
                    // lock is held, blocking, and a copy is stored in the cache.
                    if (DataStore.UserSectors == null)
                    {
                        var serverUSerSec = DatabaseController.FetchUserEntry<JS_Sector>(JS_Sector.GetAccountApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
                        DataStore.UserSectors = new List<JS_Sector>(serverUSerSec);
                        sectorIds = serverUSerSec;
                    }
                    else
                    {
                        // A snapshot is taken, so the ids can be read after the lock is released.
                        sectorIds = DataStore.UserSectors.ToArray();
                    }
                }
                lock (DataStore.UserTagsListLock)
                {
                    if (DataStore.UserTags == null)
                    {
                        var serverUSerTags = DatabaseController.FetchUserEntry<JS_Tag>(JS_Tag.GetAccountApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
                        DataStore.UserTags = new List<JS_Tag>(serverUSerTags);
                        tagIds = serverUSerTags;
                    }
                    else
                    {
                        tagIds = DataStore.UserTags.ToArray();
                    }
                }

                // Only the ids are sent to the server, in the same order as the snapshot.
                var sectorIntsDataTags = new int[sectorIds.Length];
                for (int i = 0; i < sectorIntsDataTags.Length; i++)
                {
                    sectorIntsDataTags[i] = sectorIds[i].id;
                }
                var tagIdsIntsDataTags = new int[tagIds.Length];
                for (int i = 0; i < tagIdsIntsDataTags.Length; i++)
                {
                    tagIdsIntsDataTags[i] = tagIds[i].id;
                }

                var AccountSelectedSystemPostsModle = new AccountSelectedSystemPosts()
                {
                    sectorIds = sectorIntsDataTags,
                    tagIds = tagIdsIntsDataTags,
                    timeFrame = new TimeFrameModel()
                    {
                        StartTime = startDate,
                        EndTime = saveTimeFrame
                    }
                };
                // The POST returns a JSON string, which is deserialized into the system posts that
                // match the new sectors, tags and window.
                postSystemSchedulingModels = JsonConvert.DeserializeObject<SystemPostSchedulingModle[]>(await DatabaseController.PostEntry(AccountSelectedSystemPostsModle, AuthenticationStore.instance)).ToList();
                lock (DataStore.SystemPostListLock)
                {
                    // The result of DataStore.AddPosts seeds addList, and list is a snapshot used
                    // to skip posts already held in the cache.
                    addList = DataStore.AddPosts(DataStore.SystemPosts, addList);
                    list = DataStore.SystemPosts.ToArray();
                }
                foreach (var newItem in postSystemSchedulingModels)
                {
                    // Contains compares with SystemPostSchedulingModle's Equals.
                    if (!list.Contains(newItem))
                    {
                        // A new post is kept if at least one of its dates in the window falls on a
                        // day that had posts before, and break adds it only once. For example,
                        // with old posts on the 3rd and 10th, a post on the 10th and 17th is kept,
                        // and one only on the 20th is dropped.
                        foreach (var dateTime in GetPostsFromDB.GetDateTimes(newItem.postScedulingModel, searchTimespane, startDate))
                        {
                            if (addDateTimes.Contains(dateTime.Date))
                            {
                                addList.Add(newItem);
                                break;
                            }
                        }
                    }
                }

                await AddSystemPosts(addList);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                // Thrown on, so the save is not closed as done.
                throw;
            }
        }
        async Task AddSystemPosts(List<SystemPostSchedulingModle> addList)
        {
            // The ids go to the server as one batch, and they are added to the local cache only
            // after that request succeeds.
            if (await DatabaseController.PostEntry(JsonConvert.SerializeObject(addList.Select(e => new JS_AccountSystemPostLink() { systemPostId = e.systemPostID }).ToArray()),
                "api/AccountSystemPostLink/AddMeny",
                AuthenticationStore.instance) == null)
            {
                // A null response counts as failure. The exception passes through
                // CalculateNewCalender's rethrow and UploadUserSelection to NextButton's toast, so
                // Finish is not called.
                throw new InvalidOperationException("The premade posts could not be linked");
            }
            lock (DataStore.SystemPostListLock)
            {
                // The cache is extended with the same posts that were just linked on the server.
                DataStore.SystemPosts.AddRange(addList);
            }
        }

        /// <summary>
        /// States of the confirmation overlay: waiting while it is shown, then canceled or
        /// continued by its buttons.
        /// </summary>
        enum PopupState { waiting, canceled, continued }
    }
}
