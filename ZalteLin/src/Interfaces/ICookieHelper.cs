/*
 * Async cookie operations per domain: store the fast-login authentication type, store the app
 * type, and read a cookie by name.
 */
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;

namespace ZalteLin.Interfaces
{
    public interface ICookieHelper
    {
        Task SetFastLoginTypeToCookieAsync(string domain, AuthenticationType authenticationType);

        Task SetAppTypeToCookieAsync(string domain);

        Task<string> GetCookieAsync(string domain, string name);
    }
}
