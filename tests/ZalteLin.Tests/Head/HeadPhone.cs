using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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

		/// <summary>The site shown in the web view, its scripts answered from Site.Answers.</summary>
		public SitePage Site { get; private set; }

		public string Screen => Device.Screen();

		/// <summary>The scripts the app ran on the site's page, in order.</summary>
		public List<string> Scripts { get; } = new List<string>();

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

		/// <summary>Waits for the site, then plays its scripts: the user name in the login form and the signed-in user.</summary>
		public SitePage PlaySite(string userName = "user1")
		{
			WaitForSite();
			Record(((SmartSite)Page).FindByName<WebView>("MainWebView"));
			App.DescendantAdded += (sender, e) => Record(e.Element as WebView);
			Site = new SitePage((SmartSite)Page);
			Site.Answers["$('#UserName').val()"] = userName;
			Site.Answers["userName"] = userName;
			return Site;
		}

		void Record(WebView webView)
		{
			if (webView != null)
			{
				((IWebViewController)webView).EvaluateJavaScriptRequested += script =>
				{
					lock (Scripts) Scripts.Add(script);
					return Task.FromResult<string>(null);
				};
			}
		}

		/// <summary>A link on the site's page is followed (or a script of the site sends the web view there).</summary>
		public void Link(string url)
		{
			Device.Command("web", url);
		}

		public string Dialog => Device.Dialogs.LastOrDefault()?.Message;
	}
}
