/*
 * Runs the startup login screen: on each appearance it finds a reachable site domain from the
 * cached list or from the API. It then leaves for the site, prompts for an app update, or shows an
 * error with a retry button. Init drives this through SmartDomainHelper and DomainStorage and
 * reads the outcome from the static SmartDomainHelper.AvailableDomain. LoginViewModel, bound as
 * the page's context, carries the loading, refresh and update states, and VersionLabel's text is
 * the version compared with the domain's.
 */
using ZalteLin.Extensions;
using ZalteLin.Helpers;
using ZalteLin.Models;
using ZalteLin.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalteLin.Pages
{
    public partial class Login : ContentPage
    {
        #region Parameter

        private readonly SmartDomainHelper _smartDomainHelper;
        private readonly DomainStorage _domainStorage;

        /// <summary>
        /// Switched between its Loading, ReadyToRefresh and NeedToUpdate states by Init and the
        /// refresh button.
        /// </summary>
        public LoginViewModel LoginViewModel { get; set; } = new LoginViewModel();

        #endregion

        public Login()
        {
            InitializeComponent();

            _smartDomainHelper = new SmartDomainHelper();
            _domainStorage = new DomainStorage();

            BindingContext = LoginViewModel;

            // 版本號
            VersionLabel.Text = "v1.084";
        }

        protected override async void OnAppearing()
        {
            // Runs on every appearance, not only the first, so returning to this page repeats the
            // domain lookup.
            await Init(true);
        }

        /// <summary>
        /// 確認ZalteLin是否有版本更新
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool CheckZalteLinVersion(string version)
        {
            // A domain with no version never prompts an update.
            if (string.IsNullOrEmpty(version))
                return false;

            var serverVer = ConvertToVersionNumber(version);
            var currentVer = ConvertToVersionNumber(VersionLabel.Text);
            // Example: server "v1.1" gives 1.1 > 1.084, so an update is offered, while "v1.084" is
            // equal and is not; compared as decimals, "v1.1" and "v1.10" count as the same
            // version.
            return serverVer > currentVer;
        }

        /// <summary>
        /// 轉換版本號 用於比較
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private double ConvertToVersionNumber(string version)
        {
            const string trim = "v";

            // TrimStart removes every leading 'v'; invariant culture keeps '.' as the decimal
            // point whatever the device locale.
            if (double.TryParse(version.TrimStart(trim.ToCharArray()), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double versionNumber))
                return versionNumber;

            // An unparseable value becomes 0, so an unreadable server version never exceeds the
            // current one.
            return 0;
        }

        /// <summary>
        /// 登入頁初始化
        /// </summary>
        private async Task Init(bool isOnAppearing = false)
        {
            try
            {
                // Test mode replaces the cached list with one fixed domain.
                var domains = ConfigHelper.IsTestMode ? GetTestDomains() : _domainStorage.DomainList;
                string errorMessage = string.Empty;

                if (domains.Any())
                {
                    // If a cached domain works, the cache is still replaced by a fresh list from
                    // the API. A failed fetch keeps the cached list.
                    if (await _smartDomainHelper.CheckAndSetAvailableDomain(domains))
                    {
                        _domainStorage.RemoveDomainList();
                        domains = await _smartDomainHelper.GetDomainsFromApi() ?? domains;
                        if (domains != null)
                            _domainStorage.DomainList = domains;
                    }
                    else
                    {
                        // The cached list failed: storage is cleared and only refilled if the
                        // fresh list holds an available domain, so a failure here leaves the next
                        // Init with no cache.
                        _domainStorage.RemoveDomainList();
                        domains = await _smartDomainHelper.GetDomainsFromApi();
                        if (domains != null && await _smartDomainHelper.CheckAndSetAvailableDomain(domains))
                            _domainStorage.DomainList = domains;
                    }
                }
                else
                {
                    domains = await _smartDomainHelper.GetDomainsFromApi();
                    // A null list from the API is the only case that sets errorMessage before the
                    // check below.
                    if (domains == null)
                        errorMessage = "Api issue, please contact CSD!";
                    else if (await _smartDomainHelper.CheckAndSetAvailableDomain(domains))
                        _domainStorage.DomainList = domains;
                }

                DomainInfo availableDomain = SmartDomainHelper.AvailableDomain;
                if (availableDomain == null)
                {
                    // With no message from the API step or the view model's proxy response, a
                    // generic message is used; otherwise the ErrorCode view is shown and
                    // errorMessage, possibly empty, is passed on.
                    if (string.IsNullOrEmpty(errorMessage) && string.IsNullOrEmpty(LoginViewModel.ApiProxyResponseMessage))
                        errorMessage = "There are no available domain, please contact CSD!";
                    else
                        ErrorCode.IsVisible = true;

                    LoginViewModel.ReadyToRefresh(errorMessage);
                }
                else
                {
                    // A newer server version stops here with the update prompt; otherwise MainPage
                    // is replaced, so this page leaves navigation entirely.
                    if (CheckZalteLinVersion(availableDomain.Version))
                        LoginViewModel.NeedToUpdate();
                    else
                        Application.Current.MainPage = new NavigationPage(new SmartSite(availableDomain.LoginPage));
                }
            }
            catch
            {
                // Any exception during the lookup ends in the refresh state with a fixed message.
                LoginViewModel.ReadyToRefresh("System error");
            }
        }

        /// <summary>
        /// 重新嘗試拿Smart網址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnRefreshButtonClicked(object sender, EventArgs e)
        {
            // The loading state is shown before the lookup repeats.
            LoginViewModel.Loading();
            await Init(false);
        }

        /// <summary>
        /// 點擊更新app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUpdateButtonClicked(object sender, EventArgs e)
        {
            // Without an available domain there is no link to open; an AppType other than android
            // or ios, ignoring case, also does nothing.
            if (SmartDomainHelper.AvailableDomain == null)
                return;

            if (CommonInfo.AppType.ExtEqualsIgnoreCare("android"))
                Launcher.OpenAsync(new Uri(SmartDomainHelper.AvailableDomain.DownloadLink));
            else if (CommonInfo.AppType.ExtEqualsIgnoreCare("ios"))
                Launcher.OpenAsync(new Uri(SmartDomainHelper.AvailableDomain.IosDownloadLink));
        }


        /// <summary>
        /// 測試用網址和版本號
        /// </summary>
        /// <returns></returns>
        private DomainInfo[] GetTestDomains()
        {
            var activeDomain = "testsite";
            var mainDomain = "sample.example";
            // Using the running version means the test domain never triggers the update prompt.
            var currentVer = VersionLabel.Text;
            return new[]
            {
                new DomainInfo
                {
                    FullDomain = "https://" + activeDomain + "." + mainDomain,
                    Domain = mainDomain,
                    Marketing = "Others",
                    Version = currentVer,
                }
            };
        }
    }
}
