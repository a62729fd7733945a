using System;
using System.IO;
using Newtonsoft.Json;
using ZalteLin.StandardLib.Controllers;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.Droid.Authentication
{
    /// <summary>
    /// The signed-in user's session, shared by every screen. The login is saved as JSON in the
    /// app's documents folder, where the splash screen reads it back.
    /// </summary>
    public static class AuthenticationStore
    {
        public static string LocalPath => "/authentication.json";

        // A field, not a property, because the sign-in calls pass it by ref.
        public static AuthenticationInstance instance;

        public static JS_AccountInfo AccountInfo { get; set; }

        public static string AccountPhoneNumber { get; set; }

        /// <summary>UTC end of the account's subscription.</summary>
        public static DateTime SubscriptionTime { get; set; }

        /// <summary>Base of the Google ("gp/") and Facebook ("fb/") callback addresses.</summary>
        public static string CallbackUrl { get; set; }

        public static AccountRecurrenceModel AccountRecurrenceModel { get; set; }

        public static void SaveAuthentication()
        {
            File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + LocalPath, JsonConvert.SerializeObject(instance));
        }
    }
}
