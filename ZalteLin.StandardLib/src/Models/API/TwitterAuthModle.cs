/*
 * Holds the redirect URL that ToPost sends as JSON to the "api/TwitterAuth/CreateContext" path.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class TwitterAuthModle:IPostable
    {
        public string redirectUrl { get; set; }

        public string PostApiRefrence => "api/TwitterAuth/CreateContext";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
