/*
 * Tag model read from and posted to the API as JSON. ToPost serializes it, and ToString gives the
 * name for display.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;
using System;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_Tag:IPostable
    {
        /// <summary>
        /// With DefaultValueHandling.Ignore an id of 0 is left out of the JSON, while a set id is
        /// written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// String needed when posting: <see cref="IPostable"/>
        /// </summary>
        [JsonIgnore]
        public string PostApiRefrence => "api/Tag";

        [JsonIgnore]
        public static string GetApiRefrence => "api/Tag";

        [JsonIgnore]
        public static string GetAccountApiRefrence => "api/AccountTags";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
