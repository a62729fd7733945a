/*
 * Plain record pairing a system post id with a tag id.
 */
using Newtonsoft.Json;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_SystemPostTagLink
    {
        public int id { get; set; }
        public int systemPostId { get; set; }
        public int tagId { get; set; }
    }
}
