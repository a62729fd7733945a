using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZalteLin.Pages;
using ZalteLin.Utility;
using ZalteLin.Extensions;
using ZalteLin.Models;
using ZalteLin.Utility.CookieInfo;
using Newtonsoft.Json;
using ZalteLin.Helpers;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace ZalteLin.Pages
{
    public partial class SmartSite
    {
        /// <summary>
        /// Matches the ExternalBrowser marker when it follows one character from the class '&amp;',
        /// '|' or '?'. The same pattern detects links meant for the system browser and, with an
        /// optional trailing '&amp;', strips the marker before launch.
        /// </summary>
        private const string ExternalBrowserPattern = @"[\&|\?]ExternalBrowser";
        /// <summary>
        /// True when the page was opened from graphics login or after a successful biometric check,
        /// and cleared on the logout page. While it is false, passwordVerify actions load their
        /// block without asking for the password.
        /// </summary>
        private bool isFromFastLogin = false;
        private readonly SmartDomainHelper _smartDomainHelper;
        private readonly DomainStorage _domainStorage;
        /// <summary>
        /// Makes the cookie seeding in the Navigating handler run only on the first navigation
        /// event of this page.
        /// </summary>
        private bool _isCookieInitialization = true;
        /// <summary>
        /// Makes the domain list refresh in the Navigated handler run only after the first
        /// completed navigation.
        /// </summary>
        private bool _isDomainListRefreshPending = true;
        /// <summary>
        /// Holds the fast-login records. Each handler reads FastLoginList, changes that list and
        /// assigns it back to the setting.
        /// </summary>
        private readonly LocalLoginSetting _localLoginSetting = new LocalLoginSetting();

        /// <summary>
        /// domain is the start URL that gets the language query appended. userName is read only by
        /// the graphics-login autofill. isComeFromGraphicsLogin is captured by both navigation
        /// handlers and can be changed by them later.
        /// </summary>
        public SmartSite(string domain = "", string userName = "", bool isComeFromGraphicsLogin = false)
        {
            InitializeComponent();

            _smartDomainHelper = new SmartDomainHelper();

            _domainStorage = new DomainStorage();

            AuthenticationType authenticationTypeValue = AuthenticationType.None;

            // Waits synchronously for the device's biometric kind. Fingerprint and Face are kept
            // as they are, and any other result leaves None, which is later written to the
            // fast-login cookie.
            switch (CrossFingerprint.Current.GetAuthenticationTypeAsync().Result)
            {
                case AuthenticationType.Fingerprint:
                    authenticationTypeValue = AuthenticationType.Fingerprint;
                    break;

                case AuthenticationType.Face:
                    authenticationTypeValue = AuthenticationType.Face;
                    break;
            }

            // Counts a page opened from graphics login as a fast-login session, so the password
            // prompt before passwordVerify blocks applies.
            if (isComeFromGraphicsLogin)
            {
                isFromFastLogin = true;
            }

            var defaultLangId = PropertiesHelper.DefaultLanguageId;

            // Drops records with an empty user name and writes the filtered list back before
            // either handler reads it.
            _localLoginSetting.FastLoginList = _localLoginSetting.FastLoginList.Where(x => !string.IsNullOrEmpty(x.UserName)).ToList();
            MainWebView.Source = domain + "?lang=" + defaultLangId;
            MainWebView.Navigating += async (sender, navigatingEvent) =>
            {
                // Read once per event. The branches below change this list instance and then
                // assign it back to the setting.
                var fastLoginList = _localLoginSetting.FastLoginList;

                // 初始化Cookie
                if (_isCookieInitialization)
                {
                    // Cookies go to SmartDomainHelper.AvailableDomain's domain, not the domain
                    // parameter. The flag is cleared only after both awaits have finished.
                    await CookieHelper.SetAppTypeToCookieAsync(SmartDomainHelper.AvailableDomain.Domain);
                    await CookieHelper.SetFastLoginTypeToCookieAsync(SmartDomainHelper.AvailableDomain.Domain, authenticationTypeValue);

                    _isCookieInitialization = false;
                }

                // 以外部瀏覽器開啟
                if (IsUrlContains12ptan(navigatingEvent.Url) || IsBrariFenAppDownloadLink(navigatingEvent.Url) || IsExternalBrowserLink(navigatingEvent.Url) || IsNotHttpHttpsAndDataProtocol(navigatingEvent.Url))
                {
                    // Cancel is set before the await so the web view does not load the URL. The
                    // launcher receives the URL with the ExternalBrowser marker removed.
                    navigatingEvent.Cancel = true;
                    await Launcher.OpenAsync(CleanUpUrlForExternalBrowserLink(navigatingEvent.Url));
                    return;
                }

                // 登入後更新快速登入資訊
                if (IsAccessRulesPage(navigatingEvent.Url))
                {
                    // Reassigns the captured constructor parameter. After the rules page, the
                    // Navigated handler therefore stops auto-submitting stored credentials on the
                    // login page and goes back to plain user-name autofill.
                    isComeFromGraphicsLogin = false;

                    // Reads the login form's #UserName value at the moment navigation starts.
                    var visitedUserName = await GetCurrentUserName();
                    var visitedFastLogin = new FastLogin();

                    if (!string.IsNullOrEmpty(visitedUserName))
                    {
                        // If no record matches, FirstOrDefault gives null. If the name is empty,
                        // the blank FastLogin stays, and its empty UserName fails the check below.
                        visitedFastLogin = fastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(visitedUserName));
                    }

                    if (visitedFastLogin != null && !string.IsNullOrEmpty(visitedFastLogin.UserName))
                    {
                        // Removing every matching entry and re-adding the one updated object keeps
                        // a single entry per name, placed last in the list.
                        fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(visitedUserName));

                        // A completed login clears both locks and the graphics error counter. It
                        // also stamps LastLoginTime, which the login-page autofill uses to pick
                        // the most recent user.
                        visitedFastLogin.LastLoginTime = DateTime.Now;
                        visitedFastLogin.IsBiometricLocked = false;
                        visitedFastLogin.IsGraphicsLocked = false;
                        visitedFastLogin.GraphicsLoginErrorCount = 0;

                        fastLoginList.Add(visitedFastLogin);

                        _localLoginSetting.FastLoginList = fastLoginList;
                    }
                }

                // Leaving via the logout page ends the fast-login session, so later passwordVerify
                // actions no longer prompt.
                if (IsAccessLogoutPage(navigatingEvent.Url))
                {
                    isFromFastLogin = false;
                }

                // SetFastLoginSetting is async void and is not awaited here. It runs again when
                // the same page finishes loading.
                if (IsAccessFastLoginSettingPage(navigatingEvent.Url))
                {
                    SetFastLoginSetting(fastLoginList);
                }

                if (!navigatingEvent.Url.StartsWith("zaltelin://"))
                {
                    return;
                }

                navigatingEvent.Cancel = true;

                var action = navigatingEvent.Url.Split(new[] { "://" }, StringSplitOptions.RemoveEmptyEntries)[1];
                // There are two user names. loginUserName comes from the page's userName script
                // variable, and currentUserName comes from the #UserName form field. Each action
                // picks one of them.
                var loginUserName = await GetUserName();
                var currentUserName = await GetCurrentUserName();
                // Starts as a blank record. The actions that rely on it return early when the form
                // field is empty.
                var currentFastLogin = new FastLogin();

                if (!string.IsNullOrEmpty(currentUserName))
                {
                    currentFastLogin = fastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(currentUserName));
                }

                // Graphic login needs a filled user name field and a record with the Graphic flag
                // that is not locked. Only then does the GraphicsLogin popup open.
                if (action == "graphic")
                {
                    if (string.IsNullOrEmpty(currentUserName))
                    {
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_UsernameEmpty"), CultureResource.GetString("lbl_OK"));
                        return;
                    }

                    // Bit test on the flags: for a record holding Graphic|Biometric, ANDing with
                    // Graphic gives Graphic, so graphic login counts as enabled.
                    if (currentFastLogin == null || (currentFastLogin.FastLoginType & FastLoginType.Graphic) != FastLoginType.Graphic)
                    {
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_NotEnabled"), CultureResource.GetString("lbl_OK"));
                    }
                    else if (currentFastLogin.IsGraphicsLocked)
                    {
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLocked"), CultureResource.GetString("lbl_OK"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new GraphicsLogin(action, MainWebView, null, currentUserName), true);
                    }
                }
                else if (action.StartsWith("fastLoginType"))
                {
                    // "fastLoginType-addBiometric" splits into ["fastLoginType", "addBiometric"].
                    // A second part not listed below does nothing.
                    var actionParts = action.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                    // A new record for the logged-in user. Only the two add cases use it.
                    var newFastLogin = new FastLogin { UserName = loginUserName };

                    switch (actionParts[1])
                    {
                        case "addBiometric":
                            // An existing record just gets the Biometric flag ORed in. Otherwise
                            // AccountPopup receives a new record carrying only Biometric.
                            if (fastLoginList.Any(fastLogin => !string.IsNullOrEmpty(fastLogin.UserName) && fastLogin.UserName.ExtEqualsIgnoreCare(loginUserName)))
                            {
                                AddType(loginUserName, FastLoginType.Biometric);
                            }
                            else
                            {
                                newFastLogin.FastLoginType = FastLoginType.Biometric;
                                await PopupNavigation.Instance.PushAsync(new AccountPopup(newFastLogin, MainWebView), true);
                            }
                            break;

                        case "removeBiometric":
                            RemoveType(loginUserName, FastLoginType.Biometric);
                            break;

                        case "addGraphics":
                            newFastLogin.FastLoginType = FastLoginType.Graphic;
                            // Enabling graphics always goes through the popup in "reviseGraphics"
                            // mode, whether or not a record exists.
                            await PopupNavigation.Instance.PushAsync(new GraphicsLogin("reviseGraphics", MainWebView, newFastLogin, loginUserName), true);
                            break;

                        case "removeGraphics":
                            RemoveType(loginUserName, FastLoginType.Graphic);
                            break;
                    }
                }
                else if (action.Equals("touchid", StringComparison.OrdinalIgnoreCase) || action.Equals("faceid", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(currentUserName))
                    {
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_UsernameEmpty"), CultureResource.GetString("lbl_OK"));
                        return;
                    }

                    if (currentFastLogin == null || (currentFastLogin.FastLoginType & FastLoginType.Biometric) != FastLoginType.Biometric)
                    {
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_BiometricLogin_NotEnabled"), CultureResource.GetString("lbl_OK"));
                        return;
                    }

                    // Availability is checked without alternative authentication. A Denied status
                    // gets the permission message, and any other unavailability gets the
                    // device-not-set-up message.
                    if (!await CrossFingerprint.Current.IsAvailableAsync(false))
                    {
                        if (await CrossFingerprint.Current.GetAvailabilityAsync(false) == FingerprintAvailability.Denied)
                        {
                            await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_BiometricLogin_NotDenied"), CultureResource.GetString("lbl_OK"));
                        }
                        else
                        {
                            await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_BiometricLogin_PhoneIsNotSetup"), CultureResource.GetString("lbl_OK"));
                        }
                    }
                    else if (currentFastLogin.IsBiometricLocked)
                    {
                        var lockedMessage = action.Equals("faceid", StringComparison.OrdinalIgnoreCase) ? CultureResource.GetString("msg_FastLogin_FaceIdLocked") : CultureResource.GetString("msg_FastLogin_TouchIdLocked");

                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), lockedMessage, CultureResource.GetString("lbl_OK"));
                    }
                    else if ((currentFastLogin.FastLoginType & FastLoginType.Biometric) == FastLoginType.Biometric)
                    {
                        // Shows the system biometric prompt. SetResultAsync then either logs in
                        // with the stored password or locks the record.
                        await AuthenticateAsync("fingerprint");
                    }
                }
                else if (action.StartsWith("passwordVerify", StringComparison.OrdinalIgnoreCase))
                {
                    // Takes the block name after the first '-', so "passwordVerify-abc" gives
                    // "abc". Any further '-' parts are dropped.
                    var insertBlock = action.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[1];

                    // Sessions not started through fast login load the block straight away.
                    if (!isFromFastLogin)
                    {
                        await MainWebView.EvaluateJavaScriptAsync("loadHtmlInsertBlock('" + EscapeJavaScriptString(insertBlock) + "')");
                        return;
                    }

                    // Looked up again by the logged-in user rather than by the form field.
                    currentFastLogin = fastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(loginUserName));

                    // 提款前確認密碼
                    if (currentFastLogin != null && (!currentFastLogin.WithdrawalValidateTime.HasValue || currentFastLogin.WithdrawalValidateTime <= DateTime.Now))
                    {
                        var password = await DisplayPromptAsync(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_WithdrawalConfirm"), CultureResource.GetString("lbl_Confirm"), CultureResource.GetString("lbl_Cancel"), keyboard: Keyboard.Default);

                        // The entered text is run through CryptoHelper.CfsEncode and compared with
                        // the stored Password, so the stored value must be in that encoded form.
                        if (!string.IsNullOrEmpty(password) && CryptoHelper.CfsEncode(password) == currentFastLogin.Password)
                        {
                            await MainWebView.EvaluateJavaScriptAsync("loadHtmlInsertBlock('" + EscapeJavaScriptString(insertBlock) + "')");

                            fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(loginUserName));

                            // Opens a 45-minute window. A correct entry at 10:00 sets 10:45, a
                            // request at 10:30 skips the prompt, and one at 10:45 prompts again
                            // because the test is <=.
                            currentFastLogin.WithdrawalValidateTime = DateTime.Now.AddMinutes(45);

                            fastLoginList.Add(currentFastLogin);

                            _localLoginSetting.FastLoginList = fastLoginList;
                        }
                        else if (password != null)
                        {
                            await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_WithdrawalConfirm_PasswordNotMatch"), CultureResource.GetString("lbl_OK"));
                        }
                    }
                    else
                    {
                        await MainWebView.EvaluateJavaScriptAsync("loadHtmlInsertBlock('" + EscapeJavaScriptString(insertBlock) + "')");
                    }
                }
                else if (action.Equals("fastLoginRemove", StringComparison.OrdinalIgnoreCase))
                {
                    // Deletes by the form field's user name, removing every login type and the
                    // stored password for that user.
                    fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(currentUserName));

                    _localLoginSetting.FastLoginList = fastLoginList;
                }
                else
                {
                    // Any other action opens GraphicsLogin with the raw action string and the
                    // logged-in user.
                    await PopupNavigation.Instance.PushAsync(new GraphicsLogin(action, MainWebView, null, loginUserName), true);
                }
            };
            // Runs after each page load. It syncs the language, fills the login form, flags the
            // settings page, and refreshes the domain list once.
            MainWebView.Navigated += async (sender, navigatedEvent) =>
            {
                // Reads the cookie through the page's jQuery cookie plugin. The result is null
                // when the page returns nothing.
                var langInfoCookie = await MainWebView.EvaluateJavaScriptAsync("$.cookie('SmartLoginInfo')");

                SmartLoginInfo smartLoginInfo = null;

                // Off the login page the cookie's JSON supplies the language. On the login page,
                // or without the cookie, the language is taken from the end of the URL.
                if (langInfoCookie != null && !IsLoginPage(navigatedEvent.Url))
                {
                    // The evaluated value arrives with escaped double quotes. Turning \" into
                    // single quotes gives text that Json.NET accepts as single-quoted JSON.
                    smartLoginInfo = JsonConvert.DeserializeObject<SmartLoginInfo>(langInfoCookie.Replace(@"\""", "'"));

                    if (!string.IsNullOrEmpty(smartLoginInfo.Language) && PropertiesHelper.DefaultLanguageId != smartLoginInfo.Language)
                    {
                        PropertiesHelper.DefaultLanguageId = smartLoginInfo.Language;
                    }
                }
                else
                {
                    // Needs lang to end the URL with 2 to 4 letters, so ".../default.aspx?lang=en"
                    // gives "en" but "?lang=en&x=1" does not match.
                    Regex regex = new Regex(@"lang=([A-Za-z]{2,4})$");

                    if (regex.IsMatch(navigatedEvent.Url))
                    {
                        var match = regex.Matches(navigatedEvent.Url)[0].Groups[1].Value;

                        // The case-insensitive comparison avoids rewriting the setting when only
                        // letter case differs.
                        if (!string.IsNullOrEmpty(match) && !PropertiesHelper.DefaultLanguageId.Equals(match, StringComparison.OrdinalIgnoreCase))
                        {
                            PropertiesHelper.DefaultLanguageId = match;
                        }
                    }
                }

                var fastLoginList = _localLoginSetting.FastLoginList;

                // 自動填寫
                if (IsLoginPage(navigatedEvent.Url) && fastLoginList.Count > 0 && !isComeFromGraphicsLogin)
                {
                    // Picks the most recently used non-empty name. If none is found, the escape
                    // returns null and concatenation turns it into '', clearing the field.
                    var lastLoginUser = fastLoginList.OrderByDescending(fastLogin => fastLogin.LastLoginTime).FirstOrDefault(fastLogin => !string.IsNullOrEmpty(fastLogin.UserName));
                    await MainWebView.EvaluateJavaScriptAsync("$('#UserName').val('" + EscapeJavaScriptString(lastLoginUser?.UserName) + "')");
                }

                // The non-short-circuit & evaluates both operands and gives the same result as &&
                // for these bools.
                if (IsLoginPage(navigatedEvent.Url) & isComeFromGraphicsLogin)
                {
                    var fastLogin = new FastLogin();

                    // Uses the constructor's userName. If it is empty, the blank record stays and
                    // its Password is what gets sent.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        fastLogin = fastLoginList.FirstOrDefault(login => login.UserName.ExtEqualsIgnoreCare(userName));
                    }

                    var fastLoginPassword = string.Empty;

                    if (fastLogin != null)
                    {
                        fastLoginPassword = fastLogin.Password;
                    }

                    // Sets the page's IsAutoLogin flag and passes both the name and the stored
                    // password to FillCaptcha. Both values are escaped for the single-quoted
                    // script literals.
                    await MainWebView.EvaluateJavaScriptAsync("IsAutoLogin=true; FillCaptcha('" + EscapeJavaScriptString(userName) + "','" + EscapeJavaScriptString(fastLoginPassword) + "');");
                }

                // 使用註冊(密碼變更)的啟用快速登入
                if (IsAccessFastLoginSettingPage(navigatedEvent.Url))
                {
                    SetFastLoginSetting(fastLoginList);
                }

                // [確認功能列]啟動時更新
                if (_isDomainListRefreshPending)
                {
                    // 移除舊清單 (a failed fetch puts it back)
                    var oldDomainList = _domainStorage.DomainList;
                    // The old list is kept in a local first. Storage is empty while the request is
                    // in flight, and a null result puts the old list back.
                    _domainStorage.RemoveDomainList();

                    var newDomainList = await _smartDomainHelper.GetDomainsFromApi();

                    // 取得新清單
                    _domainStorage.DomainList = newDomainList ?? oldDomainList;

                    // Cleared after the attempt whether or not the fetch succeeded, so this page
                    // never retries.
                    _isDomainListRefreshPending = false;
                }
            };
        }

        private static string EscapeJavaScriptString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. For example, it's becomes it\'s and a\b becomes a\\b,
            // while null stays null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #region 判斷Url的型式

        /// <summary>
        ///     是否包含12ptan(支付完成返回碼)
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private static bool IsUrlContains12ptan(string url)
        {
            // Case-insensitive substring test, so the text can appear anywhere in the URL,
            // including the query.
            return url.ExtContainsIgnoreCase("12ptan");
        }

        /// <summary>
        ///     是否為規則說明頁面(在這個頁面登入後需重先載入的頂部資訊)
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private static bool IsAccessRulesPage(string url)
        {
            return url.ExtContainsIgnoreCase("rule.aspx");
        }

        /// <summary>
        ///     是否為登出頁面
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private static bool IsAccessLogoutPage(string url)
        {
            return url.ExtContainsIgnoreCase("Logout.aspx");
        }

        /// <summary>
        /// Case-insensitive substring test, so the page matches whatever comes before or after this
        /// text.
        /// </summary>
        private static bool IsAccessFastLoginSettingPage(string url)
        {
            return url.ExtContainsIgnoreCase("Settings.aspx?m=12");
        }

        /// <summary>
        ///     移除外部瀏覽器標記，改回原始的Url。
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private static Uri CleanUpUrlForExternalBrowserLink(string url)
        {
            return new Uri(Regex.Replace(url, ExternalBrowserPattern + "(&?)", match => match.Groups[1].Value == "&" ? match.Value.Substring(0, 1) : string.Empty, RegexOptions.IgnoreCase));
        }

        /// <summary>
        ///     判斷目前的Url是否需要開啟外部瀏覽器
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private static bool IsExternalBrowserLink(string url)
        {
            return Regex.IsMatch(url, ExternalBrowserPattern, RegexOptions.IgnoreCase);
        }

        private static bool IsBrariFenAppDownloadLink(string url)
        {
            return url.ExtContainsIgnoreCase("brarifen.apk");
        }

        private static bool IsNotHttpHttpsAndDataProtocol(string url)
        {
            return !url.ExtStartsWithIgnoreCase("http://") && !url.ExtStartsWithIgnoreCase("https://") && !url.ExtStartsWithIgnoreCase("data:") && !url.ExtStartsWithIgnoreCase("zaltelin://");
        }

        #endregion

        #region top-bar btn

        /// <summary>
        /// With no history, the button reloads the domain's full address instead of doing nothing.
        /// </summary>
        private void OnGoBackButtonClick(object sender, EventArgs e)
        {
            if (MainWebView.CanGoBack)
            {
                MainWebView.GoBack();
            }
            else
            {
                MainWebView.Source = SmartDomainHelper.AvailableDomain.FullDomain;
            }
        }

        /// <summary>
        /// Does nothing when there is no forward history.
        /// </summary>
        private void OnGoForwardButtonClick(object sender, EventArgs e)
        {
            if (MainWebView.CanGoForward)
            {
                MainWebView.GoForward();
            }
        }




        /// <summary>
        /// async void, so callers cannot await it. It reads the logged-in user from the page script
        /// and only ever sets flags to true. With no matching record or no flags, it evaluates an
        /// empty script.
        /// </summary>
        private async void SetFastLoginSetting(List<FastLogin> fastLoginList)
        {
            var loginUserName = await GetUserName();
            FastLogin fastLogin = new FastLogin();

           if (!string.IsNullOrEmpty(loginUserName))
            {
                fastLogin = fastLoginList.FirstOrDefault(login => login.UserName.ExtEqualsIgnoreCare(loginUserName));
            }
            string evaluateJavascripts = string.Empty;

            if (fastLogin != null && ((fastLogin.FastLoginType & FastLoginType.Graphic) == FastLoginType.Graphic))
            {
                evaluateJavascripts += "fastLoginSetting.isGraphic=true;";
            }

            if (fastLogin != null && ((fastLogin.FastLoginType & FastLoginType.Biometric) == FastLoginType.Biometric))
            {
                evaluateJavascripts += "fastLoginSetting.isBiometric=true;";
            }

            await MainWebView.EvaluateJavaScriptAsync(evaluateJavascripts);
        }

        private async void OnGoHomeButtonClick(object sender, EventArgs e)
        {
            // 使用LoginInfo內的Url
            var url = await GetCurrentUrl();
            var homeUrl = SmartDomainHelper.AvailableDomain.FullDomain;

            var smartLoginInfo = await CookieHelper.GetCookieAsync(SmartDomainHelper.AvailableDomain.Domain, "SmartLoginInfo");

            // A failed URL read gives "", which does not count as the login page, so the cookie
            // decides.
            if (!IsLoginPage(url) && !string.IsNullOrEmpty(smartLoginInfo))
            {
                var loginInfoCookie = JsonConvert.DeserializeObject<LoginInfoCookie>(smartLoginInfo);

                homeUrl = SmartDomainHelper.GetProtocol() + "://" + loginInfoCookie.RequestUrl;
            }

            MainWebView.Source = homeUrl;
        }

        private void OnLogoutButtonClick(object sender, EventArgs e)
        {
            // Navigating to the logout page also clears isFromFastLogin in the Navigating handler.
            MainWebView.Source =  SmartDomainHelper.AvailableDomain.LogoutPage;
        }

        #endregion



        /// <summary>
        ///     Update was taken from: http://forums.xamarin.com/discussion/15039/accessing-native-device-back-button
        /// </summary>
        public void GoBack()
        {
            // Unlike the toolbar back button, this does nothing when there is no history.
            if (MainWebView.CanGoBack) MainWebView.GoBack();
        }

        public bool CanGoBack => MainWebView.CanGoBack;

        /// <summary>
        ///     是否為登入頁
        /// </summary>
        /// <param name="url">目前的Url</param>
        /// <returns></returns>
        private bool IsLoginPage(string url)
        {
            // Null-safe, case-insensitive substring test for default.aspx.
            return url != null && url.ExtContainsIgnoreCase("default.aspx");
        }

        /// <summary>
        /// Any script failure gives "" instead of throwing to the caller.
        /// </summary>
        private async Task<string> GetCurrentUrl()
        {
            try
            {
                return await MainWebView.EvaluateJavaScriptAsync("window.location.href");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the page's userName script variable, the logged-in user. A failure gives "".
        /// </summary>
        private async Task<string> GetUserName()
        {
            try
            {
                return await MainWebView.EvaluateJavaScriptAsync("userName");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the login form's #UserName field. A failure gives "".
        /// </summary>
        private async Task<string> GetCurrentUserName()
        {
            try
            {
                return await MainWebView.EvaluateJavaScriptAsync("$('#UserName').val()");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the prompt from resource strings with no fallback button, no alternative device
        /// authentication and no confirmation step. It then hands the outcome to SetResultAsync.
        /// </summary>
        private async Task AuthenticateAsync(string reason, string cancel = null, string fallback = null, string tooFast = null)
        {
            string title = CultureResource.GetString("lbl_FastLogin_BiometricLogin_Title");
            string subtitle = CultureResource.GetString("lbl_FastLogin_EnterTouchid");
            string cancelTitle = CultureResource.GetString("lbl_Cancel");
            string fallbackTitle = string.Empty;
            bool allowAlternativeAuthentication = false;
            bool confirmationRequired = false;

            var request = new AuthenticationRequestConfiguration(title, subtitle)
            {
                CancelTitle = cancelTitle,
                FallbackTitle = fallbackTitle,
                AllowAlternativeAuthentication = allowAlternativeAuthentication,
                ConfirmationRequired = confirmationRequired
            };
            request.HelpTexts.MovedTooFast = tooFast;

            var result = await CrossFingerprint.Current.AuthenticateAsync(request);

            await SetResultAsync(result);
        }

        /// <summary>
        /// Looks the record up again by the form field's user name once the prompt has finished.
        /// </summary>
        private async Task SetResultAsync(FingerprintAuthenticationResult result)
        {
            string currentUserName = await GetCurrentUserName();
            var fastLoginList = _localLoginSetting.FastLoginList;

            var currentObject = fastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(currentUserName));

            //超出嘗試次數，做對應行為
            if (result.Authenticated)
            {
                string fastLoginPassword = string.Empty;

                // 使用已快取密碼登入
                if (currentObject != null)
                {
                    fastLoginPassword = currentObject.Password;
                }

                // Marks the session as fast-login so the withdrawal password prompt applies
                // afterwards.
                isFromFastLogin = true;

                // Sends an empty name, unlike the graphics path, together with the stored
                // password.
                await MainWebView.EvaluateJavaScriptAsync("IsAutoLogin=true; FillCaptcha('','" + EscapeJavaScriptString(fastLoginPassword) + "');");
            }
            else
            {
                // Only TooManyAttempts changes stored state. Other failures, such as a cancel, do
                // nothing.
                switch (result.Status)
                {
                    case FingerprintAuthenticationResultStatus.TooManyAttempts: //多次錯誤需要用主密碼取代
                        fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(currentUserName));
                        // The lock makes touchid and faceid show the locked message until a visit
                        // to the rules page after login clears it.
                        currentObject.IsBiometricLocked = true;
                        fastLoginList.Add(currentObject);

                        _localLoginSetting.FastLoginList = fastLoginList;
                        break;
                }
            }
        }

        /// <summary>
        /// 新增圖形登入類型
        /// </summary>
        /// <param name="username"></param>
        /// <param name="fastLoginType"></param>
        private void AddType(string username, FastLoginType fastLoginType)
        {
            var fastLoginList = _localLoginSetting.FastLoginList;

            var currentObject = _localLoginSetting.FastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(username));

            if (currentObject != null)
            {
                fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(username));

                currentObject.FastLoginType = currentObject.FastLoginType | fastLoginType;

                fastLoginList.Add(currentObject);

                _localLoginSetting.FastLoginList = fastLoginList;
            }
        }

        /// <summary>
        /// 解除登入類型
        /// </summary>
        /// <param name="username">使用者名稱</param>
        /// <param name="fastLoginType">快速登入類型</param>
        private async void RemoveType(string username, FastLoginType fastLoginType)
        {
            var fastLoginList = _localLoginSetting.FastLoginList;

            bool alertResult = false;

            var currentObject = _localLoginSetting.FastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(username));

            if (currentObject == null)
            {
                return;
            }

            // 檢查是否需要警告
            if (Enum.IsDefined(typeof(FastLoginType), currentObject.FastLoginType))
            {
                alertResult = await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_RemoveConfirm"), CultureResource.GetString("lbl_Confirm"), CultureResource.GetString("lbl_Cancel"));

                // 使用者放棄則
                if (!alertResult)
                {
                    // 輸入按鈕位置
                    string evaluateJavascripts =  string.Empty;

                    // 判斷點擊位置
                    switch(fastLoginType)
                    {
                        // After a cancel, the script switches the matching toggle back on and
                        // re-runs the page's setting init, so the page matches the unchanged
                        // record.
                        case FastLoginType.Biometric:
                            evaluateJavascripts = "fastLoginSetting.isBiometric=true; fastLoginSettingInit();";
                            break;

                        case FastLoginType.Graphic:
                            evaluateJavascripts = "fastLoginSetting.isGraphic=true; fastLoginSettingInit();";
                            break;
                    }

                    // 注入javascript
                    await MainWebView.EvaluateJavaScriptAsync(evaluateJavascripts);

                    // 終止
                    return;
                }
            }

            // 移除
            fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(username));

            // Clears only the given flag. Graphic|Biometric minus Graphic leaves Biometric and the
            // record is re-added. If the result is None, the record is dropped along with its
            // stored password.
            currentObject.FastLoginType = currentObject.FastLoginType & ~fastLoginType;

            if (currentObject.FastLoginType != FastLoginType.None)
            {
                fastLoginList.Add(currentObject);
            }

            _localLoginSetting.FastLoginList = fastLoginList;

            // 如果有必要時執行登出程序
            if (alertResult == true)
            {
                // 導向登出頁
                MainWebView.Source = SmartDomainHelper.AvailableDomain.LogoutPage;
            }
        }

        /// <summary>
        /// Drops the first page on the stack whenever another page sits above it, so back
        /// navigation cannot return to it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // 移除loading
            if(this.Navigation.NavigationStack.Count > 1)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack.First());
            }
        }

        /// <summary>
        /// Only Language is read from the cookie JSON. Json.NET ignores any other fields by
        /// default.
        /// </summary>
        private class SmartLoginInfo
        {
            public string Language { get; set; }
        }
    }
}
