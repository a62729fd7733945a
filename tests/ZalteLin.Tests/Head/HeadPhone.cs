using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PhoneDevice = ZalteLin.Device.Device;
using ZalteLin.Droid;
using ZalteLin.Models;
using ZalteLin.Pages;
using ZalteLin.Tests.Forms;

namespace ZalteLin.Tests.Head
{
	/// <summary>
	/// The phone with the app started through AndroidApplication and MainActivity opened by its
	/// fenvera:// link, against the site stand-in (FormsHost: fresh secure storage, every domain up).
	/// </summary>
	internal class HeadPhone
	{
		public HeadPhone(bool open = true)
		{
			FormsHost.Start();
			Device = new PhoneDevice(typeof(MainActivity).Assembly);
			Launcher.StartApplication();
			if (open)
			{
				Open();
			}
		}

		public PhoneDevice Device { get; }

		public MainActivity Activity => (MainActivity)Device.CurrentActivity;

		public Xamarin.Forms.Application App => ((FormsAppCompatActivity)Device.CurrentActivity).FormsApplication;

		public Page Page => App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;

		public string Screen => Device.Screen();

		/// <summary>The scripts the app ran on the site's pages, in order.</summary>
		public List<string> Scripts
		{
			get
			{
				lock (WebViewHost.Scripts)
					return WebViewHost.Scripts.ToList();
			}
		}

		/// <summary>The quick-login entries the app keeps.</summary>
		public List<FastLogin> FastLogins
		{
			get => new LocalLoginSetting().FastLoginList;
			set => new LocalLoginSetting().FastLoginList = value;
		}

		public void Open()
		{
			Device.Open("fenvera://fenvera.example/app");
		}

		/// <summary>Waits for SmartSite on the site's login page.</summary>
		public bool WaitForSite()
		{
			return Device.WaitFor(() => Device.CurrentActivity is MainActivity && Page is SmartSite smartSite && WebViewHost.Of(smartSite.FindByName<WebView>("MainWebView")).Url != null);
		}

		/// <summary>Waits for the site, then gives its page's answers: the user name in the login form and the signed-in user.</summary>
		public void PlaySite(string userName = "user1")
		{
			WaitForSite();
			WebViewHost.Answers["$('#UserName').val()"] = userName;
			WebViewHost.Answers["userName"] = userName;
		}

		/// <summary>A link on the site's page is followed (or a script of the site sends the web view there).</summary>
		public void Link(string url)
		{
			Device.Command("web", url);
		}

		public string Dialog => Device.Dialogs.LastOrDefault()?.Message;
	}
}
