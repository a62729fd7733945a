/*
 * Reply wrapper holding an id and the JSON "object" field read as T.
 */
using Newtonsoft.Json;

namespace ZalteLin.StandardLib.Models.API
{
    public class PostResponce<T>
    {
        public int id { get; set; }
        [JsonProperty(PropertyName = "object")]
        public T returnObject { get; set; }
    }
}
