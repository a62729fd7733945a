/*
 * Ties a time of day to a post id and serializes it as JSON for api/PostDay.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_PostDay : IPostable
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        /// <summary>
        /// Newtonsoft writes a TimeSpan in its string form, so 9 hours 30 minutes becomes
        /// "09:30:00".
        /// </summary>
        public TimeSpan postTime { get; set; }
        public int postId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/PostDay";
        [JsonIgnore]
        public static string GetApiRefrence => "api/PostDay";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
