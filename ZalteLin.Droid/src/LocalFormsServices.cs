/*
 * Android implementations that Xamarin.Forms' DependencyService finds through the assembly
 * attributes: one HTML-encodes text, and the other reads and writes web view cookies through
 * Android's CookieManager. Each setter writes one "name=value" cookie for the given domain.
 * Because the work is synchronous, each setter returns an already completed task.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.Webkit;
using Plugin.Fingerprint.Abstractions;
using ZalteLin.Helpers;
using ZalteLin.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalteLin.Droid.LocalPlatformTool))]
[assembly: Xamarin.Forms.Dependency(typeof(ZalteLin.Droid.LocalCookieHelper))]

namespace ZalteLin.Droid
{
    public class LocalPlatformTool : IPlatformTool
    {
        public string HtmlEncoding(string message)
        {
            return WebUtility.HtmlEncode(message);
        }
    }

    /// <summary>
    /// The web view's cookies, kept by Android's CookieManager for each domain.
    /// </summary>
    public class LocalCookieHelper : ICookieHelper
    {
        public Task SetAppTypeToCookieAsync(string domain)
        {
            CookieManager.Instance.SetCookie(domain, $"{ConfigHelper.AppTypeCookieName}={CommonInfo.AppType}");
            return Task.CompletedTask;
        }

        public Task SetFastLoginTypeToCookieAsync(string domain, AuthenticationType authenticationType)
        {
            CookieManager.Instance.SetCookie(domain, $"{ConfigHelper.FastLoginTypeCookieName}={authenticationType}");
            return Task.CompletedTask;
        }

        public Task<string> GetCookieAsync(string domain, string name)
        {
            // GetCookie returns all cookies as one string, such as "a=1; b=2". Each part is
            // trimmed, and for name "b" the match is "b=2", which the next line cuts to "2". The
            // "=" in the prefix keeps a cookie named "bb" from matching, and a missing cookie
            // gives null.
            var cookie = (CookieManager.Instance.GetCookie(domain) ?? string.Empty).Split(';').Select(part => part.Trim()).FirstOrDefault(part => part.StartsWith(name + "="));
            return Task.FromResult(cookie?.Substring(name.Length + 1));
        }
    }
}
