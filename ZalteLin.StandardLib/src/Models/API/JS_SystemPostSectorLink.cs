/*
 * Plain record linking a system post id to a sector id.
 */
using Newtonsoft.Json;

namespace ZalteLin.StandardLib.Models.API
{
    public class JS_SystemPostSectorLink
    {
        public int id { get; set; }
        public int systemPostId { get; set; }
        public int sectorId { get; set; }
    }
}
