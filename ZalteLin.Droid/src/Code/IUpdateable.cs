/*
 * Declares a contract with one method, UpdateData, taking no arguments and returning nothing.
 */
namespace ZalteLin.Droid.Code
{
    internal interface IUpdateable
    {
        void UpdateData();
    }
}
