/*
 * Holds a page name, OAuth token and the int facebookCredential field, serialized as JSON for
 * api/FacebookPage.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_FacebookPage : IPostable
    {
        /// <summary>
        /// Left out of the JSON while 0; facebookCredential is written even when 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ID { get; set; }

        public string name { get; set; }

        public string oauthToken { get; set; }

        public int facebookCredential { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/FacebookPage";
        [JsonIgnore]
        public static string GetApiRefrence => "api/FacebookPage";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
