/*
 * Picks a working site domain. GetDomainsFromApi fetches candidates from the NOC GetDomain API.
 * CheckAndSetAvailableDomain probes each candidate in turn and stores the fastest healthy one in
 * the static AvailableDomain, which GetProtocol then reads. If no candidate passes and the Login
 * page is showing, the per-domain status codes go to its view model.
 */
using ZalteLin.Extensions;
using ZalteLin.Models;
using ZalteLin.Pages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalteLin.Helpers
{
    public class SmartDomainHelper
    {
        /// <summary>
        /// Shared across instances; a failed check leaves the previous value in place.
        /// </summary>
        public static DomainInfo AvailableDomain { get; set; }

        private readonly ConfigHelper _configHelper;

        public SmartDomainHelper()
        {
            _configHelper = new ConfigHelper();
        }

        public async Task<DomainInfo[]> GetDomainsFromApi()
        {
            // This call sits outside the try, so a missing config entry throws to the caller.
            var apiUrl = _configHelper.GetApiUrl("NOC", "GetDomain");

            var apiResult = new ApiResult<DomainInfo[]>();

            HttpRequestHelper httpRequest = new HttpRequestHelper();

            try
            {
                apiResult = await httpRequest.Get<DomainInfo[]>(apiUrl);
            }
            catch (Exception)
            {
                //do nothing
            }

            return apiResult.Result;
        }

        public async Task<bool> CheckAndSetAvailableDomain(IEnumerable<DomainInfo> list)
        {
            var domainMessageList = new List<string>();

            var domainList = new List<Tuple<bool, HttpStatusCode, long, DomainInfo>>();

            // Probes run one after another, so with the default 5000 ms timeout, three
            // unresponsive domains take about 15 seconds.
            foreach (var domainInfo in list)
            {
                var (isOk, statusCode, time) = await IsDomainAvailable(domainInfo);
                domainList.Add(new Tuple<bool, HttpStatusCode, long, DomainInfo>(isOk, statusCode, time, domainInfo));
                // Substring(0, 5) throws for a Domain shorter than five characters. The status
                // shows as its enum name, for example "abcde,BadGateway".
                domainMessageList.Add($"{domainInfo.Domain.Substring(0, 5)},{statusCode}");
            }

            // Failed probes carry time 0 and sort first, but FirstOrDefault skips them, so the
            // result is the fastest domain that passed.
            var availableDomain = domainList.OrderBy(x => x.Item3).FirstOrDefault(x => x.Item1);

            if (availableDomain != null && availableDomain.Item1)
            {
                AvailableDomain = availableDomain.Item4;
                return true;
            }

            if (Application.Current.MainPage is Login)
            {
                ((Login)Application.Current.MainPage).LoginViewModel.ApiProxyResponseMessage = "ErrorCode:" + string.Join("|", domainMessageList);
            }

            return false;
        }

        public async Task<Tuple<bool, HttpStatusCode, long>> IsDomainAvailable(DomainInfo domain)
        {
            var responseStatusCode = HttpStatusCode.BadGateway;

            try
            {
                // Each probe builds its own client, with the same redirect and timeout settings as
                // the shared one in HttpRequestHelper.
                using var client = new HttpClient(new ModernHttpClient.NativeMessageHandler
                {
                    AllowAutoRedirect = false
                })
                {
                    Timeout = HttpRequestHelper.RequestTimeoutTime
                };

                // Timing starts after the client is built and covers both the GET and the body
                // read.
                var stopWatch = Stopwatch.StartNew();

                using var response = await client.GetAsync(domain.CheckStatusApi).ConfigureAwait(false);

                responseStatusCode = response.StatusCode;

                if (response.IsSuccessStatusCode)
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Only an exact, case-sensitive "Success" body counts. A success status with
                    // any other body returns false along with that status.
                    var isAvaiable = body.Equals("Success");
                    if (isAvaiable)
                    {
                        return new Tuple<bool, HttpStatusCode, long>(true, responseStatusCode, stopWatch.ElapsedMilliseconds);
                    }
                }
            }
            catch
            {
                //do nothing
            }

            // Failures report time 0, with BadGateway when the request threw, for example on a
            // timeout.
            return new Tuple<bool, HttpStatusCode, long>(false, responseStatusCode, 0);
        }

        public static string GetProtocol()
        {
            // Returns the text before the first colon, such as "https", and throws if
            // AvailableDomain was never set.
            return AvailableDomain.FullDomain.Split(':').First(); 
        }
    }
}
