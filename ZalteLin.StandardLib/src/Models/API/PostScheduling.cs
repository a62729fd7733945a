/*
 * A post together with its recurrence rules and custom image ids, serialized by ToPost.
 * GetPostsFromDB expands the rules into send times.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class PostScheduling:IPostable
    {
        public JS_Post jS_Post;
        /// <summary>
        /// Arrays start empty rather than null. When expanded, empty jS_PostWeeks, jS_PostMonths
        /// and jS_PostYears allow every value, but an empty jS_PostDays yields no send times.
        /// </summary>
        public JS_PostDay[] jS_PostDays = new JS_PostDay[0];
        public JS_PostWeek[] jS_PostWeeks = new JS_PostWeek[0];
        public JS_PostMonth[] jS_PostMonths = new JS_PostMonth[0];
        public JS_PostYear[] jS_PostYears = new JS_PostYear[0];
        public int[] jS_CustomImageIds = new int[0];
        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/PostScheduling";
        [JsonIgnore]
        public static string GetApiRefrnece => "api/PostScheduling";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
