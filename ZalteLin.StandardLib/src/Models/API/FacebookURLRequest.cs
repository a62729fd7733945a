/*
 * Wraps one redirect string and serializes it as JSON for the FacebookURL route, which has no api/
 * prefix unlike the other models.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class FacebookURLRequest : IPostable
    {
        public string TrueRedirect { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "FacebookURL";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
