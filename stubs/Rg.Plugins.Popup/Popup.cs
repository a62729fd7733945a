// Stands in for Rg.Plugins.Popup: pages shown over the app's page. A popup's Navigation reaches the
// app's navigation (its parent is the main page while it is open).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public static readonly BindableProperty HasKeyboardOffsetProperty = BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

		public bool HasKeyboardOffset
		{
			get => (bool)GetValue(HasKeyboardOffsetProperty);
			set => SetValue(HasKeyboardOffsetProperty, value);
		}

		/// <summary>Returns whether a tap outside the popup closes it.</summary>
		protected virtual bool OnBackgroundClicked()
		{
			// Fixed true here; in Rg.Plugins.Popup the page's CloseWhenBackgroundIsClicked
			// property decides.
			return true;
		}

		/// <summary>The user taps outside the popup.</summary>
		public Task SendBackgroundClicked()
		{
			return OnBackgroundClicked() ? PopupNavigation.Instance.RemovePageAsync(this) : Task.CompletedTask;
		}
	}
}

namespace Rg.Plugins.Popup.Services
{
	public class PopupNavigationService
	{
		private readonly List<PopupPage> _popupStack = new List<PopupPage>();

		public IReadOnlyList<PopupPage> PopupStack => _popupStack.ToList();

		/// <summary>
		/// Ignores animate and completes at once, unlike Rg.Plugins.Popup, which plays the page's
		/// animation first.
		/// </summary>
		public Task PushAsync(PopupPage page, bool animate = true)
		{
			page.Parent = Application.Current?.MainPage;
			page.IsPlatformEnabled = true;
			_popupStack.Add(page);
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public Task PopAllAsync(bool animate = true)
		{
			foreach (var page in PopupStack.Reverse())
			{
				Remove(page);
			}
			return Task.CompletedTask;
		}

		public Task RemovePageAsync(PopupPage page, bool animate = true)
		{
			if (_popupStack.Contains(page))
			{
				Remove(page);
			}
			return Task.CompletedTask;
		}

		private void Remove(PopupPage page)
		{
			_popupStack.Remove(page);
			page.SendDisappearing();
		}
	}

	public static class PopupNavigation
	{
		public static PopupNavigationService Instance { get; } = new PopupNavigationService();
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task RemovePopupPageAsync(this INavigation navigation, PopupPage page, bool animate = true)
		{
			return PopupNavigation.Instance.RemovePageAsync(page, animate);
		}
	}
}
