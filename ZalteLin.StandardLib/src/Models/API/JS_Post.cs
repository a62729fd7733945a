/*
 * Describes a post with active flag, message, start and end times, remaining occurrence count and
 * target-network flags, serialized as JSON for api/CustomPost, with a separate System read route.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_Post : IPostable
    {
        /// <summary>
        /// Omitted while 0, so a new post carries no id; every other field is always written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public bool isActive { get; set; }
        public string message { get; set; }
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public int remainingOccurences { get; set; }
        public bool isPostingToFacebook { get; set; }
        public bool isPostingToTwitter { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/CustomPost";
        [JsonIgnore]
        public static string GetApiRefrence => "api/CustomPost";
        [JsonIgnore]
        public static string GetSystemApiRefrence => "api/CustomPost/System";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
