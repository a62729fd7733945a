/*
 * Ties a postWeek value to a post id and serializes it as JSON for api/PostMonth.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_PostMonth : IPostable
    {
        /// <summary>
        /// Omitted from the JSON while 0; postWeek and postId are written even as 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public int postWeek { get; set; }
        public int postId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/PostMonth";
        [JsonIgnore]
        public static string GetApiRefrence => "api/PostMonth";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
