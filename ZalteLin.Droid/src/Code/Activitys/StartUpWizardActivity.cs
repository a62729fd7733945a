/*
 * Runs the first-run profile wizard: it fills name, company and phone fields from stored account
 * data or from a Facebook or Google profile, and builds two-column toggle grids for sectors and
 * tags. The sector and tag catalogs and the per-id selection flags are static, so they survive
 * across instances of this screen, and each OnCreate ORs in the links the server already holds. On
 * Next, the code checks the required fields and starts a background task that compares the
 * selection flags with the server links and posts or deletes links. It then stores the profile
 * locally and moves on to SetupAuthActivity without waiting for the upload.
 */
namespace ZalteLin.Droid.Code.Activitys
{
    using Android.Animation;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Support.V7.App;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using DataTypeExtentions;
    using Newtonsoft.Json.Linq;
    using Plugin.InAppBilling;
    using ZalteLin.StandardLib.Controllers;
    using ZalteLin.StandardLib.Models.API;
    using ZalteLin.StandardLib.Models.Chat;
    using ZalteLin.Droid.Authentication;
    using ZalteLin.Droid.Helpers;
    using ZalteLin.StandardLib.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Tweetinvi;
    using Tweetinvi.Parameters;

    [Activity(
        Icon = "@drawable/Applogo",
        Label = "Smart",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartUpWizardActivity : Activity
    {
        /// <summary>
        /// Tint and text colours for a toggle's checked and unchecked looks; every toggle handler
        /// repaints from the button's Checked state using these two pairs.
        /// </summary>
        Android.Graphics.Color selecedBackgroundColor = Android.Graphics.Color.ParseColor("#2D486A");
        Android.Graphics.Color unselecedBackgroundColor = Android.Graphics.Color.ParseColor("#E6E6E6");
        Android.Graphics.Color selecedTextColor = Android.Graphics.Color.ParseColor("#FFFFFF");
        Android.Graphics.Color unselecedTextColor = Android.Graphics.Color.ParseColor("#2D486A");

        EditText firstNameText;
        EditText lastNameText;
        EditText companyNameText;
        EditText phoneNumberText;
        ScrollView scrollView;

        /// <summary>
        /// The full sector catalog; it is fetched at most once while the static field is null and
        /// is then reused by later instances of this screen.
        /// </summary>
        static JS_Sector[] jS_Sectors;
        /// <summary>
        /// Selection flags indexed by sector id, not by position in jS_Sectors, so the array needs
        /// a slot for every id up to the highest one.
        /// </summary>
        static bool[] selectedSectors;
        static JS_Tag[] jS_Tags;
        static bool[] selectedTags;
        /// <summary>
        /// Remembers the general-post switch across instances; it is read back from the switch only
        /// when Next is pressed.
        /// </summary>
        static bool generalPost = true;

        /// <summary>
        /// Shared by every instance, so a new wizard screen can cancel an upload that an earlier
        /// Next press started.
        /// </summary>
        static CancellationTokenSource cancellationTokenSource = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Hide the actionbar
            this.ActionBar.Hide();
            // Stops any upload still running from an earlier Next press, so that a stale diff is
            // not pushed while the user edits the selection again.
            if(cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
            SetContentView(Resource.Layout.activity_start_up_wizard);

            firstNameText = FindViewById<EditText>(Resource.Id.edittext_name_first);
            lastNameText = FindViewById<EditText>(Resource.Id.edittext_name_last);
            companyNameText = FindViewById<EditText>(Resource.Id.edittext_profile_info_name_business);
            phoneNumberText = FindViewById<EditText>(Resource.Id.edittext_profile_info_phone_number);
            scrollView = FindViewById<ScrollView>(Resource.Id.settings_wizard_primary_scrollview);

            //If the user is handed some information
            if (AuthenticationStore.AccountInfo != null)
            {
                // Stored account info wins over social-login data; the social providers are only
                // asked when there is no account info yet.
                firstNameText.Text = AuthenticationStore.AccountInfo.firstName;
                lastNameText.Text = AuthenticationStore.AccountInfo.lastName;
                companyNameText.Text = AuthenticationStore.AccountInfo.businessName;
                phoneNumberText.Text = AuthenticationStore.AccountPhoneNumber;
            }
            else if (AuthenticationStore.instance.FacebookCredential != null)
            {
                // Shows a placeholder while the profile is fetched off the UI thread; the loader
                // writes the real names back through RunOnUiThread.
                firstNameText.Text = lastNameText.Text = "Loading";
                Task.Run(() => { LoadUserDataViaFacebook(firstNameText, lastNameText); });
            }
            else if (AuthenticationStore.instance.GoogleCredential != null)
            {
                firstNameText.Text = lastNameText.Text = "Loading";
                Task.Run(() => { LoadUserDataViaGoogle(firstNameText, lastNameText); });
            }

            LinearLayout sectorLayout = FindViewById<LinearLayout>(Resource.Id.settings_wizard_user_sector_insert);
            // The calls below block the UI thread until the server answers, because they end in
            // GetAwaiter().GetResult().
            if (jS_Sectors == null)
            {
                jS_Sectors = DatabaseController.FetchUserEntry<JS_Sector>(
                    JS_Sector.GetApiRefrence, 
                    AuthenticationStore.instance,
                    5)
                    .GetAwaiter()
                    .GetResult();
            }
            if(selectedSectors == null)
            {
                // Sized from the last catalog entry's id, which relies on that entry having the
                // highest id: if the last id is 12, the array has 13 slots, covering ids 0 to 12.
                selectedSectors = new bool[jS_Sectors[jS_Sectors.Length-1].id+1];
            }
            // The user's own links are fetched on every OnCreate and only ever set flags to true,
            // so a flag cleared locally but still linked on the server comes back as selected.
            var userSectors = DatabaseController.FetchUserEntry<JS_AccountSectorLink>(
                JS_AccountSectorLink.GetApiRefrence,
                AuthenticationStore.instance,
                5)
                .GetAwaiter()
                .GetResult();

            foreach(var value in userSectors)
            {
                selectedSectors[value.sectorId] = true;
            }

            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            LinearLayout.LayoutParams buttonParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
            buttonParams.SetMargins(0, 0, 25, 25);
            // Steps by two to lay out two toggles per row; with 5 sectors the rows hold indices
            // 0–1, 2–3 and 4, and the last row has a single button.
            for (int i=0; i<jS_Sectors.Length; i += 2)
            {
                LinearLayout sectorRow = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = layoutParams };
                sectorRow.SetGravity(GravityFlags.CenterHorizontal);
                // The initial Checked state comes from the id-indexed flag, which keeps the button
                // and the flag equal; SectorButton relies on this because it flips the flag
                // instead of copying Checked.
                ToggleButton tb = new ToggleButton(this) { Checked = selectedSectors[jS_Sectors[i].id] };
                tb.SetBackgroundResource(Resource.Drawable.textbackgound);
                // Setting TextOn and TextOff to the name keeps the label fixed when the button is
                // toggled; the click handlers find the catalog entry by matching this text.
                tb.Text = tb.TextOff = tb.TextOn = jS_Sectors[i].name;
                tb.Background.SetTint(tb.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                tb.SetTextColor(tb.Checked ? selecedTextColor : unselecedTextColor);
                tb.Click += SectorButton;
                tb.LayoutParameters = buttonParams;
                sectorRow.AddView(tb);
                if((i+1) < jS_Sectors.Length)
                {
                    ToggleButton tb2 = new ToggleButton(this) { Text = jS_Sectors[i + 1].name};
                    tb2.Checked = selectedSectors[jS_Sectors[i+1].id];
                    tb2.SetBackgroundResource(Resource.Drawable.textbackgound);
                    tb2.Text = tb2.TextOff = tb2.TextOn = jS_Sectors[i+1].name;
                    tb2.Background.SetTint(tb2.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                    tb2.SetTextColor(tb2.Checked ? selecedTextColor : unselecedTextColor);
                    tb2.Click += SectorButton;
                    tb2.LayoutParameters = buttonParams;
                    sectorRow.AddView(tb2);
                }
                sectorLayout.AddView(sectorRow);
            }

            LinearLayout tagLayout = FindViewById<LinearLayout>(Resource.Id.settings_wizard_user_tag_insert);
            if(jS_Tags == null)
            {
                jS_Tags = DatabaseController.FetchUserEntry<JS_Tag>(
                    JS_Tag.GetApiRefrence,
                    AuthenticationStore.instance,
                    5)
                    .GetAwaiter()
                    .GetResult();
            }
            if(selectedTags == null)
            {
                selectedTags = new bool[jS_Tags[jS_Tags.Length - 1].id + 1];
            }
            var userTags = DatabaseController.FetchUserEntry<JS_AccountTagLink>(
                JS_AccountTagLink.GetApiRefrence,
                AuthenticationStore.instance,
                5)
                .GetAwaiter()
                .GetResult();

            foreach(var value in userTags)
            {
                selectedTags[value.tagId] = true;
            }

            // Same two-per-row layout as the sectors, wired to TagButton; the tag rows do not set
            // centred gravity.
            for(int i = 0, length = jS_Tags.Length;
                i < length;
                i += 2)
            {
                LinearLayout tagRow = new LinearLayout(this) { Orientation = Orientation.Horizontal, LayoutParameters = layoutParams };
                ToggleButton tb = new ToggleButton(this) { Checked = selectedTags[jS_Tags[i].id] };
                tb.SetBackgroundResource(Resource.Drawable.textbackgound);
                tb.Text = tb.TextOff = tb.TextOn = jS_Tags[i].name;
                tb.Background.SetTint(tb.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                tb.SetTextColor(tb.Checked ? selecedTextColor : unselecedTextColor);
                tb.Click += TagButton;
                tb.LayoutParameters = buttonParams;
                tagRow.AddView(tb);
                if((i+1) < length)
                {
                    ToggleButton tb2 = new ToggleButton(this) { Text = jS_Tags[i + 1].name };
                    tb2.Checked = selectedTags[jS_Tags[i + 1].id];
                    tb2.SetBackgroundResource(Resource.Drawable.textbackgound);
                    tb2.Text = tb2.TextOff = tb2.TextOn = jS_Tags[i + 1].name;
                    tb2.Background.SetTint(tb2.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
                    tb2.SetTextColor(tb2.Checked ? selecedTextColor : unselecedTextColor);
                    tb2.Click += TagButton;
                    tb2.LayoutParameters = buttonParams;
                    tagRow.AddView(tb2);
                }
                tagLayout.AddView(tagRow);
            }

            Android.Widget.Switch postGeneralBox = FindViewById<Android.Widget.Switch>(Resource.Id.switch_general_subscribe);
            // Restores the last remembered switch state; a fresh process starts from the static
            // default of true.
            postGeneralBox.Checked = generalPost;

            Button nextButton = FindViewById<Button>(Resource.Id.button_next_to_payment);
            nextButton.Click += NextButton;
        }

        private void NextButton(object sender, EventArgs e)
        {
            // Only first name, last name and company are required; an exact empty-string
            // comparison is used, so whitespace counts as filled in, and the phone number may stay
            // empty.
            if (firstNameText.Text == "" || lastNameText.Text == "" || companyNameText.Text == "")
            {
                // Scrolls back to the top over 100 ms so the empty fields, which sit above the
                // sector and tag grids, can be seen.
                ValueAnimator scroll = ValueAnimator.OfInt(scrollView.ScrollY, 0);
                scroll.Update += ScrollviewAnimator;
                scroll.SetDuration(100);
                scroll.Start();

                if (firstNameText.Text == "")
                {

                    // Fades the empty field's hint colour from red to light grey over one second;
                    // each empty field gets its own animator.
                    ValueAnimator animator = ValueAnimator.OfArgb(Color.Red, Color.LightGray);
                    animator.SetDuration(1000);
                    animator.Update += (send, events) => TextAnimatorUpdate(send, events, firstNameText);
                    animator.Start();
                }
                if (lastNameText.Text == "")
                {
                    ValueAnimator animator = ValueAnimator.OfArgb(Color.Red, Color.LightGray);
                    animator.SetDuration(1000);
                    animator.Update += (send, events) => TextAnimatorUpdate(send, events, lastNameText);
                    animator.Start();
                }
                if (companyNameText.Text == "")
                {
                    ValueAnimator animator = ValueAnimator.OfArgb(Color.Red, Color.LightGray);
                    animator.SetDuration(1000);
                    animator.Update += (send, events) => TextAnimatorUpdate(send, events, companyNameText);
                    animator.Start();
                }


                return;
            }
            // A new source replaces the static one, so the next OnCreate can cancel this upload; an
            // earlier upload still running is cancelled first.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            // The catch blocks swallow cancellation quietly, while any other failure is logged and
            // shown as a toast on the UI thread, because this code does not run on the UI thread.
            var upload = new Task(async () =>
            {
                try
                {
                    await UploadUserSelection(cancellationTokenSource.Token);
                }
                catch (OperationCanceledException){}
                catch (Exception ex)
                {
                    Console.Write(ex);
                    RunOnUiThread(() => Toast.MakeText(this, "Failed to upload changes. Please check connection", ToastLength.Long).Show());
                }
            }, cancellationTokenSource.Token);
            upload.Start();

            // The local profile is updated whether or not the upload later succeeds; a missing
            // AccountInfo is created first so that the assignments below have a target.
            if (AuthenticationStore.AccountInfo == null)
            {
                AuthenticationStore.AccountInfo = new JS_AccountInfo();
            }

            AuthenticationStore.AccountInfo.businessName = companyNameText.Text;
            AuthenticationStore.AccountInfo.firstName = firstNameText.Text;
            AuthenticationStore.AccountInfo.lastName = lastNameText.Text;
            // Also copies the switch into the static field, so the next OnCreate restores this
            // choice.
            AuthenticationStore.AccountInfo.generalPost = generalPost = FindViewById<Android.Widget.Switch>(Resource.Id.switch_general_subscribe).Checked;
            AuthenticationStore.AccountPhoneNumber = phoneNumberText.Text;
            // The phone number is posted on its own, fire-and-forget, and only when one was
            // entered.
            if (AuthenticationStore.AccountPhoneNumber.Length != 0)
            {
                var modle = new PhoneNumberModle()
                {
                    Number = AuthenticationStore.AccountPhoneNumber
                };
                Task.Run(() => DatabaseController.PostEntry(modle, AuthenticationStore.instance, 5));
            }

            // Navigation does not wait for the upload started above.
            StartActivity(typeof(SetupAuthActivity));
        }

        /// <summary>
        /// Shared by the three hint animators; AnimatedValue holds the ARGB int that OfArgb
        /// produces.
        /// </summary>
        void TextAnimatorUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e, EditText editText)
        {
            editText.SetHintTextColor(new Color((int)e.Animation.AnimatedValue));
        }

        /// <summary>
        /// Drives the scroll-to-top animation by moving the ScrollView to each interpolated Y
        /// value.
        /// </summary>
        void ScrollviewAnimator(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            scrollView.ScrollY = (int)e.Animation.AnimatedValue;
        }

        /// <summary>
        /// Repaints the tapped tag toggle and flips the flag of the first catalog tag whose name
        /// equals the button text; if two tags share a name, only the first one's flag changes.
        /// </summary>
        private void TagButton(object sender, EventArgs e)
        {
            ToggleButton toggleButton = (ToggleButton)sender;
            string name = toggleButton.Text;
            toggleButton.Background.SetTint(toggleButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
            toggleButton.SetTextColor(toggleButton.Checked ? selecedTextColor : unselecedTextColor);
            for(int i = 0, length = jS_Tags.Length; 
                i < length; 
                i++)
            {
                if(jS_Tags[i].name == name)
                {
                    // Flips the flag rather than copying Checked; the two stay in step because
                    // OnCreate starts each button with its flag's value.
                    selectedTags[jS_Tags[i].id] = !selectedTags[jS_Tags[i].id];
                    break;
                }
            }
        }
        /// <summary>
        /// Sector counterpart of TagButton, with the same repaint, the same lookup by name and the
        /// same flip of the first match.
        /// </summary>
        private void SectorButton(object sender, EventArgs e)
        {
            ToggleButton toggleButton = (ToggleButton)sender;
            string name = toggleButton.Text;
            toggleButton.Background.SetTint(toggleButton.Checked ? selecedBackgroundColor : unselecedBackgroundColor);
            toggleButton.SetTextColor(toggleButton.Checked ? selecedTextColor : unselecedTextColor);
            for(int i = 0, length = jS_Sectors.Length;
                i < length;
                i++)
            {
                if(jS_Sectors[i].name == name)
                {
                    selectedSectors[jS_Sectors[i].id] = !selectedSectors[jS_Sectors[i].id];
                    break;
                }
            }
        }

        /// <summary>
        /// Compares the local flags with the links the server holds and applies only the
        /// differences: sectors first, then tags, with deletions before posts in each group. The
        /// cancellation token is checked after each diff and after each request, so a cancel stops
        /// the run between requests rather than in the middle of one.
        /// </summary>
        private async Task UploadUserSelection(CancellationToken token)
        {
            var usersSectors = await DatabaseController.FetchUserEntry<JS_AccountSectorLink>(
                JS_AccountSectorLink.GetApiRefrence,
                AuthenticationStore.instance,
                5);

            List<JS_AccountSectorLink> sectoresToUpload = new List<JS_AccountSectorLink>();
            List<JS_AccountSectorLink> sectoresToRemove = new List<JS_AccountSectorLink>();

            // A worked example: with flags [false, true, true] and server links for sectors 0 and
            // 1, sector 2 is queued for upload, the link for sector 0 is queued for removal, and
            // sector 1 is left alone.
            for (int i = 0, length = selectedSectors.Length;
                i < length;
                i++)
            {
                if (selectedSectors[i])
                {
                    int sectorId = i;
                    if(usersSectors.Length == 0)
                    {
                        sectoresToUpload.Add(new JS_AccountSectorLink() { sectorId = sectorId });
                    }
                    else
                    {
                        bool uploadIt = true;
                        foreach (var entry in usersSectors)
                        {
                            if (entry.sectorId == sectorId)
                            {
                                uploadIt = false;
                                break;
                            }
                        }
                        if (uploadIt)
                        {
                            sectoresToUpload.Add(new JS_AccountSectorLink() { sectorId = sectorId });
                        }
                    }
                }
                else
                {
                    // When a flag is off, every server link with that sector id is queued for
                    // removal, including duplicates.
                    if(usersSectors.Length != 0)
                    {
                        int sectorId = i;
                        foreach (var entry in usersSectors)
                        {
                            if (entry.sectorId == sectorId)
                            {
                                sectoresToRemove.Add(entry);
                            }
                        }
                    }
                }
            }

            token.ThrowIfCancellationRequested();

            var usersTags = await DatabaseController.FetchUserEntry<JS_AccountTagLink>(
                JS_AccountTagLink.GetApiRefrence,
                AuthenticationStore.instance,
                5);

            List<JS_AccountTagLink> tagsToUpload = new List<JS_AccountTagLink>();
            List<JS_AccountTagLink> tagsToRemove = new List<JS_AccountTagLink>();

            for (int i = 0, length = selectedTags.Length;
                i < length;
                i++)
            {
                if (selectedTags[i])
                {
                    int tagId = i;
                    if (usersTags.Length == 0)
                    {
                        tagsToUpload.Add(new JS_AccountTagLink() { tagId = tagId });
                    }
                    else
                    {
                        bool uploadIt = true;
                        foreach (var entry in usersTags)
                        {
                            if (entry.tagId == tagId)
                            {
                                uploadIt = false;
                                break;
                            }
                        }
                        if (uploadIt)
                        {
                            tagsToUpload.Add(new JS_AccountTagLink() { tagId = tagId });
                        }
                    }
                }
                else
                {
                    if(usersTags.Length != 0)
                    {
                        int tagId = i;
                        foreach (var entry in usersTags)
                        {
                            if (entry.tagId == tagId)
                            {
                                tagsToRemove.Add(entry);
                            }
                        }
                    }
                }
            }

            token.ThrowIfCancellationRequested();

            // The local user sector list is built from the server links only when it does not
            // exist yet; after that, only the removals and posts below change it.
            lock (DataStore.UserSectorsListLock)
            {
                if(DataStore.UserSectors == null)
                {
                    DataStore.UserSectors = new List<JS_Sector>();
                    foreach (var sector in usersSectors)
                    {
                        DataStore.UserSectors.Add(jS_Sectors.FirstOrDefault(e => e.id == sector.sectorId));
                    }
                }
            }

            lock (DataStore.UserTagsListLock)
            {
                if(DataStore.UserTags == null)
                {
                    DataStore.UserTags = new List<JS_Tag>();
                    foreach (var tag in usersTags)
                    {
                        DataStore.UserTags.Add(jS_Tags.FirstOrDefault(e => e.id == tag.tagId));
                    }
                }
            }

            foreach (var sector in sectoresToRemove)
            {
                // The delete uses the link record's own id, while the local list is searched by
                // matching a sector's id against the link's sectorId.
                await DatabaseController.DeleteEntry(sector, sector.id, AuthenticationStore.instance, 5);
                lock (DataStore.UserSectorsListLock)
                {
                    var local = DataStore.UserSectors.Find(e => e.id == sector.sectorId);
                    if (local != null)
                    {
                        DataStore.UserSectors.Remove(local);
                    }
                }
                token.ThrowIfCancellationRequested();
            }
            // Each posted link adds the matching catalog sector to the local list under the lock;
            // a sector id missing from the catalog only adds to the server.
            foreach (var sector in sectoresToUpload)
            {
                await DatabaseController.PostEntry(sector, AuthenticationStore.instance, 5);
                lock (DataStore.UserSectorsListLock)
                {
                    var local = jS_Sectors.FirstOrDefault(e => e.id == sector.sectorId);
                    if (local != null)
                    {
                        DataStore.UserSectors.Add(local);
                    }
                }
                token.ThrowIfCancellationRequested();
            }

            // Tags follow the same steps as sectors, under their own lock.
            foreach (var tag in tagsToRemove)
            {
                await DatabaseController.DeleteEntry(tag, tag.id, AuthenticationStore.instance, 5);
                lock (DataStore.UserTagsListLock)
                {
                    var local = DataStore.UserTags.Find(e => e.id == tag.tagId);
                    if (local != null)
                    {
                        DataStore.UserTags.Remove(local);
                    }
                }
                token.ThrowIfCancellationRequested();
            }
            foreach (var tag in tagsToUpload)
            {
                await DatabaseController.PostEntry(tag, AuthenticationStore.instance, 5);
                lock (DataStore.UserTagsListLock)
                {
                    var local = jS_Tags.FirstOrDefault(e => e.id == tag.tagId);
                    if (local != null)
                    {
                        DataStore.UserTags.Add(local);
                    }
                }
                token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Runs on a worker thread from OnCreate. The profile fetch runs here, and only the field
        /// writes go back to the UI thread.
        /// </summary>
        private void LoadUserDataViaFacebook(EditText firstName, EditText lastName)
        {
            var userdata = AuthenticationController.GetUserDetailsFaceBook(AuthenticationStore.instance);

            if (firstName != null && lastName != null)
            {
                // EditText text may only be set on the UI thread, so the names are written through
                // RunOnUiThread.
                RunOnUiThread(() =>
                {
                    firstName.Text = userdata.firstName;
                    lastName.Text = userdata.lastName;
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    firstName.Text = "";
                    lastName.Text = "";
                });
            }
        }

        /// <summary>
        /// Google counterpart of LoadUserDataViaFacebook, with the same worker-thread fetch and
        /// UI-thread write-back.
        /// </summary>
        private void LoadUserDataViaGoogle(EditText firstName, EditText lastName)
        {
            var userdata = AuthenticationController.GetUserDetailsGoogle(AuthenticationStore.instance);

            if (firstName != null && lastName != null)
            {
                RunOnUiThread(() =>
                {
                    firstName.Text = userdata.firstName;
                    lastName.Text = userdata.lastName;
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    firstName.Text = "";
                    lastName.Text = "";
                });
            }
        }
    }
}
