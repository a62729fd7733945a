/*
 * Popup page that asks for the password of a fast-login account whose user name it shows, then
 * either saves it or rolls back. Each change to the password field enables or disables the confirm
 * button through the view model. Confirming stores the encoded password in the local fast-login
 * list. Cancelling runs a rollback script for the account's type in the main web view. Both paths
 * close every open popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ZalteLin.Extensions;
using ZalteLin.Helpers;
using ZalteLin.Models;
using ZalteLin.Utility;
using ZalteLin.ViewModels;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalteLin.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPopup : PopupPage
    {
        private readonly LocalLoginSetting _localLoginSetting = new LocalLoginSetting();

        public AccountPopupViewModel AccountPopupViewModel { get; set; } = new AccountPopupViewModel();

        private bool _isCheckOk;
        /// <summary>
        /// Account being edited: its UserName decides which saved entry is replaced, and its
        /// FastLoginType selects the rollback script.
        /// </summary>
        private FastLogin _tempFastLogin;
        private WebView _mainWebview;

        public AccountPopup(FastLogin tempFastLogin, WebView webView)
        {
            InitializeComponent();
            BindingContext = AccountPopupViewModel;
            _tempFastLogin = tempFastLogin;
            AccountInform.Text = CultureResource.GetString("Username") + ": " + tempFastLogin.UserName;
            _mainWebview = webView;
        }

        private void Confirm_Clicked(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(PasswordInput.Text))
            {
                DisplayAlert(CultureResource.GetString("msg_TitleWarning"), CultureResource.GetString("msg_PassWord_Empty"), CultureResource.GetString("lbl_OK"));
                return;
            }

            List<FastLogin> savedFastLoginList = _localLoginSetting.FastLoginList;
            if (_tempFastLogin != null)
            {
                // Removing every saved entry with the same user name before adding keeps one entry
                // per user, so two old entries for that name become one updated entry.
                savedFastLoginList.RemoveAll(fastLogin => fastLogin.UserName.ExtEqualsIgnoreCare(_tempFastLogin.UserName));
                _tempFastLogin.Password = CryptoHelper.CfsEncode(PasswordInput.Text);
                savedFastLoginList.Add(_tempFastLogin);
                // The changed list is assigned back through the FastLoginList setter so the
                // setting receives it.
                _localLoginSetting.FastLoginList = savedFastLoginList;
            }

            // The alert is not awaited, so the popups are popped right after it is shown.
            DisplayAlert(CultureResource.GetString("msg_TitleSuccess"), CultureResource.GetString("msg_AccountSetDone"), CultureResource.GetString("lbl_OK"));
            BackToRootPage();
        }

        private void Cancel_Clicked(object sender, System.EventArgs e)
        {
            string script = string.Empty;
            // Only account types with a configured script get a rollback; the others just close.
            if (ConfigHelper.FastLoginAccountSettingRollbackScript.TryGetValue(_tempFastLogin.FastLoginType, out script))
            {
                _mainWebview.EvaluateJavaScriptAsync(script);
            }
            BackToRootPage();
        }

        private void BackToRootPage()
        {
            // Pops every popup on the popup stack with animation, not only this one; the task is
            // not awaited.
            PopupNavigation.Instance.PopAllAsync(true);
        }

        /// <summary>
        /// Runs on each text change: a null or empty password disables the confirm button, and any
        /// other text enables it.
        /// </summary>
        private void CheckAccountAndPassword(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(PasswordInput.Text))
            {
                _isCheckOk = false;
                AccountPopupViewModel.ChangeConfirmButton(_isCheckOk);
                return;
            }

            if (PasswordInput.Text.Length > 0)
            {
                _isCheckOk = true;
            }
            else
            {
                _isCheckOk = false;
            }

            AccountPopupViewModel.ChangeConfirmButton(_isCheckOk);
        }

        /// <summary>
        /// Switches between masked and plain text and swaps the icon to match the new state.
        /// </summary>
        private void PasswordToggle(object sender, System.EventArgs e)
        {
            if (PasswordInput.IsPassword)
            {
                PasswordInput.IsPassword = false;
                PasswordToggleBtn.Source = "showpassword.png";
            }
            else
            {
                PasswordInput.IsPassword = true;
                PasswordToggleBtn.Source = "hidepassword.png";
            }
        }
    }
}
