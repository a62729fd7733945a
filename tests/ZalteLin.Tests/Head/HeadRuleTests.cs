/*
 * Runs the Android app through HeadPhone, which starts it against the local site and opens
 * MainActivity. The first tests check what the quick logins rely on: pattern rules, the lock after
 * wrong patterns and the withdrawal password window. The rest drive the activity directly through
 * key events, the lock screen, the background service, and Firebase tokens and pushes.
 * Device.WaitFor and Device.Settle let asynchronous work finish before each assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Firebase.Messaging;
using Xunit;
using ZalteLin.Common;
using ZalteLin.Droid;
using ZalteLin.Helpers;
using ZalteLin.Model.Interfaces;
using ZalteLin.Models;

namespace ZalteLin.Tests.Head
{
	/// <summary>The rules the quick logins rest on, and the activity's keys, intents and pushes.</summary>
	public class HeadRuleTests
	{
		[Theory]
		[InlineData("0 1", "Connect at least 3 points.")]
		[InlineData("0 1 0", "Each point can be used only once.")]
		public void APatternNeedsThreeDifferentPoints(string points, string warning)
		{
			var phone = new HeadPhone();
			phone.PlaySite();
			// Opens the pattern setup, where draw takes space-separated point numbers.
			phone.Link("zaltelin://fastLoginType-addGraphics");
			phone.Device.Command("draw", points);
			Assert.Equal(warning, phone.Dialog);
		}

		[Fact]
		public void FiveWrongPatternsLockPatternLogin()
		{
			var phone = new HeadPhone();
			phone.FastLogins = new List<FastLogin> { new FastLogin { UserName = "user1", FastLoginType = FastLoginType.Graphic, GraphicsLoginPassword = "123" } };
			phone.PlaySite();
			phone.Link("zaltelin://graphic");
			for (var i = 0; i < 5; i++)
			{
				// Each draw of 8 7 6 is wrong for this entry, and each error dialog is dismissed
				// with OK before the next draw.
				phone.Device.Command("draw", "8 7 6");
				phone.Device.Dialog("OK");
			}
			// Five is the LockErrorCount the config test reads from the quick-login settings. Once
			// locked, the popup is gone and opening it again only shows the lock message.
			Assert.True(Assert.Single(phone.FastLogins).IsGraphicsLocked);
			Assert.DoesNotContain("popup", phone.Screen);
			phone.Link("zaltelin://graphic");
			Assert.Equal("Pattern login is locked. Please log in with your password.", phone.Dialog);
		}

		[Theory]
		[InlineData(10, false)]
		[InlineData(-1, true)]
		public void AWithdrawalPasswordCheckHoldsFor45Minutes(int minutesLeft, bool asks)
		{
			var phone = new HeadPhone();
			// WithdrawalValidateTime is minutesLeft from now. With 10 it is still ahead, so the
			// withdraw block loads without asking. With -1 it has passed, so the password prompt
			// appears instead.
			phone.FastLogins = new List<FastLogin> { new FastLogin { UserName = "user1", FastLoginType = FastLoginType.Graphic, GraphicsLoginPassword = "123", WithdrawalValidateTime = DateTime.Now.AddMinutes(minutesLeft) } };
			phone.PlaySite();
			phone.Link("zaltelin://graphic");
			phone.Device.Command("draw", "0 1 2");
			// Waits for the site again and sets its answers anew after the pattern login.
			phone.PlaySite();
			phone.Link("zaltelin://passwordVerify-withdraw");
			Assert.Equal(asks, phone.Dialog == "Enter your password to continue.");
			Assert.Equal(!asks, phone.Scripts.Contains("loadHtmlInsertBlock('withdraw')"));
		}

		[Fact]
		public void TheBackKeyGoesBackInTheSiteAndThenLeaves()
		{
			var phone = new HeadPhone();
			phone.PlaySite();
			phone.Link(SmartDomainHelper.AvailableDomain.FullDomain + "/news.aspx");
			// The activity is kept before Back so that IsFinishing is checked on this activity,
			// not on whatever is current afterwards.
			var activity = phone.Activity;
			phone.Device.Back();
			Assert.Contains("web: " + SmartDomainHelper.AvailableDomain.LoginPage, phone.Screen);
			// on the site's first page, Back leaves the activity
			phone.Device.Back();
			Assert.True(activity.IsFinishing);
		}

		[Fact]
		public void HoldingTheAlarmKeyFiresOncePerPress()
		{
			var phone = new HeadPhone();
			var key = DI.Get<ILocalHWKey>();
			key.HWKeySetId((int)Keycode.VolumeDown);
			key.HWKeyPressDuration(2);
			key.HWKeyEnable(true);
			var fired = 0;
			key.Click += (sender, e) => fired++;
			// One hold sends six key-down events with repeat counts 0 to 5, each consumed, and
			// gives one click. After the key-up, a new press that arrives already at repeat 3
			// gives the second click, so fired ends at 2.
			for (var repeat = 0; repeat < 6; repeat++)
				Assert.True(phone.Activity.OnKeyDown(Keycode.VolumeDown, new KeyEvent(KeyEventActions.Down, Keycode.VolumeDown) { RepeatCount = repeat }));
			phone.Activity.OnKeyUp(Keycode.VolumeDown, new KeyEvent(KeyEventActions.Up, Keycode.VolumeDown));
			phone.Activity.OnKeyDown(Keycode.VolumeDown, new KeyEvent(KeyEventActions.Down, Keycode.VolumeDown) { RepeatCount = 3 });
			Assert.Equal(2, fired);
		}

		[Fact]
		public void TheLockScreenBringsTheActivityToFrontWithItsAlert()
		{
			var phone = new HeadPhone();
			var clicks = new List<NotificationClickedEvent>();
			DI.Get<LocalNotificationService>().NotificationClicked.Subscribe(clicks.Add);
			DI.Get<ILocalLockScreen>().ShowLockScreen(42);
			Assert.True(phone.Device.WaitFor(() => clicks.Count > 0));
			// Alert 42 comes back as a click that was not tapped by hand.
			Assert.Equal((42L, false), (clicks[0].AlertId, clicks[0].manualTapped));
			Assert.IsType<MainActivity>(phone.Device.CurrentActivity);
		}

		[Fact]
		public void TheBackgroundServiceRunsInTheForegroundAndItsNotificationOpensTheSplash()
		{
			var phone = new HeadPhone(open: false);
			// Stopping first makes the start below begin with no service running.
			BackgroundService.StopService();
			BackgroundService.StartService();
			Assert.True(phone.Device.WaitFor(() => phone.Device.Services.OfType<BackgroundService>().Any()));
			var notification = phone.Device.Services.OfType<BackgroundService>().Single().ForegroundNotification;
			Assert.Equal(("FenveRa", typeof(ZalteLin.Droid.Code.Activitys.SplashScreenActivivty)), (notification.Title, notification.ContentIntent.Intent.ComponentType));
			// started by the system (a sticky restart), the service still stops at sign-out
			BackgroundService.StopService();
			// Starts the service through the context, as a system restart would, instead of
			// through StartService, and Settle lets it come up before the stop.
			Android.App.Application.Context.StartService(new Intent(Android.App.Application.Context, typeof(BackgroundService)));
			phone.Device.Settle();
			BackgroundService.StopService();
			Assert.Empty(phone.Device.Services.OfType<BackgroundService>());
		}

		[Fact]
		public void AFetchedTokenReachesPushToken()
		{
			var phone = new HeadPhone();
			FirebaseMessageService.GetTokenManual();
			Assert.True(phone.Device.WaitFor(() => DI.Get<PushToken>().Token != null));
			// The stored token is the Firebase token with the android: prefix.
			Assert.Equal("android:" + FirebaseMessaging.Instance.GetToken().Result, DI.Get<PushToken>().Token);
		}

		[Fact]
		public void APushReachesMessagesAsANotificationThatOpensTheActivity()
		{
			var phone = new HeadPhone();
			var clicks = new List<NotificationClickedEvent>();
			DI.Get<LocalNotificationService>().NotificationClicked.Subscribe(clicks.Add);
			// Delivers the push as a service intent with the messaging action and a json extra.
			var push = new Intent(Android.App.Application.Context, typeof(FirebaseMessageService)).SetAction(FirebaseMessagingService.MessagingEvent)
				.PutExtra("json", "{\"id\":7,\"title\":\"Alarm\",\"text\":\"Help needed\"}");
			Android.App.Application.Context.StartService(push);
			Assert.True(phone.Device.WaitFor(() => phone.Device.Notifications.Any(n => n.Id == 7)));
			Assert.Equal("#7 Alarm: Help needed", phone.Device.Notifications.Single(n => n.Id == 7).ToString());
			// Tapping notification 7 must raise a click for alert 7.
			phone.Device.TapNotification(7);
			Assert.True(phone.Device.WaitFor(() => clicks.Count > 0));
			Assert.Equal(7L, clicks[0].AlertId);
		}
	}
}
