/*
 * Serializes one phone number string as JSON; posting and reading both use
 * api/Account/PhoneNumber, with no format check here.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class PhoneNumberModle : IPostable
    {
        public string Number { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/Account/PhoneNumber";
        [JsonIgnore]
        public static string GetApiRefrence => "api/Account/PhoneNumber";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
