/*
 * Holds refresh and OAuth tokens with an optional expiry, serialized as JSON for
 * api/GoogleCredential.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_GoogleCredential : IPostable
    {
        /// <summary>
        /// Omitted from the JSON while 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        
        public string refreshToken { get; set; }
        
        public string oauthToken { get; set; }
        
        /// <summary>
        /// Nullable, unlike the Facebook credential's expiry, so an unknown expiry is written as
        /// JSON null.
        /// </summary>
        public DateTime? oauthExspireTime { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/GoogleCredential";
        [JsonIgnore]
        public static string GetApiRefrence => "api/GoogleCredential";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
