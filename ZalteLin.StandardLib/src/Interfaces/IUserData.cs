/*
 * Read-only contract exposing a user's id, names, email and phone number.
 */
namespace ZalteLin.StandardLib.Interfaces
{
    public interface IUserData
    {
        string userId { get; }
        string firstName { get; }
        string lastName { get; }
        string email { get; }
        string phoneNumber { get; }
    }
}
