/*
 * Holds nine independent string properties that callers set and read freely, with no logic,
 * validation or defaults, so each stays null until assigned.
 */
namespace ZalteLin.Utility
{
    public class LoginResource
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string RememberMe { get; set; }
        public string Login { get; set; }
        public string Refresh { get; set; }
        public string ForgotPassword { get; set; }
        public string NotYetAMember { get; set; }
        public string JoinNow { get; set; }
        public string Update { get; set; }
    }
}
