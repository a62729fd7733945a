/*
 * Shows a popup in which the user draws a gesture pattern, either to sign in with a stored pattern
 * or to set a new one for fast login. The constructor picks the handler from the action string and
 * attaches it to the pattern view's completion event. Any other action leaves drawing with no
 * effect. Verification reads and rewrites the stored FastLoginList entry for the user name,
 * counting failures toward a lock. Setting a pattern takes two matching drawings, kept between
 * events in LocalLoginSetting.NewGraphicLoginPassword, then either updates the user's entry or
 * hands the temp fast-login object to AccountPopup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalteLin.Utility;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using ZalteLin.Extensions;
using ZalteLin.Models;
using ZalteLin.Helpers;
using FaulandCc.XF.GesturePatternView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalteLin.Pages
{
    public partial class GraphicsLogin : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Properties

        /// <summary>
        /// Holds the stored fast-login list and the pending first drawing; changes to the list are
        /// kept by assigning FastLoginList back.
        /// </summary>
        private readonly LocalLoginSetting _localLoginSetting;
        private readonly ConfigHelper _configHelper;
        /// <summary>
        /// The fast-login record being configured; used for the rollback script on cancel and given
        /// the new pattern when a drawing is confirmed.
        /// </summary>
        private FastLogin _tempFastLogin;
        private string _userName;
        private WebView _mainWebview;

        #endregion
        public GraphicsLogin(string action, WebView webView, FastLogin tempFastLogin = null, string userName = null)
        {
            InitializeComponent();

            _localLoginSetting = new LocalLoginSetting();
            _configHelper = new ConfigHelper();
            // Called here and again after a confirmed match in SetFastLoginValue, which treats an
            // empty NewGraphicLoginPassword as the first of the two drawings.
            _localLoginSetting.RemoveConfirmProperties();

            title.Text = CultureResource.GetString("lbl_FastLogin_GraphicsLogin_EnterGraphics");
            cancelBtn.Text = CultureResource.GetString("lbl_Cancel");

            // Touch-point grid size and background colour come from
            // FastLoginConfig.GraphicsSetting; the colour must be a hex string that Color.FromHex
            // accepts.
            MyGesturePatternView.HorizontalTouchPoints = _configHelper.FastLoginConfig.GraphicsSetting.HorizontalTouchPoints;
            MyGesturePatternView.VerticalTouchPoints = _configHelper.FastLoginConfig.GraphicsSetting.VerticalTouchPoints;
            InnerGrid.BackgroundColor = Color.FromHex(_configHelper.FastLoginConfig.GraphicsSetting.GraphicsBackGroundColor);
            MyGesturePatternView.BackgroundColor = Color.FromHex(_configHelper.FastLoginConfig.GraphicsSetting.GraphicsBackGroundColor);

            _tempFastLogin = tempFastLogin;
            _userName = userName;
            _mainWebview = webView;

            switch (action)
            {
                // "graphic" checks the drawing against the stored pattern; "reviseGraphics" runs
                // the two-step setting flow.
                case "graphic":
                    MyGesturePatternView.GesturePatternCompleted += (s, e) => { FastLogin(s, e); };
                    break;
                case "reviseGraphics":
                    MyGesturePatternView.GesturePatternCompleted += (s, e) => { SettingGraphics(s, e); };
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Asks subscribers of "OrientationPortrait" to hold portrait while the popup shows;
            // OnDisappearing sends "OrientationReset" to undo it.
            MessagingCenter.Send(this, "OrientationPortrait");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Send(this, "OrientationReset");
        }

        /// <summary>
        /// 快捷登入的圖形登入驗證
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void FastLogin(object sender, GesturePatternCompletedEventArgs e)
        {
            // The view is cleared right away so each attempt starts on an empty grid, whatever the
            // outcome.
            string getPatternValue = e.GesturePatternValue;
            MyGesturePatternView.Clear();

            List<FastLogin> getFastLoginList = _localLoginSetting.FastLoginList;
            // Matches the user name ignoring case; a missing entry or one with no stored pattern
            // falls through to the not-enabled alert at the end.
            FastLogin fastLoginUser = getFastLoginList.FirstOrDefault(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(_userName));
            if (!string.IsNullOrEmpty(fastLoginUser?.GraphicsLoginPassword))
            {
                if (getPatternValue != fastLoginUser.GraphicsLoginPassword)
                {
                    // The entry is taken out and added back after the alerts, so the new count is
                    // saved and the entry moves to the end of the list; the list is only written
                    // once the user dismisses the alert.
                    getFastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(_userName));
                    ++fastLoginUser.GraphicsLoginErrorCount;
                    int getLockErrorCount = _configHelper.FastLoginConfig.GraphicsSetting.LockErrorCount;
                    // Example: with LockErrorCount 5, a fourth failure leaves the count at 4 and
                    // shows the retry alert; the fifth raises it to 5, sets IsGraphicsLocked and
                    // closes every popup.
                    if (fastLoginUser.GraphicsLoginErrorCount >= getLockErrorCount)
                    {
                        fastLoginUser.IsGraphicsLocked = true;
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLocked"), CultureResource.GetString("lbl_OK"));
                        await PopupNavigation.Instance.PopAllAsync();
                    }
                    else
                        await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_GraphicsError"), CultureResource.GetString("lbl_OK"));

                    getFastLoginList.Add(fastLoginUser);
                    _localLoginSetting.FastLoginList = getFastLoginList;

                    return;
                }
                else
                {
                    // fastLoginUser is the object taken from getFastLoginList, so resetting its
                    // count and assigning the list back saves the reset.
                    fastLoginUser.GraphicsLoginErrorCount = 0;
                    _localLoginSetting.FastLoginList = getFastLoginList;

                    // SmartSite is pushed before this popup is removed; the user name and the true
                    // flag are passed to it unchanged.
                    await Navigation.PushAsync(new SmartSite(SmartDomainHelper.AvailableDomain.LoginPage, _userName, true));
                    await Navigation.RemovePopupPageAsync(this);
                    return;
                }
            }

            await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_NotEnabled"), CultureResource.GetString("lbl_OK"));
        }

        /// <summary>
        /// 快捷登入的圖形設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SettingGraphics(object sender, GesturePatternCompletedEventArgs e)
        {
            // GraphicsCheck returns an empty string for a valid pattern, or else the message to
            // show.
            string getMessageValue = GraphicsCheck(e.GesturePatternValue);
            MyGesturePatternView.Clear();

            if (!string.IsNullOrEmpty(getMessageValue))
            {
                await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), getMessageValue, CultureResource.GetString("lbl_OK"));
                return;
            }

            // Only a pattern that passes GraphicsCheck reaches the two-step confirmation.
            SetFastLoginValue(e.GesturePatternValue);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            string script = string.Empty;
            // Rollback runs only when a temp fast-login record was given and a script is
            // registered for its FastLoginType; either way all popups are closed afterwards.
            if (_tempFastLogin != null && ConfigHelper.FastLoginAccountSettingRollbackScript.TryGetValue(_tempFastLogin.FastLoginType, out script))
            {
                await _mainWebview.EvaluateJavaScriptAsync(script);
            }
            await PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>
        /// Returning false keeps the popup open when the user taps outside it, so it closes only
        /// through cancel or the login and setting flows.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// 圖形驗證檢查
        /// </summary>
        /// <param name="patternValue"></param>
        /// <returns></returns>
        private string GraphicsCheck(string patternValue)
        {
            string checkMessage = string.Empty;
            List<string> patternValueList = new List<string>();

            // Splits the pattern into one-character strings, so each character counts as one
            // touched point.
            for (int i = 0; i < patternValue.Length; i++)
            {
                patternValueList.Add(patternValue.Substring(i, 1));
            }

            // Any character occurring more than once flags a repeated point; for "1231" the key
            // "1" is found.
            var result = patternValueList.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
            if (result.Count != 0)
                checkMessage = CultureResource.GetString("msg_FastLogin_GraphicsLogin_PointRepeat");

            // This check runs last and overwrites the repeat message: "11" gets the point-limit
            // message, as does an empty pattern.
            if (patternValue.Length < 3)
                checkMessage = CultureResource.GetString("msg_FastLogin_GraphicsLogin_PointLimit");

            return checkMessage;
        }

        /// <summary>
        /// 快捷登入設定圖形登入密碼
        /// 找不到對應的username做新增 將使用者name 和 密碼加入list
        /// 找到對應的username做修改 先執行刪除-再新增的method
        /// </summary>
        /// <param name="PatternValue"></param>
        private async void SetFastLoginValue(string PatternValue)
        {
            // An empty NewGraphicLoginPassword means this is the first drawing: it is stored, the
            // title asks for it again, and nothing is saved to the list yet.
            if (string.IsNullOrEmpty(_localLoginSetting.NewGraphicLoginPassword))
            {
                await DisplayAlert(CultureResource.GetString("msg_TitleSuccess"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_EnterAgain"), CultureResource.GetString("lbl_OK"));
                title.Text = CultureResource.GetString("msg_FastLogin_GraphicsLogin_EnterAgain");
                _localLoginSetting.NewGraphicLoginPassword = PatternValue;
                return;

            }
            else if (_localLoginSetting.NewGraphicLoginPassword == PatternValue)
            {
                // The second drawing matched the first, so the pending value is cleared and the
                // pattern goes onto _tempFastLogin, which this path requires to be set.
                _localLoginSetting.RemoveConfirmProperties();

                List<FastLogin> getFastLoginList = _localLoginSetting.FastLoginList;
                _tempFastLogin.GraphicsLoginPassword = PatternValue;

                await DisplayAlert(CultureResource.GetString("msg_TitleSuccess"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_SetFinish"), CultureResource.GetString("lbl_OK"));
            }
            else
            {
                // On mismatch the first drawing stays stored, so the next attempt is compared with
                // it again.
                await DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_FastLogin_GraphicsLogin_TryAgain"), CultureResource.GetString("lbl_OK"));
                return;
            }

            List<FastLogin> fastLoginList = _localLoginSetting.FastLoginList;
            // No entry for the user means first-time setup, handled by AccountPopup with
            // _tempFastLogin already carrying the new pattern.
            var currentObject = _localLoginSetting.FastLoginList.FirstOrDefault(x => x.UserName.ExtEqualsIgnoreCare(_userName));

            // This popup is removed before either branch, so AccountPopup takes its place on the
            // popup stack.
            await PopupNavigation.Instance.RemovePageAsync(this);

            if (currentObject == null)
            {
                await PopupNavigation.Instance.PushAsync(new AccountPopup(_tempFastLogin, _mainWebview));
            }
            else if (currentObject != null)
            {
                // Removal matches by user name and currentObject is added back after the update,
                // so the written list holds one entry for the user, with Graphic added to its
                // existing FastLoginType flags.
                fastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(_userName));
                currentObject.FastLoginType |= FastLoginType.Graphic;
                currentObject.GraphicsLoginPassword = PatternValue;
                fastLoginList.Add(currentObject);
                _localLoginSetting.FastLoginList = fastLoginList;
            }
        }
    }
}
