/*
 * Serializes a single email address as JSON, paired with the api/Account/ForgotPassword route
 * through the IPostable members.
 */
using ZalteLin.StandardLib.Interfaces;
using Newtonsoft.Json;

namespace ZalteLin.StandardLib.Models.API
{
    public class ForgotPassword : IPostable
    {
        public string Email { get; set; }

        public string PostApiRefrence => "api/Account/ForgotPassword";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
