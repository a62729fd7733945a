/*
 * Plain holder for a name, URL and state string.
 */
namespace ZalteLin.StandardLib.Models.API
{
    public class ExternalLoginViewModel
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string State { get; set; }
    }
}
