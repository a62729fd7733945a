/*
 * Holds a Facebook user id with refresh and OAuth tokens and their expiry, serialized as JSON for
 * api/FacebookCredential.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_FacebookCredential : IPostable
    {
        /// <summary>
        /// Omitted from the JSON while 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ID { get; set; }

        public string refreshToken { get; set; }

        public string oauthToken { get; set; }

        /// <summary>
        /// Not nullable, so an unset expiry is written as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime oauthExspireTime { get; set; }

        public string userId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/FacebookCredential";
        [JsonIgnore]
        public static string GetApiRefrence => "api/FacebookCredential";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
