/*
 * Sends HTTP GETs and deserializes the JSON body, using one shared HttpClient, with a failover
 * loop across candidate URLs. The multi-URL Get tries a URL remembered in DomainStorage first.
 * When nothing is remembered, it stores the first URL that answers OK, and it forgets a remembered
 * URL that fails. It reports per-URL status codes to the Login page when that page is shown.
 */
using ModernHttpClient;
using Newtonsoft.Json;
using ZalteLin.Models;
using ZalteLin.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalteLin.Helpers
{
    public class HttpRequestHelper
    {
        public HttpRequestHelper()
        {
            // The single-URL Get reads the client field directly, so building an instance first
            // makes sure the shared client exists.
            GetInstance();
        }

        private static HttpClient client = null;

        public static HttpClient GetInstance()
        {
            // Double-checked locking means concurrent first calls build only one client. The
            // timeout is read only here, so changing RequestTimeoutTime later leaves this client
            // unchanged.
            if (client == null)
            {
                lock (lockobj)
                {
                    if (client == null)
                    {
                        client = new HttpClient(new NativeMessageHandler()
                        {
                            AllowAutoRedirect = false
                        })
                        {
                            Timeout = RequestTimeoutTime
                        };
                    }
                }
            }

            return client;
        }

        private static readonly object lockobj = new object();

        public static TimeSpan RequestTimeoutTime { get; set; } = TimeSpan.FromMilliseconds(5000);

        public async Task<ApiResult<T>> Get<T>(string uri)
        {
            try
            {
                // Any exception, such as a timeout, a transport failure or a body that is not
                // valid JSON for T, falls to the BadGateway result below, so a 200 response with
                // an unparsable body also ends as BadGateway.
                var httpResponse = await client.GetAsync(uri);

                var contentString = await httpResponse.Content.ReadAsStringAsync();

                return new ApiResult<T>
                {
                    HttpResponseMessage = httpResponse,
                    Result = JsonConvert.DeserializeObject<T>(contentString)
                };
            }
            catch (Exception)
            {
                //do nothing
            }

            return new ApiResult<T>
            {
                HttpResponseMessage = new HttpResponseMessage(HttpStatusCode.BadGateway),
                Result = JsonConvert.DeserializeObject<T>(string.Empty)
            };
        }

        public async Task<ApiResult<T>> Get<T>(IEnumerable<string> urls)
        {
            var result = new ApiResult<T>();

            var message = "ErrorCode:";

            var failureList = new Dictionary<string, string>();

            var domainStorage = new DomainStorage();

            var localApiProxySetting = domainStorage.ApiProxyDomainList;

            var urlList = urls.ToList();

            // With nothing stored, DomainStorage returns an ApiProxyDomain whose Domain is null,
            // so no URL is inserted.
            if (!string.IsNullOrEmpty(localApiProxySetting?.Domain))
            {
                urlList.Insert(0, localApiProxySetting.Domain);
            }

            foreach (var url in urlList)
            {
                result = await Get<T>(url);

                if (result.HttpResponseMessage.StatusCode == HttpStatusCode.OK)
                {
                    if (string.IsNullOrEmpty(localApiProxySetting?.Domain))
                    {
                        // The saved value is the whole URL that succeeded, and every later call
                        // tries it first, whatever URLs that call is given.
                        domainStorage.ApiProxyDomainList = new ApiProxyDomain()
                        {
                            Domain = url
                        };
                    }

                    return result;
                }

                if (url.Equals(localApiProxySetting?.Domain))
                {
                    // Clearing the local copy as well lets a later URL in this same loop become
                    // the new remembered one.
                    domainStorage.ApiProxyDomainList = localApiProxySetting = null;
                }

                failureList[url] = result.HttpResponseMessage.StatusCode.ToString();

                // The index is the position in the original urls, so the remembered URL appears as
                // -1. If A fails with 502 and B with 404, the text is "ErrorCode:|0,502|1,404".
                message += "|" + urls.ToList().IndexOf(url) + "," + (int)result.HttpResponseMessage.StatusCode;
            }

            if (failureList.Count > 0 && Application.Current.MainPage is Login)
            {
                ((Login)Application.Current.MainPage).LoginViewModel.ApiProxyResponseMessage = message.TrimStart('|');
            }

            // If every URL fails, this is the last attempt's result. With no URLs at all,
            // HttpResponseMessage stays null.
            return result;
        }
    }
}
