/*
 * Lets the user compose a new scheduled social post, or edit a stored custom or system post, and
 * then saves it. OnCreate reads the chosen date from the intent and wires every control. It then
 * either restores a stored post through SetVariblesFromPost or preselects that date's weekday and
 * week of the month. The controls keep the schedule in fields (daysArray, weeksArray, interval and
 * end flags, one or two times), which SaveOnClick turns into a PostScheduling of nested day, week,
 * month and year arrays. SaveOnClick sends that over the network, adds it to the shared DataStore
 * list under its lock and closes the activity. Images come from the gallery or from a system post
 * and are uploaded, replaced or deleted in the background by PostImage, with local copies kept in
 * DataStore.ImageStoragePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;
using ZalteLin.StandardLib.Models.Class_Models;
using Microsoft.AppCenter.Crashes;
using ZalteLin.Droid.Code;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Analytics;
using System.Text;
using ZalteLin.StandardLib.Methods;

namespace ZalteLin.Droid
{
	/// <summary>
	/// Locked to portrait. Its state lives in the fields below; SaveOnClick and PostImage are what
	/// carry it to the server and to DataStore.
	/// </summary>
	[Activity(Label = "GetPostData", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class GetPostData : Activity
	{
		EditText messageText;
		ImageButton messageImage;

		EditText textIntervalNumber;
		Spinner repeatIntervalSpinner;

		/// <summary>
		/// Request code for the image chooser, matched in OnActivityResult to tell its result apart
		/// from any other.
		/// </summary>
		public static readonly int PickImageId = 1000;
		/// <summary>
		/// Request code for the storage permission request; OnRequestPermissionsResult reopens the
		/// chooser only for this code.
		/// </summary>
		public static readonly int PermishonsID = 1100;

		/// <summary>
		/// Unit chosen in the spinner: 1 for days (also left at 1 for Never), 2 for weeks, 3 for
		/// months. SaveOnClick picks which schedule arrays to fill from it.
		/// </summary>
		private int intervalFlag = 1;
		/// <summary>
		/// Upper bound that TextIntervalNumber_TextChanged clamps the interval box to: 7 for days,
		/// 5 for weeks, 12 for months. spinner_ItemSelected sets it before it writes the box.
		/// </summary>
		private int intervalMaximumValue;

		private Button mon;
		private Button tue;
		private Button wed;
		private Button thu;
		private Button fri;
		private Button sat;
		private Button sun;

		private Button wk1;
		private Button wk2;
		private Button wk3;
		private Button wk4;
		private Button wk5;

		private Button allDays;
		private Button allWeeks;

		/// <summary>
		/// One slot per weekday, indexed like DayOfWeek: 0 is Sunday through 6 Saturday, as the Sun
		/// to Sat click handlers use. UseDayArray turns the true slots into the saved weekdays.
		/// </summary>
		private bool[] daysArray = new bool[7];

		/// <summary>
		/// Weeks of the month, index 0 for the first week. Only slots 0 to 4 have buttons (wk1 to
		/// wk5); the all-weeks button sets all seven, and UseWeekArray saves every true slot.
		/// </summary>
		private bool[] weeksArray = new bool[7];

		private RadioGroup repeatGroup;
		private RadioButton radioNever;
		private RadioButton radioAfter;
		private RadioButton radioOn;
		private Syncfusion.Android.DataForm.Editors.SfDatePicker onDatePicker;
		private EditText textRepeatNumber;

		private Button buttonCancel;
		private Button buttonSave;

		private LinearLayout layoutRepeatDays;
		private LinearLayout layoutRepeatDaysText;
		private LinearLayout layoutRepeatWeeks;
		private LinearLayout layoutOccurences;
		private LinearLayout layoutEndOptions;

		/// <summary>
		/// End condition from RadioButtonClick: 0 never ends, 1 ends on the picked date, 2 ends
		/// after the typed number of occurrences.
		/// </summary>
		private int repeatFlag;

		private EditText timeFirst;
		private EditText timeSecond;

		private ToggleButton toggleSecondTime;

		private TextView dateText;
		private TextView remainingCarictarText;

		/// <summary>
		/// True while the spinner is on Never; SaveOnClick then builds a one-off post on the chosen
		/// date and ignores intervalFlag.
		/// </summary>
		private bool neverFlag;
		/// <summary>
		/// weekFlag and dayFlag record only the last press of the all-weeks and all-days buttons,
		/// not the single buttons. A press after some single toggles therefore sets or clears every
		/// slot by this flag alone.
		/// </summary>
		private bool weekFlag;
		private bool dayFlag;
		/// <summary>
		/// Mirrors whether timeSecond is shown; when true, SaveOnClick stores the second time as a
		/// second post time.
		/// </summary>
		private bool secondTimeFlag;

		/// <summary>
		/// Non-zero while a time picker opened from that field is showing, so the further touch
		/// events of one gesture open no second dialog.
		/// </summary>
		private int firstTimeTouched = 0;
		private int secondTimeTouched = 0;

		private int firstHour;
		private int firstMinute;

		private int secondHour;
		private int secondMinute;

		/// <summary>
		/// The date the editor was opened for, built from the intent extras in OnCreate.
		/// postDateTime is the same date as a DateTime and is the base of every schedule
		/// SaveOnClick computes.
		/// </summary>
		private Java.Util.Calendar postCalendar;
		private DateTime postDateTime;
		/// <summary>
		/// postDay is DayOfWeek as an int (0 is Sunday); postWeek is Java's WEEK_OF_MONTH for the
		/// date, whose numbering depends on HasWeekZero.
		/// </summary>
		private int postDay;
		private int postWeek;
		/// <summary>
		/// Content URI of an image picked in this session; null when none was picked or after the
		/// clear button. It takes priority over every other image source in PostImage.
		/// </summary>
		private Android.Net.Uri imageUri;
		/// <summary>
		/// Set by SetupSystemImage when a system post with an image is loaded; PostImage then
		/// attaches that URL to the saved post.
		/// </summary>
		private String systemImageLink;
		/// <summary>
		/// Set by the clear button so that a save does not carry over the loaded post's image ids.
		/// </summary>
		private bool ImageCleared;

		/// <summary>
		/// Both networks start selected; the values go into isPostingToFacebook and
		/// isPostingToTwitter on save.
		/// </summary>
		private bool facebookToggle = true;
		private bool twitterToggle = true;

		private LinearLayout layoutEndPicker;
		private LinearLayout layoutEnds;

		/// <summary>
		/// Tint for selected day, week and network buttons; a cleared tint (SetTintList(null)) is
		/// how a button shows it is unselected.
		/// </summary>
		Android.Graphics.Color selecedBackgroundColor = Android.Graphics.Color.ParseColor("#2D486A");
		private Button clearImageButton;
		/// <summary>
		/// Set to 1 for the span of one SaveOnClick call and reset in its finally block, on the
		/// early returns as well.
		/// </summary>
		private int savePressFlag;

		private ImageButton facebookButton;
		private ImageButton twitterButton;

		/// <summary>
		/// Local times carrying a date; only their time of day matters, since SaveOnClick stores
		/// the UTC time of day of each.
		/// </summary>
		private DateTime firstTime = DateTime.Now;
		private DateTime secondTime = DateTime.Now;

		/// <summary>
		/// Link of the system post being turned into a custom post; null otherwise. CheckSystemPost
		/// deletes the account's link to it after a successful save.
		/// </summary>
		private JS_SystemPostLink SystemPostLink;
		/// <summary>
		/// The post being edited, or null for a new one. AddPost copies its id and start time, and
		/// SaveOnClick and PostImage read its image ids.
		/// </summary>
		private PostScheduling LoadedPost;

		/// <summary>
		/// Created only when a loaded post's image is not on disk yet; cancelling it stops
		/// WaitForImageDownload at its next wake-up.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ActionBar.Hide();

			SetContentView(Resource.Layout.GetPostData);

			// Every day and week slot starts unselected; SetChecks, or SetDays and SetWeeks for a
			// loaded post, then turn on the ones to show.
			for (int i = 0; i < daysArray.Length; i++)
			{
				daysArray[i] = false;
			}

			for (int i = 0; i < weeksArray.Length; i++)
			{
				weeksArray[i] = false;
			}

			messageText = FindViewById<EditText>(Resource.Id.messageText);

			messageImage = FindViewById<ImageButton>(Resource.Id.messageImage);

			textIntervalNumber = FindViewById<EditText>(Resource.Id.intervalNumberText);
			repeatIntervalSpinner = FindViewById<Spinner>(Resource.Id.repeatIntervalSpinner);

			mon = FindViewById<Button>(Resource.Id.buttonMon);
			tue = FindViewById<Button>(Resource.Id.buttonTue);
			wed = FindViewById<Button>(Resource.Id.buttonWed);
			thu = FindViewById<Button>(Resource.Id.buttonThu);
			fri = FindViewById<Button>(Resource.Id.buttonFri);
			sat = FindViewById<Button>(Resource.Id.buttonSat);
			sun = FindViewById<Button>(Resource.Id.buttonSun);

			wk1 = FindViewById<Button>(Resource.Id.buttonWk1);
			wk2 = FindViewById<Button>(Resource.Id.buttonWk2);
			wk3 = FindViewById<Button>(Resource.Id.buttonWk3);
			wk4 = FindViewById<Button>(Resource.Id.buttonWk4);
			wk5 = FindViewById<Button>(Resource.Id.buttonWk5);

			allDays = FindViewById<Button>(Resource.Id.buttonAll);
			allWeeks = FindViewById<Button>(Resource.Id.buttonAllWeeks);

			repeatGroup = FindViewById<RadioGroup>(Resource.Id.repeatOptionsRadioGroup);
			radioNever = FindViewById<RadioButton>(Resource.Id.radioEndNever);
			radioAfter = FindViewById<RadioButton>(Resource.Id.radioEndAfter);
			radioOn = FindViewById<RadioButton>(Resource.Id.radioEndOn);

			onDatePicker = FindViewById<Syncfusion.Android.DataForm.Editors.SfDatePicker>(Resource.Id.onDatePicker);
			textRepeatNumber = FindViewById<EditText>(Resource.Id.occurencesText);

			buttonCancel = FindViewById<Button>(Resource.Id.cancelOnDataButton);
			buttonSave = FindViewById<Button>(Resource.Id.saveOnDataButton);

			layoutRepeatDays = FindViewById<LinearLayout>(Resource.Id.layoutWeekDays);
			layoutRepeatDaysText = FindViewById<LinearLayout>(Resource.Id.repeatDaysInLayout);
			layoutRepeatWeeks = FindViewById<LinearLayout>(Resource.Id.layoutRepeatMonthWeeks);
			layoutOccurences = FindViewById<LinearLayout>(Resource.Id.OccurencesLayout);
			layoutEndOptions = FindViewById<LinearLayout>(Resource.Id.EndsLayout);

			layoutEndPicker = FindViewById<LinearLayout>(Resource.Id.EndsOnLayout);
			layoutEnds = FindViewById<LinearLayout>(Resource.Id.EndsRadioLayout);

			timeFirst = FindViewById<EditText>(Resource.Id.timeFirstText);

			timeSecond = FindViewById<EditText>(Resource.Id.timeSecondText);

			toggleSecondTime = FindViewById<ToggleButton>(Resource.Id.timeSecondToggle);

			dateText = FindViewById<TextView>(Resource.Id.startDateText);
			remainingCarictarText = FindViewById<TextView>(Resource.Id.carictarRemaining);

			clearImageButton = FindViewById<Button>(Resource.Id.clearImageButton);
			clearImageButton.Click += clearImageButton_Click;

			facebookButton = FindViewById<ImageButton>(Resource.Id.postToFacebook);
			facebookButton.Click += FacebookButton_Click;

			twitterButton = FindViewById<ImageButton>(Resource.Id.postToTwitter);
			twitterButton.Click += TwitterButton_Click;


			mon.Click += Mon_Click;
			tue.Click += Tue_Click;
			wed.Click += Wed_Click;
			thu.Click += Thu_Click;
			fri.Click += Fri_Click;
			sat.Click += Sat_Click;
			sun.Click += Sun_Click;

			wk1.Click += Wk1_Click;
			wk2.Click += Wk2_Click;
			wk3.Click += Wk3_Click;
			wk4.Click += Wk4_Click;
			wk5.Click += Wk5_Click;

			allDays.Click += AllDays_Click;
			allWeeks.Click += AllWeeks_Click;

			timeFirst.Touch += TimeFirst_Touch;

			timeSecond.Touch += TimeSecond_Touch;

			buttonCancel.Click += CancelOnClick;
			buttonSave.Click += SaveOnClick;

			textIntervalNumber.TextChanged += TextIntervalNumber_TextChanged;
			messageText.TextChanged += MessageText_TextChanged;

			radioNever.Click += RadioButtonClick;
			radioOn.Click += RadioButtonClick;
			radioAfter.Click += RadioButtonClick;
			toggleSecondTime.Click += ToggleSecondTime_Click;

			messageImage.Click += MessageImage_Click;

			// End-condition details stay hidden until one of the end radio buttons is clicked.
			layoutEndOptions.Visibility = Android.Views.ViewStates.Gone;
			layoutOccurences.Visibility = Android.Views.ViewStates.Gone;
			onDatePicker.Visibility = Android.Views.ViewStates.Gone;

			onDatePicker.TextColor = selecedBackgroundColor;
			// The end date picker starts at today; a loaded post overwrites it with its end time.
			onDatePicker.Date = DateTime.Now.Date;

			//spinner initialization, to get drop down menu
			repeatIntervalSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
			// spinner_ItemSelected matches this array's entries by their text (Never, Days, Weeks,
			// Months), and SetVariblesFromPost selects them by position 0 to 3. The array must
			// therefore hold those four strings in that order.
			var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.planets_array, Resource.Layout.custom_spinner);
			adapter.SetDropDownViewResource(Resource.Layout.custom_spinner);
			repeatIntervalSpinner.Adapter = adapter;


			// Both network buttons start tinted as selected, matching facebookToggle and
			// twitterToggle.
			Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(twitterButton, Android.Content.Res.ColorStateList.ValueOf(selecedBackgroundColor));
			Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(facebookButton, Android.Content.Res.ColorStateList.ValueOf(selecedBackgroundColor));

			// Clears any tint so every button matches the all-false arrays before SetChecks
			// selects the date's own day and week.
			ClearAllButtons();

			// The caller passes the month zero-based, as Java Calendar uses; it is raised by one
			// for DateTime and lowered again for Calendar.Set. An absent extra reads as 0, and
			// DateTime rejects day 0, so all three must be sent.
			int year = Intent.GetIntExtra("year", 0);
			int month = Intent.GetIntExtra("month", 0) + 1;
			int day = Intent.GetIntExtra("day", 0);

			postCalendar = Java.Util.Calendar.Instance;
			postCalendar.Set(year, month - 1, day);
			postDateTime = new DateTime(year, month, day);
			// Appends the date as day/month/year to the label's layout text; SetVariblesFromPost
			// replaces the whole label for a loaded post.
			dateText.Text += postCalendar.Get(Java.Util.CalendarField.DayOfMonth) + "/" + (postCalendar.Get(Java.Util.CalendarField.Month) + 1) + "/" + postCalendar.Get(Java.Util.CalendarField.Year);

			//returns a 0 indexed week number for any week in a month. the first week of the month will always be 0 depending
			// on whether the week has more than 3 consecutive days in the current month. if it does it counts as week 0, else its a week 1.
			// the last week of the month will again always count as a 4 or a 5, unless its withing the first 3 days of the following month
			// in which case it will count as the number before it.

			//prints info to debbug log
			postDay = (int)postDateTime.DayOfWeek;
			System.Diagnostics.Debug.WriteLine("info: currentDay-" + postDay);
			// Java gives WEEK_OF_MONTH 0 to days before the month's first week that has the
			// calendar's minimal number of days; otherwise weeks count from 1. SetChecks corrects
			// for this with HasWeekZero.
			postWeek = postCalendar.Get(Java.Util.CalendarField.WeekOfMonth);
			System.Diagnostics.Debug.WriteLine("info: currentWeek-" + postWeek);

			// The second time starts at the editor's opening time, which a save stores when the
			// toggle is on, unless a loaded post has a second time of its own.
			timeSecond.Text = secondTime.ToShortTimeString();
			secondHour = secondTime.Hour;
			secondMinute = secondTime.Minute;
			// A stored post restores every control, its times included, and returns true. The
			// defaults below (the current time and the date-based preselection) are then skipped.
			if (SetVariblesFromPost(Intent.GetStringExtra("PostData"), Intent.GetStringExtra("SystemLink")))
			{
				return;
			}
			LoadedPost = null;

			// New post: the first time starts at the current time, and the date's weekday and week
			// are preselected.
			timeFirst.Text = firstTime.ToShortTimeString();
			firstHour = firstTime.Hour;
			firstMinute = firstTime.Minute;
			SetChecks();
		}

		private void MessageText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			// Counts down from Twitter's 280-character limit; it goes negative past it, and
			// SaveOnClick refuses such a message.
			remainingCarictarText.Text = (280 - messageText.Text.Length).ToString();
		}

		private void clearImageButton_Click(object sender, EventArgs e)
		{
			// Restores the placeholder and forgets any picked image. With ImageCleared set, saving
			// a loaded post that has an image runs PostImage, which deletes that image when no
			// system image link is set.
			messageImage.SetImageResource(Resource.Drawable.load_image_icon);
			imageUri = null;
			ImageCleared = true;
		}

		private void TwitterButton_Click(object sender, EventArgs e)
		{
			// Flips the flag and shows the state by tint: the selected colour when on, light grey
			// when off. FacebookButton_Click does the same for the other network.
			twitterToggle = !twitterToggle;
			if (twitterToggle)
			{
				Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(twitterButton, Android.Content.Res.ColorStateList.ValueOf(selecedBackgroundColor));
			}
			else
			{
				Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(twitterButton, Android.Content.Res.ColorStateList.ValueOf((Android.Graphics.Color.LightGray)));
			}
		}

		private void FacebookButton_Click(object sender, EventArgs e)
		{
			facebookToggle = !facebookToggle;
			if (facebookToggle)
			{
				Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(facebookButton, Android.Content.Res.ColorStateList.ValueOf(selecedBackgroundColor));
			}
			else
			{
				Android.Support.V4.Widget.ImageViewCompat.SetImageTintList(facebookButton, Android.Content.Res.ColorStateList.ValueOf((Android.Graphics.Color.LightGray)));
			}
		}

		private void SetChecks()
		{
			// Selects the button for the opened date's weekday; ToggleWeekDayFlag on a false slot
			// tints it and returns true.
			if (postDay == 0)
			{
				daysArray[0] = ToggleWeekDayFlag(daysArray[0], sun);
			}
			else if (postDay == 1)
			{
				daysArray[1] = ToggleWeekDayFlag(daysArray[1], mon);
			}
			else if (postDay == 2)
			{
				daysArray[2] = ToggleWeekDayFlag(daysArray[2], tue);
			}
			else if (postDay == 3)
			{
				daysArray[3] = ToggleWeekDayFlag(daysArray[3], wed);
			}
			else if (postDay == 4)
			{
				daysArray[4] = ToggleWeekDayFlag(daysArray[4], thu);
			}
			else if (postDay == 5)
			{
				daysArray[5] = ToggleWeekDayFlag(daysArray[5], fri);
			}
			else if (postDay == 6)
			{
				daysArray[6] = ToggleWeekDayFlag(daysArray[6], sat);
			}

			// wk1 always stands for the month's first calendar week. When the 1st falls in
			// WEEK_OF_MONTH 0, numbers 0 to 4 map straight to slots 0 to 4; otherwise numbering
			// starts at 1, so 1 to 5 shift down one slot. A date in week number 3 selects wk4 in
			// the first case and wk3 in the second.
			if (HasWeekZero(postDateTime))
			{
				if (postWeek == 0)
				{
					weeksArray[0] = ToggleWeekDayFlag(weeksArray[0], wk1);
				}
				else if (postWeek == 1)
				{
					weeksArray[1] = ToggleWeekDayFlag(weeksArray[1], wk2);
				}
				else if (postWeek == 2)
				{
					weeksArray[2] = ToggleWeekDayFlag(weeksArray[2], wk3);
				}
				else if (postWeek == 3)
				{
					weeksArray[3] = ToggleWeekDayFlag(weeksArray[3], wk4);
				}
				else if (postWeek == 4)
				{
					weeksArray[4] = ToggleWeekDayFlag(weeksArray[4], wk5);
				}
			}
			else if (!HasWeekZero(postDateTime))
			{
				if (postWeek == 1)
				{
					weeksArray[0] = ToggleWeekDayFlag(weeksArray[0], wk1);
				}
				else if (postWeek == 2)
				{
					weeksArray[1] = ToggleWeekDayFlag(weeksArray[1], wk2);
				}
				else if (postWeek == 3)
				{
					weeksArray[2] = ToggleWeekDayFlag(weeksArray[2], wk3);
				}
				else if (postWeek == 4)
				{
					weeksArray[3] = ToggleWeekDayFlag(weeksArray[3], wk4);
				}
				else if (postWeek == 5)
				{
					weeksArray[4] = ToggleWeekDayFlag(weeksArray[4], wk5);
				}
			}
		}

		/// <summary>
		/// Touch fires on down, move and up. The counter lets only the first event open a dialog
		/// until the dialog is dismissed, set or cancelled.
		/// </summary>
		private void TimeSecond_Touch(object sender, View.TouchEventArgs e)
		{
			if (secondTimeTouched == 0)
			{
				// A 24-hour dialog that opens at the stored hour and minute; OnTime2Set receives
				// the choice.
				TimePickerDialog dialog = new TimePickerDialog(this, OnTime2Set, secondHour, secondMinute, true);
				secondTimeTouched = secondTimeTouched + 1;
				// Dismissal after set or cancel clears the counter, so the next touch can open a
				// new dialog.
				dialog.DismissEvent += (s, a) => secondTimeTouched = 0;
				dialog.Show();
			}
		}

		private void OnTime1Set(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			// Rebuilds firstTime as midnight of its own date plus the picked hour and minute. Only
			// its time of day is saved, in UTC: 09:30 picked at UTC+10 is stored as 23:30.
			firstTimeTouched = 0;
			firstHour = e.HourOfDay;
			firstMinute = e.Minute;
			firstTime = firstTime.Date;
			firstTime = firstTime.AddHours(e.HourOfDay).AddMinutes(e.Minute);
			timeFirst.Text = firstTime.ToShortTimeString();
		}

		private void OnTime2Set(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			secondTimeTouched = 0;
			secondHour = e.HourOfDay;
			secondMinute = e.Minute;
			// Same rebuild as OnTime1Set, for the second time.
			secondTime = secondTime.Date;
			secondTime = secondTime.AddHours(e.HourOfDay).AddMinutes(e.Minute);
			timeSecond.Text = secondTime.ToShortTimeString();
		}

		/// <summary>
		/// Same single-dialog guard as TimeSecond_Touch.
		/// </summary>
		private void TimeFirst_Touch(object sender, View.TouchEventArgs e)
		{

			if (firstTimeTouched == 0)
			{
				TimePickerDialog dialog = new TimePickerDialog(this, OnTime1Set, firstHour, firstMinute, true);
				firstTimeTouched = firstTimeTouched + 1;
				dialog.DismissEvent += (s, a) => firstTimeTouched = 0;
				dialog.Show();
			}
		}

		private void AllWeeks_Click(object sender, EventArgs e)
		{
			// Turns all seven week slots on, two more than there are week buttons, and tints every
			// week button; pressed again it clears them all.
			if (!weekFlag)
			{
				for (int i = 0; i < weeksArray.Length; i++)
				{
					weeksArray[i] = true;
				}

				weekFlag = true;
				wk1.Background.SetTint((int)selecedBackgroundColor);
				wk2.Background.SetTint((int)selecedBackgroundColor);
				wk3.Background.SetTint((int)selecedBackgroundColor);
				wk4.Background.SetTint((int)selecedBackgroundColor);
				wk5.Background.SetTint((int)selecedBackgroundColor);
				allWeeks.Background.SetTint((int)selecedBackgroundColor);
			}
			else
			{
				for (int i = 0; i < weeksArray.Length; i++)
				{
					weeksArray[i] = false;
				}
				
				weekFlag = false;
				wk1.Background.SetTintList(null);
				wk2.Background.SetTintList(null);
				wk3.Background.SetTintList(null);
				wk4.Background.SetTintList(null);
				wk5.Background.SetTintList(null);
				allWeeks.Background.SetTintList(null);
			}
		}

		private void AllDays_Click(object sender, EventArgs e)
		{
			// The same all-on or all-off switch for the seven weekday slots and their buttons.
			if (!dayFlag)
			{
				for (int i = 0; i < daysArray.Length; i++)
				{
					daysArray[i] = true;
				}

				dayFlag = true;
				mon.Background.SetTint((int)selecedBackgroundColor);
				tue.Background.SetTint((int)selecedBackgroundColor);
				wed.Background.SetTint((int)selecedBackgroundColor);
				thu.Background.SetTint((int)selecedBackgroundColor);
				fri.Background.SetTint((int)selecedBackgroundColor);
				sat.Background.SetTint((int)selecedBackgroundColor);
				sun.Background.SetTint((int)selecedBackgroundColor);
				allDays.Background.SetTint((int)selecedBackgroundColor);
			}
			else
			{
				for (int i = 0; i < daysArray.Length; i++)
				{
					daysArray[i] = false;
				}
				
				dayFlag = false;
				mon.Background.SetTintList(null);
				tue.Background.SetTintList(null);
				wed.Background.SetTintList(null);
				thu.Background.SetTintList(null);
				fri.Background.SetTintList(null);
				sat.Background.SetTintList(null);
				sun.Background.SetTintList(null);
				allDays.Background.SetTintList(null);
			}
		}

		private void ClearAllButtons()
		{
			// Drops the tint only; the arrays and the all flags are left as they are.
			wk1.Background.SetTintList(null);
			wk2.Background.SetTintList(null);
			wk3.Background.SetTintList(null);
			wk4.Background.SetTintList(null);
			wk5.Background.SetTintList(null);
			allWeeks.Background.SetTintList(null);

			mon.Background.SetTintList(null);
			tue.Background.SetTintList(null);
			wed.Background.SetTintList(null);
			thu.Background.SetTintList(null);
			fri.Background.SetTintList(null);
			sat.Background.SetTintList(null);
			sun.Background.SetTintList(null);
			allDays.Background.SetTintList(null);
		}

		private void Wk5_Click(object sender, EventArgs e)
		{
			// Each week button owns the slot one below its number: wk5 is slot 4.
			weeksArray[4] = ToggleWeekDayFlag(weeksArray[4], wk5);
		}

		private void Wk4_Click(object sender, EventArgs e)
		{
			weeksArray[3] = ToggleWeekDayFlag(weeksArray[3], wk4);
		}

		private void Wk3_Click(object sender, EventArgs e)
		{
			weeksArray[2] = ToggleWeekDayFlag(weeksArray[2], wk3);
		}

		private void Wk2_Click(object sender, EventArgs e)
		{
			weeksArray[1] = ToggleWeekDayFlag(weeksArray[1], wk2);
		}

		private void Wk1_Click(object sender, EventArgs e)
		{
			weeksArray[0] = ToggleWeekDayFlag(weeksArray[0], wk1);
		}

		private void Sun_Click(object sender, EventArgs e)
		{
			// Sunday is slot 0 and Saturday slot 6, matching DayOfWeek.
			daysArray[0] = ToggleWeekDayFlag(daysArray[0], sun);
		}

		private void Sat_Click(object sender, EventArgs e)
		{
			daysArray[6] = ToggleWeekDayFlag(daysArray[6], sat);
		}

		private void Fri_Click(object sender, EventArgs e)
		{
			daysArray[5] = ToggleWeekDayFlag(daysArray[5], fri);
		}

		private void Thu_Click(object sender, EventArgs e)
		{
			daysArray[4] = ToggleWeekDayFlag(daysArray[4], thu);
		}

		private void Wed_Click(object sender, EventArgs e)
		{
			daysArray[3] = ToggleWeekDayFlag(daysArray[3], wed);
		}

		private void Tue_Click(object sender, EventArgs e)
		{
			daysArray[2] = ToggleWeekDayFlag(daysArray[2], tue);
		}

		private void Mon_Click(object sender, EventArgs e)
		{
			daysArray[1] = ToggleWeekDayFlag(daysArray[1], mon);
		}

		private bool ToggleWeekDayFlag(bool flag, Button button)
		{
			// Inverts the flag passed in and tints the button to match. The caller must store the
			// returned value back into its slot, as the click handlers do.
			if (flag)
			{
				button.Background.SetTintList(null);
				flag = false;
			}
			else
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				flag = true;
			}

			return flag;
		}


		private void MessageImage_Click(object sender, EventArgs e)
		{

			System.Diagnostics.Debug.WriteLine("File access intent");

			// From Android 6, reading storage is a runtime permission. Without it the request is
			// posted to the main looper and this click ends; OnRequestPermissionsResult opens the
			// chooser once the first permission, read, is granted.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
				if (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
				{
					Handler mainHandler = new Handler(Looper.MainLooper);
					mainHandler.Post(() =>
					{
						RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, PermishonsID);
					});

					return;
				}
				
			}
				
				// Assigning Intent replaces the activity's own intent, whose extras OnCreate has
				// already read. The new intent drives a GET_CONTENT chooser limited to images.
				Intent = new Intent();
				Intent.SetType("image/*");
				Intent.SetAction(Intent.ActionGetContent);
				StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Only an OK result from the image chooser that carries data counts; a cancelled pick
			// keeps the current image.
			if (requestCode == PickImageId)
				if ((resultCode == Result.Ok) && (data != null))
				{
					imageUri = data.Data;
				
					// Decodes the whole picture, scales it to the image button's current size,
					// then recycles the full bitmap to free its memory; only the URI is kept for
					// upload.
					Android.Graphics.Bitmap imageBitmap = Android.Provider.MediaStore.Images.Media.GetBitmap(this.ContentResolver, imageUri);
					Android.Graphics.Bitmap resized = Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmap, messageImage.Width, messageImage.Height, true);

					imageBitmap.Recycle();
					messageImage.SetImageBitmap(resized);
				}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// Only the first result is checked, which is the read permission asked for first in
			// MessageImage_Click.
			if (requestCode == PermishonsID && grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
			{
				Intent = new Intent();
				Intent.SetType("image/*");
				Intent.SetAction(Intent.ActionGetContent);
				StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
			}
		}

		private void ToggleSecondTime_Click(object sender, EventArgs e)
		{
			// The field's visibility is the toggle's state, and secondTimeFlag follows it. A field
			// set to Gone matches neither branch and is left alone.
			if (timeSecond.Visibility == Android.Views.ViewStates.Invisible)
			{
				timeSecond.Visibility = Android.Views.ViewStates.Visible;
				secondTimeFlag = true;
			}
			else if (timeSecond.Visibility == Android.Views.ViewStates.Visible)
			{
				timeSecond.Visibility = Android.Views.ViewStates.Invisible;
				secondTimeFlag = false;
			}
		}

		/// <summary>
		/// Clamps the interval to the range allowed for the chosen unit, 1 at least: an interval of 0
		/// never steps. Setting Text raises this handler again with the clamped value.
		/// </summary>
		private void TextIntervalNumber_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (textIntervalNumber.Text != "")
			{
				// int.Parse throws on text that is not a whole number. Example: with Weeks the
				// maximum is 5, so typing 9 rewrites the box to 5; the handler runs again with 5
				// and changes nothing.
				int interval = int.Parse(textIntervalNumber.Text);
				if (interval > intervalMaximumValue)
				{
					textIntervalNumber.Text = intervalMaximumValue + "";
				}
				if (interval < 1)
				{
					textIntervalNumber.Text = 1 + "";
				}
			}
		}

		private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			Spinner spinner = (Spinner)sender;
			// Each branch sets intervalMaximumValue before writing the interval box, so the clamp
			// in TextIntervalNumber_TextChanged already uses the new unit's bound.
			if (spinner.GetItemAtPosition(e.Position).ToString() == "Never")
			{
				//text id set to max for days cuz it doesnt matter its gonna be hiden
				intervalMaximumValue = 7;
				// Never shares intervalFlag 1 with Days; neverFlag is what tells them apart. The 0
				// written below is raised to 1 by the text handler, so SaveOnClick can still parse
				// the box.
				intervalFlag = 1;//never
				textIntervalNumber.Text = 0 + "";
				textIntervalNumber.Visibility = Android.Views.ViewStates.Gone;
				layoutRepeatDays.Visibility = Android.Views.ViewStates.Gone;
				layoutRepeatDaysText.Visibility = Android.Views.ViewStates.Gone;
				layoutRepeatWeeks.Visibility = Android.Views.ViewStates.Gone;
				layoutEnds.Visibility = Android.Views.ViewStates.Gone;
				layoutEndPicker.Visibility = Android.Views.ViewStates.Gone;
				neverFlag = true;
			}
			else if (spinner.GetItemAtPosition(e.Position).ToString() == "Days")
			{
				// Days shows only the interval and the end options; CalculateDayInterval turns the
				// step in days into weekdays.
				intervalMaximumValue = 7;//max possible just to be safe
				intervalFlag = 1; //Days
				textIntervalNumber.Text = "1";
				textIntervalNumber.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatDays.Visibility = Android.Views.ViewStates.Gone;
				layoutRepeatDaysText.Visibility = Android.Views.ViewStates.Gone;
				layoutRepeatWeeks.Visibility = Android.Views.ViewStates.Gone;
				layoutEnds.Visibility = Android.Views.ViewStates.Visible;
				layoutEndPicker.Visibility = Android.Views.ViewStates.Visible;
				neverFlag = false;
			}
			else if (spinner.GetItemAtPosition(e.Position).ToString() == "Weeks")
			{
				// Weeks adds the weekday buttons; an interval above 1 also limits the weeks of the
				// month through CalculateWeekInterval.
				intervalMaximumValue = 5;
				intervalFlag = 2;// Weeks
				textIntervalNumber.Text = 1 + "";
				textIntervalNumber.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatDays.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatDaysText.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatWeeks.Visibility = Android.Views.ViewStates.Gone;
				layoutEnds.Visibility = Android.Views.ViewStates.Visible;
				layoutEndPicker.Visibility = Android.Views.ViewStates.Visible;
				neverFlag = false;
			}
			else if (spinner.GetItemAtPosition(e.Position).ToString() == "Months")
			{
				// Months shows both weekday and week buttons; an interval above 1 limits the
				// months of the year through CalculateMonthInterval.
				intervalMaximumValue = 12;
				intervalFlag = 3; //Months
				textIntervalNumber.Text = 1 + "";
				textIntervalNumber.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatDays.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatDaysText.Visibility = Android.Views.ViewStates.Visible;
				layoutRepeatWeeks.Visibility = Android.Views.ViewStates.Visible;
				layoutEnds.Visibility = Android.Views.ViewStates.Visible;
				layoutEndPicker.Visibility = Android.Views.ViewStates.Visible;
				neverFlag = false;

			}
		}

		private void RadioButtonClick(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			// The choice is read from the button text, so the layout labels must stay Never, On
			// and After. Never hides all end details, On shows the date picker, and After shows
			// the occurrence count.
			if(rb.Text == "Never")
			{
				repeatFlag = 0;
				layoutOccurences.Visibility = Android.Views.ViewStates.Gone;
				onDatePicker.Visibility = Android.Views.ViewStates.Gone;
				layoutEndOptions.Visibility = Android.Views.ViewStates.Gone;
			}
			else if(rb.Text == "On")
			{
				repeatFlag = 1;
				layoutEndOptions.Visibility = Android.Views.ViewStates.Visible;
				layoutOccurences.Visibility = Android.Views.ViewStates.Gone;
				onDatePicker.Visibility = Android.Views.ViewStates.Visible;
			}
			else if(rb.Text == "After")
			{
				repeatFlag = 2;
				layoutEndOptions.Visibility = Android.Views.ViewStates.Visible;
				layoutOccurences.Visibility = Android.Views.ViewStates.Visible;
				onDatePicker.Visibility = Android.Views.ViewStates.Gone;
			}
		}

		public override void OnBackPressed()
		{
			// Stops a pending image wait once the activity is leaving.
			base.OnBackPressed();
			cancellationTokenSource?.Cancel();
		}

		private void CancelOnClick(object sender, EventArgs eventArgs)
		{
			// Leaves without saving, stopping the wait for a loaded image first.
			cancellationTokenSource?.Cancel();
			Finish();

		}

		private void SaveOnClick(object sender, EventArgs eventArgs)
		{
			try
			{
				// The guard holds while this call runs; the finally block resets it on every exit,
				// early returns included.
				if (savePressFlag == 0)
				{
					savePressFlag++;

					// Stops any wait for a loaded post's image, since this activity is about to
					// finish.
					cancellationTokenSource?.Cancel();

					//Get Message details

					string messageString = messageText.Text;

					// Rejects a blank message, and one over 280 characters; the activity stays
					// open with its input.
					if (messageString.Trim().Length == 0)
					{
						Toast.MakeText(this, "Please Enter a message", ToastLength.Short).Show();
						return;
					}
					else if (messageString.Length > 280)
					{
						Toast.MakeText(this, "This Message is too long for twitter", ToastLength.Short).Show();
						return;
					}

					//Get interval Details

					int interval = int.Parse(textIntervalNumber.Text);

					// The text handler has clamped the interval parsed just above to at least 1.
					// An empty box makes that parse throw, which the catch reports as a general
					// error.
					int remaingOccurences = 1;

					IsArrayAllFull(daysArray);
					IsArrayAllFull(weeksArray);

					//Times Details

					JS_PostDay[] days;

					// One or two post times, each the UTC time of day of the local time picked.
					// Example: 18:00 picked at UTC+2 is stored as 16:00.
					if (!secondTimeFlag)
					{
						days = new JS_PostDay[]
						{
							new JS_PostDay{ postTime = (firstTime.ToUniversalTime()).TimeOfDay }
						};
					}
					else
					{
						days = new JS_PostDay[]
						{
							new JS_PostDay{ postTime =  (firstTime.ToUniversalTime()).TimeOfDay},
							new JS_PostDay{ postTime = (secondTime.ToUniversalTime()).TimeOfDay }
						};
					}

					//Date details

					JS_PostWeek[] weeks;
					JS_PostMonth[] months;
					JS_PostYear[] years;

					DateTime start;
					DateTime end;

					// Repeating post. Interval 1 leaves the array for the next larger unit empty.
					// A larger interval fills that array with the weekdays, weeks or months the
					// interval reaches.
					if (!neverFlag)
					{

						if (intervalFlag == 0)
						{
							//this case will never be hit
							years = new JS_PostYear[0];
							months = new JS_PostMonth[0];
							weeks = new JS_PostWeek[0];
						}
						else if (intervalFlag == 1)//days
						{
							// Every N days is turned into a fixed set of weekdays; see
							// CalculateDayInterval.
							years = new JS_PostYear[0];
							months = new JS_PostMonth[0];
							weeks = (interval == 1) ? new JS_PostWeek[0] : CalculateDayInterval(postDateTime, interval);
						}
						else if (intervalFlag == 2)//week
						{
							// Weeks: weekdays come from the buttons, and an interval above 1 adds
							// the weeks of the month it reaches.
							years = new JS_PostYear[0];
							months = (interval == 1) ? new JS_PostMonth[0] : CalculateWeekInterval(postDateTime, interval);
							weeks = UseDayArray(postDateTime, interval, daysArray);
						}
						else if (intervalFlag == 3)//month
						{
							// Months: an interval above 1 gives the months of the year, while
							// weeks of the month and weekdays come from the buttons.
							years = (interval == 1) ? new JS_PostYear[0] : CalculateMonthInterval(postDateTime, interval);
							//days is already set exactly right since month is the largest interval and it has a week, day setting system
							months = UseWeekArray(postDateTime, interval, weeksArray);
							weeks = UseDayArray(postDateTime, interval, daysArray);
						}
						else
						{
							years = new JS_PostYear[0];
							months = new JS_PostMonth[0];
							weeks = new JS_PostWeek[0];
						}

						//occurences stuff

						start = new DateTime(postDateTime.Year, postDateTime.Month, postDateTime.Day, 0, 0, 0);
						if (intervalFlag == 0)
						{
							remaingOccurences = 1;
							end = new DateTime(postDateTime.Year, postDateTime.Month, postDateTime.Day, 23, 59, 59, 800);
						}
						else if (repeatFlag == 0 && intervalFlag != 0)
						{
							// Start was set just above to midnight of the chosen date. With no
							// end, the post runs to 31 December of the year after: a start in year
							// Y ends on 31 December of Y+1, the date SetVariblesFromPost later
							// recognises as Never.
							end = new DateTime(start.Year + 1, 12, 31);
							remaingOccurences = calculateOccurncese(start, end, days, weeks, months, years);
						}
						else if (repeatFlag == 1)
						{
							// Ends at the last moment of the picked date, 23:59:59.800, and the
							// count is worked out over that span.
							end = onDatePicker.Date.Value.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(800);
							remaingOccurences = calculateOccurncese(start, end, days, weeks, months, years);
						}
						else if (repeatFlag == 2)
						{
							// After N: the text box gives the count, and calculateEndDate finds
							// the date of the Nth post time. Null means none was found, and the
							// user is asked for fewer.
							remaingOccurences = int.Parse(textRepeatNumber.Text);
							DateTime? calculatedEndDate = calculateEndDate(remaingOccurences, start, days, weeks, months, years);
							if (calculatedEndDate == null)
							{
								Toast.MakeText(this, "Unable to calculate Date, please reduce occurrences amount", ToastLength.Long).Show();
								return;
							}
							end = (DateTime)calculatedEndDate;
						}
						else
						{
							// Any other repeatFlag value gives a span of zero length.
							end = start;
						}
					}
					else
					{
						// One-off post: it runs from midnight to 23:59:59.800 of the chosen date,
						// once, with no weekday, week or month arrays.
						start = new DateTime(postDateTime.Year, postDateTime.Month, postDateTime.Day, 0, 0, 0);
						end = new DateTime(postDateTime.Year, postDateTime.Month, postDateTime.Day, 23, 59, 59, 800);
						years = new JS_PostYear[0];
						months = new JS_PostMonth[0];
						weeks = new JS_PostWeek[0];
						remaingOccurences = 1;
					}

					PostScheduling postScheduling = new PostScheduling()
					{
						jS_Post = new JS_Post()
						{
							isActive = true,
							endTime = end,
							isPostingToFacebook = facebookToggle,
							isPostingToTwitter = twitterToggle,
							message = messageString,
							remainingOccurences = remaingOccurences,
							startTime = start
						},

						jS_PostDays = days,
						jS_PostWeeks = weeks,
						jS_PostMonths = months,
						jS_PostYears = years,
					};

					// Blocks the UI thread on the network. -1 means no response and leaves the
					// activity open for another try.
					int postID = AddPost(postScheduling);

					if (postID == -1)
					{
						Toast.MakeText(this, "No Internet Connection, Please try again", ToastLength.Long).Show();
						return;
					}

					// The account's link to the source system post is removed only after the new
					// post exists.
					CheckSystemPost(SystemPostLink);

					// The id returned by AddPost; PostImage and the cache update below find the
					// post by it.
					postScheduling.jS_Post.id = postID;

					// An edited post whose image was neither replaced nor cleared keeps its image
					// ids and needs no upload. Every other case runs PostImage in the background,
					// which works from this activity's image fields.
					if((LoadedPost != null && LoadedPost.jS_CustomImageIds.Length > 0) && imageUri == null && !ImageCleared) //No image has been set
					{
						postScheduling.jS_CustomImageIds = LoadedPost.jS_CustomImageIds;
					}
					else
					{
						System.Threading.Tasks.Task.Run(() => PostImage(postScheduling));
					}

					// Finish only schedules the activity's end; the cache update below still runs
					// in this call.
					Finish();

					// A new post is appended; an edited one replaces the entry with the same id.
					// If none is found, Remove of null does nothing and the post is simply added.
					// PostImage later finds the post in this list by id.
					lock (DataStore.CutomPostListLock)
					{
						if (DataStore.CustomPosts == null)
						{
							DataStore.CustomPosts = new List<PostScheduling>();
						}

						if(LoadedPost == null)
						{
							DataStore.CustomPosts.Add(postScheduling);
						}
						else
						{
							
							PostScheduling post = DataStore.CustomPosts.Find(e => (e.jS_Post.id == postID));
							DataStore.CustomPosts.Remove(post);
							DataStore.CustomPosts.Add(postScheduling);
						}
					}

				}
			}
			catch (Exception exception)
			{
				// Any exception, including one from the blocking network calls, is reported to App
				// Center and shown to the user as a general error.
				Crashes.TrackError(exception);
				Toast.MakeText(this, "An Error occurred, Please try again", ToastLength.Long).Show();
			}
			finally
			{
				savePressFlag = 0;
			}
		}

		private void CheckSystemPost(JS_SystemPostLink systemPostLink)
		{
			// A post not opened from a system post has no link to remove.
			if(systemPostLink == null)
			{
				return;
			}

			// Blocks on the network to find and delete the account's link to this system post, when
			// it is still listed. The cached system post list is then updated under its lock.
			List<JS_AccountSystemPostLink> systemPostLinks = new List<JS_AccountSystemPostLink>( DatabaseController.FetchUserEntry<JS_AccountSystemPostLink>(JS_AccountSystemPostLink.GetAccountApiRefrence,AuthenticationStore.instance).GetAwaiter().GetResult());
			if(systemPostLinks == null)
			{
				return;
			}

			// The account link is matched by its systemPostId against the post id in the loaded
			// link.
			JS_AccountSystemPostLink link = systemPostLinks.Find(e => e.systemPostId == systemPostLink.postId);
			if (link != null)
				DatabaseController.DeleteEntry(link,link.id, AuthenticationStore.instance).GetAwaiter().GetResult();

			lock (DataStore.SystemPostListLock)
			{
				// The cached system post is matched by link id, a different key from the one
				// above; if none matches, the cache is left alone.
				SystemPostSchedulingModle model = DataStore.SystemPosts.Find((e) => e.systemPostLink.id == systemPostLink.id);
				if(model != null)
				{
					DataStore.SystemPosts.Remove(model);
				}
			}
		}

		private DateTime? calculateEndDate(int occurneces, DateTime startTime, JS_PostDay[] day, JS_PostWeek[] week, JS_PostMonth[] month, JS_PostYear[] year)
		{
			// A throwaway schedule for GetPostsFromDB.GetDateTimes. Its year array is left empty,
			// and this method skips months outside the year list itself. The end is 31 December
			// two years after the current year, and it is returned when a month yields no dates.
			PostScheduling calculatePost = new PostScheduling()
			{
				jS_PostDays = day,
				jS_PostWeeks = week,
				jS_PostMonths = month,
				jS_PostYears = new JS_PostYear[0],
				jS_Post = new JS_Post()
				{
					startTime = startTime,
					endTime = new DateTime(DateTime.Now.Year + 2, 12, 31)
				}
			};

			// Counting begins with the current month, not the post's start month; each call asks
			// for a window one month long from a month's first day.
			DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

			DateTime[] Dates = GetPostsFromDB.GetDateTimes(calculatePost, TimeSpan.FromDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month)), startOfMonth);

			// Fast path: the first month already has enough post times and is allowed (postMonth
			// is 0-based, hence + 1). Example: for the 3rd occurrence among 8 dates the result is
			// Dates[2]. Every result is pushed 10 minutes past that post time.
			if (Dates.Length >= occurneces)
			{
				if (year.Length == 0 || year.Any(e => e.postMonth + 1 == startOfMonth.Month))
				{
					return Dates[occurneces - 1].AddMinutes(10);
				}
			}

			int totalOccurneces = 0;
			// There is no month filter when the year list is empty or holds all 12 months.
			if (year.Length == 0 || year.Length == 12)
			{
				// totalOccurneces is the running count of post times through the month held in
				// Dates. The loop stops once that count reaches the target. The index is then
				// worked out inside the last fetched month.
				while (occurneces > totalOccurneces - 1)
				{
					totalOccurneces = totalOccurneces + Dates.Length;
					startOfMonth = startOfMonth.AddMonths(1);

					if (totalOccurneces >= occurneces)
					{
						// Example: a target of 10 with 4 dates per month. After three months the
						// total is 12, so index = 10 - 1 - (12 - 4) = 1, the second date of the
						// third month.
						int index = occurneces - 1 - (totalOccurneces - Dates.Length);
						return Dates[index].AddMinutes(10);
					}

					Dates = GetPostsFromDB.GetDateTimes(calculatePost, TimeSpan.FromDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month)), startOfMonth);

					// A month without dates ends the search at the horizon end date.
					if (Dates.Length == 0)
					{
						return calculatePost.jS_Post.endTime;
					}
				}
			}
			else
			{
				// Months absent from the year list are skipped without fetching; a listed month
				// without dates returns null.
				while (occurneces > totalOccurneces - 1)
				{
					if (!year.Any(e => e.postMonth + 1 == startOfMonth.Month))
					{
					}
					else
					{
						Dates = GetPostsFromDB.GetDateTimes(calculatePost, TimeSpan.FromDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month)), startOfMonth);
						if(Dates.Length == 0)
						{
							return null;
						}

						totalOccurneces = totalOccurneces + Dates.Length;

						if (totalOccurneces >= occurneces)
						{
							int index = occurneces - 1 - (totalOccurneces- Dates.Length);
							return Dates[index].AddMinutes(10);
						}
					}

					startOfMonth = startOfMonth.AddMonths(1);
				}
			}

			return null;
		}

		private int calculateOccurncese(DateTime startDate, DateTime endDate, JS_PostDay[] day, JS_PostWeek[] week, JS_PostMonth[] month, JS_PostYear[] year)
		{
			// Counts post times by summing GetDateTimes over month-long windows from the first day
			// of the current month while the month start is before endDate. startDate only goes
			// into the throwaway schedule.
			PostScheduling calculatePost = new PostScheduling()
			{
				jS_PostDays = day,
				jS_PostWeeks = week,
				jS_PostMonths = month,
				jS_PostYears = new JS_PostYear[0],
				jS_Post = new JS_Post()
				{
					startTime = startDate,
					endTime = endDate
				}
			};

			DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

			DateTime[] Dates = GetPostsFromDB.GetDateTimes(calculatePost, TimeSpan.FromDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month)), startOfMonth);

			int OccurnecsSum = 0;
			// Loops while a month's first day lies before endDate, so the month containing endDate
			// is still fetched. Example: with endDate inside the month after next, three months
			// are summed.
			while (startOfMonth < endDate)
			{
				// The same 0-based month filter as in calculateEndDate.
				if (year.Length == 0 || year.Any(e => e.postMonth + 1 == startOfMonth.Month))
				{
					Dates = GetPostsFromDB.GetDateTimes(calculatePost, TimeSpan.FromDays(DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month)), startOfMonth);
					OccurnecsSum = OccurnecsSum + Dates.Length;
				}

				startOfMonth = startOfMonth.AddMonths(1);
			}
			return OccurnecsSum;
		}

		private JS_PostWeek[] CalculateDayInterval(DateTime startDate, int interval)
		{
			// Maps every N days to a weekly set of weekdays: the dates on the N-day grid through
			// startDate that fall after the Sunday before it, up to and including the next Sunday.
			// Example: a Wednesday with interval 2 gives Wednesday, Friday and Sunday forward and
			// Monday backward, saved as 3, 5, 0, 1.
			DateTime time = startDate;
			TimeSpan step = new TimeSpan(interval, 0, 0, 0);
			List<int> DayArray = new List<int>();

			// Forward pass: each of seven steps of interval days that is not past the next Sunday
			// (setDay(startDate, 0)) adds its weekday once.
			int DayNo = 0;
			//loop to add days bigger than passed day to calendar
			for (int i = 0; i < 7; i++)
			{
				//asserts day is not already in calendar, day is bigger than passed day, and day is still in the month
				if (!DayArray.Contains((int)time.DayOfWeek) && time <= setDay(startDate, 0))
				{
					DayArray.Add((int)time.DayOfWeek);
					DayNo++;
				}

				time = time.AddDays(interval);
			}

			// Backward pass from the same date: it adds each weekday not yet listed whose date
			// lies strictly after the Sunday one week before that next Sunday.
			time = startDate;


			//loop to substract days from whatso
			for (int i = 0; i < 7; i++)
			{
				if (!DayArray.Contains((int)time.DayOfWeek))//asserts day is not already in calendar
				{
					if (time > setDay(startDate, 0).Subtract(new TimeSpan(7, 0, 0, 0)))//asserts this time is bigger than the subtracted day
					{
						DayArray.Add((int)time.DayOfWeek);
						DayNo++;
					}
				}

				time = time.Subtract(step);
			}

			// DayNo equals the list's length, one entry per distinct weekday, in the order found.
			JS_PostWeek[] weeks = new JS_PostWeek[DayNo];

			//convert temporary array to calendar and days, return initialized calendar
			for (int i = 0; i < weeks.Length; i++)
			{
				weeks[i] = new JS_PostWeek
				{
					postDay = DayArray[i]
				};
			}

			return weeks;
		}

		private JS_PostMonth[] CalculateWeekInterval(DateTime startDate, int interval)
		{
			// Maps every N weeks to the weeks of the month reached by stepping 7 × N days from
			// startDate, forward and then back, while staying in startDate's month. Week numbers
			// are made 0-based, as weeksArray slots are.
			System.Diagnostics.Debug.WriteLine("CalculatingWeekInterval");

			DateTime time = startDate;
			System.Diagnostics.Debug.WriteLine("starTime" + time);
			// Read once for the start month; every date visited lies in that month, so the same
			// shift applies to each.
			bool weekZeroFlag = HasWeekZero(startDate);

			int days = 7 * interval;
			TimeSpan step = new TimeSpan(days, 0, 0, 0);
			System.Diagnostics.Debug.WriteLine("step" + step.ToString());
			List<int> WeekArray = new List<int>();

			System.Diagnostics.Debug.WriteLine("startDay" + (int)startDate.DayOfWeek);
			int WeekNo = 0;
			//loop to add weeks bigger than start date, to calendar
			do
			{
				//gets week of the days month
				Java.Util.Calendar cal = ToCalendar(time);
				//gets the previous weeks day. cuz the api wants the week to be 0 indexed when it has a week 0
				if (!weekZeroFlag)
				{
					// With no week 0 in this month, WEEK_OF_MONTH starts at 1, so one is
					// subtracted.
					int weekNumber = cal.Get(Java.Util.CalendarField.WeekOfMonth) - 1;
					//asserts week is not already listed
					if (!WeekArray.Contains(weekNumber))
					{
						WeekArray.Add(weekNumber);
						System.Diagnostics.Debug.WriteLine("week " + weekNumber + " " + time.ToShortDateString() + " : " + time.DayOfWeek.ToString());
						WeekNo++;
					}
				}
				//no need to subtract one since we start on week 0
				else if (weekZeroFlag)
				{
					int weekNumber = cal.Get(Java.Util.CalendarField.WeekOfMonth);
					//asserts week is not already listed
					if (!WeekArray.Contains(weekNumber))
					{
						WeekArray.Add(weekNumber);
						System.Diagnostics.Debug.WriteLine("week " + weekNumber + " " + time.ToShortDateString() + " : " + time.DayOfWeek.ToString());
						WeekNo++;
					}
				}

				time = time.AddDays(interval * 7);
			} while (time.Month == startDate.Month);

			// Back pass; the start date is visited again, but its week is already listed. Example:
			// a start in week slot 2 with interval 2 yields 2 and 4 forward, then 0 back, when
			// those dates stay in the month.
			time = startDate;

			//loop to add weeks smaller than start date to calander
			do
			{
				Java.Util.Calendar cal = ToCalendar(time);
				if (!weekZeroFlag)
				{
					int weekNumber = cal.Get(Java.Util.CalendarField.WeekOfMonth) - 1;
					if (!WeekArray.Contains(weekNumber))
					{
						WeekArray.Add(weekNumber);
						System.Diagnostics.Debug.WriteLine("week " + weekNumber + " " + time.ToShortDateString() + " : " + time.DayOfWeek.ToString());
						WeekNo++;
					}
				}
				else if (weekZeroFlag)
				{
					int weekNumber = cal.Get(Java.Util.CalendarField.WeekOfMonth);
					if (!WeekArray.Contains(weekNumber))
					{
						WeekArray.Add(weekNumber);
						System.Diagnostics.Debug.WriteLine("week " + weekNumber + " " + time.ToShortDateString() + " : " + time.DayOfWeek.ToString());
						WeekNo++;
					}
				}

				time = time.Subtract(step);
			} while (time.Month == startDate.Month);

			JS_PostMonth[] month = new JS_PostMonth[WeekNo];

			//convert temporary array to calendar and days, return initialized calendar
			for (int i = 0; i < month.Length; i++)
			{
				month[i] = new JS_PostMonth
				{
					postWeek = WeekArray[i]
				};
			}

			return month;
		}

		/// <summary>
		/// Returns the first date strictly after dateTime whose DayOfWeek equals day (0 is Sunday);
		/// a Sunday with day 0 gives the Sunday seven days later.
		/// </summary>
		private DateTime setDay(DateTime dateTime, int day)
		{
			toCalendar(dateTime);
			int i = 1;
			do
			{
				i++;
				dateTime = dateTime.AddDays(1);
				toCalendar(dateTime);
			} while ((int)dateTime.DayOfWeek != day);

			return dateTime;
		}

		/// <summary>
		/// Builds a Java Calendar for the same date and time; Calendar months are 0-based, hence
		/// Month - 1. Fields not set, such as milliseconds, keep the current time's values.
		/// </summary>
		private Java.Util.Calendar toCalendar(DateTime time)
		{
			Java.Util.Calendar cal = Java.Util.Calendar.Instance;
			cal.Set(time.Year, time.Month - 1, time.Day, time.Hour, time.Minute, time.Second);
			return cal;
		}

		/// <summary>
		/// Maps every N months to the months reached by stepping N months from startDate, twelve
		/// steps each way. It keeps month numbers at or after the start month going forward, and at
		/// or before it going back. Example: May with interval 3 gives 5, 8 and 11 forward and 2
		/// back, saved 0-based as 4, 7, 10, 1.
		/// </summary>
		private JS_PostYear[] CalculateMonthInterval(DateTime startDate, int interval)
		{
			if (interval == 1)
			{
				return new JS_PostYear[0];
			}
			DateTime time = startDate;

			List<int> MonthArray = new List<int>();

			int MonthNo = 0;
			//loop to add months bigger than start date, to calendar
			for (int i = 0; i < 12; i++)
			{
				//asserts month is not already listed
				if (time.Month >= startDate.Month)
				{
					int month = time.Month;
					if (!MonthArray.Contains(month))
					{
						MonthArray.Add(month);
						MonthNo++;
					}
				}

				time = time.AddMonths(interval);
			}

			time = startDate;

			//loop to add months smaller than start date to calander
			for (int i = 0; i < 12; i++)
			{
				if (time.Month <= startDate.Month)
				{
					int month = time.Month;
					if (!MonthArray.Contains(month))
					{
						MonthArray.Add(month);
						MonthNo++;
					}
				}

				time = time.AddMonths(interval * -1);
			}

			JS_PostYear[] year = new JS_PostYear[MonthNo];

			//convert temporary array to calendar and days, return initialized calendar
			for (int i = 0; i < year.Length; i++)
			{
				// postMonth is 0-based, so each month number loses one; readers compare postMonth
				// + 1 with DateTime.Month.
				year[i] = new JS_PostYear
				{
					postMonth = MonthArray[i] - 1
				};
			}

			return year;
		}

		/// <summary>
		/// Lists the selected weekday slots in ascending order as JS_PostWeek.postDay values, 0 for
		/// Sunday to 6 for Saturday.
		/// </summary>
		private JS_PostWeek[] UseDayArray(DateTime startDate, int interval, bool[] daysArray)
		{

			List<int> weekArray = new List<int>();

			int weeks = 0;
			//convert array to calendar array

			for (int i = 0; i < daysArray.Length; i++)
			{
				if (daysArray[i])
				{
					weekArray.Add(i);
					weeks++;
				}
			}

			JS_PostWeek[] week = new JS_PostWeek[weeks];

			//convert temporary array to calendar and days, return initialized calendar
			for (int i = 0; i < week.Length; i++)
			{
				week[i] = new JS_PostWeek
				{
					postDay = weekArray[i]
				};
			}

			return week;
		}

		/// <summary>
		/// Lists the selected week slots in ascending order as 0-based JS_PostMonth.postWeek
		/// values; after the all-weeks button this is 0 to 6.
		/// </summary>
		private JS_PostMonth[] UseWeekArray(DateTime startDate, int interval, bool[] weeksArray)
		{

			List<int> weekArray = new List<int>();

			int weeks = 0;
			//convert array to calendar array

			for (int i = 0; i < weeksArray.Length; i++)
			{
				if (weeksArray[i])
				{
					weekArray.Add(i);
					weeks++;
				}
			}

			JS_PostMonth[] month = new JS_PostMonth[weeks];

			//convert temporary array to calendar and days, return initialized calendar
			for (int i = 0; i < weeks; i++)
			{
				month[i] = new JS_PostMonth
				{
					postWeek = weekArray[i]
				};
			}

			return month;
		}

		/// <summary>
		/// The same conversion as toCalendar; CalculateWeekInterval and HasWeekZero call this one.
		/// </summary>
		private Java.Util.Calendar ToCalendar(DateTime time)
		{
			Java.Util.Calendar cal = Java.Util.Calendar.Instance;
			cal.Set(time.Year, time.Month - 1, time.Day, time.Hour, time.Minute, time.Second);
			return cal;
		}

		/// <summary>
		/// True when the 1st of the date's month is in WEEK_OF_MONTH 0. Java Calendar gives this
		/// when the month's opening partial week has fewer days than the calendar's minimal days in
		/// the first week, a locale setting.
		/// </summary>
		private bool HasWeekZero(DateTime date)
		{
			DateTime startDate = new DateTime(date.Year, date.Month, 1);

			Java.Util.Calendar cal = ToCalendar(startDate);

			return cal.Get(Java.Util.CalendarField.WeekOfMonth) == 0;
		}


		/// <summary>
		/// Runs on a worker thread after the save and picks one image action by priority. A picked
		/// image is uploaded, replacing the loaded post's image when it had one; otherwise a system
		/// image link is attached; otherwise a loaded post's existing image is deleted. Outcomes
		/// are shown as toasts on the UI thread.
		/// </summary>
		private async void PostImage(PostScheduling post) 
		{
			// A new post with no image has nothing to upload, link or delete.
			if (imageUri == null && systemImageLink == null && LoadedPost == null) // No image to upload
			{
				return;
			}

			// <-------- Custom Image Block --------> 
			if (imageUri != null) // the user has set the image, this takes priority
			{
				// Resolves the picked URI to a file path and reads the whole file to send as
				// bytes.
				String filePath = GetRealPathFromURI(imageUri);
				byte[] data = File.ReadAllBytes(filePath);
				CustomPostImage postImage;
				// An edited post that already has an image replaces it under the same id, which the
				// cached post gets back. The local copy is replaced (any other extension's file for
				// the id deleted) so that CheckForImageOnLocal finds the new file under that id, and
				// the day view drops its bitmap of that id.
				if (LoadedPost != null && LoadedPost.jS_CustomImageIds != null && LoadedPost.jS_CustomImageIds.Length != 0) // if its a reposting then put
				{
					postImage = new CustomPostImage
					{
						id = LoadedPost.jS_CustomImageIds[0],
						imageData = data,
						postID = LoadedPost.jS_Post.id,
						fileExstention = Path.GetExtension(filePath),
						leasedUrl = "",
					};

					var response = await DatabaseController.PutEntry(postImage, postImage.id, AuthenticationStore.instance);
					if (response != null)
					{
						//copy picture to local memory
						if (!Directory.Exists(DataStore.ImageStoragePath))
						{
							Directory.CreateDirectory(DataStore.ImageStoragePath);
						}
						foreach (String old in Directory.GetFiles(DataStore.ImageStoragePath, postImage.id + ".*"))
							File.Delete(old);
						File.Copy(filePath, DataStore.ImageStoragePath + LoadedPost.jS_CustomImageIds[0] + postImage.fileExstention, true);
						post.jS_CustomImageIds = LoadedPost.jS_CustomImageIds;

						RunOnUiThread(new Action(() => { DayViewLayout.cachedImages.Remove(postImage.id); Toast.MakeText(this, "Uploaded image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show(); }));
					}
					else
					{
						RunOnUiThread(new Action(() => Toast.MakeText(this, "Failed to upload image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show()));
					}
				}
				else 
				{
					// A new image for a post that had none: it is sent with POST, and the new
					// image id comes from the response.
					postImage = new CustomPostImage
					{
						imageData = data,
						postID = post.jS_Post.id,
						fileExstention = Path.GetExtension(filePath),
						leasedUrl = "",
					};

					var response = await DatabaseController.PostEntry(postImage, AuthenticationStore.instance);
					if (response != null)
					{
						// The response id becomes the cached post's only image id; the lookup
						// relies on SaveOnClick having added this post to DataStore.CustomPosts.
						PostResponce<CustomPostImage> postReturn = JsonConvert.DeserializeObject<PostResponce<CustomPostImage>>(response);
						RunOnUiThread(new Action(() => 
						{
							lock (DataStore.CutomPostListLock)
							{
								DataStore.CustomPosts.FirstOrDefault(e => e.jS_Post.id == post.jS_Post.id).jS_CustomImageIds = new int[] { postReturn.id };
							}
							Toast.MakeText(this, "Uploaded image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show();
						}));

						//copy picture to local memory
						if (!Directory.Exists(DataStore.ImageStoragePath))
						{
							Directory.CreateDirectory(DataStore.ImageStoragePath);
						}
						// Saved locally as the image id followed by the original extension, the
						// name CheckForImageOnLocal searches for.
						File.Copy(filePath, DataStore.ImageStoragePath + postReturn.id + postImage.fileExstention, true);

					}
					else
					{
						RunOnUiThread(new Action(() => Toast.MakeText(this, "Failed to upload image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show()));
					}
				}

				return;
			}

			// The user has set the link from a system image
			if (systemImageLink != null) 
			{
				// A system image is attached by URL only, with no image bytes.
				var response = await DatabaseController.PostEntry(new CustomPostImage
				{
					leasedUrl = systemImageLink,
					postID = post.jS_Post.id
				}, AuthenticationStore.instance);

				if (response != null)
				{
					PostResponce<CustomPostImage> postReturn = JsonConvert.DeserializeObject<PostResponce<CustomPostImage>>(response);
					// Updates the cache from the worker thread, under the same lock as the other
					// branches.
					lock (DataStore.CutomPostListLock)
					{
						DataStore.CustomPosts.FirstOrDefault(e => e.jS_Post.id == post.jS_Post.id).jS_CustomImageIds = new int[] { postReturn.id };
					}
					RunOnUiThread(new Action(() => 
					{
						Toast.MakeText(this, "Uploaded image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show();
					}));
				}
				else
				{
					RunOnUiThread(new Action(() => Toast.MakeText(this, "Failed to upload image for post \"" + post.jS_Post.message + "\"", ToastLength.Short).Show()));
				}

				return;
			}

			// the user has cleared the image
			if (LoadedPost != null && LoadedPost.jS_CustomImageIds != null && LoadedPost.jS_CustomImageIds.Length > 0)
			{
				// Reached only with no picked image and no system link: the record of the loaded
				// post's first image is deleted.
				var response = await DatabaseController.DeleteEntry(new JS_CustomPostImage { id = LoadedPost.jS_CustomImageIds[0] }, LoadedPost.jS_CustomImageIds[0], AuthenticationStore.instance);
				return;
			}

		}

		/// <summary>
		/// Sends the post and returns the id the server gives back, or -1 when no response came.
		/// </summary>
		private int AddPost(PostScheduling postScheduling)
		{
			// An edit keeps the loaded post's id and its original start time, replacing the start
			// SaveOnClick computed.
			if(LoadedPost != null)
			{
				postScheduling.jS_Post.id = LoadedPost.jS_Post.id;
				postScheduling.jS_Post.startTime = LoadedPost.jS_Post.startTime;
			}

			var postReturn = DatabaseController.PostEntry(postScheduling, AuthenticationStore.instance);
			// Blocks the calling UI thread until the request finishes; an exception from the
			// request reaches SaveOnClick's catch.
			postReturn.Wait();
			if (postReturn.Result != null)
			{
				// The response body is read as a JS_Post for its id only.
				JS_Post jS_Post = JsonConvert.DeserializeObject<JS_Post>(postReturn.Result);
				return jS_Post.id;
			}
			else
			{
				//link failed to register
				System.Diagnostics.Debug.WriteLine("Link failed to post");
			}

			return -1;
		}

		/// <summary>
		/// True when every slot is true, which includes an empty array.
		/// </summary>
		private bool IsArrayAllFull(bool[] array)
		{
			bool allFull = true;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == false)
				{
					allFull = false;
				}
			}
			return allFull;
		}

		/// <summary>
		/// restores a previously saved post to the page
		/// </summary>
		/// <param name="postSchedulingData">the PostScheduling data object as a string</param>
		/// <param name="systemPostData">the SystemPostSchedulingMode as a string</param>
		/// <returns>true if there was some data, false if there was no data ie this is a new post</returns>
		private bool SetVariblesFromPost(String postSchedulingData, String systemPostData)
		{
			// Neither extra means a new post; OnCreate then applies its defaults.
			if(postSchedulingData == null && systemPostData == null)
			{
				//this is a new Post :)
				return false;
			}

			PostScheduling postScheduling = null;

			// A custom post's JSON takes priority when both extras are present.
			if (postSchedulingData != null)
			{
				postScheduling = JsonConvert.DeserializeObject<PostScheduling>(postSchedulingData);
			}
			else
			{
				// A system post becomes a new custom post. Its link is kept for CheckSystemPost,
				// the id is cleared to 0 and the image ids are emptied, and its system image, if
				// any, is fetched in the background.
				SystemPostSchedulingModle systemPostScheduling = JsonConvert.DeserializeObject<SystemPostSchedulingModle>(systemPostData);
				postScheduling = systemPostScheduling.postScedulingModel;
				SystemPostLink = systemPostScheduling.systemPostLink;
				postScheduling.jS_Post.id = 0;
				postScheduling.jS_CustomImageIds = new int[0];
				if(systemPostScheduling.jS_SystemImage != null && systemPostScheduling.jS_SystemImage.Length != 0)
				{
					Task.Run(() => SetupSystemImage(systemPostScheduling.jS_SystemImage));
				}
			}

			messageText.Text = postScheduling.jS_Post.message;

			remainingCarictarText.Text = (280 - postScheduling.jS_Post.message.Length).ToString();

			// Shows the stored start date; postDateTime still holds the date from the intent, and
			// SaveOnClick uses that.
			dateText.Text = "Post Started On " + postScheduling.jS_Post.startTime.ToString("dd/MM/yyyy");

			// The unit is read back from the first non-empty array, largest unit first; spinner
			// positions 0 to 3 are Never, Days, Weeks, Months. Only a month list sets the interval
			// box, through the JS_PostYear overload of CalculateMonthInterval.
			if(postScheduling.jS_PostYears.Length > 0)
			{
				repeatIntervalSpinner.SetSelection(3);
				SetWeeks(postScheduling.jS_PostMonths);
				SetDays(postScheduling.jS_PostWeeks);
				textIntervalNumber.Text = CalculateMonthInterval(postScheduling.jS_PostYears).ToString();
			}
			else if(postScheduling.jS_PostMonths.Length > 0 )
			{
				repeatIntervalSpinner.SetSelection(3);
				SetWeeks(postScheduling.jS_PostMonths);
				SetDays(postScheduling.jS_PostWeeks);
			}
			else if(postScheduling.jS_PostWeeks.Length > 0)
			{
				repeatIntervalSpinner.SetSelection(2);
				SetDays(postScheduling.jS_PostWeeks);
			}
			else if (postScheduling.jS_PostDays.Length > 0 && postScheduling.jS_Post.remainingOccurences > 1)
			{
				// Times with no weekday limit and more than one occurrence are shown as Days with
				// interval 1.
				repeatIntervalSpinner.SetSelection(1);
				textIntervalNumber.Text = "1";
			}
			else
			{
				//this is actually a never post
				repeatIntervalSpinner.SetSelection(0);
			}

			textRepeatNumber.Text = postScheduling.jS_Post.remainingOccurences.ToString();

			
			onDatePicker.Date = postScheduling.jS_Post.endTime;
			// An end on 31 December of the year after the intent's date is what SaveOnClick writes
			// for no end, so it selects Never. Any other end selects After, with the stored count
			// in the occurrences box.
			if(postScheduling.jS_Post.endTime.Date == new DateTime(postDateTime.Year+1,12,31)){
				// CallOnClick runs RadioButtonClick to set repeatFlag and the visible options but
				// does not check the button, hence Checked as well.
				radioNever.CallOnClick();
				radioNever.Checked = true;
			}
			else
			{
				radioAfter.CallOnClick();
				radioAfter.Checked = true;
			}
			

			// Stored times are time-of-day values in UTC, as SaveOnClick writes them, so they are
			// shown and kept as local times, and the time pickers open at them.
			firstTime = new DateTime(DateTime.UtcNow.Date.Add(postScheduling.jS_PostDays[0].postTime).Ticks, DateTimeKind.Utc).ToLocalTime();
			timeFirst.Text = firstTime.ToString(@"HH\:mm");
			firstHour = firstTime.Hour;
			firstMinute = firstTime.Minute;

			// A second stored time turns on the second-time toggle. PerformClick checks it and
			// runs ToggleSecondTime_Click, which shows the field and sets secondTimeFlag.
			if (postScheduling.jS_PostDays.Length > 1)
			{
				secondTime = new DateTime(DateTime.UtcNow.Date.Add(postScheduling.jS_PostDays[1].postTime).Ticks, DateTimeKind.Utc).ToLocalTime();
  				timeSecond.Text = secondTime.ToString(@"HH\:mm");
				secondHour = secondTime.Hour;
				secondMinute = secondTime.Minute;
				toggleSecondTime.PerformClick();
			}

			// An image already saved on the device is shown at once. Otherwise a background task
			// waits for its file, with a token that back, cancel and save each cancel.
			if (postScheduling.jS_CustomImageIds.Length > 0)
			{
				String filePath = CheckForImageOnLocal(postScheduling.jS_CustomImageIds[0]);
				if (filePath == null)
				{
					cancellationTokenSource = new System.Threading.CancellationTokenSource();
					Task.Run(() => WaitForImageDownload(cancellationTokenSource.Token, postScheduling.jS_CustomImageIds[0]));
				}
				else
				{
					messageImage.SetImageBitmap(BitmapHelper.LoadAndResizeBitmap(filePath, 300, 300));
				}
			}

			// Set last; OnCreate returns after this without applying the new-post defaults.
			LoadedPost = postScheduling;

			return true;
		}

		/// <summary>
		/// Loads a system post's image on a worker thread. It records the image's URL for
		/// PostImage, then shows the local copy, downloads it, or waits while another download of
		/// the same id is listed as in progress.
		/// </summary>
		private async Task SetupSystemImage(int[] systemImages)
		{
			int imageId = systemImages[0];

			JS_SystemImage info = await DatabaseController.FetchEntry<JS_SystemImage>(JS_SystemImage.GetApiRefrence, imageId, AuthenticationStore.instance);

			// Drops the query string from the path. Remove throws when the path has no '?', so the
			// path is expected to carry one.
			systemImageLink = info.path.Remove(info.path.LastIndexOf('?'));
			String filePath = CheckForImageOnLocal(imageId, true);
			if (filePath == null) //if not on local try to fetch it
			{
				bool handled = false;
				lock (DataStore.HandeldSystemImagesLock)
				{
					handled = DataStore.currentlyHandeldSystemImages.Contains(imageId);
				}

				if (handled)
				{
					// Polls every 200 ms until the file written by that other download appears.
					while (filePath == null)
					{
						await Task.Delay(200);
						filePath = CheckForImageOnLocal(imageId, true);
					}
				}
				else
				{
					await DownloadSystemImageToLocal(imageId);
				}
			}
			else
			{
				// Setting a view's bitmap must happen on the main thread, so it is posted to the
				// main looper.
				Handler mainHandler = new Handler(Looper.MainLooper);
				mainHandler.Post(() =>
				{
					messageImage.SetImageBitmap(BitmapHelper.LoadAndResizeBitmap(filePath, 300, 300));
				});
			}
		}

		/// <summary>
		/// Fetches the image record again, downloads its thumbnail and stores it as the id followed
		/// by system.jpg, the name CheckForImageOnLocal finds with systemPost set. The early
		/// returns and the normal end each remove the id from the shared in-progress set under its
		/// lock.
		/// </summary>
		private async Task DownloadSystemImageToLocal(int imageId)
		{
			JS_SystemImage dataFetch = await DatabaseController.FetchEntry<JS_SystemImage>(JS_SystemImage.GetApiRefrence, imageId, AuthenticationStore.instance);

			if (dataFetch == null)
			{
				lock (DataStore.HandeldSystemImagesLock)
				{
					DataStore.currentlyHandeldSystemImages.Remove(imageId);
				}
				return;
			}

			String fileLocation = DataStore.ImageStoragePath + imageId + "system.jpg";
			if (File.Exists(fileLocation))
			{
				lock (DataStore.HandeldSystemImagesLock)
				{
					DataStore.currentlyHandeldSystemImages.Remove(imageId);
				}
				return; //this actually should never hapen
			}
			//ensure the right folder exsists, this folder is cleared in the accounts page
			if (!Directory.Exists(DataStore.ImageStoragePath))
			{
				Directory.CreateDirectory(DataStore.ImageStoragePath);
			}

			WebClient client = new WebClient();

			var image = await client.DownloadDataTaskAsync(new Uri(dataFetch.thumbnailPath));

			// OpenOrCreate writes from the start of the file; the existence check above means the
			// file is new here.
			using (var fs = new FileStream(fileLocation, FileMode.OpenOrCreate))
			{
				await fs.WriteAsync(image, 0, image.Length);
			}

			lock (DataStore.HandeldSystemImagesLock)
			{
				DataStore.currentlyHandeldSystemImages.Remove(imageId);
			}

			Handler mainHandler = new Handler(Looper.MainLooper);
			mainHandler.Post(() =>
			{
				// The downloaded image is shown only if the user has not picked one meanwhile.
				if(imageUri == null)
				{
					messageImage.SetImageBitmap(BitmapHelper.LoadAndResizeBitmap(fileLocation, 300, 300));
				}
			});
		}

		/// <summary>
		/// Sets the view to have the specifeid days on
		/// </summary>
		/// <param name="jS_PostWeeks">days that need to be on</param>
		private void SetDays(JS_PostWeek[] jS_PostWeeks)
		{
			// Seven stored weekdays are shown through the all-days button, which also sets
			// dayFlag; otherwise each stored day sets its slot and tints its button.
			if(jS_PostWeeks.Length == 7)
			{
				allDays.CallOnClick();
			}
			else
			{
				foreach(JS_PostWeek day in jS_PostWeeks)
				{
					// postDay must be 0 to 6 to index the slot. The slot is set here, so the value
					// ToggleWeekDayFlag returns (always true for a false input) is not needed.
					daysArray[day.postDay] = true;
					switch (day.postDay)
					{
						case 0:
							ToggleWeekDayFlag(false,sun);
							break;
						case 1:
							ToggleWeekDayFlag(false, mon);
							break;
						case 2:
							ToggleWeekDayFlag(false, tue);
							break;
						case 3:
							ToggleWeekDayFlag(false, wed);
							break;
						case 4:
							ToggleWeekDayFlag(false, thu);
							break;
						case 5:
							ToggleWeekDayFlag(false, fri);
							break;
						case 6:
							ToggleWeekDayFlag(false, sat);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sets the view to have the specifeid weeks on
		/// </summary>
		/// <param name="jS_PostMonths">weeks that need to be on</param>
		private void SetWeeks(JS_PostMonth[] jS_PostMonths)
		{
			// A stored set of all the weeks (UseWeekArray saves 0 to 6) is shown as "all weeks".
			if(jS_PostMonths.Length == weeksArray.Length)
			{
				// Runs AllWeeks_Click, which also sets weekFlag and tints every week button.
				allWeeks.CallOnClick();
			}
			else
			{
				foreach(JS_PostMonth week in jS_PostMonths)
				{
					// postWeek must be below 7 to index the slot; slots 5 and 6 have no button, so
					// only 0 to 4 get a tint below.
					weeksArray[week.postWeek] = true;
					switch(week.postWeek)
					{
						case 0:
							ToggleWeekDayFlag(false, wk1);
							break;

						case 1:
							ToggleWeekDayFlag(false, wk2);
							break;

						case 2:
							ToggleWeekDayFlag(false, wk3);
							break;

						case 3:
							ToggleWeekDayFlag(false, wk4);
							break;

						case 4:
							ToggleWeekDayFlag(false, wk5);
							break;
					}
				}
			}
		}

		//returns the smalles interval between two months that appears on the Year array
		int CalculateMonthInterval(JS_PostYear[] postYears)
		{
			//if the length is one it can only occur every year since its set months, its a legacy prone as only one really happens
			if(postYears.Length == 1)
			{
				// A single month repeats once a year, so the interval is 12.
				return 12;
			}

			List<int> list = new List<int>();
			foreach(JS_PostYear year in postYears)
			{
				list.Add(year.postMonth);
			}

			list.Sort();

			int interval = (12);
			// Each step is measured from the earliest month, which stays fixed, so the result is
			// the gap between the two earliest months. Example: 0-based months 1, 4, 7, 10 give 4
			// - 1 = 3, matching the May example of the other overload.
			int current = list[0];
			list.RemoveAt(0);
			foreach(int i in list)
			{
				int step = i - current;
				if(step < interval)
				{
					interval = step;
				}
			}

			return interval;
		}

		/// <summary>
		/// Maps a content URI from the picker to a file path. The first column of the content row
		/// is "type:id" for a picked document, or the id itself for a gallery item. The id (the
		/// part after any colon) is looked up in MediaStore to read its _data path. Returns "" when
		/// any step fails.
		/// </summary>
		public string GetRealPathFromURI(Android.Net.Uri contentURI)
		{
			try
			{
				//get path of picture
				Android.Database.ICursor cursor = this.ContentResolver.Query(contentURI, null, null, null, null);
				// The first column of the first row carries the id, either as type:id or as the
				// bare id.
				cursor.MoveToFirst();
				String imageId = cursor.GetString(0);

				// Keeps the text after the first colon; with no colon, IndexOf gives -1 and the
				// whole string is kept. Example: image:42 becomes 42.
				imageId = imageId.Substring(imageId.IndexOf(':') + 1);
				cursor.Close();
				// The _data column of the MediaStore row with that _id holds the file path.
				Android.Database.ICursor picture = this.ContentResolver.Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, "_id = ? ", new String[] { imageId }, null);
				picture.MoveToFirst();
				String result = picture.GetString(picture.GetColumnIndex("_data"));
				picture.Close();

				return result;
			}
			catch (Exception e)
			{

				Console.Write("URI_TO_PATH", e.ToString());
				// Callers get an empty string rather than an exception.
				return "";
			}
		}

		/// <summary>
		/// Checks for an image that has a specified id in local memory
		/// </summary>
		/// <param name="id">the id to look for</param>
		/// <returns>the file path if file is stored in local memory, null if not</returns>
		private String CheckForImageOnLocal(int id, bool systemPost = false)
		{
			//ensure the right folder exsists
			if (!Directory.Exists(DataStore.ImageStoragePath))
			{
				// With no storage folder yet, nothing can be stored.
				return null;
			}
			// Matches files named with the id (followed by system for a system image), a dot and
			// any extension. One match is returned as is; among several, the first path containing
			// the id followed by a dot wins; none gives null.
			String[] fileInfo = Directory.GetFiles(DataStore.ImageStoragePath, id + (systemPost ? "system" : "") + ".*");
			if (fileInfo.Length == 1)
			{
				return fileInfo[0];
			}
			else
			{
				foreach (String s in fileInfo)
				{
					if (s.Contains(id + "."))
					{
						return s;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// awaits and sets the image once the Image was downloaded
		/// </summary>
		/// <param name="token">Token to cancel the thread when the user navigates away from</param>
		/// <param name="id">the id of the image being looked for</param>
		private async Task WaitForImageDownload(CancellationToken token, int id)
		{

			String filePath = null;
			while (filePath == null)
			{
				// Checks once a minute, so cancellation and the image's arrival are both noticed
				// up to a minute late. Only the file's appearance ends the wait, so something else
				// must write it under this id.
				await Task.Delay(60000);
				if (token.IsCancellationRequested)
				{
					return;
				}
				filePath = CheckForImageOnLocal(id);
			}
			// The bitmap is loaded through BitmapHelper at 300 by 300 and set on the UI thread.
			RunOnUiThread(new Action(() =>
				messageImage.SetImageBitmap(BitmapHelper.LoadAndResizeBitmap(filePath, 300, 300))
			));
		}
	}
}
