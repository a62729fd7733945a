/*
 * Carries an account's names, business name, setup flag and contact and posting preferences,
 * serialized as JSON for api/AccountInfo.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_AccountInfo : IPostable
    {
        /// <summary>
        /// DefaultValueHandling.Ignore leaves id out while it is 0, so a new record posts without
        /// one; id 5 is written as "id":5.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int accountId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string businessName { get; set; }
        public bool setUpCompleet { get; set; }
        public bool emailCorrespondence { get; set; }
        public bool textCorrespondence { get; set; }
        /// <summary>
        /// Starts true; only the two ids skip default values, so false is still written explicitly.
        /// </summary>
        public bool generalPost { get; set; } = true;

        [JsonIgnore]
        public string PostApiRefrence => "api/AccountInfo";
        [JsonIgnore]
        public static string GetApiRefrence => "api/AccountInfo";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
