/*
 * Drives SmartDomainHelper against the local site on port 49205, where FormsHost.Site.SetUp(name,
 * false) takes one path down. GetDomainsFromApi asks the API address cached in DomainStorage
 * first, then the configured ones in order, and caches whichever answered. When all of them fail,
 * it reports each failure to the login page and returns null. CheckAndSetAvailableDomain then
 * keeps the first domain that answers in SmartDomainHelper.AvailableDomain.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZalteLin.Helpers;
using ZalteLin.Models;
using ZalteLin.Pages;

namespace ZalteLin.Tests.Forms
{
	public class DomainDiscoveryTests
	{
		private const string Api = "http://localhost:49205/api/Domain/GetDomain";
		private const string ApiB = "http://localhost:49205/api-b/Domain/GetDomain";

		[Fact]
		public async Task The_API_lists_the_site_domains_and_its_address_is_cached()
		{
			FormsHost.Start();

			var domains = await new SmartDomainHelper().GetDomainsFromApi();

			Assert.Equal(new[] { "http://localhost:49205/www1", "http://localhost:49205/www2" }, domains.Select(d => d.FullDomain));
			Assert.Equal(Api, new DomainStorage().ApiProxyDomainList.Domain);
		}

		[Fact]
		public async Task A_dead_API_address_falls_back_to_the_next_one()
		{
			FormsHost.Start();
			FormsHost.Site.SetUp("api", false);

			var domains = await new SmartDomainHelper().GetDomainsFromApi();

			Assert.Equal(2, domains.Length);
			Assert.Equal(ApiB, new DomainStorage().ApiProxyDomainList.Domain);
		}

		[Fact]
		public async Task The_cached_API_address_is_asked_first()
		{
			FormsHost.Start();
			new DomainStorage().ApiProxyDomainList = new ApiProxyDomain { Domain = ApiB };
			// Clearing the log leaves only this call's requests, so the single entry shows that
			// the configured addresses are not asked once the cached one answers.
			FormsHost.Site.Requests.Clear();

			Assert.NotNull(await new SmartDomainHelper().GetDomainsFromApi());

			Assert.Equal(new[] { "/api-b/Domain/GetDomain" }, FormsHost.Site.Requests);
		}

		[Fact]
		public async Task A_dead_cached_API_address_is_dropped_and_the_configured_ones_asked()
		{
			FormsHost.Start();
			// The cached address set next points at this dead path, and afterwards the cache holds
			// the first configured address instead.
			FormsHost.Site.SetUp("gone", false);
			new DomainStorage().ApiProxyDomainList = new ApiProxyDomain { Domain = "http://localhost:49205/gone/Domain/GetDomain" };

			Assert.NotNull(await new SmartDomainHelper().GetDomainsFromApi());

			Assert.Equal(Api, new DomainStorage().ApiProxyDomainList.Domain);
		}

		[Fact]
		public async Task With_every_API_address_dead_the_login_page_gets_an_error_code_for_each()
		{
			var app = FormsHost.Start();
			FormsHost.Site.SetUp("api", false);
			FormsHost.Site.SetUp("api-b", false);

			Assert.Null(await new SmartDomainHelper().GetDomainsFromApi());

			var message = ((Login)app.MainPage).LoginViewModel.ApiProxyResponseMessage;
			Assert.StartsWith("ErrorCode:", message);
			// There is one segment for each of the two configured addresses, introduced by |0, and
			// |1,.
			Assert.Contains("|0,", message);
			Assert.Contains("|1,", message);
		}

		[Fact]
		public async Task A_dead_domain_is_passed_over()
		{
			FormsHost.Start();
			FormsHost.Site.SetUp("www1", false);

			var domain = await FormsHost.OpenDomain();

			// The kept domain's LoginPage is its FullDomain plus /default.aspx.
			Assert.Equal("http://localhost:49205/www2/default.aspx", domain.LoginPage);
		}

		[Fact]
		public async Task With_every_domain_dead_no_domain_is_kept_and_each_failure_is_shown()
		{
			var app = FormsHost.Start();
			var helper = new SmartDomainHelper();
			var domains = await helper.GetDomainsFromApi();
			// The paths go down only after the list is fetched, so the check receives both domains
			// and both fail.
			FormsHost.Site.SetUp("www1", false);
			FormsHost.Site.SetUp("www2", false);

			Assert.False(await helper.CheckAndSetAvailableDomain(domains));

			Assert.Null(SmartDomainHelper.AvailableDomain);
			// The exact text has one local,ServiceUnavailable entry per domain, joined by |.
			Assert.Equal("ErrorCode:local,ServiceUnavailable|local,ServiceUnavailable", ((Login)app.MainPage).LoginViewModel.ApiProxyResponseMessage);
		}
	}
}
