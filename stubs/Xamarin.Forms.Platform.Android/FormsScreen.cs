// Part of the Xamarin.Forms Android platform stand-in: what the phone's screen shows of a Forms
// activity (the page on top, and the popups over it as Rg.Plugins.Popup's Android part shows them),
// with the scripts the app ran on the site's pages since the screen was last shown, and the device's commands on it: tap a
// button by its text, type into an entry (by its placeholder), draw a pattern (points 0-based, row
// by row), send the web view to an address.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FaulandCc.XF.GesturePatternView;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
	public partial class FormsAppCompatActivity : global::Android.StandIn.IDeviceScreen
	{
		static int scriptsShown;

		IEnumerable<Page> Layers()
		{
			return new[] { shownPage }.Concat(PopupNavigation.Instance.PopupStack).Where(page => page != null);
		}

		static IEnumerable<Element> Visible(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
			{
				yield break;
			}
			yield return element;
			foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Visible))
			{
				yield return child;
			}
		}

		public string Describe()
		{
			var screen = new StringBuilder();
			foreach (var page in Layers())
			{
				screen.AppendLine((page == shownPage ? "page " : "popup ") + page.GetType().Name);
				foreach (var element in Visible(page))
				{
					switch (element)
					{
						case Label label when !string.IsNullOrEmpty(label.Text):
							screen.AppendLine("  label: " + label.Text);
							break;
						case Button button:
							screen.AppendLine("  button [" + button.Text + "]");
							break;
						case Entry entry:
							screen.AppendLine("  entry (" + entry.Placeholder + "): " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
							break;
						case WebView webView:
							screen.AppendLine("  web: " + WebViewHost.Of(webView).Url);
							break;
						case GesturePatternView _:
							screen.AppendLine("  pattern (draw points 0-8)");
							break;
					}
				}
			}
			lock (WebViewHost.Scripts)
			{
				foreach (var script in WebViewHost.Scripts.Skip(scriptsShown))
				{
					screen.AppendLine("script: " + script);
				}
				scriptsShown = WebViewHost.Scripts.Count;
			}
			return screen.ToString();
		}

		public bool Command(string verb, string target, string text)
		{
			var elements = Layers().Reverse().SelectMany(Visible).ToList();
			switch (verb)
			{
				case "tap":
					var button = elements.OfType<Button>().FirstOrDefault(b => b.Text == target && b.IsEnabled);
					((IButtonController)button)?.SendClicked();
					return button != null;
				case "type":
					var entry = elements.OfType<Entry>().FirstOrDefault(e => e.Placeholder == target);
					if (entry != null)
					{
						entry.Text = text;
					}
					return entry != null;
				case "draw":
					var pattern = elements.OfType<GesturePatternView>().FirstOrDefault();
					pattern?.Draw((target + " " + text).Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
					return pattern != null;
				case "web":
					var web = elements.OfType<WebView>().FirstOrDefault();
					if (web != null)
					{
						WebViewHost.Of(web).Navigate(target);
					}
					return web != null;
			}
			return false;
		}
	}
}
