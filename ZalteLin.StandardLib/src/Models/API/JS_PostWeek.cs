/*
 * Ties a postDay value to a post id and serializes it as JSON for api/PostWeek.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_PostWeek : IPostable
    {
        /// <summary>
        /// Left out of the JSON while 0; postDay and postId are always written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public int postDay { get; set; }
        public int postId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/PostWeek";
        [JsonIgnore]
        public static string GetApiRefrence => "api/PostWeek";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
