/*
 * Shows the signed-in account's first, last and business names, phone number and user name in
 * editable fields, and uploads any edits. On create it fills the cached AccountInfo and
 * AccountPhoneNumber in AuthenticationStore from the server when they are null, blocking until
 * each fetch returns, and then copies the cache into the fields. Save compares the fields with the
 * cache. It uploads changed names with PutEntry and a changed phone number with PostEntry, and
 * updates the cache only after each upload returns non-null. Cancel refills the fields from the
 * cache and closes, and the password button opens ChangePasswordActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Widget;
using ZalteLin.Droid.Authentication;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

using static ZalteLin.StandardLib.Controllers.AuthenticationInstance;

namespace ZalteLin.Droid.Code.Activitys
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Smart")]
    public class AccountInfoActivity : Activity
    {
        private EditText firstNameText;
        private EditText lastNameText;
        private EditText buissnessNameText;
        private EditText phoneNumberText;

        private Toast notifcationTost;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            SetContentView(Resource.Layout.AccountInfoLayout);
            // The cache is shared with other screens, so the server is asked only when the cache
            // is empty. GetResult waits for the response, and [0] takes the first entry of the
            // returned list.
            if (AuthenticationStore.AccountInfo == null)
            {
                AuthenticationStore.AccountInfo = DatabaseController.FetchUserEntry<JS_AccountInfo>(JS_AccountInfo.GetApiRefrence, AuthenticationStore.instance).GetAwaiter().GetResult()[0];
            }
            // The phone number is cached as a bare string taken from the fetched model's Number.
            if (AuthenticationStore.AccountPhoneNumber == null)
            {
                AuthenticationStore.AccountPhoneNumber = DatabaseController.FetchEntry<PhoneNumberModle>(PhoneNumberModle.GetApiRefrence, null, AuthenticationStore.instance).GetAwaiter().GetResult().Number;
            }


            firstNameText = FindViewById<EditText>(Resource.Id.infoFirstNameText);
            lastNameText = FindViewById<EditText>(Resource.Id.infoLastNameText);
            buissnessNameText = FindViewById<EditText>(Resource.Id.infoBusnessNameText);
            phoneNumberText = FindViewById<EditText>(Resource.Id.infoPhoneNumberText);

            // A single toast is reused for every message, so each new message replaces the text of
            // the same toast.
            notifcationTost = Toast.MakeText(this, string.Empty, ToastLength.Short);


            // This needs both the four fields found above and the cache filled above; called
            // earlier, it would read nulls.
            SetTextBoxValues();
            // The user name comes from the token response. It is only displayed and is never read
            // back on save.
            FindViewById<EditText>(Resource.Id.infoEmailText).Text = AuthenticationStore.instance.SynolioTokenResponce.userName;
            FindViewById<Button>(Resource.Id.changePasswordButton).Click += PasswordTextClick;
            FindViewById<Button>(Resource.Id.UpdateProfileButton).Click += SaveButtonClick;
            FindViewById<Button>(Resource.Id.cansleButton).Click += CanselButtonClick;
        }

        private void CanselButtonClick(object sender, EventArgs e)
        {
            SetTextBoxValues();
            Finish();
        }

        private void SaveButtonClick(object sender, EventArgs e)
        {

            // A copy of the cached object: the edited names reach the cache only once uploaded.
            var accountModel = Newtonsoft.Json.JsonConvert.DeserializeObject<JS_AccountInfo>(AuthenticationStore.AccountInfo.ToPost());
            // This flag gates only the account PUT; the phone number is compared and uploaded
            // separately below.
            bool changed = false;

            if (accountModel.firstName != firstNameText.Text)
            {
                changed = true;
                accountModel.firstName = firstNameText.Text;
            }
            if (accountModel.lastName != lastNameText.Text)
            {
                changed = true;

                accountModel.lastName = lastNameText.Text;
            }
            if (accountModel.businessName != buissnessNameText.Text)
            {
                changed = true;

                accountModel.businessName = buissnessNameText.Text;
            }

            // The check runs on the merged values, so a name that is empty in the cache blocks
            // saving even when it is untouched. For example, clearing the last name gives Length
            // 0, so the toast shows, nothing is uploaded and the screen stays open.
            if (accountModel.firstName.Length == 0 || accountModel.lastName.Length == 0 || accountModel.businessName.Length == 0)
            {
                notifcationTost.SetText("First, last and business name can not be empty");
                notifcationTost.Show();
                return;
            }

            if (changed)
            {
                // The record is addressed by the model's id. A null result counts as failure and
                // leaves the cache unchanged, so the edited text stays in the fields.
                var accountPosting = DatabaseController.PutEntry(accountModel, accountModel.id, AuthenticationStore.instance).GetAwaiter().GetResult();
                if (accountPosting == null)
                {
                    notifcationTost.SetText("Failed to upload changes. Please check connection");
                    notifcationTost.Show();
                    return;
                }
                AuthenticationStore.AccountInfo = accountModel;

            }
            // The phone number is uploaded after the names. If the names succeed and the phone
            // upload fails, the new names are cached, the old number is kept and the screen stays
            // open.
            if (AuthenticationStore.AccountPhoneNumber != phoneNumberText.Text)
            {
                var phoneNumberModle = new PhoneNumberModle
                {
                    Number = phoneNumberText.Text
                };
                var phonePosting = DatabaseController.PostEntry(phoneNumberModle, AuthenticationStore.instance).GetAwaiter().GetResult();
                if (phonePosting == null)
                {
                    notifcationTost.SetText("Failed to upload changes. Please check connection");
                    notifcationTost.Show();
                    return;
                }
                AuthenticationStore.AccountPhoneNumber = phoneNumberText.Text;
            }
            // This is reached only when every needed upload succeeded or nothing changed.
            Finish();


        }

        private void PasswordTextClick(object sender, EventArgs e)
        {
            StartActivity(typeof(ChangePasswordActivity));


        }

        /// <summary>
        /// Copies the cache into the four editable fields. Cancel calls it before closing, so the
        /// cache, not the edited text, is what is shown next time.
        /// </summary>
        private void SetTextBoxValues()
        {
            var accountModel = AuthenticationStore.AccountInfo;
            firstNameText.Text = accountModel.firstName;
            lastNameText.Text = accountModel.lastName;
            buissnessNameText.Text = accountModel.businessName;
            phoneNumberText.Text = AuthenticationStore.AccountPhoneNumber;
        }
    }
}
