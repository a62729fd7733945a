/*
 * Wraps the last URL that answered OK, which DomainStorage persists.
 */
namespace ZalteLin.Models
{
    public class ApiProxyDomain
    {
        public string Domain { get; set; }
    }
}
