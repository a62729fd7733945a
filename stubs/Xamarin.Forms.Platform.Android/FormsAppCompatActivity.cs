// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that shows a
// Forms Application. It draws no native views: each page on screen is enabled and appears (and
// disappears) as MainPage, navigation and the activity's life change, and the back key goes to the
// page first.
using System.ComponentModel;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
	public partial class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		Page shownPage;

		/// <summary>The Forms application this activity shows.</summary>
		public Xamarin.Forms.Application FormsApplication { get; private set; }

		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			FormsApplication = application;
			application.DescendantAdded += (sender, e) => Enable(e.Element);
			application.PropertyChanged += OnApplicationPropertyChanged;
			Enable(application);
			Show(application.MainPage);
			application.SendStart();
		}

		public override void OnBackPressed()
		{
			if (FormsApplication?.MainPage?.SendBackButtonPressed() != true)
			{
				base.OnBackPressed();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			FormsApplication?.SendResume();
		}

		protected override void OnPause()
		{
			FormsApplication?.SendSleep();
			base.OnPause();
		}

		void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
			{
				Enable(FormsApplication.MainPage);
				Show(FormsApplication.MainPage);
			}
		}

		void Enable(Element element)
		{
			if (element is VisualElement visualElement)
			{
				visualElement.IsPlatformEnabled = true;
			}
			if (element is WebView webView)
			{
				WebViewHost.Of(webView);
			}
			if (element is NavigationPage navigationPage)
			{
				navigationPage.Pushed += (sender, e) => Show(navigationPage);
				navigationPage.Popped += (sender, e) => Show(navigationPage);
				navigationPage.PoppedToRoot += (sender, e) => Show(navigationPage);
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				Enable(child);
			}
		}

		void Show(Page page)
		{
			var top = page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
			if (top == shownPage)
			{
				return;
			}
			shownPage?.SendDisappearing();
			shownPage = top;
			top?.SendAppearing();
		}
	}
}
