/*
 * Links a system post id to a record id, read from api/SystemPostLink; the route getter throws
 * NotSupportedException while ToPost still returns JSON.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_SystemPostLink : IPostable
    {
        public int id { get; set; }
        public int postId { get; set; }
        [JsonIgnore]
        public string PostApiRefrence => throw new NotSupportedException("Can not POST System Post Link.");
        //URL, will always route to user specific system post link
        [JsonIgnore]
        public static string GetApiRefrence => "api/SystemPostLink";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
