/*
 * Internal model of login details: request URL, login status, user name, currency ID, country,
 * optional VIP level and language.
 */
namespace ZalteLin.Models
{
    internal class LoginInfoCookie
    {
        public string RequestUrl { get; set; }
        public int LoginStatus { get; set; }
        public string UserName { get; set; }
        public int CurrencyId { get; set; }
        public string Country { get; set; }
        public int? VipLevel { get; set; }
        public string Language { get; set; }
    }
}
