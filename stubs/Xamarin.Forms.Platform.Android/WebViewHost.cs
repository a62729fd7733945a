// Part of the Xamarin.Forms Android platform stand-in: the web view as a plain host. It loads
// nothing: an address it is sent to raises Navigating and, unless a handler cancels it, becomes the
// current page and raises Navigated. Scripts are answered with no result.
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

		WebViewHost(WebView webView)
		{
			this.webView = webView;
			IWebViewController controller = webView;
			controller.EvaluateJavaScriptRequested += script => Task.FromResult<string>(null);
			controller.GoBackRequested += (sender, e) => GoBack();
			webView.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == WebView.SourceProperty.PropertyName)
				{
					Load();
				}
			};
			Device.BeginInvokeOnMainThread(Load);
		}

		/// <summary>The address shown, or null before the first page.</summary>
		public string Url => history.Count > 0 ? history[history.Count - 1] : null;

		public static WebViewHost Of(WebView webView)
		{
			return Hosts.GetValue(webView, view => new WebViewHost(view));
		}

		/// <summary>Goes to the address as a link on the shown page would.</summary>
		public void Navigate(string url)
		{
			Navigate(url, WebNavigationEvent.NewPage);
		}

		void Load()
		{
			if (webView.Source is UrlWebViewSource source && source.Url != null)
			{
				Navigate(source.Url, WebNavigationEvent.NewPage);
			}
		}

		void GoBack()
		{
			if (history.Count > 1)
			{
				Navigate(history[history.Count - 2], WebNavigationEvent.Back);
			}
		}

		void Navigate(string url, WebNavigationEvent navigationEvent)
		{
			IWebViewController controller = webView;
			var source = new UrlWebViewSource { Url = url };
			var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
			controller.SendNavigating(navigating);
			if (navigating.Cancel)
			{
				return;
			}
			if (navigationEvent == WebNavigationEvent.Back)
			{
				history.RemoveAt(history.Count - 1);
			}
			else
			{
				history.Add(url);
			}
			controller.CanGoBack = history.Count > 1;
			controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
		}
	}
}
