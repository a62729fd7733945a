/*
 * Bundles the old, new and confirmation passwords and serializes all three as JSON for
 * api/Account/ChangePassword; nothing here checks that new and confirmation match.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class ChangePasswordModle : IPostable
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/Account/ChangePassword";

        public string ToPost()
        {

            return JsonConvert.SerializeObject(this);
        }
    }
}
