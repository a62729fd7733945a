/*
 * Holds Google's userinfo reply, filled by Json.NET from its snake_case fields. It presents those
 * fields under the IUserData member names.
 */
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models
{
    /// <summary>
    /// The Google userinfo reply (v2).
    /// </summary>
    public class GoogleUserDetails : IUserData
    {
        /// <summary>
        /// The token is appended directly to this string, so it must end with "access_token=".
        /// </summary>
        public const string UserInfoURL = "https://www.googleapis.com/oauth2/v2/userinfo?access_token=";

        public string id;
        public string given_name;
        public string family_name;

        public string firstName => given_name;
        public string lastName => family_name;
        public string email { get; set; }
        /// <summary>
        /// Nothing in this reply holds a phone number, so this is always null.
        /// </summary>
        public string phoneNumber => null;
        public string userId => id;
    }
}
