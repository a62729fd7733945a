/*
 * Lets shared code reach the platform cookie store. Each call looks up the ICookieHelper
 * registered with DependencyService and forwards to it, so on Android LocalCookieHelper does the
 * work.
 */
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZalteLin.Interfaces;

namespace ZalteLin.Utility.CookieInfo
{
    /// <summary>
    /// The web view's cookies, kept by the platform's ICookieHelper.
    /// </summary>
    public static class CookieHelper
    {
        public static Task SetAppTypeToCookieAsync(string domain)
        {
            return DependencyService.Get<ICookieHelper>().SetAppTypeToCookieAsync(domain);
        }

        public static Task SetFastLoginTypeToCookieAsync(string domain, AuthenticationType authenticationType)
        {
            return DependencyService.Get<ICookieHelper>().SetFastLoginTypeToCookieAsync(domain, authenticationType);
        }

        public static Task<string> GetCookieAsync(string domain, string name)
        {
            // On Android this yields null when the domain has no cookie by that name.
            return DependencyService.Get<ICookieHelper>().GetCookieAsync(domain, name);
        }
    }
}
