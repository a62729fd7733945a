/*
 * Holds image bytes, file extension and ids for a post image and serializes them as JSON; posting
 * and fetching share the api/CustomPostImage route.
 */
using Newtonsoft.Json;
using ZalteLin.StandardLib.Interfaces;

namespace ZalteLin.StandardLib.Models.API
{
    public class CustomPostImage : IPostable
    {
        public int id { get; set; }
        public int postID { get; set; }
        /// <summary>
        /// Newtonsoft writes a byte array as a base64 string, so the JSON is about a third larger
        /// than the raw image.
        /// </summary>
        public byte[] imageData { get; set; }
        public string fileExstention { get; set; }
        public string leasedUrl { get; set; }

        [JsonIgnore]
        public string PostApiRefrence => "api/CustomPostImage";
        [JsonIgnore]
        public static string GetApiRefrence => "api/CustomPostImage";

        public string ToPost()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
