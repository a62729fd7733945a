/*
 * Feedback message tied to an account and device, serialized by ToPost for the "api/UserFeedback"
 * path.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_UserFeedback:IPostable
    {
        /// <summary>
        /// Unlike the tag and credential ids, this id is written even when 0.
        /// </summary>
        public int id { get; set; }
        public int accountId { get; set; }
        public string message { get; set; }
        public string device { get; set; }

        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        public string PostApiRefrence => "api/UserFeedback";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
