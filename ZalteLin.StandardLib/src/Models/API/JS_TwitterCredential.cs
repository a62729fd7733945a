/*
 * Twitter OAuth key, secret and user id, sent as JSON by ToPost to the "api/TwitterCredential"
 * path.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_TwitterCredential:IPostable
    {
        /// <summary>
        /// An id of 0 is left out of the JSON; any other id is written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }

        public string oauthKey { get; set; }

        public string oauthSecret { get; set; }

        public string userId { get; set; }

        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/TwitterCredential";
        [JsonIgnore]
        public static string GetApiRefrence => "api/TwitterCredential";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
