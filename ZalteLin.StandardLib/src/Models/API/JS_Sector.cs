/*
 * Names a sector by id and serializes it as JSON for api/Sector; a separate static route reads an
 * account's sectors.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_Sector : IPostable
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int id { get; set; }
        public string name { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/Sector";
        [JsonIgnore]
        public static string GetApiRefrence => "api/Sector";
        [JsonIgnore]
        public static string GetAccountApiRefrence => "api/AccountSectors";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns name so display and string formatting show the sector name; a null name gives
        /// null.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
