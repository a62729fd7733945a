/*
 * One ApiConfig.json entry: a Type, its base URLs, and method names mapped to the paths that
 * GetApiUrl appends.
 */
using System.Collections.Generic;

namespace ZalteLin.Models
{
    public class ApiConfig
    {
        public string Type { get; set; }
        public IEnumerable<string> Urls { get; set; }
        public Dictionary<string, string> Methods { get; set; }
    }
}
