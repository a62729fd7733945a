/*
 * Ties a postMonth value to a post id and serializes it as JSON for api/PostYear.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_PostYear : IPostable
    {
        /// <summary>
        /// Skipped in the JSON while 0; postMonth and postId are written even at 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public int postMonth { get; set; }
        public int postId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/PostYear";
        [JsonIgnore]
        public static string GetApiRefrence => "api/PostYear";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
