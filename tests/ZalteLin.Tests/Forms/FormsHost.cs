using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZalteLin.Helpers;
using ZalteLin.Interfaces;
using ZalteLin.Models;
using ZalteLin.Pages;
using Site = ZalteLin.SiteServer.SiteServer;

namespace ZalteLin.Tests.Forms
{
	/// <summary>
	/// The Forms app run without a device: Forms' platform services, the platform's IPlatformTool and
	/// ICookieHelper, a fresh secure storage file, and the site stand-in on localhost:49205.
	/// </summary>
	internal static class FormsHost
	{
		private static readonly object AlertSubscriber = new object();

		public static Site Site { get; private set; }

		/// <summary>The answer the user gives to the next alert with two buttons.</summary>
		public static bool AlertAnswer { get; set; }

		public static List<string> Alerts { get; } = new List<string>();

		public static App Start()
		{
			HeadlessPlatformServices.Init();
			DependencyService.Register<IPlatformTool, PlatformTool>();
			DependencyService.Register<ICookieHelper, CookieJar>();
			if (Site == null)
			{
				Site = new Site();
				Site.Start();
				SecureStorage.FilePath = Path.Combine(Path.GetTempPath(), "ZalteLin.Tests.Forms." + Environment.ProcessId + ".json");
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(SecureStorage.FilePath);
				MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) =>
				{
					Alerts.Add(alert.Message);
					alert.SetResult(AlertAnswer);
				});
			}
			foreach (var name in new[] { "www1", "www2", "api", "api-b" })
				Site.SetUp(name, true);
			Site.Version = ConfigHelper.Version;
			File.Delete(SecureStorage.FilePath);
			SmartDomainHelper.AvailableDomain = null;
			WebViewHost.Answers.Clear();
			lock (WebViewHost.Scripts)
				WebViewHost.Scripts.Clear();
			Launcher.Opened.Clear();
			Alerts.Clear();
			AlertAnswer = true;
			return new App();
		}

		/// <summary>Finds the domains as Login does and keeps the first that works.</summary>
		public static async Task<DomainInfo> OpenDomain()
		{
			var helper = new SmartDomainHelper();
			await helper.CheckAndSetAvailableDomain(await helper.GetDomainsFromApi());
			return SmartDomainHelper.AvailableDomain;
		}

		public static async Task Until(Func<bool> condition)
		{
			for (var i = 0; i < 200 && !condition(); i++)
				await Task.Delay(50);
		}

		private class PlatformTool : IPlatformTool
		{
			public string HtmlEncoding(string message) => WebUtility.HtmlEncode(message);
		}

		private class CookieJar : ICookieHelper
		{
			public Task SetFastLoginTypeToCookieAsync(string domain, AuthenticationType authenticationType) => Task.CompletedTask;

			public Task SetAppTypeToCookieAsync(string domain) => Task.CompletedTask;

			public Task<string> GetCookieAsync(string domain, string name) => Task.FromResult<string>(null);
		}
	}

	/// <summary>
	/// A SmartSite page in the web view stand-in, which loads the page's address at once: scripts are
	/// answered from the stand-in's Answers, and Navigate goes to an address as a link on the page does.
	/// </summary>
	internal class SitePage
	{
		private static readonly FieldInfo RefreshPending = typeof(SmartSite).GetField("_isDomainListRefreshPending", BindingFlags.NonPublic | BindingFlags.Instance);

		private SitePage(SmartSite page)
		{
			Page = page;
			Page.IsPlatformEnabled = true;
			Host = WebViewHost.Of(page.FindByName<WebView>("MainWebView"));
		}

		/// <summary>Shows the page and waits for the domain list refresh that its first load starts, so that
		/// the refresh does not write into the next test's storage.</summary>
		public static async Task<SitePage> Open(SmartSite page)
		{
			var site = new SitePage(page);
			await FormsHost.Until(() => !(bool)RefreshPending.GetValue(page));
			return site;
		}

		public SmartSite Page { get; }

		public WebViewHost Host { get; }

		public ConcurrentDictionary<string, string> Answers => WebViewHost.Answers;

		public bool Navigate(string url) => Host.Navigate(url);
	}
}
