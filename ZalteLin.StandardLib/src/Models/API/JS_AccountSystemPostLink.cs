/*
 * Links an account to a system post id and serializes it as JSON; separate routes cover posting,
 * listing system posts, reading and deleting the account's links, and clearing them all.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_AccountSystemPostLink : IPostable
    {
        /// <summary>
        /// Omitted from the JSON while 0, as is accountId below.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int accountId { get; set; }
        public int systemPostId { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/AccountSystemPostLink";
        /// <summary>
        /// Reads from api/AccountSystemPosts, unlike the link routes around it.
        /// </summary>
        [JsonIgnore]
        public static string GetApiRefrence => "api/AccountSystemPosts";
        [JsonIgnore]
        public static string GetAccountApiRefrence => "api/AccountSystemPostLink";
        [JsonIgnore]
        public static string DeleteAccountApiRefrence => "api/AccountSystemPostLink";
        [JsonIgnore]
        public static string DeleteAllAccountApiRefrence => "api/AccountSystemPostLink/Clear";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }

    }
}
