// Part of the Xamarin.Forms Android platform stand-in: the web view as a plain host. It loads
// nothing: an address it is sent to raises Navigating and, unless a handler cancels it, becomes the
// current page and raises Navigated; Back and Forward go along its list of pages. Scripts are
// answered as the site's page would: window.location.href with the address shown, any other from
// the page's answers (set by the device or a test), else with no result.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
	public class WebViewHost
	{
		static readonly ConditionalWeakTable<WebView, WebViewHost> Hosts = new ConditionalWeakTable<WebView, WebViewHost>();

		readonly WebView webView;
		readonly List<string> history = new List<string>();
		int current = -1;

		WebViewHost(WebView webView)
		{
			this.webView = webView;
			IWebViewController controller = webView;
			controller.EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(script));
			controller.GoBackRequested += (sender, e) => Go(-1, WebNavigationEvent.Back);
			controller.GoForwardRequested += (sender, e) => Go(1, WebNavigationEvent.Forward);
			webView.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == WebView.SourceProperty.PropertyName)
				{
					Load();
				}
			};
			Device.BeginInvokeOnMainThread(Load);
		}

		/// <summary>The site's answers to scripts, by script (e.g. "userName": the signed-in user; "$('#UserName').val()":
		/// what the user typed into the login form). One site stands behind every web view.</summary>
		public static ConcurrentDictionary<string, string> Answers { get; } = new ConcurrentDictionary<string, string>();

		/// <summary>The scripts the app ran on the site's pages, in order.</summary>
		public static List<string> Scripts { get; } = new List<string>();

		/// <summary>The address shown, or null before the first page.</summary>
		public string Url => current >= 0 ? history[current] : null;

		public static WebViewHost Of(WebView webView)
		{
			return Hosts.GetValue(webView, view => new WebViewHost(view));
		}

		/// <summary>Goes to the address as a link on the shown page would; false when the app cancels it.</summary>
		public bool Navigate(string url)
		{
			return Navigate(url, WebNavigationEvent.NewPage);
		}

		string Evaluate(string script)
		{
			lock (Scripts)
			{
				Scripts.Add(script);
			}
			if (script == "window.location.href")
			{
				return Url;
			}
			return Answers.TryGetValue(script, out var answer) ? answer : null;
		}

		void Load()
		{
			if (webView.Source is UrlWebViewSource source && source.Url != null)
			{
				Navigate(source.Url, WebNavigationEvent.NewPage);
			}
		}

		void Go(int step, WebNavigationEvent navigationEvent)
		{
			if (current + step >= 0 && current + step < history.Count)
			{
				Navigate(history[current + step], navigationEvent);
			}
		}

		bool Navigate(string url, WebNavigationEvent navigationEvent)
		{
			IWebViewController controller = webView;
			var source = new UrlWebViewSource { Url = url };
			var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
			controller.SendNavigating(navigating);
			if (navigating.Cancel)
			{
				return false;
			}
			switch (navigationEvent)
			{
				case WebNavigationEvent.Back:
					current--;
					break;
				case WebNavigationEvent.Forward:
					current++;
					break;
				default:
					history.RemoveRange(current + 1, history.Count - current - 1);
					history.Add(url);
					current++;
					break;
			}
			controller.CanGoBack = current > 0;
			controller.CanGoForward = current < history.Count - 1;
			controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
			return true;
		}
	}
}
