/*
 * Text for an account password popup: its field labels and button captions.
 */
namespace ZalteLin.Utility
{
    public class AccountPopupResource
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string Confirm { get; set; }
        public string Cancel { get; set; }
        public string EnterPassword { get; set; }
    }
}
