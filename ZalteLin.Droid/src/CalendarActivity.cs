/*
 * Hosts a Syncfusion month schedule for one viewed month that shows the account's custom posts and
 * system posts, and lets the user stage changes to which days carry system posts. Loads go through
 * InitialiseCalendar, which runs ClearChanges on a worker thread. ClearChanges rebuilds the
 * appointments from cached DataStore lists and the cached recurrence setting, then posts the UI
 * update to the main thread. Pattern buttons, weekday buttons and double taps edit appointments
 * through ToggleSystemPost, which records each touched date in addDateTimes or deleteDateTimes.
 * Saving runs PopulateNewDates, which turns those dates and the chosen pattern into link additions
 * and deletions on the server, saves the pattern, then reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using Com.Syncfusion.Schedule;
using Com.Syncfusion.Schedule.Enums;
using ZalteLin.Droid.Authentication;
using ZalteLin.Droid.Code;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Methods;
using ZalteLin.StandardLib.Models;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid
{
	/// <summary>
	/// Inflated from a layout. The four constructors only pass through to LinearLayout, and all
	/// setup waits for OnFinishInflate. Implements IUpdateable so outside code can trigger a reload
	/// through UpdateData.
	/// </summary>
	public class CalendarActivity : LinearLayout, IUpdateable
	{
		public Com.Syncfusion.Schedule.SfSchedule schedule;
		public TextView monthText;
		public Button buttonPrev;
		public Button buttonNext;
		public Button buttonEveryDay;
		public Button buttonEveryOtherDay;
		public Button buttonWeekdays;
		public Button buttonWeekends;
		public Button buttonCustom;
		public Button buttonMon;
		public Button buttonTue;
		public Button buttonWed;
		public Button buttonThu;
		public Button buttonFri;
		public Button buttonSat;
		public Button buttonSun;
		public Button buttonClearSystemPosts;
		public Button buttonSaveSystemPosts;
		/// <summary>
		/// Month names from resources, indexed by the zero-based viewMonth.
		/// </summary>
		public string[] monthsArray;
		public CalendarView calView;
		/// <summary>
		/// Zero-based month of the viewed page, 0 to 11, so viewMonth + 1 is used wherever a
		/// DateTime is built. viewYear changes only when Prev or Next wraps past January or
		/// December.
		/// </summary>
		int viewMonth;
		int viewYear;
		/// <summary>
		/// Set only by the Custom button, from the schedule's selected date.
		/// </summary>
		Calendar postCalendar;
		/// <summary>
		/// Week flags are flipped only by the CheckWeek handlers through ToggleWeek, and are reset
		/// to false by ClearChanges.
		/// </summary>
		bool week1Flag = false;
		bool week2Flag = false;
		bool week3Flag = false;
		bool week4Flag = false;
		bool week5Flag = false;
		/// <summary>
		/// Day flags mark which weekdays the current pattern covers. Pattern and weekday buttons
		/// set them, and CheckWeekFlag sets them from loaded posts. On save, RecurshonValid reads
		/// them to drop server posts whose weekdays fall outside them.
		/// </summary>
		bool monFlag = false;
		bool tueFlag = false;
		bool wedFlag = false;
		bool thuFlag = false;
		bool friFlag = false;
		bool satFlag = false;
		bool sunFlag = false;
		/// <summary>
		/// Current pattern. ClearChanges reloads it from the cached recurrence model, the pattern
		/// buttons flip it, and SaveCalenderPatten stores it as an int.
		/// </summary>
		CalenderState calenderState;
		/// <summary>
		/// Pending dates for the next save. ToggleSystemPost moves a date from one list to the
		/// other when the same day is toggled again. ClearChanges replaces both with empty lists.
		/// </summary>
		List<DateTime> deleteDateTimes;
		List<DateTime> addDateTimes;
		/// <summary>
		/// The collection bound to the schedule. Pattern handlers build a new collection and swap
		/// it in, so ItemsSource is reassigned each time this field changes.
		/// </summary>
		public Com.Syncfusion.Schedule.ScheduleAppointmentCollection appointments;
		/// <summary>
		/// Dark colour shared by selected buttons, plain day numbers and today's background.
		/// </summary>
		readonly Color selecedBackgroundColor = Color.ParseColor("#2D486A");
		ProgressBar progressBar;
		/// <summary>
		/// True until the first ClearChanges finishes, which then starts the one-time
		/// CheckUpdateState.
		/// </summary>
		bool fisrtLoad = true;
		/// <summary>
		/// Set while a save runs, whether started by the Save click or by CheckUpdateState. Cleared
		/// in the finally block of PopulateNewDates. Save and Clear return early while it is set.
		/// </summary>
		bool saveFlag = false;
		

		public CalendarActivity(Context context, IAttributeSet attributeSet, int defStyleAttr, int defStyleRes) : base(context, attributeSet, defStyleAttr, defStyleRes)
		{
		}
		public CalendarActivity(Context context ,IAttributeSet attributeSet, int defStyleAttr) : base(context, attributeSet, defStyleAttr)
		{
		}
		public CalendarActivity(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
		{
		}
		public CalendarActivity(Context context) : base(context)
		{
		}
		protected override void OnFinishInflate()
		{
			// Child views exist only after inflation, so the lookups in Initalize must run after
			// the base call.
			base.OnFinishInflate();
			Initalize();
		}
		protected void Initalize()
		{
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
			schedule = FindViewById<Com.Syncfusion.Schedule.SfSchedule>(Resource.Id.schedule);
			buttonPrev = FindViewById<Button>(Resource.Id.buttonPrev);
			monthText = FindViewById<TextView>(Resource.Id.monthText);
			buttonNext = FindViewById<Button>(Resource.Id.buttonNext);
			buttonEveryDay = FindViewById<Button>(Resource.Id.buttonEveryDay);
			buttonEveryOtherDay = FindViewById<Button>(Resource.Id.buttonEveryOtherDay);
			buttonWeekdays = FindViewById<Button>(Resource.Id.buttonWeekdays);
			buttonWeekends = FindViewById<Button>(Resource.Id.buttonWeekends);
			buttonCustom = FindViewById<Button>(Resource.Id.buttonCustom);
			buttonMon = FindViewById<Button>(Resource.Id.buttonMon);
			buttonTue = FindViewById<Button>(Resource.Id.buttonTue);
			buttonWed = FindViewById<Button>(Resource.Id.buttonWed);
			buttonThu = FindViewById<Button>(Resource.Id.buttonThu);
			buttonFri = FindViewById<Button>(Resource.Id.buttonFri);
			buttonSat = FindViewById<Button>(Resource.Id.buttonSat);
			buttonSun = FindViewById<Button>(Resource.Id.buttonSun);
			buttonClearSystemPosts = FindViewById<Button>(Resource.Id.buttonClearSystemPosts);
			buttonSaveSystemPosts = FindViewById<Button>(Resource.Id.buttonSaveSystemPosts);
			progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
			buttonNext.Click += NextButton_Click;
			buttonPrev.Click += PrevButton_Click;
			schedule.CellDoubleTapped += Schedule_CellDoubleTapped;
			buttonMon.Click += ButtonMon_Click;
			buttonTue.Click += ButtonTue_Click;
			buttonWed.Click += ButtonWed_Click;
			buttonThu.Click += ButtonThu_Click;
			buttonFri.Click += ButtonFri_Click;
			buttonSat.Click += ButtonSat_Click;
			buttonSun.Click += ButtonSun_Click;
			buttonEveryDay.Click += ButtonEveryDay_Click;
			buttonEveryOtherDay.Click += ButtonEveryOtherDay_Click;
			buttonWeekdays.Click += ButtonWeekdays_Click;
			buttonWeekends.Click += ButtonWeekends_Click;
			buttonCustom.Click += ButtonCustom_Click;
			buttonClearSystemPosts.Click += ButtonClearSystemPosts_Click;
			buttonSaveSystemPosts.Click += ButtonSaveSystemPosts_Click;
			// Save and Clear stay hidden until an edit makes them visible, and each reload hides
			// them again.
			buttonClearSystemPosts.Visibility = ViewStates.Invisible;
			buttonSaveSystemPosts.Visibility = ViewStates.Invisible;
			monthsArray = Application.Context.Resources.GetStringArray(Resource.Array.monthsArray);
			// DateTime.Month is 1-based, so July becomes 6 here, matching the monthsArray index
			// and Java's month numbering.
			viewMonth = DateTime.Now.Month - 1;
			viewYear = DateTime.Now.Year;
			monthText.Text = monthsArray[viewMonth] + " " + viewYear;
			appointments = new ScheduleAppointmentCollection();
			schedule.SelectedDate = DateTime.Now.ToCalendar();
			schedule.ScheduleView = ScheduleView.MonthView;
			// Swipe navigation is off, so the shown month changes only through the Prev and Next
			// buttons. Those keep viewMonth in step with Backward and Forward.
			schedule.EnableNavigation = false;
			// A Java Calendar day constant, so weeks start on Monday.
			schedule.FirstDayOfWeek = Calendar.Monday;
			schedule.MonthCellLoaded += Schedule_MonthCellLoaded;
			// The built-in headers are hidden because monthText shows the month instead.
			schedule.HeaderHeight = 0;
			schedule.ViewHeaderHeight = 0;
			schedule.ItemsSource = appointments;
			schedule.MonthViewSettings = new MonthViewSettings()
			{
				TodayBackgroundColor = selecedBackgroundColor,
			};
			// Starts the first asynchronous load, which ends by scheduling the one-time
			// CheckUpdateState.
			InitialiseCalendar();
		}

		/// <summary>
		/// Cells of the neighbouring months get an empty view, so only the viewed month's days are
		/// visible. Today's number is white to stand out on TodayBackgroundColor, and every other
		/// day uses the dark colour.
		/// </summary>
		private void Schedule_MonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
		{
			if (e.IsNextMonthDate || e.IsPreviousMonthDate)
			{
				e.View = new View(Context);
			}
			else if (e.IsToday)
			{
				e.CellStyle = new CellStyle()
				{
					TextSize = 20,
					TextColor = (int)Color.White
				};
			}
			else
			{
				e.CellStyle = new CellStyle()
				{
					TextSize = 20,
					TextColor = (int)selecedBackgroundColor
				};
			}
		}

		/// <summary>
		/// Toggles the weekends pattern over the viewed month. Turning it on adds a system post to
		/// every Saturday and Sunday lacking one, and turning it off removes them; weekday system
		/// posts are removed either way. Edits go to a copied collection that replaces appointments
		/// at the end, and every change goes through ToggleSystemPost so it lands in the pending
		/// lists. Example: in a month whose 1st is a Monday, turning it on adds posts on the 6th,
		/// 7th, 13th, 14th and so on.
		/// </summary>
		private void ButtonWeekends_Click(object sender, EventArgs e)
		{
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			ScheduleAppointmentCollection tempAppointments = CopyAppointments(appointments);
			// Untints all five pattern buttons, so only the button handled here is retinted below.
			ClearTopButtons();
			Java.Util.Calendar checkWeekendsIterator;
			if (calenderState == CalenderState.Weekends)
			{
				buttonWeekends.Background.SetTintList(null);
				buttonWeekends.SetTextColor(selecedBackgroundColor);
				monFlag = false;
				tueFlag = false;
				wedFlag = false;
				thuFlag = false;
				friFlag = false;
				satFlag = false;
				sunFlag = false;
			}
			else
			{
				buttonWeekends.Background.SetTint((int)selecedBackgroundColor);
				buttonWeekends.SetTextColor(Color.White);
				monFlag = false;
				tueFlag = false;
				wedFlag = false;
				thuFlag = false;
				friFlag = false;
				satFlag = true;
				sunFlag = true;
			}
			// Repaints the seven weekday buttons from the flags just set.
			SetDayOfTheWeekButtons();
			// Walks every day of the viewed month; the do-while stops once AddDays moves into the
			// next month.
			System.DateTime date = new System.DateTime(viewYear, viewMonth + 1, 1);
			bool isSystemPost = false;
			do
			{
				checkWeekendsIterator = date.ToCalendar();
				isSystemPost = false;
				for(int i = 0; i < tempAppointments.Count; i++)
				{
					if(tempAppointments[i].StartTime.CompareCalendars(checkWeekendsIterator) && tempAppointments[i].Subject == "System Post")
					{
						isSystemPost = true;
						break;
					}
				}
				// Weekend posts are removed only when turning the pattern off, and missing weekend
				// posts are added only when turning it on. Weekday posts are always removed.
				if(isSystemPost && (date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday) && calenderState == CalenderState.Weekends)
				{
					ToggleSystemPost(checkWeekendsIterator, tempAppointments);
				}
				else if(isSystemPost && (date.DayOfWeek != System.DayOfWeek.Saturday && date.DayOfWeek != System.DayOfWeek.Sunday))
				{
					ToggleSystemPost(checkWeekendsIterator, tempAppointments);
				}
				else if(!isSystemPost && (date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday) && calenderState != CalenderState.Weekends)
				{
					ToggleSystemPost(checkWeekendsIterator, tempAppointments);
				}
				
				date = date.AddDays(1);
			} while (date.Month == viewMonth + 1);
			// Pressing the active pattern again drops to Custom; otherwise Weekends becomes
			// active.
			if(calenderState == CalenderState.Weekends)
				calenderState = CalenderState.Custom;
			else
				calenderState = CalenderState.Weekends;
			// Reassigning ItemsSource makes the schedule show the edited copy.
			appointments = tempAppointments;
			schedule.ItemsSource = appointments;
		}
		/// <summary>
		/// Mirror of ButtonWeekends_Click for Monday to Friday. Turning it on fills missing weekday
		/// posts and turning it off removes them. Weekend posts are removed in both directions.
		/// </summary>
		private void ButtonWeekdays_Click(object sender, EventArgs e)
		{
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			ScheduleAppointmentCollection tempAppointments = CopyAppointments(appointments);
			ClearTopButtons();
			Java.Util.Calendar checkWeekdaysIterator;
			if (calenderState == CalenderState.Weekdays)
			{
				buttonWeekdays.Background.SetTintList(null);
				buttonWeekdays.SetTextColor(selecedBackgroundColor);
				monFlag = false;
				tueFlag = false;
				wedFlag = false;
				thuFlag = false;
				friFlag = false;
				satFlag = false;
				sunFlag = false;
			}
			else
			{
				buttonWeekdays.Background.SetTint((int)selecedBackgroundColor);
				buttonWeekdays.SetTextColor(Color.White);
				monFlag = true;
				tueFlag = true;
				wedFlag = true;
				thuFlag = true;
				friFlag = true;
				satFlag = false;
				sunFlag = false;
			}
			SetDayOfTheWeekButtons();
			System.DateTime date = new System.DateTime(viewYear, viewMonth + 1, 1);
			bool isSystemPost = false;
			do
			{
				checkWeekdaysIterator = date.ToCalendar();
				isSystemPost = false;
				for(int i = 0; i < tempAppointments.Count; i++)
				{
					if(tempAppointments[i].StartTime.CompareCalendars(checkWeekdaysIterator) && tempAppointments[i].Subject == "System Post")
					{
						isSystemPost = true;
						break;
					}
				}
				if(isSystemPost && (date.DayOfWeek != System.DayOfWeek.Saturday && date.DayOfWeek != System.DayOfWeek.Sunday) && calenderState == CalenderState.Weekdays)
				{
					ToggleSystemPost(checkWeekdaysIterator, tempAppointments);
				}
				else if(!isSystemPost && (date.DayOfWeek != System.DayOfWeek.Saturday && date.DayOfWeek != System.DayOfWeek.Sunday) && calenderState != CalenderState.Weekdays)
				{
					ToggleSystemPost(checkWeekdaysIterator, tempAppointments);
				}
				else if(isSystemPost && (date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday))
				{
					ToggleSystemPost(checkWeekdaysIterator, tempAppointments);
				}
				date = date.AddDays(1);
			} while (date.Month == viewMonth + 1);
			// Same state flip as the weekends handler.
			if (calenderState == CalenderState.Weekdays)
				calenderState = CalenderState.Custom;
			else
				calenderState = CalenderState.Weekdays;
			appointments = tempAppointments;
			schedule.ItemsSource = appointments;
		}
		/// <summary>
		/// Applies or clears an alternate-day pattern whose phase comes from the parity of the
		/// selected date; with no selection, today is used. The pattern is cleared only when it is
		/// already active and the selected date holds a system post. In every other case it is
		/// applied again, so selecting a day of the other parity and pressing again shifts the
		/// phase.
		/// </summary>
		private void ButtonEveryOtherDay_Click(object sender, EventArgs e)
		{
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			ScheduleAppointmentCollection tempAppointments = CopyAppointments(appointments);
			Calendar selectedCalendar = schedule.SelectedDate;
			DateTime datetimeSelected = selectedCalendar == null ? DateTime.Now.Date : selectedCalendar.ToDateTime();
			bool dateSystemPost = false;
			// Looked up only when the pattern is active, since only then can this press clear it.
			if (calenderState == CalenderState.EveryOtherDay)
			{
				for (int i = 0; i < tempAppointments.Count; i++)
				{
					if (selectedCalendar.CompareCalendars(tempAppointments[i].StartTime) && appointments[i].Subject == "System Post")
					{
						dateSystemPost = true;
						break;
					}
				}
			}
			ClearTopButtons();
			// Clearing removes every system post in the collection, not just the alternate days,
			// and returns before the phase pass below.
			if (calenderState == CalenderState.EveryOtherDay && dateSystemPost)
			{
				buttonEveryOtherDay.Background.SetTintList(null);
				buttonEveryOtherDay.SetTextColor(selecedBackgroundColor);
				monFlag = false;
				tueFlag = false;
				wedFlag = false;
				thuFlag = false;
				friFlag = false;
				satFlag = false;
				sunFlag = false;
				// ToggleSystemPost removes the item from tempAppointments, so the index steps back
				// to revisit the slot that shifted down.
				for (int i = 0; i < tempAppointments.Count; i++)
				{
					if (tempAppointments[i].Subject == "System Post")
					{
						ToggleSystemPost(tempAppointments[i].StartTime, tempAppointments);
						i--;
					}
				}
				appointments = tempAppointments;
				schedule.ItemsSource = appointments;
				return;
			}
			buttonEveryOtherDay.Background.SetTint((int)selecedBackgroundColor);
			buttonEveryOtherDay.SetTextColor(Color.White);
			monFlag = false;
			tueFlag = false;
			wedFlag = false;
			thuFlag = false;
			friFlag = false;
			satFlag = false;
			sunFlag = false;
			SetDayOfTheWeekButtons();
			// 1 for an odd selected day, 0 for an even one. For example, selecting the 14th gives
			// 0, so the 2nd, 4th, ..., 30th get posts and odd days lose theirs.
			int posibleSystemSchedule = datetimeSelected.Day & 1;
			// The pass restarts at the 1st of the selected date's month.
			datetimeSelected = new DateTime(datetimeSelected.Year, datetimeSelected.Month, 1);
			Calendar checkEveryOtherDay = datetimeSelected.ToCalendar();
			bool isSystemPost = false;
			// For each day, a post is added where the parity matches and none exists, and removed
			// where the parity differs and one exists. Days that already fit are left alone and so
			// stay out of the pending lists.
			do
			{
				isSystemPost = false;
				for (int i = 0; i < tempAppointments.Count; i++)
				{
					if (checkEveryOtherDay.CompareCalendars(tempAppointments[i].StartTime) && tempAppointments[i].Subject == "System Post")
					{
						isSystemPost = true;
						break;
					}
				}
				if(isSystemPost && dateSystemPost)
				{
					ToggleSystemPost(checkEveryOtherDay, tempAppointments);
				}
				else if (!isSystemPost && (datetimeSelected.Day & 1) == posibleSystemSchedule)
				{
					ToggleSystemPost(checkEveryOtherDay, tempAppointments);
				}
				else if (isSystemPost && (datetimeSelected.Day & 1) != posibleSystemSchedule)
				{
					ToggleSystemPost(checkEveryOtherDay, tempAppointments);
				}
				datetimeSelected = datetimeSelected.AddDays(1);
				checkEveryOtherDay = datetimeSelected.ToCalendar();
			} while (datetimeSelected.Month == viewMonth + 1);
			if (calenderState == CalenderState.EveryOtherDay && dateSystemPost)
				calenderState = CalenderState.Custom;
			else
				calenderState = CalenderState.EveryOtherDay;
			appointments = tempAppointments;
			schedule.ItemsSource = appointments;
		}
		/// <summary>
		/// Toggles the every-day pattern. Turning it on adds a post to each day without one;
		/// turning it off removes every system post in the month.
		/// </summary>
		private void ButtonEveryDay_Click(object sender, EventArgs e)
		{
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			ScheduleAppointmentCollection tempAppointments = CopyAppointments(appointments);
			ClearTopButtons();
			Java.Util.Calendar checkEveryDayIterator;
			if (calenderState == CalenderState.EveryDay)
			{
				buttonEveryDay.Background.SetTintList(null);
				buttonEveryDay.SetTextColor(selecedBackgroundColor);
				monFlag = false;
				tueFlag = false;
				wedFlag = false;
				thuFlag = false;
				friFlag = false;
				satFlag = false;
				sunFlag = false;
			}
			else
			{
				buttonEveryDay.Background.SetTint((int)selecedBackgroundColor);
				buttonEveryDay.SetTextColor(Color.White);
				monFlag = true;
				tueFlag = true;
				wedFlag = true;
				thuFlag = true;
				friFlag = true;
				satFlag = true;
				sunFlag = true;
			}
			SetDayOfTheWeekButtons();
			System.DateTime date = new System.DateTime(viewYear, viewMonth + 1, 1);
			bool isSystemPost = false;
			do
			{
				checkEveryDayIterator = date.ToCalendar();
				isSystemPost = false;
				for(int i = 0; i < tempAppointments.Count; i++)
				{
					if(tempAppointments[i].StartTime.CompareCalendars(checkEveryDayIterator) && tempAppointments[i].Subject == "System Post")
					{
						isSystemPost = true;
						break;
					}
				}
				if (isSystemPost && calenderState == CalenderState.EveryDay)
				{
					ToggleSystemPost(checkEveryDayIterator, tempAppointments);
				}
				else if (!isSystemPost && calenderState != CalenderState.EveryDay)
				{
					ToggleSystemPost(checkEveryDayIterator, tempAppointments);
				}
				else if(isSystemPost && calenderState != CalenderState.EveryDay)
				{
					// A day that already has a post gets no toggle, so its date goes into
					// addDateTimes directly, and out of deleteDateTimes. That way the save still
					// links posts for it.
					if (!addDateTimes.Contains(date))
						addDateTimes.Add(date);
					if(deleteDateTimes.Contains(date))
						deleteDateTimes.Remove(date);
				}
				date = date.AddDays(1);
			} while (date.Month == viewMonth + 1);
			if (calenderState == CalenderState.EveryDay)
				calenderState = CalenderState.Custom;
			else
				calenderState = CalenderState.EveryDay;
			appointments = tempAppointments;
			schedule.ItemsSource = appointments;
		}
		/// <summary>
		/// Opens GetPostData for the selected date to create a custom post. A null or past
		/// selection is refused with a toast.
		/// </summary>
		private void ButtonCustom_Click(object sender, EventArgs e)
		{
			postCalendar = schedule.SelectedDate;

			if (postCalendar == null)
			{
				Toast.MakeText(Context, "Please select a date from the calender", ToastLength.Short).Show();
				return;
			}
			if(postCalendar.ToDateTime() < DateTime.Now.Date)
			{
				Toast.MakeText(Context, "Please select a date in the present or future", ToastLength.Short).Show();
				return;
			}
			Intent intent = new Intent(Context, typeof(GetPostData));
			// Java Calendar months are zero-based, so the month extra runs 0 to 11, not 1 to 12.
			intent.PutExtra("year", postCalendar.Get(CalendarField.Year));
			intent.PutExtra("month", postCalendar.Get(CalendarField.Month));
			intent.PutExtra("day", postCalendar.Get(CalendarField.DayOfMonth));
			Context.StartActivity(intent);
		}
		/// <summary>
		/// Untints the five pattern buttons; callers retint the active one afterwards.
		/// </summary>
		private void ClearTopButtons()
		{
			SetButtonTint(buttonEveryDay, false);
			SetButtonTint(buttonEveryOtherDay, false);
			SetButtonTint(buttonWeekdays, false);
			SetButtonTint(buttonWeekends, false);
			SetButtonTint(buttonCustom, false);
		}
		/// <summary>
		/// Saves the staged edits and the pattern off the UI thread, when started from Save or from
		/// CheckUpdateState. It fetches candidate system posts for the user's sectors and tags over
		/// a two-month window starting at the viewed month. A post not yet linked is linked when
		/// one of its dates is a pending add date and its weekdays pass RecurshonValid. A linked
		/// post is unlinked when one of its dates is a pending delete date. Then the pattern is
		/// saved and the calendar reloaded.
		/// </summary>
		private async void PopulateNewDates()
		{
			try
			{
				// The window runs from the 1st of the viewed month to the same day two months
				// later, for example the 1st of month 3 to the 1st of month 5. The 62-day span
				// covers this window for GetDateTimes.
				DateTime startDateobject = new DateTime(viewYear, viewMonth + 1, 1);
				TimeSpan searchTimespane = TimeSpan.FromDays(62);
				SystemPostSchedulingModle[] systemPostScheduleConnections;
				List<SystemPostSchedulingModle> deleteList = new List<SystemPostSchedulingModle>();
				List<SystemPostSchedulingModle> addList = new List<SystemPostSchedulingModle>();
				DateTime endDateTime = startDateobject.AddMonths(2);
				// Sectors and tags are fetched at most once into DataStore. The fetch blocks with
				// GetResult because a lock body cannot contain await.
				lock (DataStore.UserSectorsListLock)
				{
					if (DataStore.UserSectors == null)
					{
						var userSectors = DatabaseController.FetchUserEntry<JS_Sector>(JS_Sector.GetAccountApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
						DataStore.UserSectors = new List<JS_Sector>(userSectors);
					}
				}
				JS_Sector[] userSectorsResult;
				// Copied under the lock, so the arrays below stay stable if another thread edits
				// the shared list.
				lock (DataStore.UserSectorsListLock)
					userSectorsResult = DataStore.UserSectors.ToArray();
				JS_Tag[] userTagsResult;
				lock (DataStore.UserTagsListLock)
				{
					if (DataStore.UserTags == null)
					{
						var userTags = DatabaseController.FetchUserEntry<JS_Tag>(JS_Tag.GetAccountApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult();
						DataStore.UserTags = new List<JS_Tag>(userTags);
					}
				}
				lock (DataStore.UserTagsListLock)
					userTagsResult = DataStore.UserTags.ToArray();
				// Only the ids are sent to the server.
				int[] sectorResult = new int[userSectorsResult.Length];
				for (int i = 0; i < sectorResult.Length; i++)
				{
					sectorResult[i] = userSectorsResult[i].id;
				}

				int[] tagResult = new int[userTagsResult.Length];
				for (int i = 0; i < tagResult.Length; i++)
				{
					tagResult[i] = userTagsResult[i].id;
				}
				// Adds every date of the active pattern within the window to addDateTimes, so a
				// save covers the following weeks too, not just the days edited by hand.
				CheckForUpdatedPatten(startDateobject, endDateTime);
				// With nothing to change, the server calls are skipped and the calendar is just
				// reloaded.
				if (!addDateTimes.Any() && !deleteDateTimes.Any())
				{
					InitialiseCalendar();
					return;
				}

				// The server returns the system posts matching the sectors, tags and time frame.
				systemPostScheduleConnections = JsonConvert.DeserializeObject<SystemPostSchedulingModle[]>
					(await DatabaseController.PostEntry(new AccountSelectedSystemPosts()
					{
						sectorIds = sectorResult,
						tagIds = tagResult,
						timeFrame = new TimeFrameModel()
						{
							StartTime = startDateobject,
							EndTime = endDateTime,
						}
					}, AuthenticationStore.instance));
				SystemPostSchedulingModle[] databaseSchedualedPosts;
				lock (DataStore.SystemPostListLock)
				{
					addList = DataStore.AddPosts(DataStore.SystemPosts, addList);
					databaseSchedualedPosts = DataStore.SystemPosts.ToArray();
				}
				// Posts already linked are skipped. For each of the others, the scan stops at the
				// first window date found in addDateTimes. The post is added at most once, and
				// only when its weekdays pass RecurshonValid.
				foreach (SystemPostSchedulingModle schedule in systemPostScheduleConnections)
				{
					if (!databaseSchedualedPosts.Contains(schedule))
					{
						foreach (var item in schedule.postScedulingModel.GetDateTimes(searchTimespane, startDateobject))
						{
							if (addDateTimes.Contains(item.Date))
							{
								if (RecurshonValid(schedule.postScedulingModel.jS_PostWeeks))
								{
									addList.Add(schedule);
								}
								break;
							}
						}
					}
				}
				// For a linked post, any one date in deleteDateTimes unlinks the whole post.
				foreach (SystemPostSchedulingModle schedule in databaseSchedualedPosts)
				{
					foreach (var item in schedule.postScedulingModel.GetDateTimes(searchTimespane, startDateobject))
					{
						if (deleteDateTimes.Contains(item.Date))
						{
							deleteList.Add(schedule);
							break;
						}
					}
				}
				// Links change before SaveCalenderPatten runs. InitialiseCalendar then reloads
				// from the DataStore lists these calls have just updated.
				await AddSystemPosts(addList);
				await DeleteSystemPosts(deleteList);
				await SaveCalenderPatten();
				InitialiseCalendar();
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
			finally
			{
				saveFlag = false;
				using (var handler = new Handler(Looper.MainLooper))
				{
					handler.Post(() => progressBar.Visibility = ViewStates.Invisible);
				}
			}

		}
		/// <summary>
		/// Expands the active pattern into addDateTimes for every date from startDate through
		/// endDate inclusive, skipping dates already present; Custom adds nothing. For example,
		/// Weekends over a window starting on a Monday adds days 6, 7, 13, 14 and so on. Dates are
		/// only added here, never taken out of deleteDateTimes.
		/// </summary>
		private void CheckForUpdatedPatten(DateTime startDate, DateTime endDate)
		{
			DateTime iterativeTime = startDate;
			switch (calenderState)
			{
				case CalenderState.EveryDay:
					for (; iterativeTime <= endDate; iterativeTime = iterativeTime.AddDays(1))
					{
						if (!addDateTimes.Contains(iterativeTime))
							addDateTimes.Add(iterativeTime);
					}
					break;
				case CalenderState.EveryOtherDay:
					// The every-other-day phase comes from the month's first shown premade post,
					// which the Every other day button has just set for a new choice, then from
					// the first pending date, then from the first shown appointment, then from the
					// selected date. Stepping by 2 keeps that phase, e.g. a start on the 3rd gives
					// 3, 5, 7 and so on. An anchor before startDate adds past dates.
					var systemPostDays = appointments.Where(a => a.Subject == "System Post").Select(a => a.StartTime.ToDateTime()).ToList();
					if (systemPostDays.Count > 0)
					{
						iterativeTime = systemPostDays.Min();
					}
					else if (addDateTimes.Count > 0)
					{
						iterativeTime = addDateTimes[0];
					}
					else if (appointments.Count > 0)
					{
						iterativeTime = appointments[0].StartTime.ToDateTime();
					}
					else
					{
						var dateTime = schedule.SelectedDate;
						if (dateTime == null)
							iterativeTime = DateTime.Now.Date;
						else
							iterativeTime = dateTime.ToDateTime();
					}
					for (; iterativeTime <= endDate; iterativeTime = iterativeTime.AddDays(2))
					{
						if (!addDateTimes.Contains(iterativeTime))
							addDateTimes.Add(iterativeTime);
					}
					break;
				case CalenderState.Weekdays:
					for (; iterativeTime <= endDate; iterativeTime = iterativeTime.AddDays(1))
					{
						if (!(iterativeTime.DayOfWeek == DayOfWeek.Saturday || iterativeTime.DayOfWeek == DayOfWeek.Sunday))
						{
							if (!addDateTimes.Contains(iterativeTime))
								addDateTimes.Add(iterativeTime);
						}
					}
					break;
				case CalenderState.Weekends:
					for (; iterativeTime <= endDate; iterativeTime = iterativeTime.AddDays(1))
					{
						if (iterativeTime.DayOfWeek == DayOfWeek.Saturday || iterativeTime.DayOfWeek == DayOfWeek.Sunday)
						{
							if (!addDateTimes.Contains(iterativeTime))
								addDateTimes.Add(iterativeTime);
						}
						
					}
					break;
			}
		}
		/// <summary>
		/// Returns false as soon as one of a post's weekdays is not enabled. postDay follows
		/// System.DayOfWeek numbering, 0 for Sunday to 6 for Saturday. An empty array, or values
		/// outside 0 to 6, pass.
		/// </summary>
		private bool RecurshonValid(JS_PostWeek[] jS_PostWeeks)
		{
			foreach (var day in jS_PostWeeks)
			{
				switch (day.postDay)
				{
					case 0:
						if (!sunFlag)
							return false;
						break;
					case 1:
						if (!monFlag)
							return false;
						break;
					case 2:
						if (!tueFlag)
							return false;
						break;
					case 3:
						if (!wedFlag)
							return false;
						break;
					case 4:
						if (!thuFlag)
							return false;
						break;
					case 5:
						if (!friFlag)
							return false;
						break;
					case 6:
						if (!satFlag)
							return false;
						break;
				}
			}
			return true;
		}
		/// <summary>
		/// Fetches all of the account's link records and keeps those whose systemPostId matches a
		/// post in the list. It sends them in one DeleteMeny call, then drops the posts from the
		/// cached DataStore list. An empty list still makes both server calls.
		/// </summary>
		private async Task DeleteSystemPosts(List<SystemPostSchedulingModle> delete)
		{
			await DatabaseController.DeleteEntry(JsonConvert.SerializeObject((await DatabaseController.FetchUserEntry<JS_AccountSystemPostLink>(JS_AccountSystemPostLink.GetAccountApiRefrence, AuthenticationStore.instance)).ToList().Where(e => delete.Any(b => b.systemPostID == e.systemPostId)).ToArray()), "api/AccountSystemPostLink/DeleteMeny", null, AuthenticationStore.instance);
			foreach (var systemPost in delete)
			{
				lock (DataStore.SystemPostListLock)
				{
					DataStore.SystemPosts.Remove(systemPost);
				}
			}
		}
		/// <summary>
		/// Builds one link record per post, posts them all in one AddMeny call, then appends the
		/// posts to the cached list.
		/// </summary>
		private async Task AddSystemPosts(List<SystemPostSchedulingModle> addList)
		{
			await DatabaseController.PostEntry(JsonConvert.SerializeObject(addList.Select(e => new JS_AccountSystemPostLink() { systemPostId = e.systemPostID }).ToArray()), "api/AccountSystemPostLink/AddMeny", AuthenticationStore.instance);
			lock (DataStore.SystemPostListLock)
			{
				DataStore.SystemPosts.AddRange(addList);
			}
		}
		/// <summary>
		/// The stored start time is the selected date, or the current time when nothing is
		/// selected. The cached model is created when absent and replaced by the server's reply
		/// when one comes back.
		/// </summary>
		private async Task SaveCalenderPatten()
		{
			var startTime = schedule.SelectedDate == null ? DateTime.Now : schedule.SelectedDate.ToDateTime();
			if (AuthenticationStore.AccountRecurrenceModel == null)
			{
				AuthenticationStore.AccountRecurrenceModel = new AccountRecurrenceModel();
			}
			AuthenticationStore.AccountRecurrenceModel.RecurenceType = (int)calenderState;
			AuthenticationStore.AccountRecurrenceModel.StartTime = startTime;
			var accountRecurrenceModel = await DatabaseController.PostEntry(AuthenticationStore.AccountRecurrenceModel, AuthenticationStore.instance);
			if (accountRecurrenceModel != null)
				AuthenticationStore.AccountRecurrenceModel = JsonConvert.DeserializeObject<AccountRecurrenceModel>(accountRecurrenceModel);
		}
		/// <summary>
		/// saveFlag blocks a second save until PopulateNewDates finishes. PopulateNewDates is async
		/// void, so the started task ends at its first await and the rest of the save cannot be
		/// awaited.
		/// </summary>
		private void ButtonSaveSystemPosts_Click(object sender, EventArgs e)
		{
			if (saveFlag)
				return;
			saveFlag = true;
			progressBar.Visibility = ViewStates.Visible;
			Task.Factory.StartNew(() => PopulateNewDates());

		}
		/// <summary>
		/// Discards staged edits by reloading synchronously on the UI thread from the cached lists.
		/// Ignored while a save runs.
		/// </summary>
		private void ButtonClearSystemPosts_Click(object sender, EventArgs e)
		{
			if (saveFlag)
				return;
			ClearChanges(false);
			ClearTopButtons();
		}
		/// <summary>
		/// Each week handler stores the flag that ToggleWeek returns for its week number.
		/// </summary>
		private void CheckWeek1_Click(object sender, EventArgs e)
		{
			week1Flag = ToggleWeek(week1Flag, 1);

		}
		private void CheckWeek2_Click(object sender, EventArgs e)
		{
			week2Flag = ToggleWeek(week2Flag, 2);
		}
		private void CheckWeek3_Click(object sender, EventArgs e)
		{
			week3Flag = ToggleWeek(week3Flag, 3);
		}
		private void CheckWeek4_Click(object sender, EventArgs e)
		{
			week4Flag = ToggleWeek(week4Flag, 4);
		}
		private void CheckWeek5_Click(object sender, EventArgs e)
		{
			week5Flag = ToggleWeek(week5Flag, 5);
		}
		/// <summary>
		/// ToggleDay takes the flag from before the click and returns the new one. The number is a
		/// System.DayOfWeek value, 1 for Monday. The tint then follows the new flag.
		/// </summary>
		private void ButtonMon_Click(object sender, EventArgs e)
		{
			monFlag = ToggleDay(monFlag, 1);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (monFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonTue_Click(object sender, EventArgs e)
		{
			tueFlag = ToggleDay(tueFlag, 2);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (tueFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonWed_Click(object sender, EventArgs e)
		{
			wedFlag = ToggleDay(wedFlag, 3);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (wedFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonThu_Click(object sender, EventArgs e)
		{
			thuFlag = ToggleDay(thuFlag, 4);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (thuFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonFri_Click(object sender, EventArgs e)
		{
			friFlag = ToggleDay(friFlag, 5);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (friFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonSat_Click(object sender, EventArgs e)
		{
			satFlag = ToggleDay(satFlag, 6);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (satFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		private void ButtonSun_Click(object sender, EventArgs e)
		{
			// Sunday is 0 in System.DayOfWeek, the same as postDay in RecurshonValid.
			sunFlag = ToggleDay(sunFlag, 0);
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
			Button button = (Button)sender;
			if (sunFlag)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		/// <summary>
		/// With the flag on, removes the post from each matching weekday that has one. With the
		/// flag off, adds one to each matching weekday without. Returns the flipped flag. Edits go
		/// straight into the bound appointments rather than into a copy. For example, turning
		/// Monday on in a month whose first Monday is the 4th adds the 4th, 11th, 18th and 25th.
		/// </summary>
		bool ToggleDay(bool flag, int day)
		{
			Calendar calendar = Calendar.Instance;
			System.DateTime date = new System.DateTime(viewYear, viewMonth + 1, 1);
			if (flag)
			{
				do
				{
					if (DoesSystemPostExist(date.ToCalendar()))
						if (date.DayOfWeek == (System.DayOfWeek)day)
							ToggleSystemPost(date.ToCalendar(), appointments);
					date = date.AddDays(1);

				} while (date.Month == viewMonth + 1);
				flag = false;
			}
			else if (flag == false)
			{
				do
				{
					if (DoesSystemPostExist(date.ToCalendar()) == false)
						if (date.DayOfWeek == (System.DayOfWeek)day)
							ToggleSystemPost(date.ToCalendar(), appointments);
					date = date.AddDays(1);
				} while (date.Month == viewMonth + 1);
				flag = true;
			}
			return flag;
		}
		/// <summary>
		/// Moves to the first day of the viewed month that GetWeekOfMonth places in the given week.
		/// It toggles each non-Sunday day in that week, then toggles the day after the week if it
		/// is still in the viewed month. The returned flag is the negation of the one passed in.
		/// </summary>
		bool ToggleWeek(bool flag, int week)
		{
			System.DateTime date = new System.DateTime(viewYear, viewMonth + 1, 1);
			while (date.GetWeekOfMonth() != week)
			{
				date = date.AddDays(1);
			}
			if (flag)
			{
				do
				{
					if (date.DayOfWeek != System.DayOfWeek.Sunday)
						ToggleSystemPost(date.ToCalendar(), appointments);
					date = date.AddDays(1);
				} while (date.GetWeekOfMonth() == week);
				if (date.Month == viewMonth + 1)
				{
					ToggleSystemPost(date.ToCalendar(), appointments);
				}
				flag = false;
			}
			else if (flag == false)
			{
				do
				{
					if (date.DayOfWeek != System.DayOfWeek.Sunday)
						ToggleSystemPost(date.ToCalendar(), appointments);
					date = date.AddDays(1);
				} while (date.GetWeekOfMonth() == week);
				if (date.Month == viewMonth + 1)
				{
					ToggleSystemPost(date.ToCalendar(), appointments);
				}
				flag = true;
			}
			return flag;
		}
		/// <summary>
		/// Days outside the viewed month are ignored, but Save and Clear still appear.
		/// </summary>
		private void Schedule_CellDoubleTapped(object sender, CellTappedEventArgs e)
		{
			if (e.Calendar.ToDateTime().Month == viewMonth + 1)
			{
				ToggleSystemPost(e.Calendar, appointments);
			}
			buttonClearSystemPosts.Visibility = ViewStates.Visible;
			buttonSaveSystemPosts.Visibility = ViewStates.Visible;
		}
		/// <summary>
		/// Removes the system post on that day, if any, and records the date as a pending delete.
		/// Otherwise it adds a grey system post and records a pending add. Either way the date
		/// leaves the other pending list, so the last toggle of a day decides which list holds it.
		/// </summary>
		void ToggleSystemPost(Calendar calendar, ScheduleAppointmentCollection tempAppointments)
		{
			bool systemPostFound = false;
			DateTime currentTime = calendar.ToDateTime();
			for (int i = 0; i < tempAppointments.Count; i++)
			{
				if (calendar.CompareCalendars(tempAppointments[i].StartTime) && tempAppointments[i].Subject == "System Post")
				{
					systemPostFound = true;
					tempAppointments.RemoveAt(i);
					if (!deleteDateTimes.Contains(currentTime))
						deleteDateTimes.Add(currentTime);
					if (addDateTimes.Contains(currentTime))
						addDateTimes.Remove(currentTime);
				}
			}
			if (!systemPostFound)
			{
				ScheduleAppointment systemPost = NewCalendarToSystemPostAppointment(calendar);
				tempAppointments.Add(systemPost);
				if (!addDateTimes.Contains(currentTime))
					addDateTimes.Add(currentTime);
				if (deleteDateTimes.Contains(currentTime))
					deleteDateTimes.Remove(currentTime);
			}
		}
		/// <summary>
		/// New collection holding the same appointment objects. Adds and removes on it leave the
		/// bound collection alone until it is swapped in.
		/// </summary>
		ScheduleAppointmentCollection CopyAppointments(ScheduleAppointmentCollection currentCollection)
		{
			ScheduleAppointmentCollection tempAppointments = new ScheduleAppointmentCollection();
			foreach (ScheduleAppointment appointment in currentCollection)
			{
				tempAppointments.Add(appointment);
			}
			return tempAppointments;
		}

		/// <summary>
		/// Shows the spinner on the main thread and rebuilds on a worker; ClearChanges posts its UI
		/// changes back.
		/// </summary>
		private void InitialiseCalendar()
		{
			using (var handler = new Handler(Looper.MainLooper))
			{
				handler.Post(() => progressBar.Visibility = ViewStates.Visible);
			}
			Task.Factory.StartNew(() => ClearChanges(true));

		}
		/// <summary>
		/// Saved custom posts use the dark colour.
		/// </summary>
		ScheduleAppointment NewDateTimeToCustomPostAppointment(DateTime reccurence)
		{
			Calendar calendar = reccurence.ToCalendar();
			string subject = "Custom Post";
			int color = (int)Color.ParseColor("#2D486A");
			return new ScheduleAppointment()
			{
				StartTime = calendar,
				EndTime = calendar,
				Subject = subject,
				MinHeight = 30,
				Color = color
			};
		}
		/// <summary>
		/// Staged system posts are grey, while loaded ones from NewPostToAppointment are cyan, so
		/// unsaved additions look different. Both share the subject that the toggle code matches
		/// on.
		/// </summary>
		ScheduleAppointment NewCalendarToSystemPostAppointment(Calendar calendar)
		{
			string subject = "System Post";
			int color = (int)Color.ParseColor("#C4C2C2");
			return new ScheduleAppointment()
			{
				StartTime = calendar,
				EndTime = calendar,
				Subject = subject,
				MinHeight = 30,
				Color = color
			};
		}
		ScheduleAppointment NewPostToAppointment(DateTime time)
		{
			Calendar calendar = time.ToCalendar();
			string subject = "System Post";
			int color = (int)Color.Cyan;
			return new ScheduleAppointment()
			{
				StartTime = calendar,
				EndTime = calendar,
				Subject = subject,
				MinHeight = 30,
				Color = color
			};
		}
		/// <summary>
		/// True when any appointment falls on the same day with the same subject. The loop does not
		/// stop at the first match.
		/// </summary>
		bool DoesPostExist(ScheduleAppointment app)
		{
			bool exists = false;
			Calendar calendarItr = app.StartTime;
			for (int i = 0; i < appointments.Count; i++)
			{
				if (appointments[i].StartTime.CompareCalendars(calendarItr) && appointments[i].Subject == app.Subject)
				{
					exists = true;
				}
			}
			return exists;
		}
		/// <summary>
		/// The same check, fixed to the "System Post" subject and run against the bound collection.
		/// </summary>
		bool DoesSystemPostExist(Calendar calendar)
		{
			bool exists = false;
			for (int i = 0; i < appointments.Count; i++)
			{
				if (appointments[i].StartTime.CompareCalendars(calendar) && appointments[i].Subject == "System Post")
				{
					exists = true;
				}
			}
			return exists;
		}
		/// <summary>
		/// Blocks the calling thread until the fetch completes. ClearChanges calls it while holding
		/// the system-post lock.
		/// </summary>
		SystemPostSchedulingModle[] GetSystemPostSchedule()
		{
			var fetchSchedule = DatabaseController.FetchUserEntry<SystemPostSchedulingModle>(SystemPostSchedulingModle.GetAccountApiRefrence, AuthenticationStore.instance);
			fetchSchedule.Wait();
			return fetchSchedule.Result;
		}
		/// <summary>
		/// Blocks in the same way; ClearChanges calls it while holding the custom-post lock.
		/// </summary>
		PostScheduling[] GetCustomPostSchedule()
		{
			var schedules = DatabaseController.FetchUserEntry<PostScheduling>(PostScheduling.GetApiRefrnece, AuthenticationStore.instance);
			schedules.Wait();
			return schedules.Result;
		}

		/// <summary>
		/// Wraps from January back to December of the previous year. Backward moves the schedule
		/// itself, since swipe navigation is off, and the reload rebuilds the appointments for the
		/// new month.
		/// </summary>
		private void PrevButton_Click(object sender, EventArgs e)
		{
			if (viewMonth == 0)
			{
				viewMonth = 11;
				viewYear--;
			}
			else
			{
				viewMonth--;
			}
			schedule.Backward();
			monthText.Text = monthsArray[viewMonth] + " " + viewYear;
			InitialiseCalendar();
		}
		/// <summary>
		/// Wraps from December to January of the next year; otherwise the same as Prev.
		/// </summary>
		private void NextButton_Click(object sender, EventArgs e)
		{
			if (viewMonth == 11)
			{
				viewMonth = 0;
				viewYear++;
			}
			else
			{
				viewMonth++;
			}
			schedule.Forward();
			monthText.Text = monthsArray[viewMonth] + " " + viewYear;
			InitialiseCalendar();
		}
		/// <summary>
		/// Only ever sets flags to true, so across all loaded posts the flags become the union of
		/// their weekdays. ClearChanges resets them first.
		/// </summary>
		void CheckWeekFlag(JS_PostWeek[] postWeeks)
		{
			foreach (JS_PostWeek postWeek in postWeeks)
			{
				switch (postWeek.postDay)
				{
					case 0:
						sunFlag = true;
						break;
					case 1:
						monFlag = true;
						break;
					case 2:
						tueFlag = true;
						break;
					case 3:
						wedFlag = true;
						break;
					case 4:
						thuFlag = true;
						break;
					case 5:
						friFlag = true;
						break;
					case 6:
						satFlag = true;
						break;
				}
			}
		}
		/// <summary>
		/// Sets or clears the dark tint and the matching text colour. Called from a worker thread,
		/// it reposts itself to the main looper and returns.
		/// </summary>
		void SetButtonTint(Button button, bool on)
		{
			// A load derives the state on a worker thread; the tint is then set on the UI thread.
			if (Looper.MyLooper() != Looper.MainLooper)
			{
				using (var handler = new Handler(Looper.MainLooper))
				{
					handler.Post(() => SetButtonTint(button, on));
				}
				return;
			}
			if (on)
			{
				button.Background.SetTint((int)selecedBackgroundColor);
				button.SetTextColor(Color.White);
			}
			else
			{
				button.Background.SetTintList(null);
				button.SetTextColor(selecedBackgroundColor);
			}
		}
		/// <summary>
		/// Tints the active pattern's button and sets the weekday flags to match. For Custom, the
		/// flags keep whatever CheckWeekFlag gave them during the load.
		/// </summary>
		void UpdateButtonTints(int systemPosts, int daysInMonth)
		{
			ClearTopButtons();
			switch (calenderState)
			{
				case CalenderState.EveryDay:
					SetButtonTint(buttonEveryDay, true);
					monFlag = true;
					tueFlag = true;
					wedFlag = true;
					thuFlag = true;
					friFlag = true;
					satFlag = true;
					sunFlag = true;
					break;
				case CalenderState.EveryOtherDay:
					SetButtonTint(buttonEveryOtherDay, true);
					monFlag = false;
					tueFlag = false;
					wedFlag = false;
					thuFlag = false;
					friFlag = false;
					satFlag = false;
					sunFlag = false;
					break;
				case CalenderState.Weekdays:
					SetButtonTint(buttonWeekdays, true);
					monFlag = true;
					tueFlag = true;
					wedFlag = true;
					thuFlag = true;
					friFlag = true;
					satFlag = false;
					sunFlag = false;
					break;
				case CalenderState.Weekends:
					SetButtonTint(buttonWeekends, true);
					monFlag = false;
					tueFlag = false;
					wedFlag = false;
					thuFlag = false;
					friFlag = false;
					satFlag = true;
					sunFlag = true;
					break;
				default:
					break;
			}
			SetDayOfTheWeekButtons();
		}
		/// <summary>
		/// All seven buttons are cleared first, then each is retinted from its flag.
		/// </summary>
		void SetDayOfTheWeekButtons()
		{

			SetButtonTint(buttonMon, false);
			SetButtonTint(buttonTue, false);
			SetButtonTint(buttonWed, false);
			SetButtonTint(buttonThu, false);
			SetButtonTint(buttonFri, false);
			SetButtonTint(buttonSat, false);
			SetButtonTint(buttonSun, false);
			SetButtonTint(buttonMon, monFlag);
			SetButtonTint(buttonTue, tueFlag);
			SetButtonTint(buttonWed, wedFlag);
			SetButtonTint(buttonThu, thuFlag);
			SetButtonTint(buttonFri, friFlag);
			SetButtonTint(buttonSat, satFlag);
			SetButtonTint(buttonSun, sunFlag);
		}
		/// <summary>
		/// Rebuilds the viewed month from the cached DataStore lists, which are fetched once when
		/// empty. It resets the flags and pending lists and adds one appointment per date for
		/// custom posts and one per date for system posts. It counts the distinct system-post dates
		/// and takes the state from the cached recurrence model. isAysnc is true when called from a
		/// worker, in which case the UI update is posted to the main thread.
		/// </summary>
		void ClearChanges(bool isAysnc)
		{
			week1Flag = false;
			week2Flag = false;
			week3Flag = false;
			week4Flag = false;
			week5Flag = false;
			monFlag = false;
			tueFlag = false;
			wedFlag = false;
			thuFlag = false;
			friFlag = false;
			satFlag = false;
			sunFlag = false;
			int systemPosts = 0;
			deleteDateTimes = new List<DateTime>();
			addDateTimes = new List<DateTime>();
			ScheduleAppointmentCollection appointmentsFromDB = new ScheduleAppointmentCollection();
			DateTime startDateTime = new DateTime(viewYear, viewMonth + 1, 1);
			// One month's length, e.g. 28 or 29 for February, used as the GetDateTimes span from
			// the 1st.
			TimeSpan monthTimespane = TimeSpan.FromDays(DateTime.DaysInMonth(startDateTime.Year, startDateTime.Month));
			SystemPostSchedulingModle[] systemPostScheduleConnections;
			PostScheduling[] customPostSchedules;
			lock (DataStore.SystemPostListLock)
			{
				if (DataStore.SystemPosts == null)
				{
					systemPostScheduleConnections = GetSystemPostSchedule();
					DataStore.SystemPosts = new List<SystemPostSchedulingModle>(systemPostScheduleConnections);
				}
				else
				{
					systemPostScheduleConnections = DataStore.SystemPosts.ToArray();
				}
			}
			lock (DataStore.CutomPostListLock)
			{
				if (DataStore.CustomPosts == null)
				{
					customPostSchedules = GetCustomPostSchedule();
					DataStore.CustomPosts = new List<PostScheduling>(customPostSchedules);
				}
				else
				{
					customPostSchedules = DataStore.CustomPosts.ToArray();
				}
			}
			// A date gets at most one appointment per kind. The list is cleared between the two
			// passes, so a day can still hold both a custom post and a system post.
			List<DateTime> uniqueDateTimeControl = new List<DateTime>();
			foreach (var schedule in customPostSchedules)
			{
				foreach (var dateTime in schedule.GetDateTimes(monthTimespane, startDateTime))
				{
					if (!uniqueDateTimeControl.Contains(dateTime.Date))
					{
						uniqueDateTimeControl.Add(dateTime.Date);
						appointmentsFromDB.Add(NewDateTimeToCustomPostAppointment(dateTime));
					}
				}
			}
			uniqueDateTimeControl.Clear();
			foreach (var schedule in systemPostScheduleConnections)
			{
				foreach (var dateTime in schedule.postScedulingModel.GetDateTimes(monthTimespane, startDateTime))
				{
					if (!uniqueDateTimeControl.Contains(dateTime.Date))
					{
						// Counts distinct dates; CaluclateCalenderState compares this count with
						// the month length.
						systemPosts++;
						CheckWeekFlag(schedule.postScedulingModel.jS_PostWeeks);
						uniqueDateTimeControl.Add(dateTime.Date);
						appointmentsFromDB.Add(NewPostToAppointment(dateTime));
					}
				}
			}
			// The recurrence setting is fetched only once and cached; if the server has none, one
			// is derived from this month's posts and stored on the server. The state is reloaded
			// from it on every load, so Clear drops an unsaved pattern too.
			if (AuthenticationStore.AccountRecurrenceModel == null)
			{
				AccountRecurrenceModel dbModel = DatabaseController.FetchEntry<AccountRecurrenceModel>(AccountRecurrenceModel.GetApiRefrence, null, AuthenticationStore.instance).GetAwaiter().GetResult();
				if (dbModel == null)
				{
					var state = CaluclateCalenderState(systemPosts, monthTimespane.Days);
					dbModel = new AccountRecurrenceModel()
					{
						RecurenceType = (int)state
					};
					// The EveryOtherDay phase anchor is taken from the first appointment built
					// above.
					if (state == CalenderState.EveryOtherDay)
						dbModel.StartTime = appointmentsFromDB[0].StartTime.ToDateTime();
					var json = DatabaseController.PostEntry(dbModel, AuthenticationStore.instance).GetAwaiter().GetResult();
					if (json != null)
						dbModel = JsonConvert.DeserializeObject<AccountRecurrenceModel>(json);
				}
				AuthenticationStore.AccountRecurrenceModel = dbModel;
			}
			// The stored int is cast straight back to CalenderState, the reverse of the cast in
			// SaveCalenderPatten.
			calenderState = (CalenderState)AuthenticationStore.AccountRecurrenceModel.RecurenceType;
			if (isAysnc)
			{
				using (var handler = new Handler(Looper.MainLooper))
				{
					handler.Post(() =>
					{
						// The finished collection replaces appointments only on the main thread,
						// where the click handlers also run.
						appointments = appointmentsFromDB;
						schedule.ItemsSource = appointments;
						UpdateButtonTints(systemPosts, monthTimespane.Days);
						progressBar.Visibility = ViewStates.Invisible;
						buttonClearSystemPosts.Visibility = ViewStates.Invisible;
						buttonSaveSystemPosts.Visibility = ViewStates.Invisible;
					});
				}
			}
			else
			{
				appointments = appointmentsFromDB;
				schedule.ItemsSource = appointments;
				UpdateButtonTints(systemPosts, monthTimespane.Days);
				progressBar.Visibility = ViewStates.Invisible;
				buttonClearSystemPosts.Visibility = ViewStates.Invisible;
				buttonSaveSystemPosts.Visibility = ViewStates.Invisible;
			}
			// CheckUpdateState runs only after the first load, on a worker thread once the UI work
			// posted above has put the loaded appointments in place, since its save reads them.
			if (fisrtLoad)
			{
				fisrtLoad = false;
				using (var handler = new Handler(Looper.MainLooper))
				{
					handler.Post(() => Task.Run(() => CheckUpdateState()));
				}
			}
		}
		/// <summary>
		/// Runs once, after the first load. It checks whether any system post without weekday
		/// entries has a date in the 31 days starting one month from now. When none does, it runs a
		/// save with the loaded state, so the active pattern is expanded over the save window and
		/// matching posts are linked.
		/// </summary>
		void CheckUpdateState()
		{
			SystemPostSchedulingModle[] systemPosts = null;
			lock (DataStore.SystemPostListLock)
			{
				if (DataStore.SystemPosts != null)
				{
					systemPosts = DataStore.SystemPosts.ToArray();
				}
			}
			DateTime ExpirDate = DateTime.Now.AddMonths(1);
			TimeSpan monthTimespane = TimeSpan.FromDays(31);
			bool found = false;
			foreach (var systemPost in systemPosts)
			{
				if (!systemPost.postScedulingModel.jS_PostWeeks.Any())
				{
					if (systemPost.postScedulingModel.GetDateTimes(monthTimespane, ExpirDate).Any())
					{
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				// saveFlag blocks Save and Clear while this background save runs.
				saveFlag = true;
				// The first load runs on a worker thread, so the view is changed on the UI thread.
				using (var handler = new Handler(Looper.MainLooper))
				{
					handler.Post(() => progressBar.Visibility = ViewStates.Visible);
				}
				// Not awaited; PopulateNewDates clears saveFlag itself when it finishes.
				PopulateNewDates();
			}
		}
		/// <summary>
		/// Derives a pattern when the server has none. A distinct-date count of at least the month
		/// length means EveryDay, e.g. 30 dates in a 30-day month. Otherwise the flags from
		/// CheckWeekFlag decide: exactly Monday to Friday gives Weekdays, and exactly Saturday and
		/// Sunday gives Weekends. Exactly Tue/Thu/Sat or Mon/Wed/Fri/Sun gives EveryOtherDay, and
		/// anything else gives Custom. It also sets calenderState and tints the matching button.
		/// </summary>
		CalenderState CaluclateCalenderState(int systemPosts, int daysInMonth)
		{
			if (systemPosts >= daysInMonth)
			{
				SetButtonTint(buttonEveryDay, true);
				monFlag = true;
				tueFlag = true;
				wedFlag = true;
				thuFlag = true;
				friFlag = true;
				satFlag = true;
				sunFlag = true;
				SetDayOfTheWeekButtons();
				calenderState = CalenderState.EveryDay;
				return CalenderState.EveryDay;
			}
			SetDayOfTheWeekButtons();
			if (monFlag == true && tueFlag == true && wedFlag == true && thuFlag == true && friFlag == true && satFlag == false && sunFlag == false)
			{
				SetButtonTint(buttonWeekdays, true);
				calenderState = CalenderState.Weekdays;
				return CalenderState.Weekdays;
			}
			else if (monFlag == false && tueFlag == false && wedFlag == false && thuFlag == false && friFlag == false && satFlag == true && sunFlag == true)
			{
				SetButtonTint(buttonWeekends, true);
				calenderState = CalenderState.Weekends;
				return CalenderState.Weekends;
			}
			else if ((monFlag == false && tueFlag == true && wedFlag == false && thuFlag == true && friFlag == false && satFlag == true && sunFlag == false) ||
				(monFlag == true && tueFlag == false && wedFlag == true && thuFlag == false && friFlag == true && satFlag == false && sunFlag == true))
			{
				SetButtonTint(buttonEveryOtherDay, true);
				calenderState = CalenderState.EveryOtherDay;
				return CalenderState.EveryOtherDay;
			}
			calenderState = CalenderState.Custom;
			return CalenderState.Custom;

		}

		/// <summary>
		/// Reloads on request from outside, through the same asynchronous path as a month change.
		/// </summary>
		public void UpdateData()
		{
			InitialiseCalendar();
		}
	}
}
