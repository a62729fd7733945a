using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System.Collections.Generic;

namespace ZalteLin.StandardLib.Models.API
{
    /// <summary>
    /// Post model used with <see cref="AccountSelectedSystemPosts"/> controller when posting the schedule.
    /// </summary>
    public class AccountSelectedSystemPosts:IPostable
    {
        /// <summary>
        /// Start as empty sequences so the JSON carries [] rather than null when no filter is set.
        /// </summary>
        public IEnumerable<int> tagIds { get; set; } = new int[0];
        public IEnumerable<int> sectorIds { get; set; }= new int[0];
        public TimeFrameModel timeFrame { get; set; }

        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/AccountSelectedSystemPosts";
        /// <summary>
        /// Route used when the selection should also carry repeat rules.
        /// </summary>
        [JsonIgnore]
        public static string PostWithRecurenceApiRefrence => "api/AccountSelectedSystemPostsWithRecurence";

        /// <summary>
        /// timeFrame is serialized as a nested object; its own throwing route is JsonIgnored.
        /// </summary>
        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
