/*
 * Links an account id to a post id under a record id, serialized as JSON; posting and fetching
 * share one route.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_AccountCustomPostLink : IPostable
    {
        /// <summary>
        /// This class has no DefaultValueHandling.Ignore, so an unset id is written as 0.
        /// </summary>
        public int id { get; set; }
        public int accountId { get; set; }
        public int postId { get; set; }

        public string PostApiRefrence => "api/JS_AccountCustomPostLink";
        public static string GetApiRefrence => "api/JS_AccountCustomPostLink";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
