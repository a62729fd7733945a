/*
 * Read-only record of a post's time and per-network results, fetched from api/PostHistory; both
 * IPostable members throw NotSupportedException, so it is never posted.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_PostHistory : IPostable
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public DateTime postTime { get; set; }
        public int postId { get; set; }
        public string postToTwitter { get; set; }
        public string postToFacebook { get; set; }

        /// <summary>
        /// JsonIgnore stops a serializer from reading this getter, which would throw.
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => throw new NotSupportedException("Can not update a post History.");
        [JsonIgnore]
        public static string GetApiRefrence => "api/PostHistory";
        /// <summary>
        /// Static routes for time-limited and admin queries; static members are never serialized.
        /// </summary>
        [JsonIgnore]
        public static string PostTimeLimited => "api/PostHistory/TimeFrame";
        [JsonIgnore]
        public static string PostAdmin => "api/PostHistory/Admin";

        public string ToPost()
        {
            throw new NotSupportedException("Can not update a post History.");
        }
    }
}
