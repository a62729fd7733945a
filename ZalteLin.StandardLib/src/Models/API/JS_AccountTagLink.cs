/*
 * Links an account to a tag id and serializes it as JSON for api/AccountTagLink, the same route
 * used for reading.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_AccountTagLink : IPostable
    {
        /// <summary>
        /// With id and accountId both 0, a new link with tagId 3 serializes as just {"tagId":3}.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int accountId { get; set; }
        public int tagId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/AccountTagLink";
        [JsonIgnore]
        public static string GetApiRefrence => "api/AccountTagLink";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
